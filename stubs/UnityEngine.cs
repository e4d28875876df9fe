// Stand-in for the Unity engine core (UnityEngine): objects, hierarchy and lifecycle, coroutines, scenes,
// vector maths, time, input, saved data and resources, plus the host-facing class Engine.
// Nothing is drawn; the frame loop runs in fixed 1/30 s steps without a wall clock.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	// ---------------------------------------------------------------- host-facing driver

	public static class Engine
	{
		public const float FrameTime = 1f / 30f;

		static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
		internal static readonly List<GameObject> _objects = new List<GameObject>();
		internal static readonly List<Component> _components = new List<Component>();
		static readonly List<Coroutine> _coroutines = new List<Coroutine>();
		static readonly List<Object> _toDestroy = new List<Object>();
		static List<Action> _nextFrame = new List<Action>();
		internal static readonly List<Component> _buildAdded = new List<Component>();
		internal static bool _buildMode;
		static string _pendingScene;
		internal static bool _quit;

		internal static Touch[] _pendingTouches = new Touch[0];
		internal static Touch[] _touches = new Touch[0];
		static readonly HashSet<KeyCode> _pendingKeys = new HashSet<KeyCode>();
		internal static HashSet<KeyCode> _keys = new HashSet<KeyCode>();
		internal static HashSet<KeyCode> _prevKeys = new HashSet<KeyCode>();

		internal static event Action<float> AnimationStep;
		internal static event Action<float> NavigationStep;
		internal static event Action<float> PhysicsStep;

		public static bool IsQuit { get { return _quit; } }

		public static void RegisterScene(string name, Action build) { _scenes[name] = build; }

		public static void Reset()
		{
			foreach (GameObject go in _objects) go._destroyed = true;
			foreach (Component c in _components) c._destroyed = true;
			_objects.Clear();
			_components.Clear();
			_coroutines.Clear();
			_toDestroy.Clear();
			_nextFrame.Clear();
			_buildAdded.Clear();
			_buildMode = false;
			_scenes.Clear();
			_pendingScene = null;
			_quit = false;
			_pendingTouches = new Touch[0];
			_touches = new Touch[0];
			_pendingKeys.Clear();
			_keys.Clear();
			_prevKeys.Clear();
			Time._Reset();
			Random._Reset();
			PlayerPrefs._Drop();
			Resources._Reset();
		}

		public static void LoadFirstScene(string name) { LoadScene(name); }

		public static void Step()
		{
			Time._Advance();

			List<Action> actions = _nextFrame;
			_nextFrame = new List<Action>();
			foreach (Action a in actions) Guard(a);

			_touches = _pendingTouches;
			_prevKeys = _keys;
			_keys = new HashSet<KeyCode>(_pendingKeys);

			for (int pass = 0; pass < 10; pass++)
			{
				bool any = false;
				foreach (Component c in _components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb == null || mb._started || !mb._awoken || !IsLive(mb)) continue;
					mb._started = true;
					any = true;
					Call(mb, Messages.Of(mb).Start);
				}
				if (!any) break;
			}

			RunMessage(m => m.Update);
			StepCoroutines();
			RunHook(AnimationStep);
			RunHook(NavigationStep);
			RunMessage(m => m.LateUpdate);
			// Physics hooks run once per step, after LateUpdate. Unity instead runs its physics
			// step on the fixed timestep, before Update.
			RunHook(PhysicsStep);

			while (_toDestroy.Count > 0)
			{
				Object[] list = _toDestroy.ToArray();
				_toDestroy.Clear();
				foreach (Object o in list) DestroyNow(o);
			}

			if (_pendingScene != null)
			{
				string scene = _pendingScene;
				_pendingScene = null;
				LoadScene(scene);
			}
		}

		public static void RunSeconds(float s)
		{
			int frames = (int)Math.Ceiling(s / FrameTime - 1e-4);
			for (int i = 0; i < frames && !_quit; i++) Step();
		}

		public static void SetTouches(params Touch[] touches) { _pendingTouches = touches ?? new Touch[0]; }

		public static void SetKey(KeyCode key, bool held)
		{
			if (held) _pendingKeys.Add(key); else _pendingKeys.Remove(key);
		}

		public static IEnumerable<T> FindActive<T>() where T : Component
		{
			return FindActive(typeof(T)).Cast<T>();
		}

		public static IEnumerable<Component> FindActive(Type t)
		{
			List<Component> result = new List<Component>();
			foreach (Component c in _components)
				if (t.IsInstanceOfType(c) && IsLive(c)) result.Add(c);
			return result;
		}

		public static string PathOf(Transform t)
		{
			string path = t.name;
			for (Transform p = t.parent; !ReferenceEquals(p, null); p = p.parent) path = p.name + "/" + path;
			return path;
		}

		public static void InvokeNextFrame(Action a) { _nextFrame.Add(a); }

		public static GameObject Prefab(string name)
		{
			GameObject go = new GameObject(name);
			go._isAsset = true;
			Resources._cache[name] = go;
			return go;
		}

		internal static void SendMessage(GameObject go, string method, object arg)
		{
			foreach (Component c in go._components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb._destroyed) continue;
				MethodInfo m = Messages.Find(mb.GetType(), method, arg);
				if (m == null) continue;
				Call(mb, m, m.GetParameters().Length == 1 ? new object[] { arg } : null);
			}
		}

		// prints an exception the way Unity logs one, and the frame goes on
		internal static void LogException(Exception e)
		{
			MethodBase site = e.TargetSite;
			string where = "?";
			if (site != null)
			{
				Type t = site.DeclaringType;
				string method = site.Name;
				if (t != null && t.Name.StartsWith("<") && t.DeclaringType != null)
				{
					method = t.Name.Substring(1, Math.Max(0, t.Name.IndexOf('>') - 1));
					t = t.DeclaringType;
				}
				where = (t != null ? t.Name : "?") + "." + method;
			}
			Console.WriteLine("exception: " + e.GetType().Name + ": " + e.Message + " at " + where);
		}

		// ------------------------------------------------------------ internals

		internal static bool IsLive(Component c)
		{
			if (c._destroyed || c._gameObject == null || !c._gameObject.activeInHierarchy) return false;
			Behaviour b = c as Behaviour;
			return b == null || b.enabled;
		}

		static void Guard(Action a)
		{
			try { a(); }
			catch (Exception e) { LogException(e); }
		}

		static void RunHook(Action<float> hook)
		{
			if (hook == null) return;
			foreach (Delegate d in hook.GetInvocationList())
			{
				Action<float> step = (Action<float>)d;
				Guard(() => step(Time.deltaTime));
			}
		}

		static void RunMessage(Func<Messages, MethodInfo> pick)
		{
			foreach (Component c in _components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || !mb._started || !IsLive(mb)) continue;
				MethodInfo m = pick(Messages.Of(mb));
				if (m != null) Call(mb, m);
			}
		}

		internal static void Call(MonoBehaviour mb, MethodInfo m, object[] args = null)
		{
			if (m == null) return;
			try { m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null); }
			catch (Exception e) { LogException(e); }
		}

		internal static void Register(GameObject go) { _objects.Add(go); }

		internal static void Register(Component c)
		{
			_components.Add(c);
			if (_buildMode) _buildAdded.Add(c);
		}

		// Awake (once) and OnEnable for a component that is now active in hierarchy
		internal static void Activate(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (_buildMode || mb == null || mb._destroyed) return;
			if (!mb._awoken)
			{
				mb._awoken = true;
				Call(mb, Messages.Of(mb).Awake);
			}
			if (mb.enabled && !mb._onEnableCalled && mb.gameObject.activeInHierarchy && !mb._destroyed)
			{
				mb._onEnableCalled = true;
				Call(mb, Messages.Of(mb).OnEnable);
			}
		}

		internal static void Deactivate(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || !mb._onEnableCalled) return;
			mb._onEnableCalled = false;
			Call(mb, Messages.Of(mb).OnDisable);
		}

		internal static void ActivateHierarchy(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (Component c in go._components.ToArray()) Activate(c);
			foreach (Transform child in go._transform._children.ToArray()) ActivateHierarchy(child.gameObject);
		}

		// called when go was active in hierarchy and no longer is
		internal static void DeactivateHierarchy(GameObject go)
		{
			foreach (Component c in go._components.ToArray())
			{
				Deactivate(c);
				StopCoroutines(c as MonoBehaviour);
			}
			foreach (Transform child in go._transform._children.ToArray())
				if (child.gameObject._activeSelf) DeactivateHierarchy(child.gameObject);
		}

		internal static void QueueDestroy(Object o)
		{
			if (!_toDestroy.Contains(o)) _toDestroy.Add(o);
		}

		internal static void DestroyNow(Object o)
		{
			if (ReferenceEquals(o, null) || o._destroyed) return;
			GameObject go = o as GameObject;
			if (go != null)
			{
				if (go.activeInHierarchy) DeactivateHierarchy(go);
				DestroyTree(go);
				Transform parent = go._transform._parent;
				if (!ReferenceEquals(parent, null)) parent._children.Remove(go._transform);
				return;
			}
			Component c = o as Component;
			if (c != null)
			{
				if (c is Transform) return;
				Deactivate(c);
				StopCoroutines(c as MonoBehaviour);
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && mb._awoken) Call(mb, Messages.Of(mb).OnDestroy);
				c._destroyed = true;
				c._gameObject._components.Remove(c);
				_components.Remove(c);
				return;
			}
			o._destroyed = true;
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Transform child in go._transform._children.ToArray()) DestroyTree(child.gameObject);
			foreach (Component c in go._components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && mb._awoken) Call(mb, Messages.Of(mb).OnDestroy);
			}
			foreach (Component c in go._components)
			{
				c._destroyed = true;
				_components.Remove(c);
			}
			go._destroyed = true;
			_objects.Remove(go);
		}

		internal static void RequestScene(string name) { _pendingScene = name; }

		static void LoadScene(string name)
		{
			foreach (GameObject go in _objects.ToArray())
			{
				if (go._destroyed || !ReferenceEquals(go._transform._parent, null)) continue;
				if (go._isAsset) Unlist(go);
				else if (!go._dontDestroyOnLoad) DestroyNow(go);
			}
			_coroutines.RemoveAll(co => co._owner._destroyed);
			Console.WriteLine("scene " + name);

			Action build;
			_buildAdded.Clear();
			_buildMode = true;
			if (_scenes.TryGetValue(name, out build)) Guard(build);
			else Console.WriteLine("warning: no scene stand-in for " + name);
			for (int i = 0; i < _buildAdded.Count; i++) Placeholders.Fill(_buildAdded[i]);
			_buildMode = false;
			List<Component> added = new List<Component>(_buildAdded);
			_buildAdded.Clear();
			foreach (Component c in added)
				if (!c._destroyed && c._gameObject.activeInHierarchy) Activate(c);
		}

		static void Unlist(GameObject go)
		{
			foreach (Transform child in go._transform._children) Unlist(child.gameObject);
			_objects.Remove(go);
			foreach (Component c in go._components) _components.Remove(c);
		}

		// ------------------------------------------------------------ coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine(owner, routine);
			_coroutines.Add(co);
			Advance(co);
			return co;
		}

		static void StopCoroutines(MonoBehaviour mb)
		{
			if (mb == null) return;
			foreach (Coroutine co in _coroutines)
				if (co._owner == (object)mb) co._done = true;
			_coroutines.RemoveAll(co => co._done);
		}

		static void StepCoroutines()
		{
			foreach (Coroutine co in _coroutines.ToArray())
			{
				if (co._done) continue;
				if (co._owner._destroyed || !co._owner.gameObject.activeInHierarchy) { co._done = true; continue; }
				if (Time.frameCount < co._readyFrame || Time.time < co._resumeTime) continue;
				if (co._waitFor != null && !co._waitFor._done) continue;
				co._waitFor = null;
				Advance(co);
			}
			_coroutines.RemoveAll(co => co._done);
		}

		// runs the coroutine up to its next yield
		static void Advance(Coroutine co)
		{
			while (co._stack.Count > 0)
			{
				IEnumerator top = co._stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { LogException(e); co._done = true; return; }
				if (!more) { co._stack.Pop(); continue; }
				object y = top.Current;
				IEnumerator nested = y as IEnumerator;
				if (nested != null) { co._stack.Push(nested); continue; }
				co._readyFrame = Time.frameCount + 1;
				co._resumeTime = 0f;
				WaitForSeconds wait = y as WaitForSeconds;
				if (wait != null) co._resumeTime = Time.time + wait._seconds - 1e-5f;
				co._waitFor = y as Coroutine;
				return;
			}
			co._done = true;
		}
	}

	// message methods found by name on the runtime type, any access, cached per type
	internal sealed class Messages
	{
		public MethodInfo Awake, OnEnable, OnDisable, Start, Update, LateUpdate, OnDestroy;

		static readonly Dictionary<Type, Messages> _cache = new Dictionary<Type, Messages>();
		static readonly Dictionary<string, MethodInfo> _named = new Dictionary<string, MethodInfo>();
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		public static Messages Of(MonoBehaviour mb)
		{
			Type t = mb.GetType();
			Messages m;
			if (_cache.TryGetValue(t, out m)) return m;
			m = new Messages();
			m.Awake = Lookup(t, "Awake");
			m.OnEnable = Lookup(t, "OnEnable");
			m.OnDisable = Lookup(t, "OnDisable");
			m.Start = Lookup(t, "Start");
			m.Update = Lookup(t, "Update");
			m.LateUpdate = Lookup(t, "LateUpdate");
			m.OnDestroy = Lookup(t, "OnDestroy");
			_cache[t] = m;
			return m;
		}

		static MethodInfo Lookup(Type t, string name)
		{
			for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(name, Flags, null, Type.EmptyTypes, null);
				if (m != null) return m;
			}
			return null;
		}

		// a method with one parameter that takes arg, else one without parameters
		public static MethodInfo Find(Type type, string name, object arg)
		{
			string key = type.FullName + "." + name + "/" + (arg == null ? "" : arg.GetType().FullName);
			MethodInfo found;
			if (_named.TryGetValue(key, out found)) return found;
			MethodInfo none = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					if (m.Name != name) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg))) { found = m; break; }
					if (ps.Length == 0 && none == null) none = m;
				}
			}
			found = found ?? none;
			_named[key] = found;
			return found;
		}
	}

	// what a scene would have set: blank objects and assets for null serialized fields
	internal static class Placeholders
	{
		const int MaxDepth = 4;

		public static void Fill(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || mb._destroyed || mb._gameObject._placeholderDepth >= MaxDepth) return;
			foreach (FieldInfo f in Serialization.Fields(mb.GetType(), false))
			{
				if (f.GetCustomAttribute<HideInInspector>() != null) continue;
				Type ft = f.FieldType;
				if (ft.IsArray && IsFillable(ft.GetElementType()))
				{
					Array arr = (Array)f.GetValue(mb);
					if (arr == null) continue;
					for (int i = 0; i < arr.Length; i++)
						if (arr.GetValue(i) == null) arr.SetValue(Make(mb, ft.GetElementType(), f.Name + "[" + i + "]"), i);
				}
				else if (IsFillable(ft) && f.GetValue(mb) == null)
					f.SetValue(mb, Make(mb, ft, f.Name));
			}
		}

		static bool IsFillable(Type t)
		{
			if (!typeof(Object).IsAssignableFrom(t)) return false;
			if (t == typeof(GameObject) || t == typeof(Object)) return true;
			return !t.IsAbstract;
		}

		static Object Make(MonoBehaviour owner, Type t, string name)
		{
			if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
			{
				GameObject go = NewPlaceholder(name, owner._gameObject._placeholderDepth + 1);
				go._transform.SetParent(owner.transform, false);
				if (t == typeof(GameObject)) return go;
				return go.GetComponent(t);
			}
			Object asset = (Object)Activator.CreateInstance(t, true);
			asset.name = name;
			return asset;
		}

		public static GameObject NewPlaceholder(string name, int depth)
		{
			GameObject go = new GameObject(name);
			go._isPlaceholder = true;
			go._placeholderDepth = depth;
			return go;
		}
	}

	// which fields Unity would serialize, and copying them for Instantiate
	internal static class Serialization
	{
		static readonly Dictionary<Type, List<FieldInfo>> _mono = new Dictionary<Type, List<FieldInfo>>();
		static readonly Dictionary<Type, List<FieldInfo>> _engine = new Dictionary<Type, List<FieldInfo>>();

		// MonoBehaviours: public or [SerializeField], not [NonSerialized]; engine components: every field but [NonSerialized]
		public static List<FieldInfo> Fields(Type type, bool engine)
		{
			Dictionary<Type, List<FieldInfo>> cache = engine ? _engine : _mono;
			List<FieldInfo> list;
			if (cache.TryGetValue(type, out list)) return list;
			list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (NotSerialized(f) || f.IsInitOnly) continue;
					if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					list.Add(f);
				}
			}
			cache[type] = list;
			return list;
		}

		static bool NotSerialized(FieldInfo f) { return f.IsDefined(typeof(NonSerializedAttribute), false); }

		static bool IsSerializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
			if (typeof(Delegate).IsAssignableFrom(t)) return false;
			if (t.IsValueType) return t.Namespace == "UnityEngine" || t.IsDefined(typeof(SerializableAttribute), false);
			return t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System") && !t.IsAbstract;
		}

		public static void CopyFields(object from, object to, Dictionary<Object, Object> map, bool engine)
		{
			foreach (FieldInfo f in Fields(from.GetType(), engine))
				if (IsSerializable(f.FieldType)) f.SetValue(to, Copy(f.GetValue(from), map, 0));
		}

		static object Copy(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null) return null;
			Object o = v as Object;
			if (!ReferenceEquals(o, null))
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || depth > 8) return v;
			Array arr = v as Array;
			if (arr != null)
			{
				Array copy = Array.CreateInstance(t.GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++) copy.SetValue(Copy(arr.GetValue(i), map, depth + 1), i);
				return copy;
			}
			IList list = v as IList;
			if (list != null)
			{
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object e in list) copy.Add(Copy(e, map, depth + 1));
				return copy;
			}
			if (t.Namespace == "UnityEngine") return v;
			object clone = t.IsValueType ? v : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				if (!NotSerialized(f)) f.SetValue(clone, Copy(f.GetValue(v), map, depth + 1));
			return clone;
		}
	}

	// ---------------------------------------------------------------- objects

	public class Object
	{
		internal bool _destroyed;
		string _name = "";

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName() { return _name; }
		internal virtual void SetName(string value) { _name = value; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o._destroyed; }

		public static bool operator ==(Object x, Object y)
		{
			bool xn = IsNull(x), yn = IsNull(y);
			if (xn || yn) return xn && yn;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) { return !(x == y); }

		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Clone(original, null, false, Vector3.zero, Quaternion.identity);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Cloner.Clone(original, parent, false, Vector3.zero, Quaternion.identity);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Cloner.Clone(original, null, true, position, rotation);
		}

		public static void Destroy(Object obj)
		{
			if (IsNull(obj)) return;
			Engine.QueueDestroy(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			Component c = target as Component;
			if (c != null) go = c.gameObject;
			if (go == null) return;
			Transform t = go.transform;
			while (!ReferenceEquals(t._parent, null)) t = t._parent;
			t.gameObject._dontDestroyOnLoad = true;
		}
	}

	// Instantiate: clones the hierarchy, remapping references inside it to the clones
	internal static class Cloner
	{
		public static Object Clone(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject go = original as GameObject;
			Component comp = original as Component;
			if (comp != null) go = comp.gameObject;
			if (go == null)
			{
				Object copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
				copy.name = original.name + "(Clone)";
				return copy;
			}

			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			bool build = Engine._buildMode;
			Engine._buildMode = true;   // collect the new components, run no messages yet
			int firstAdded = Engine._buildAdded.Count;
			GameObject root = CloneObject(go, map, pairs);
			root.name = go.name + "(Clone)";
			foreach (KeyValuePair<Component, Component> p in pairs)
			{
				Serialization.CopyFields(p.Key, p.Value, map, !(p.Key is MonoBehaviour));
				Behaviour b = p.Key as Behaviour;
				if (b != null) ((Behaviour)p.Value)._enabled = b._enabled;
			}
			if (!ReferenceEquals(parent, null)) root._transform.SetParent(parent, false);
			if (placed) root._transform.SetPositionAndRotation(position, rotation);
			if (!build)
			{
				Engine._buildAdded.RemoveRange(firstAdded, Engine._buildAdded.Count - firstAdded);
				Engine._buildMode = false;
				Engine.ActivateHierarchy(root);
			}
			return comp != null ? map[comp] : root;
		}

		static GameObject CloneObject(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject dst = new GameObject(src.name);
			dst._activeSelf = src._activeSelf;
			dst._isPlaceholder = src._isPlaceholder;
			dst._placeholderDepth = src._placeholderDepth;
			dst.tag = src.tag;
			dst.layer = src.layer;
			if (src._transform is RectTransform) dst._transform.MakeRect();
			src._transform.CopyLocalTo(dst._transform);
			map[src] = dst;
			map[src._transform] = dst._transform;
			foreach (Component c in src._components)
			{
				if (c is Transform) continue;
				Component copy = dst.AddComponent(c.GetType());
				map[c] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}
			foreach (Transform child in src._transform._children)
			{
				GameObject cc = CloneObject(child.gameObject, map, pairs);
				cc._transform.SetParent(dst._transform, false);
			}
			return dst;
		}
	}

	public sealed class GameObject : Object
	{
		internal Transform _transform;
		internal readonly List<Component> _components = new List<Component>();
		internal bool _activeSelf = true;
		internal bool _isPlaceholder;
		internal int _placeholderDepth;
		internal bool _isAsset;
		internal bool _dontDestroyOnLoad;

		/// <summary>
		/// Any string can be assigned as a tag here, and FindGameObjectsWithTag with an unknown tag
		/// just returns an empty array; Unity throws when a tag that is not defined in the project
		/// is assigned or searched for.
		/// </summary>
		public string tag = "Untagged";
		public int layer;

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			Engine.Register(this);
			_transform = new Transform();
			Attach(_transform);
			foreach (Type t in components) AddComponent(t);
		}

		void Attach(Component c)
		{
			c._gameObject = this;
			_components.Add(c);
			Engine.Register(c);
		}

		public Transform transform { get { return _transform; } }
		public bool activeSelf { get { return _activeSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = _transform; !ReferenceEquals(t, null); t = t._parent)
				{
					GameObject go = t.gameObject;
					if (!go._activeSelf || go._isAsset) return false;
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (_activeSelf == value) return;
			bool was = activeInHierarchy;
			_activeSelf = value;
			if (Engine._buildMode) return;
			bool now = activeInHierarchy;
			if (was && !now) Engine.DeactivateHierarchy(this);
			else if (!was && now) Engine.ActivateHierarchy(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			if (type == typeof(Transform)) return _transform;
			if (type == typeof(RectTransform)) { _transform.MakeRect(); return _transform; }
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			if (!Engine._buildMode && activeInHierarchy) Engine.Activate(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in _components)
				if (type.IsInstanceOfType(c) && !c._destroyed) return c;
			// A placeholder object creates any concrete component that is asked for. On any other
			// object, and always in Unity, a missing component gives null.
			if (_isPlaceholder && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
				return AddPlaceholderComponent(type);
			return null;
		}

		// a placeholder stands for a scene object whose components were never written: it grows what is asked for
		Component AddPlaceholderComponent(Type type)
		{
			if (type == typeof(RectTransform)) { _transform.MakeRect(); return _transform; }
			bool build = Engine._buildMode;
			Engine._buildMode = true;
			Component c = AddComponent(type);
			Engine._buildMode = build;
			if (build) return c;
			Engine._buildAdded.Remove(c);
			Placeholders.Fill(c);
			if (activeInHierarchy) Engine.Activate(c);
			return c;
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T[] all = GetComponentsInChildren<T>(includeInactive);
			if (all.Length > 0) return all[0];
			if (_isPlaceholder) return GetComponent<T>();
			return default(T);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			Collect(this, includeInactive, list);
			return list.ToArray();
		}

		static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
		{
			if (!includeInactive && !go._activeSelf) return;
			foreach (Component c in go._components)
				if (c is T && !c._destroyed) list.Add((T)(object)c);
			foreach (Transform child in go._transform._children) Collect(child.gameObject, includeInactive, list);
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = _transform; !ReferenceEquals(t, null); t = t._parent)
			{
				if (!t.gameObject.activeInHierarchy) continue;
				foreach (Component c in t.gameObject._components)
					if (c is T && !c._destroyed) return (T)(object)c;
			}
			return default(T);
		}

		public static GameObject Find(string name)
		{
			// Only the object's own name is compared. Unity also accepts a path with '/'
			// separators and matches it against the hierarchy.
			foreach (GameObject go in Engine._objects)
				if (!go._destroyed && go.name == name && go.activeInHierarchy) return go;
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in Engine._objects)
				if (!go._destroyed && go.tag == tag && go.activeInHierarchy) list.Add(go);
			return list.ToArray();
		}
	}

	public class Component : Object
	{
		internal GameObject _gameObject;

		public GameObject gameObject { get { return _gameObject; } }
		public Transform transform { get { return _gameObject._transform; } }

		internal override string GetName() { return _gameObject != null ? _gameObject.name : base.GetName(); }
		internal override void SetName(string value) { if (_gameObject != null) _gameObject.name = value; else base.SetName(value); }

		public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(); }
		public T GetComponentInParent<T>() { return _gameObject.GetComponentInParent<T>(); }
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if (Engine._buildMode || _gameObject == null || !_gameObject.activeInHierarchy) return;
				if (value) Engine.Activate(this); else Engine.Deactivate(this);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool _awoken, _onEnableCalled, _started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Engine.StartCoroutine(this, routine);
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float _seconds;
		public WaitForSeconds(float seconds) { _seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour _owner;
		internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		internal bool _done;
		internal int _readyFrame;
		internal float _resumeTime;
		internal Coroutine _waitFor;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			_owner = owner;
			_stack.Push(routine);
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	// ---------------------------------------------------------------- transforms

	public class Transform : Component
	{
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();
		Vector3 _localPosition = Vector3.zero;
		Quaternion _localRotation = Quaternion.identity;
		Vector3 _localScale = Vector3.one;

		internal Transform() { }

		public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
		public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }
		public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }

		public Vector3 localEulerAngles
		{
			get { return _localRotation.eulerAngles; }
			set { _localRotation = Quaternion.Euler(value); }
		}

		public Vector3 position
		{
			get { return ReferenceEquals(_parent, null) ? _localPosition : _parent.TransformPoint(_localPosition); }
			set { _localPosition = ReferenceEquals(_parent, null) ? value : _parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return ReferenceEquals(_parent, null) ? _localRotation : _parent.rotation * _localRotation; }
			set { _localRotation = ReferenceEquals(_parent, null) ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get { return ReferenceEquals(_parent, null) ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); }
		}

		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Transform parent
		{
			get { return _parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform p) { SetParent(p, true); }

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, _parent)) return;
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			bool wasActive = gameObject.activeInHierarchy;
			if (!ReferenceEquals(_parent, null)) _parent._children.Remove(this);
			_parent = p;
			if (!ReferenceEquals(p, null)) p._children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = ReferenceEquals(p, null) ? Vector3.one : p.lossyScale;
				_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			if (Engine._buildMode) return;
			bool isActive = gameObject.activeInHierarchy;
			if (wasActive && !isActive) Engine.DeactivateHierarchy(gameObject);
			else if (!wasActive && isActive) Engine.ActivateHierarchy(gameObject);
		}

		static float Div(float a, float b) { return b == 0f ? a : a / b; }

		public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
		{
			this.position = position;
			this.rotation = rotation;
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 local = _localPosition + _localRotation * Vector3.Scale(_localScale, p);
			return ReferenceEquals(_parent, null) ? local : _parent.TransformPoint(local);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 local = ReferenceEquals(_parent, null) ? p : _parent.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(_localRotation) * (local - _localPosition);
			return new Vector3(Div(v.x, _localScale.x), Div(v.y, _localScale.y), Div(v.z, _localScale.z));
		}

		public void LookAt(Transform target) { LookAt(target.position); }

		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(dir, worldUp);
		}

		internal void CopyLocalTo(Transform t)
		{
			t._localPosition = _localPosition;
			t._localRotation = _localRotation;
			t._localScale = _localScale;
			RectTransform a = this as RectTransform, b = t as RectTransform;
			if (a != null && b != null)
			{
				b.sizeDelta = a.sizeDelta;
				b.pivot = a.pivot;
			}
		}

		// turns this object's Transform into a RectTransform (a UI object)
		internal void MakeRect()
		{
			if (this is RectTransform) return;
			GameObject go = _gameObject;
			RectTransform rt = new RectTransform();
			CopyLocalTo(rt);
			rt._gameObject = go;
			rt._parent = _parent;
			if (!ReferenceEquals(_parent, null)) _parent._children[_parent._children.IndexOf(this)] = rt;
			foreach (Transform c in _children) { c._parent = rt; rt._children.Add(c); }
			_children.Clear();
			go._components[go._components.IndexOf(this)] = rt;
			int i = Engine._components.IndexOf(this);
			if (i >= 0) Engine._components[i] = rt;
			go._transform = rt;
			_destroyed = true;
		}
	}

	// UI coordinates: anchors are taken at the parent's pivot, so the anchored position is the local position
	public sealed class RectTransform : Transform
	{
		public Vector2 sizeDelta = new Vector2(100f, 100f);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);

		internal RectTransform() { }

		public Vector3 anchoredPosition3D
		{
			get { return localPosition; }
			set { localPosition = value; }
		}

		public Rect rect
		{
			get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); }
		}
	}

	// ---------------------------------------------------------------- assets

	public class Texture : Object { }
	public sealed class Sprite : Object { }
	public class Font : Object { }
	public sealed class AudioClip : Object { }

	public class Material : Object
	{
		public Texture mainTexture;
		public Vector2 mainTextureOffset = Vector2.zero;
		public Vector2 mainTextureScale = Vector2.one;

		public Material() { }

		public Material(Material source)
		{
			name = source.name;
			mainTexture = source.mainTexture;
			mainTextureOffset = source.mainTextureOffset;
			mainTextureScale = source.mainTextureScale;
		}
	}

	public sealed class ShaderVariantCollection : Object
	{
		/// <summary>
		/// The count is always 0 and WarmUp does nothing. Unity reports the collection's shaders,
		/// and WarmUp prepares its variants.
		/// </summary>
		public int shaderCount { get { return 0; } }
		public void WarmUp() { }
	}

	public class TextAsset : Object
	{
		readonly string _text;
		public TextAsset() : this("") { }
		public TextAsset(string text) { _text = text; }
		public string text { get { return _text; } }
	}

	public static class Resources
	{
		internal static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();

		internal static void _Reset() { _cache.Clear(); }

		static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		// the non-generic Load's result is cast by the caller, so the first folder names the asset type
		public static Object Load(string path)
		{
			Object o;
			if (_cache.TryGetValue(path, out o)) return o;
			string file = Path.Combine(Root, path + ".txt");
			if (File.Exists(file)) return Load<TextAsset>(path);
			string folder = path.Contains("/") ? path.Substring(0, path.IndexOf('/')) : "";
			switch (folder)
			{
				case "Prefab": case "Prefabs": return Load<GameObject>(path);
				case "Font": case "Fonts": return Load<Font>(path);
				case "Sprite": case "Sprites": return Load<Sprite>(path);
				case "Material": case "Materials": return Load<Material>(path);
				case "Texture": case "Textures": return Load<Texture>(path);
				default: return Load<AudioClip>(path);
			}
		}

		public static T Load<T>(string path) where T : Object
		{
			Object o;
			if (_cache.TryGetValue(path, out o) && o is T) return (T)o;
			string file = Path.Combine(Root, path + ".txt");
			string last = path.Substring(path.LastIndexOf('/') + 1);
			if (typeof(T) == typeof(TextAsset) || (typeof(T) == typeof(Object) && File.Exists(file)))
			{
				if (!File.Exists(file)) return null;
				o = new TextAsset(File.ReadAllText(file)) { name = last };
			}
			else if (typeof(T) == typeof(GameObject) || typeof(T) == typeof(Object))
			{
				GameObject go = Placeholders.NewPlaceholder(last, 0);
				go._isAsset = true;
				o = go;
			}
			else
			{
				o = (Object)Activator.CreateInstance(typeof(T), true);
				o.name = last;
			}
			_cache[path] = o;
			return (T)o;
		}

		public static Object[] LoadAll(string path)
		{
			// Only .txt files under the folder are loaded, all as TextAssets and in ordinal path
			// order. Unity returns every asset type found in the folder.
			string dir = Path.Combine(Root, path);
			if (!Directory.Exists(dir)) return new Object[0];
			List<Object> list = new List<Object>();
			foreach (string f in Directory.GetFiles(dir, "*.txt", SearchOption.AllDirectories).OrderBy(s => s, StringComparer.Ordinal))
			{
				string rel = Path.GetRelativePath(Root, f).Replace('\\', '/');
				list.Add(Load<TextAsset>(rel.Substring(0, rel.Length - 4)));
			}
			return list.ToArray();
		}
	}

	// ---------------------------------------------------------------- statics

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message == null ? "Null" : message.ToString()); }
		public static void LogWarning(object message) { Console.WriteLine("warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("error: " + message); }
	}

	public static class Time
	{
		static float _time, _realtime;
		static int _frameCount;

		public static float timeScale = 1f;
		public static float deltaTime { get { return Engine.FrameTime * timeScale; } }
		public static float unscaledDeltaTime { get { return Engine.FrameTime; } }
		public static float time { get { return _time; } }
		public static float realtimeSinceStartup { get { return _realtime; } }
		public static int frameCount { get { return _frameCount; } }

		internal static void _Advance()
		{
			_frameCount++;
			_time += deltaTime;
			_realtime += Engine.FrameTime;
		}

		internal static void _Reset()
		{
			_time = 0f;
			_realtime = 0f;
			_frameCount = 0;
			timeScale = 1f;
		}
	}

	public static class Random
	{
		/// <summary>
		/// The generator uses the fixed seed 1 and is reseeded on Reset, so every run draws the
		/// same sequence. Unity seeds its generator with a varying value at startup.
		/// </summary>
		static System.Random _rng = new System.Random(1);

		internal static void _Reset() { _rng = new System.Random(1); }

		public static int Range(int min, int max) { return max <= min ? min : _rng.Next(min, max); }
		/// <summary>
		/// NextDouble is always below 1, so max itself is never returned. Unity's float Range can
		/// return max.
		/// </summary>
		public static float Range(float min, float max) { return min + (max - min) * (float)_rng.NextDouble(); }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public float deltaTime { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		public static int touchCount { get { return Engine._touches.Length; } }
		public static Touch GetTouch(int index) { return Engine._touches[index]; }

		/// <summary>
		/// The mouse is never reported here: the position is always zero and every button query
		/// gives false. Unity reports the real pointer.
		/// </summary>
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }

		public static bool GetKeyUp(KeyCode key) { return !Engine._keys.Contains(key) && Engine._prevKeys.Contains(key); }
	}

	public enum KeyCode
	{
		/// <summary>
		/// Escape has the value 0 here, while Unity's KeyCode.Escape is 27. Integer casts or stored
		/// key codes therefore differ.
		/// </summary>
		Escape
	}

	public sealed class Screen
	{
		/// <summary>
		/// The size is fixed at 1280 by 720 whatever the host. Unity reports the real screen or
		/// window size.
		/// </summary>
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
		/// <summary>
		/// The value is only stored and changes no device setting.
		/// </summary>
		public static int sleepTimeout { get; set; }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
	}

	public static class Application
	{
		static string DataDir
		{
			get
			{
				// The data directory comes from GAME_DATA_DIR, or else a "save" folder under the
				// working directory, and Dir creates it on every access. Unity's
				// persistentDataPath and temporaryCachePath are fixed per platform and product.
				string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				return Path.GetFullPath(string.IsNullOrEmpty(dir) ? "save" : dir);
			}
		}

		internal static string Dir(string sub)
		{
			string dir = sub == null ? DataDir : Path.Combine(DataDir, sub);
			Directory.CreateDirectory(dir);
			return dir;
		}

		public static string persistentDataPath { get { return Dir("persistent"); } }
		public static string temporaryCachePath { get { return Dir("cache"); } }

		public static void Quit()
		{
			// Quit only prints and sets the flag that ends RunSeconds early. Step still runs if
			// called again, unlike Unity, where the player stops.
			Console.WriteLine("quit");
			Engine._quit = true;
		}

		/// <summary>
		/// The address is only printed and nothing is opened.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("open url: " + url); }
	}

	public static class SystemInfo
	{
		/// <summary>
		/// Both strings are fixed. deviceUniqueIdentifier is the host machine's name rather than
		/// Unity's per-device identifier.
		/// </summary>
		public static string deviceModel { get { return "stand-in"; } }
		public static string operatingSystem { get { return "stand-in"; } }
		public static string deviceUniqueIdentifier { get { return Environment.MachineName; } }
	}

	// Unity's value (the language table stores these codes)
	public enum SystemLanguage
	{
		Korean = 23
	}

	// key<TAB>type<TAB>value per line in <GAME_DATA_DIR>/PlayerPrefs.txt, written on every Set
	public static class PlayerPrefs
	{
		static Dictionary<string, KeyValuePair<string, string>> _prefs;

		internal static void _Drop() { _prefs = null; }

		static string FilePath { get { return Path.Combine(Application.Dir(null), "PlayerPrefs.txt"); } }

		static Dictionary<string, KeyValuePair<string, string>> Prefs
		{
			get
			{
				if (_prefs != null) return _prefs;
				_prefs = new Dictionary<string, KeyValuePair<string, string>>();
				if (File.Exists(FilePath))
					foreach (string line in File.ReadAllLines(FilePath))
					{
						string[] p = line.Split('\t');
						if (p.Length == 3) _prefs[p[0]] = new KeyValuePair<string, string>(p[1], p[2]);
					}
				return _prefs;
			}
		}

		static void Set(string key, string type, string value)
		{
			Prefs[key] = new KeyValuePair<string, string>(type, value);
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, KeyValuePair<string, string>> e in _prefs)
				sb.Append(e.Key).Append('\t').Append(e.Value.Key).Append('\t').Append(e.Value.Value).Append('\n');
			File.WriteAllText(FilePath, sb.ToString());
		}

		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }

		public static int GetInt(string key, int defaultValue = 0)
		{
			KeyValuePair<string, string> v;
			return Prefs.TryGetValue(key, out v) && v.Key == "int" ? int.Parse(v.Value, CultureInfo.InvariantCulture) : defaultValue;
		}

		public static void SetInt(string key, int value) { Set(key, "int", value.ToString(CultureInfo.InvariantCulture)); }
	}

	public sealed class WWW
	{
		public static string EscapeURL(string s) { return System.Net.WebUtility.UrlEncode(s); }
	}

	// ---------------------------------------------------------------- maths

	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;
		public const float Infinity = float.PositiveInfinity;

		public static float Abs(float f) { return Math.Abs(f); }
		public static int Max(int a, int b) { return a > b ? a : b; }
		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
		public static float Clamp(float v, float min, float max) { return v < min ? min : v > max ? max : v; }
		public static float Clamp01(float v) { return Clamp(v, 0f, 1f); }
	}

	public struct Vector2
	{
		public float x, y;

		public Vector2(float x, float y) { this.x = x; this.y = y; }

		public static Vector2 zero { get { return new Vector2(0f, 0f); } }
		public static Vector2 one { get { return new Vector2(1f, 1f); } }
		public static Vector2 up { get { return new Vector2(0f, 1f); } }

		public float sqrMagnitude { get { return x * x + y * y; } }
		public float magnitude { get { return (float)Math.Sqrt(sqrMagnitude); } }

		public static float Dot(Vector2 a, Vector2 b) { return a.x * b.x + a.y * b.y; }
		public static float Distance(Vector2 a, Vector2 b) { return (a - b).magnitude; }
		public static Vector2 Lerp(Vector2 a, Vector2 b, float t) { t = Mathf.Clamp01(t); return a + (b - a) * t; }
		public static float Angle(Vector2 from, Vector2 to)
		{
			float d = (float)Math.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
			if (d < 1e-15f) return 0f;
			return (float)Math.Acos(Mathf.Clamp(Dot(from, to) / d, -1f, 1f)) * Mathf.Rad2Deg;
		}

		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
		public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }
		public static bool operator ==(Vector2 a, Vector2 b) { return (a - b).sqrMagnitude < 9.99999944E-11f; }
		public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
		public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }

		public override bool Equals(object o) { return o is Vector2 && this == (Vector2)o; }
		public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2); }
		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
		}
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public Vector3(float x, float y) { this.x = x; this.y = y; z = 0f; }

		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
		public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
		public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }
		public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }

		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude { get { return (float)Math.Sqrt(sqrMagnitude); } }
		public Vector3 normalized
		{
			get { float m = magnitude; return m > 1e-5f ? this / m : zero; }
		}

		public void Normalize() { this = normalized; }

		public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
		public static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}
		public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }
		public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
		public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).sqrMagnitude < 9.99999944E-11f; }
		public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

		public override bool Equals(object o) { return o is Vector3 && this == (Vector3)o; }
		public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }
		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
		}
	}

	public struct Quaternion
	{
		public float x, y, z, w;

		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			Vector3 u = new Vector3(q.x, q.y, q.z);
			Vector3 t = Vector3.Cross(u, v) * 2f;
			return v + t * q.w + Vector3.Cross(u, t);
		}

		public static bool operator ==(Quaternion a, Quaternion b) { return Dot(a, b) > 1f - 1e-6f; }
		public static bool operator !=(Quaternion a, Quaternion b) { return !(a == b); }

		public static float Dot(Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }

		public static Quaternion Inverse(Quaternion q)
		{
			float n = Dot(q, q);
			if (n < 1e-12f) return identity;
			return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
		}

		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			axis = axis.normalized;
			float h = angle * Mathf.Deg2Rad * 0.5f;
			float s = (float)Math.Sin(h);
			return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(h));
		}

		// Unity's order: z, then x, then y
		public static Quaternion Euler(float x, float y, float z)
		{
			return AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
		}

		public static Quaternion Euler(Vector3 e) { return Euler(e.x, e.y, e.z); }

		public Vector3 eulerAngles
		{
			get
			{
				Quaternion q = Normalize(this);
				// rotation matrix entries; rotation = Ry * Rx * Rz
				double m12 = 2.0 * (q.y * q.z - q.x * q.w);
				double m10 = 2.0 * (q.x * q.y + q.z * q.w), m11 = 1.0 - 2.0 * (q.x * q.x + q.z * q.z);
				double cx = Math.Sqrt(m10 * m10 + m11 * m11);
				double ex = Math.Atan2(-m12, cx), ey, ez;
				if (cx > 1e-6)
				{
					ey = Math.Atan2(2.0 * (q.x * q.z + q.y * q.w), 1.0 - 2.0 * (q.x * q.x + q.y * q.y));
					ez = Math.Atan2(m10, m11);
				}
				else
				{
					ey = Math.Atan2(-2.0 * (q.x * q.z - q.y * q.w), 1.0 - 2.0 * (q.y * q.y + q.z * q.z));
					ez = 0.0;
				}
				return new Vector3(Wrap((float)(ex * 180.0 / Math.PI)), Wrap((float)(ey * 180.0 / Math.PI)), Wrap((float)(ez * 180.0 / Math.PI)));
			}
			set { this = Euler(value); }
		}

		static float Wrap(float a)
		{
			a %= 360f;
			if (a < 0f) a += 360f;
			return a >= 359.9999f ? 0f : a;
		}

		static Quaternion Normalize(Quaternion q)
		{
			float n = (float)Math.Sqrt(Dot(q, q));
			return n < 1e-12f ? identity : new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
		}

		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
		{
			Vector3 f = forward.normalized;
			if (f.sqrMagnitude < 1e-10f) return identity;
			Vector3 r = Vector3.Cross(upwards, f).normalized;
			if (r.sqrMagnitude < 1e-10f) r = Vector3.Cross(Math.Abs(f.y) < 0.9f ? Vector3.up : Vector3.right, f).normalized;
			Vector3 u = Vector3.Cross(f, r);
			// rotation matrix with columns r, u, f
			float m00 = r.x, m01 = u.x, m02 = f.x;
			float m10 = r.y, m11 = u.y, m12 = f.y;
			float m20 = r.z, m21 = u.z, m22 = f.z;
			float trace = m00 + m11 + m22;
			Quaternion q;
			if (trace > 0f)
			{
				float s = (float)Math.Sqrt(trace + 1f) * 2f;
				q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
			}
			else if (m00 > m11 && m00 > m22)
			{
				float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
				q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
			}
			else if (m11 > m22)
			{
				float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
				q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
			}
			else
			{
				float s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
				q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
			}
			return Normalize(q);
		}

		public override bool Equals(object o) { return o is Quaternion && this == (Quaternion)o; }
		public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1); }
		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);
		}
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

		public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
		public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
		public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
		public static Color green { get { return new Color(0f, 1f, 0f, 1f); } }
		public static Color blue { get { return new Color(0f, 0f, 1f, 1f); } }
		public static Color yellow { get { return new Color(1f, 0.921568632f, 0.0156862754f, 1f); } }
		public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }

		public static bool operator ==(Color x, Color y) { return x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a; }
		public static bool operator !=(Color x, Color y) { return !(x == y); }

		public override bool Equals(object o) { return o is Color && this == (Color)o; }
		public override int GetHashCode() { return r.GetHashCode() ^ (g.GetHashCode() << 2) ^ (b.GetHashCode() >> 2) ^ (a.GetHashCode() >> 1); }
		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
		}
	}

	public struct Rect
	{
		/// <summary>
		/// Only width and height are kept, and the x and y given to the constructor are dropped. As
		/// a result, the offset RectTransform.rect builds from its pivot is lost here, while
		/// Unity's Rect keeps its position.
		/// </summary>
		float _width, _height;

		public Rect(float x, float y, float width, float height) { _width = width; _height = height; }

		public float width { get { return _width; } set { _width = value; } }
		public float height { get { return _height; } set { _height = value; } }
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		// happens at the end of the current frame
		public static void LoadScene(string sceneName) { Engine.RequestScene(sceneName); }
	}
}

namespace UnityEngine.Audio
{
	internal static class AudioNamespace { }
}

namespace UnityEngine.iOS
{
	internal static class IOSNamespace { }
}
