using System;
using System.IO;
using System.Text;

// Base of the tests: a fresh data folder per test, the host booted as the program does, its printed lines captured.
public abstract class GameTest : IDisposable
{
	readonly StringBuilder _output = new StringBuilder();
	readonly TextWriter _oldOut = Console.Out;
	bool _booted;

	// FileSaveData keeps its file paths in static fields, so one folder serves the whole run and is emptied per test.
	static readonly string _dataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

	protected string DataDir => _dataDir;
	protected string Output => _output.ToString();

	protected GameTest()
	{
		if (Directory.Exists(DataDir))
			Directory.Delete(DataDir, true);
		Directory.CreateDirectory(Path.Combine(DataDir, "persistent"));
		Directory.CreateDirectory(Path.Combine(DataDir, "cache"));
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
		Console.SetOut(new StringWriter(_output));
	}

	protected string Run(params string[] lines)
	{
		int start = _output.Length;
		if (_booted == false)
		{
			Host.Boot();
			_booted = true;
		}
		foreach (string line in lines)
			Host.Exec(line);
		return _output.ToString(start, _output.Length - start);
	}

	protected string Restart(params string[] lines)
	{
		_booted = false;
		return Run(lines);
	}

	public void Dispose()
	{
		Console.SetOut(_oldOut);
	}
}
