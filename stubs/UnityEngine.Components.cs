// Stand-in for UnityEngine's scene components beside the core: Camera, Light, AudioSource, ParticleSystem, Renderer,
// LineRenderer, Gizmos, Rigidbody, Collider/BoxCollider/SphereCollider, Collision, Physics, RaycastHit, LayerMask,
// Animator (+ a small state graph), AnimatorStateInfo, ScriptableObject, StateMachineBehaviour, RectTransformUtility.
// Plain state, except the rules kept for physics, raycasts and the animator graph. Runtime state is
// [NonSerialized] so that Instantiate does not copy it.
//
// ---- Animator state graph (for scene stand-ins; with no states the Animator only keeps its parameters) ----
//   void AddState(string name, float length, params StateMachineBehaviour[] behaviours)
//        length = the state's duration in seconds (stateInfo.length); the first state added is the default one.
//        Each Animator runs its own copies of the behaviours (as Unity does), so a graph may be shared by clones.
//   void SetDefaultState(string name)
//   void AddTransition(string from, string to, params string[] conditions)
//        from "Any" = any state (never into the state that is already current). Every condition must hold:
//          "bDraw"   bool is true, or trigger is set (a trigger named by a transition that fires is consumed)
//          "!bDraw"  bool is false (and trigger not set)
//          "exit"    end of the state: normalizedTime >= 1
//          "fX>0.5", "fX<0.5", "fX==2", "fX!=2"   float parameter compared with a number
//        Checked in the order added, Any-state transitions first; at most one fires per frame, with no blend.
//   void AddEvent(string state, float normalizedTime, string method)
//        animation event: Engine.SendMessage(animator's GameObject, method) when the state's time passes it
//        (normalizedTime 0 fires on entering the state).
// Per frame (Engine.AnimationStep, after coroutines) an enabled Animator on an active object: on its first frame
// enters the default state (OnStateEnter); later frames advance normalizedTime by deltaTime * speed / length, fire the
// events passed, then either take the first transition that holds (OnStateExit of the old state, then OnStateEnter of
// the new one at time 0) or call OnStateUpdate. A disabled Animator keeps its state; when its GameObject was inactive
// it starts again from the default state (parameters kept).
//
// ---- Colliders and physics (for scene stand-ins) ----
//   BoxCollider: center (local), size (local, default 1,1,1); SphereCollider: center, radius (default 0.5).
//   Collider: enabled, isTrigger; its world box has rotation and lossyScale applied, then is axis-aligned; a collider
//   belongs to the nearest Rigidbody on its object or its parents.
//   Rigidbody: velocity, angularVelocity, mass (1), drag (0), angularDrag (0.05), useGravity (true), isKinematic,
//   freezeRotation, AddForce(force), AddExplosionForce(force, center, radius[, upwards]).
//   Per frame (Engine.PhysicsStep, after LateUpdate): each non-kinematic Rigidbody takes its forces, gravity and drag
//   and moves by its velocity; then every pair of enabled colliders on active objects, at least one with a Rigidbody
//   and not both on the same one, whose boxes/spheres overlap and did not overlap the frame before sends
//   OnTriggerEnter(other collider) when either is a trigger, else OnCollisionEnter(Collision) when a non-kinematic
//   Rigidbody takes part; each side's GameObject (and its Rigidbody's GameObject when that differs) gets the message.
//   Physics.Raycast tests the enabled colliders of active objects on the mask's layers (not those the ray starts in).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	// ---------------------------------------------------------------- camera, light, audio

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
	}

	public enum LightShadows
	{
		None,
		Hard
	}

	public sealed class Light : Behaviour
	{
		public LightShadows shadows = LightShadows.None;
		public Color color = Color.white;
	}

	// Play plays nothing: a looping source counts as playing until Stop or Pause; a one-shot clip is blank, so it
	// has ended at once.
	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public float volume = 1f;
		public float pitch = 1f;

		[NonSerialized] bool _playing;
		[NonSerialized] bool _paused;

		public bool isPlaying { get { return _playing && !_paused && loop && clip != null; } }

		public void Play()
		{
			_playing = true;
			_paused = false;
		}

		public void Stop()
		{
			_playing = false;
			_paused = false;
		}

		public void Pause()
		{
			_paused = true;
		}

		public void UnPause()
		{
			_paused = false;
		}
	}

	// ---------------------------------------------------------------- particles, renderers, gizmos

	public sealed class ParticleSystem : Component
	{
		float _startLifetimeMultiplier = 1f;
		bool _sizeOverLifetimeEnabled;

		[NonSerialized] float _time;

		// module handles: their setters reach the particle system, as in Unity
		public struct MainModule
		{
			readonly ParticleSystem _ps;

			internal MainModule(ParticleSystem ps) { _ps = ps; }

			public float startLifetimeMultiplier
			{
				get { return _ps._startLifetimeMultiplier; }
				set { _ps._startLifetimeMultiplier = value; }
			}
		}

		public struct SizeOverLifetimeModule
		{
			readonly ParticleSystem _ps;

			internal SizeOverLifetimeModule(ParticleSystem ps) { _ps = ps; }

			public bool enabled
			{
				get { return _ps._sizeOverLifetimeEnabled; }
				set { _ps._sizeOverLifetimeEnabled = value; }
			}
		}

		public MainModule main { get { return new MainModule(this); } }

		public SizeOverLifetimeModule sizeOverLifetime { get { return new SizeOverLifetimeModule(this); } }

		public float time { get { return _time; } set { _time = value; } }

		// nothing is simulated: playing, pausing and clearing change nothing that is read
		public void Play()
		{
		}

		public void Pause()
		{
		}

		public void Clear(bool withChildren = true)
		{
		}
	}

	public class Renderer : Component
	{
		public Material[] sharedMaterials = new Material[0];

		[NonSerialized] bool _ownMaterial;

		// as in Unity: the first read gives this renderer its own copy of the shared material
		public Material material
		{
			get
			{
				if (!_ownMaterial)
				{
					Material shared = sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
					Material own = shared != null ? new Material(shared) : new Material();
					own.name = (shared != null ? shared.name : "Default-Material") + " (Instance)";
					if (sharedMaterials.Length == 0)
						sharedMaterials = new Material[1];
					sharedMaterials[0] = own;
					_ownMaterial = true;
				}
				return sharedMaterials[0];
			}
		}
	}

	public sealed class LineRenderer : Renderer
	{
		public Vector3[] positions = new Vector3[] { Vector3.zero, Vector3.forward };

		public int positionCount
		{
			get { return positions.Length; }
			set { Array.Resize(ref positions, Math.Max(0, value)); }
		}

		public void SetPosition(int index, Vector3 position)
		{
			positions[index] = position;
		}
	}

	// editor drawing: nothing is drawn
	public static class Gizmos
	{
		public static Color color { get; set; }

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}

		public static void DrawSphere(Vector3 center, float radius)
		{
		}

		public static void DrawWireSphere(Vector3 center, float radius)
		{
		}
	}

	// ---------------------------------------------------------------- physics

	public struct Bounds
	{
		public Vector3 center;
		public Vector3 extents;

		public Bounds(Vector3 center, Vector3 size)
		{
			this.center = center;
			extents = size * 0.5f;
		}

		public Vector3 min { get { return center - extents; } }

		public Vector3 max { get { return center + extents; } }

		public bool Intersects(Bounds b)
		{
			Vector3 lo = min, hi = max, blo = b.min, bhi = b.max;
			return lo.x <= bhi.x && hi.x >= blo.x && lo.y <= bhi.y && hi.y >= blo.y && lo.z <= bhi.z && hi.z >= blo.z;
		}
	}

	public sealed class Rigidbody : Component
	{
		public float mass = 1f;
		public float drag = 0f;
		public float angularDrag = 0.05f;
		public bool useGravity = true;
		public bool isKinematic;
		public bool freezeRotation;

		[NonSerialized] Vector3 _velocity;
		[NonSerialized] Vector3 _angularVelocity;
		[NonSerialized] Vector3 _force;     // acceleration from AddForce, taken at the next physics step

		static Rigidbody()
		{
			Physics.EnsureHooked();
		}

		public Vector3 velocity { get { return _velocity; } set { _velocity = value; } }

		public Vector3 angularVelocity { get { return _angularVelocity; } set { _angularVelocity = value; } }

		// a force (ForceMode.Force): a kinematic body takes none
		public void AddForce(Vector3 force)
		{
			if (isKinematic)
				return;
			_force = _force + force * (1f / mass);
		}

		// Unity's rule: away from the centre (lowered by upwardsModifier), fading linearly to nothing at the radius
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f)
		{
			Vector3 pos = transform.position;
			float dist = (pos - explosionPosition).magnitude;
			if (explosionRadius > 0f && dist > explosionRadius)
				return;
			Vector3 from = explosionPosition - new Vector3(0f, upwardsModifier, 0f);
			Vector3 dir = pos - from;
			dir = dir.sqrMagnitude > 0f ? dir.normalized : Vector3.up;
			float falloff = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
			AddForce(dir * (explosionForce * falloff));
		}

		internal void Integrate(float dt)
		{
			if (isKinematic)
			{
				_force = Vector3.zero;
				return;
			}
			if (useGravity)
				_velocity = _velocity + Physics.gravity * dt;
			_velocity = _velocity + _force * dt;
			_force = Vector3.zero;
			if (drag > 0f)
				_velocity = _velocity * (1f / (1f + drag * dt));
			transform.position = transform.position + _velocity * dt;
		}
	}

	public abstract class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		static Collider()
		{
			Physics.EnsureHooked();
		}

		// the nearest Rigidbody on the object or its parents
		internal Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

		internal abstract Bounds WorldBounds();

		// world-space box of a local box (center, half size): rotation and scale applied, then made axis-aligned
		internal Bounds LocalBoxToWorld(Vector3 localCenter, Vector3 halfSize)
		{
			Transform t = transform;
			Vector3 scale = t.lossyScale;
			Quaternion rot = t.rotation;
			Vector3 h = new Vector3(Math.Abs(halfSize.x * scale.x), Math.Abs(halfSize.y * scale.y), Math.Abs(halfSize.z * scale.z));
			Vector3 ax = rot * Vector3.right, ay = rot * Vector3.up, az = rot * Vector3.forward;
			Vector3 ext = new Vector3(
				Math.Abs(ax.x) * h.x + Math.Abs(ay.x) * h.y + Math.Abs(az.x) * h.z,
				Math.Abs(ax.y) * h.x + Math.Abs(ay.y) * h.y + Math.Abs(az.y) * h.z,
				Math.Abs(ax.z) * h.x + Math.Abs(ay.z) * h.y + Math.Abs(az.z) * h.z);
			Bounds b = new Bounds();
			b.center = t.position + rot * Vector3.Scale(localCenter, scale);
			b.extents = ext;
			return b;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		internal override Bounds WorldBounds()
		{
			return LocalBoxToWorld(center, size * 0.5f);
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;

		internal Vector3 WorldCenter { get { return transform.position + transform.rotation * Vector3.Scale(center, transform.lossyScale); } }

		internal float WorldRadius
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
			}
		}

		internal override Bounds WorldBounds()
		{
			float r = WorldRadius;
			return new Bounds(WorldCenter, new Vector3(r, r, r) * 2f);
		}
	}

	// what OnCollisionEnter receives: the other side of the contact
	public class Collision
	{
		internal Collider _collider;

		public GameObject gameObject { get { return _collider.gameObject; } }
	}

	// src does not read the hit
	public struct RaycastHit
	{
	}

	public struct LayerMask
	{
		// Unity's built-in layers; any other name gets the next free user layer (8, 9, ...) on first ask
		static readonly Dictionary<string, int> _layers = new Dictionary<string, int>
		{
			{ "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
		};
		static int _nextLayer = 8;

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
				return -1;
			int layer;
			if (_layers.TryGetValue(layerName, out layer))
				return layer;
			if (_nextLayer > 31)
				return -1;
			_layers[layerName] = _nextLayer;
			return _nextLayer++;
		}
	}

	public static class Physics
	{
		const int DefaultRaycastLayers = ~(1 << 2);

		internal static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		// overlaps of the previous step, by collider pair
		static HashSet<Pair> _overlaps = new HashSet<Pair>();

		static Physics()
		{
			Engine.PhysicsStep += Step;
		}

		// touching Physics runs its static constructor, which registers the step
		internal static void EnsureHooked()
		{
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = new RaycastHit();
			if (direction.sqrMagnitude <= 0f)
				return false;
			Vector3 dir = direction.normalized;
			bool hit = false;
			float best = maxDistance;
			foreach (Collider c in Engine.FindActive<Collider>())
			{
				if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0)
					continue;
				float t;
				if (!RayHits(c, origin, dir, out t) || t > best)
					continue;
				best = t;
				hit = true;
			}
			return hit;
		}

		static bool RayHits(Collider c, Vector3 o, Vector3 d, out float t)
		{
			t = 0f;
			SphereCollider sphere = c as SphereCollider;
			if (sphere != null)
			{
				Vector3 center = sphere.WorldCenter;
				float r = sphere.WorldRadius;
				Vector3 oc = o - center;
				float c2 = oc.sqrMagnitude - r * r;
				if (c2 <= 0f)
					return false;   // starts inside
				float b = Vector3.Dot(oc, d);
				float disc = b * b - c2;
				if (b > 0f || disc < 0f)
					return false;
				t = -b - (float)Math.Sqrt(disc);
				return true;
			}
			Bounds box = c.WorldBounds();
			Vector3 lo = box.min, hi = box.max;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			int axis = -1;
			float[] oa = { o.x, o.y, o.z }, da = { d.x, d.y, d.z }, la = { lo.x, lo.y, lo.z }, ha = { hi.x, hi.y, hi.z };
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(da[i]) < 1e-8f)
				{
					if (oa[i] < la[i] || oa[i] > ha[i])
						return false;
					continue;
				}
				float t1 = (la[i] - oa[i]) / da[i], t2 = (ha[i] - oa[i]) / da[i];
				if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
				if (t1 > tmin) { tmin = t1; axis = i; }
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax)
					return false;
			}
			if (tmin < 0f || axis < 0)
				return false;   // starts inside, or behind
			t = tmin;
			return true;
		}

		static bool Overlap(Collider a, Collider b)
		{
			SphereCollider sa = a as SphereCollider, sb = b as SphereCollider;
			if (sa != null && sb != null)
			{
				float r = sa.WorldRadius + sb.WorldRadius;
				return (sa.WorldCenter - sb.WorldCenter).sqrMagnitude <= r * r;
			}
			if (sa != null || sb != null)
			{
				SphereCollider s = sa ?? sb;
				Bounds box = (sa != null ? b : a).WorldBounds();
				Vector3 p = s.WorldCenter, lo = box.min, hi = box.max;
				Vector3 q = new Vector3(Math.Max(lo.x, Math.Min(p.x, hi.x)), Math.Max(lo.y, Math.Min(p.y, hi.y)), Math.Max(lo.z, Math.Min(p.z, hi.z)));
				float r = s.WorldRadius;
				return (p - q).sqrMagnitude <= r * r;
			}
			return a.WorldBounds().Intersects(b.WorldBounds());
		}

		static void Step(float dt)
		{
			foreach (Rigidbody rb in Engine.FindActive<Rigidbody>())
				rb.Integrate(dt);

			List<Collider> colliders = new List<Collider>();
			List<Rigidbody> bodies = new List<Rigidbody>();
			foreach (Collider c in Engine.FindActive<Collider>())
			{
				if (!c.enabled)
					continue;
				colliders.Add(c);
				bodies.Add(c.attachedRigidbody);
			}

			HashSet<Pair> now = new HashSet<Pair>();
			List<int[]> entered = new List<int[]>();
			for (int i = 0; i < colliders.Count; i++)
			{
				for (int j = i + 1; j < colliders.Count; j++)
				{
					Rigidbody ra = bodies[i], rb = bodies[j];
					if (ra == null && rb == null)
						continue;
					if (ra != null && ReferenceEquals(ra, rb))
						continue;
					if (!Overlap(colliders[i], colliders[j]))
						continue;
					Pair p = new Pair(colliders[i], colliders[j]);
					now.Add(p);
					if (!_overlaps.Contains(p))
						entered.Add(new int[] { i, j });
				}
			}
			_overlaps = now;

			foreach (int[] e in entered)
			{
				Collider a = colliders[e[0]], b = colliders[e[1]];
				Rigidbody ra = bodies[e[0]], rb = bodies[e[1]];
				if (a.isTrigger || b.isTrigger)
				{
					Send(a, ra, "OnTriggerEnter", b);
					Send(b, rb, "OnTriggerEnter", a);
				}
				else if ((ra != null && !ra.isKinematic) || (rb != null && !rb.isKinematic))
				{
					Send(a, ra, "OnCollisionEnter", new Collision { _collider = b });
					Send(b, rb, "OnCollisionEnter", new Collision { _collider = a });
				}
			}
		}

		static void Send(Collider self, Rigidbody body, string message, object arg)
		{
			if (self == null)
				return;
			GameObject go = self.gameObject;
			Engine.SendMessage(go, message, arg);
			if (body != null && !ReferenceEquals(body.gameObject, go))
				Engine.SendMessage(body.gameObject, message, arg);
		}

		struct Pair : IEquatable<Pair>
		{
			readonly Collider _a, _b;

			public Pair(Collider a, Collider b) { _a = a; _b = b; }

			public bool Equals(Pair o) { return ReferenceEquals(_a, o._a) && ReferenceEquals(_b, o._b); }

			public override bool Equals(object o) { return o is Pair && Equals((Pair)o); }

			public override int GetHashCode() { return RuntimeHelpers.GetHashCode(_a) * 31 + RuntimeHelpers.GetHashCode(_b); }
		}
	}

	// ---------------------------------------------------------------- animation

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		internal static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = "";
			return so;
		}
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}

		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}

		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}
	}

	public struct AnimatorStateInfo
	{
		internal float _length;
		internal float _speed;

		public float length { get { return _length; } }

		public float speed { get { return _speed; } }
	}

	public class Animator : Behaviour
	{
		// the controller: shared by Instantiate copies (its type lives in UnityEngine, so it is not deep-copied)
		[Serializable]
		internal sealed class Graph
		{
			public readonly List<State> states = new List<State>();
			public readonly List<Transition> transitions = new List<Transition>();
			public State defaultState;

			public State Find(string name)
			{
				foreach (State s in states)
					if (s.name == name)
						return s;
				throw new ArgumentException("Animator has no state " + name);
			}
		}

		[Serializable]
		internal sealed class State
		{
			public string name;
			public float length;
			public StateMachineBehaviour[] behaviours;
			public readonly List<KeyValuePair<float, string>> events = new List<KeyValuePair<float, string>>();
		}

		[Serializable]
		internal sealed class Transition
		{
			public State from;      // null = Any state
			public State to;
			public string[] conditions;
		}

		const float Epsilon = 1e-4f;   // frame steps summed in floats may fall just short of a state's end

		public float speed = 1f;

		Graph _graph;

		[NonSerialized] Dictionary<string, bool> _bools;
		[NonSerialized] HashSet<string> _triggers;
		[NonSerialized] Dictionary<string, float> _floats;
		[NonSerialized] State _current;
		[NonSerialized] float _time;
		[NonSerialized] bool _running;
		[NonSerialized] Dictionary<State, StateMachineBehaviour[]> _behaviours;

		// every Animator that has been active, so that one whose object went inactive starts again
		static readonly List<Animator> _seen = new List<Animator>();
		static readonly HashSet<Animator> _seenSet = new HashSet<Animator>(new RefComparer());

		static Animator()
		{
			Engine.AnimationStep += StepAll;
		}

		// ---- parameters

		Dictionary<string, bool> Bools { get { return _bools ?? (_bools = new Dictionary<string, bool>()); } }
		HashSet<string> Triggers { get { return _triggers ?? (_triggers = new HashSet<string>()); } }
		Dictionary<string, float> Floats { get { return _floats ?? (_floats = new Dictionary<string, float>()); } }

		public void SetBool(string name, bool value) { Bools[name] = value; }

		public bool GetBool(string name)
		{
			bool v;
			return Bools.TryGetValue(name, out v) && v;
		}

		public void SetTrigger(string name) { Triggers.Add(name); }

		public void ResetTrigger(string name) { Triggers.Remove(name); }

		public void SetFloat(string name, float value) { Floats[name] = value; }

		internal float GetFloat(string name)
		{
			float v;
			return Floats.TryGetValue(name, out v) ? v : 0f;
		}

		// ---- graph builder (scene stand-ins)

		Graph TheGraph { get { return _graph ?? (_graph = new Graph()); } }

		public void AddState(string name, float length, params StateMachineBehaviour[] behaviours)
		{
			State s = new State { name = name, length = length, behaviours = behaviours ?? new StateMachineBehaviour[0] };
			TheGraph.states.Add(s);
			if (TheGraph.defaultState == null)
				TheGraph.defaultState = s;
		}

		public void SetDefaultState(string name) { TheGraph.defaultState = TheGraph.Find(name); }

		public void AddTransition(string from, string to, params string[] conditions)
		{
			TheGraph.transitions.Add(new Transition
			{
				from = from == "Any" ? null : TheGraph.Find(from),
				to = TheGraph.Find(to),
				conditions = conditions ?? new string[0]
			});
		}

		public void AddEvent(string state, float normalizedTime, string method)
		{
			TheGraph.Find(state).events.Add(new KeyValuePair<float, string>(normalizedTime, method));
		}

		// ---- stepping

		static void StepAll(float dt)
		{
			foreach (Animator a in Engine.FindActive<Animator>())
			{
				if (_seenSet.Add(a))
					_seen.Add(a);
			}
			foreach (Animator a in _seen.ToArray())
			{
				if (a == null)
				{
					_seen.Remove(a);
					_seenSet.Remove(a);
					continue;
				}
				if (!a.gameObject.activeInHierarchy)
				{
					a._running = false;     // reactivated: starts again from the default state
					continue;
				}
				if (a.enabled && a._graph != null && a._graph.defaultState != null)
					a.Tick(dt);
			}
		}

		void Tick(float dt)
		{
			if (!_running)
			{
				_running = true;
				Enter(_graph.defaultState);
				return;
			}
			State state = _current;
			float before = _time;
			if (state.length > 0f)
				_time += dt * speed / state.length;
			else
				_time = Math.Max(_time, 1f);
			FireEvents(state, before, _time);
			if (!ReferenceEquals(_current, state) || !_running)
				return;

			Transition t = FindTransition();
			if (t != null)
			{
				Consume(t);
				CallBehaviours(state, 2);
				Enter(t.to);
				return;
			}
			CallBehaviours(state, 1);
		}

		void Enter(State s)
		{
			_current = s;
			_time = 0f;
			foreach (KeyValuePair<float, string> e in s.events)
				if (e.Key <= 0f)
					Engine.SendMessage(gameObject, e.Value, null);
			CallBehaviours(s, 0);
		}

		void FireEvents(State s, float before, float after)
		{
			foreach (KeyValuePair<float, string> e in s.events)
			{
				if (before + Epsilon < e.Key && e.Key <= after + Epsilon)
					Engine.SendMessage(gameObject, e.Value, null);
			}
		}

		Transition FindTransition()
		{
			foreach (Transition t in _graph.transitions)
				if (t.from == null && !ReferenceEquals(t.to, _current) && Holds(t))
					return t;
			foreach (Transition t in _graph.transitions)
				if (ReferenceEquals(t.from, _current) && Holds(t))
					return t;
			return null;
		}

		bool Holds(Transition t)
		{
			foreach (string c in t.conditions)
				if (!Holds(c))
					return false;
			return true;
		}

		bool Holds(string c)
		{
			if (c == "exit")
				return _time >= 1f - Epsilon;
			if (c.StartsWith("!"))
				return !IsSet(c.Substring(1));
			string[] ops = { "==", "!=", ">", "<" };
			foreach (string op in ops)
			{
				int at = c.IndexOf(op, StringComparison.Ordinal);
				if (at <= 0)
					continue;
				string name = c.Substring(0, at).Trim();
				float rhs = float.Parse(c.Substring(at + op.Length).Trim(), CultureInfo.InvariantCulture);
				float lhs = GetFloat(name);
				switch (op)
				{
					case "==": return lhs == rhs;
					case "!=": return lhs != rhs;
					case ">": return lhs > rhs;
					default: return lhs < rhs;
				}
			}
			return IsSet(c);
		}

		bool IsSet(string name)
		{
			return Triggers.Contains(name) || GetBool(name);
		}

		void Consume(Transition t)
		{
			foreach (string c in t.conditions)
				Triggers.Remove(c);
		}

		AnimatorStateInfo Info(State s)
		{
			AnimatorStateInfo info = new AnimatorStateInfo();
			if (s != null)
			{
				info._length = s.length;
				info._speed = 1f;
			}
			return info;
		}

		// 0 enter, 1 update, 2 exit; each Animator has its own copies of a state's behaviours
		void CallBehaviours(State s, int which)
		{
			if (_behaviours == null)
				_behaviours = new Dictionary<State, StateMachineBehaviour[]>();
			StateMachineBehaviour[] list;
			if (!_behaviours.TryGetValue(s, out list))
			{
				list = new StateMachineBehaviour[s.behaviours.Length];
				for (int i = 0; i < list.Length; i++)
					list[i] = Copy(s.behaviours[i]);
				_behaviours[s] = list;
			}
			foreach (StateMachineBehaviour b in list)
			{
				AnimatorStateInfo info = Info(s);
				try
				{
					if (which == 0)
						b.OnStateEnter(this, info, 0);
					else if (which == 1)
						b.OnStateUpdate(this, info, 0);
					else
						b.OnStateExit(this, info, 0);
				}
				catch (Exception e)
				{
					Engine.LogException(e);
				}
			}
		}

		// a fresh instance with the template's serialized (public or [SerializeField]) fields
		static StateMachineBehaviour Copy(StateMachineBehaviour template)
		{
			Type type = template.GetType();
			StateMachineBehaviour copy = (StateMachineBehaviour)ScriptableObject.CreateInstance(type);
			for (Type t = type; t != typeof(StateMachineBehaviour); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly)
						continue;
					if (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
						f.SetValue(copy, f.GetValue(template));
				}
			}
			return copy;
		}

		sealed class RefComparer : IEqualityComparer<Animator>
		{
			public bool Equals(Animator x, Animator y) { return ReferenceEquals(x, y); }

			public int GetHashCode(Animator a) { return RuntimeHelpers.GetHashCode(a); }
		}
	}

	// ---------------------------------------------------------------- UI helper

	public static class RectTransformUtility
	{
		// the rect centred by its pivot at rt.position, size sizeDelta * lossyScale (rotation ignored); UI positions are screen pixels
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			Vector3 pos = rect.position;
			Vector3 scale = rect.lossyScale;
			float w = rect.sizeDelta.x * scale.x, h = rect.sizeDelta.y * scale.y;
			float left = pos.x - rect.pivot.x * w, bottom = pos.y - rect.pivot.y * h;
			return screenPoint.x >= left && screenPoint.x <= left + w && screenPoint.y >= bottom && screenPoint.y <= bottom + h;
		}
	}
}
