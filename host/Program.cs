// The host: does the engine's part for the game's scripts. It registers the scene stand-ins, loads the title
// scene and runs commands (from a script file or standard input) that feed frames and input to the engine stand-in.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using CnControls;

public static class Host
{
	static readonly CultureInfo _inv = CultureInfo.InvariantCulture;

	public static int Main(string[] args)
	{
		// The first argument, if there is one, is a script file path; otherwise commands come from
		// standard input.
		using (TextReader reader = args.Length > 0 ? new StreamReader(args[0]) : Console.In)
			Run(reader);
		return 0;
	}

	public static void Boot()
	{
		Engine.Reset();
		CnInputManager.ReleaseStick();
		Scenes.RegisterAll();
		Engine.LoadFirstScene("scTitle");
	}

	public static void Run(TextReader reader)
	{
		Boot();
		string line;
		// The quit check runs before each read, so after a "quit" command no further line is read.
		while (Engine.IsQuit == false && (line = reader.ReadLine()) != null)
			Exec(line);
	}

	public static void Exec(string line)
	{
		// '#' starts a comment at the line start or after a blank ("Type#n" is an instance index)
		int hash = line.TrimStart().StartsWith("#") ? 0 : line.IndexOf(" #");
		if (hash < 0) hash = line.IndexOf("\t#");
		if (hash >= 0)
			line = line.Substring(0, hash);
		// A null separator splits on any whitespace, and dropping empty entries lets words be
		// separated by any number of blanks.
		string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0 || Engine.IsQuit)
			return;
		try
		{
			switch (w[0])
			{
				case "wait": Engine.RunSeconds(F(w[1])); break;
				case "click": Click(w[1], w.Skip(2).ToArray()); break;
				case "touch": Touch(new Vector2(F(w[1]), F(w[2]))); break;
				case "drag": Drag(new Vector2(F(w[1]), F(w[2])), new Vector2(F(w[3]), F(w[4])), F(w[5])); break;
				case "key": Key((KeyCode)Enum.Parse(typeof(KeyCode), w[1])); break;
				case "stick":
					// "stick up" releases the stick; otherwise the next two words are its x and y.
					// Either way one frame is run so the change takes effect.
					if (w[1] == "up") CnInputManager.ReleaseStick();
					else CnInputManager.SetStick(F(w[1]), F(w[2]));
					Engine.Step();
					break;
				case "show": Show(); break;
				case "quit": Application.Quit(); break;
				default: Console.WriteLine("host: unknown command " + w[0]); break;
			}
		}
		catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
		{
			Console.WriteLine("host: bad command: " + line.Trim() + " (" + e.Message + ")");
		}
	}

	static float F(string s)
	{
		return float.Parse(s, _inv);
	}

	static void Click(string target, string[] args)
	{
		// The split is at the last dot: "Toggle#2.set_isOn" gives type "Toggle#2" and method
		// "set_isOn", and "#2" then skips two active instances to pick the third.
		int dot = target.LastIndexOf('.');
		string typeName = target.Substring(0, dot), method = target.Substring(dot + 1);
		int n = 0, sharp = typeName.IndexOf('#');
		if (sharp >= 0)
		{
			n = int.Parse(typeName.Substring(sharp + 1), _inv);
			typeName = typeName.Substring(0, sharp);
		}
		Type type = typeof(TitleMgr).Assembly.GetTypes().FirstOrDefault(t => t.Name == typeName);
		Component comp = type == null ? null : Engine.FindActive(type).Skip(n).FirstOrDefault();
		if (comp == null)
		{
			Console.WriteLine("host: no active " + typeName + (n > 0 ? "#" + n : ""));
			return;
		}
		MethodInfo m = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
			.FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
		if (m == null)
		{
			Console.WriteLine("host: no method " + typeName + "." + method + " with " + args.Length + " arguments");
			return;
		}
		// Enums are parsed by name; other types go through ChangeType with the invariant culture,
		// so "0.5" or "true" read the same on any locale.
		object[] values = m.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
		try
		{
			m.Invoke(comp, values);
		}
		catch (TargetInvocationException e)
		{
			Exception inner = e.InnerException;
			// An exception thrown by the called method is printed, and the frame still steps
			// afterwards.
			Console.WriteLine("exception: " + inner.GetType().Name + ": " + inner.Message + " at " + inner.TargetSite?.DeclaringType?.Name + "." + inner.TargetSite?.Name);
		}
		Engine.Step();
	}

	static object Convert(string s, Type t)
	{
		if (t.IsEnum)
			return Enum.Parse(t, s);
		return System.Convert.ChangeType(s, t, _inv);
	}

	static UnityEngine.Touch MakeTouch(Vector2 pos, TouchPhase phase)
	{
		return new UnityEngine.Touch { fingerId = 0, position = pos, deltaTime = Engine.FrameTime, phase = phase };
	}

	static void Touch(Vector2 pos)
	{
		// Began and Ended fall on consecutive frames, then the touches are cleared so the
		// following frames see none.
		Engine.SetTouches(MakeTouch(pos, TouchPhase.Began));
		Engine.Step();
		Engine.SetTouches(MakeTouch(pos, TouchPhase.Ended));
		Engine.Step();
		Engine.SetTouches();
	}

	static void Drag(Vector2 from, Vector2 to, float seconds)
	{
		// With a FrameTime of 0.25, a 1-second drag gives 4 Moved frames; a 0-second drag still
		// gives 1.
		int frames = Math.Max(1, (int)Math.Ceiling(seconds / Engine.FrameTime));
		Engine.SetTouches(MakeTouch(from, TouchPhase.Began));
		Engine.Step();
		for (int i = 1; i <= frames; i++)
		{
			// i starts at 1, so the first Moved touch is already past from, and the last one lands
			// exactly on to.
			Vector2 p = Vector2.Lerp(from, to, (float)i / frames);
			Engine.SetTouches(MakeTouch(p, TouchPhase.Moved));
			Engine.Step();
		}
		Engine.SetTouches(MakeTouch(to, TouchPhase.Ended));
		Engine.Step();
		Engine.SetTouches();
	}

	static void Key(KeyCode key)
	{
		// The key is down for one frame and up on the next.
		Engine.SetKey(key, true);
		Engine.Step();
		Engine.SetKey(key, false);
		Engine.Step();
	}

	static void Show()
	{
		foreach (Text text in Engine.FindActive<Text>())
			Console.WriteLine(Engine.PathOf(text.transform) + ": " + text.text);
	}
}
