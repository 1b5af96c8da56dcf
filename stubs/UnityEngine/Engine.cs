// Stand-in for the Unity engine's player loop. This class is the stand-in's own harness, not an
// engine API: the start program and the tests call Frame() to run one frame (Start, FixedUpdate
// steps with the 2D physics, Update, coroutines, LateUpdate, the render's messages,
// end-of-frame coroutines, destruction) and Reset() to begin a fresh world. It also holds the scene's objects and calls the
// scripts' messages (Awake, OnEnable, ...) by name as the engine does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		static readonly List<GameObject> s_roots = new List<GameObject>();
		static readonly HashSet<Component> s_awoken = new HashSet<Component>();
		static readonly HashSet<Component> s_started = new HashSet<Component>();
		static readonly List<Component> s_pending_start = new List<Component>();
		static readonly List<KeyValuePair<Object, float>> s_destroy_queue = new List<KeyValuePair<Object, float>>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		static float s_fixed_accumulator;

		/// <summary>Exceptions thrown by scripts during messages; logged and counted as the engine does.</summary>
		public static int exceptionCount;
		public static Exception lastException;

		/// <summary>The length of one frame, in unscaled seconds.</summary>
		public static float frameTime = 1f / 60f;

		/// <summary>Set by Application.Quit.</summary>
		public static bool quitRequested;

		/// <summary>Called once per frame before the scripts, to hand on input for this frame.</summary>
		public static event Action beforeFrame;

		// ---- the world ----

		public static void Reset()
		{
			foreach (GameObject go in s_roots.ToArray())
				if (go) go.DestroyNow();
			s_roots.Clear();
			s_awoken.Clear();
			s_started.Clear();
			s_pending_start.Clear();
			s_destroy_queue.Clear();
			s_coroutines.Clear();
			s_fixed_accumulator = 0f;
			exceptionCount = 0;
			lastException = null;
			quitRequested = false;
			beforeFrame = null;
			Time.ResetClock();
			Input.ResetState();
			SceneManagement.SceneManager.ResetScenes();
			Physics2D.ResetWorld();
			EventSystems.EventSystem.pointerOverUI = false;
		}

		/// <summary>A prefab: an object outside the scene that is never run and is copied by Instantiate.</summary>
		public static GameObject CreatePrefab(string name)
		{
			var go = new GameObject(name, false);
			go.m_is_asset = true;
			return go;
		}

		internal static void AddToScene(GameObject go) { AddToScene(go, true); }

		internal static void AddToScene(GameObject go, bool activate)
		{
			if (go.m_is_asset || go.transform.m_parent != null) return;
			if (!s_roots.Contains(go)) s_roots.Add(go);
			if (activate && go.IsRunning) Activate(go);
		}

		internal static void RemoveFromScene(GameObject go) { s_roots.Remove(go); }

		internal static IEnumerable<GameObject> Roots() { return s_roots.ToArray(); }

		/// <summary>Every object of the scene, in hierarchy order.</summary>
		public static List<GameObject> SceneObjects()
		{
			var list = new List<GameObject>();
			foreach (GameObject root in s_roots)
				Collect(root.transform, list);
			return list;
		}

		static void Collect(Transform t, List<GameObject> list)
		{
			if (t.gameObject.m_destroyed) return;
			list.Add(t.gameObject);
			foreach (Transform c in t.m_children) Collect(c, list);
		}

		// ---- activation ----

		static List<Component> ComponentsBelow(GameObject go, bool active_only)
		{
			var list = new List<Component>();
			var objs = new List<GameObject>();
			Collect(go.transform, objs);
			foreach (GameObject o in objs)
				if (!active_only || o.activeInHierarchy)
					list.AddRange(o.m_components);
			return list;
		}

		// The object has begun to run: Awake then OnEnable for each of its components, the children's too.
		internal static void Activate(GameObject go)
		{
			foreach (Component c in ComponentsBelow(go, true))
				if (!c.m_destroyed && c.gameObject.IsRunning) ComponentAdded(c);
		}

		internal static void Deactivate(GameObject go)
		{
			foreach (Component c in ComponentsBelow(go, false))
			{
				if (c.m_destroyed) continue;
				Behaviour b = c as Behaviour;
				if (b != null && b.enabled && s_awoken.Contains(c))
					Disable(b);
				if (c is MonoBehaviour) StopAllCoroutines((MonoBehaviour)c);
			}
		}

		internal static void ComponentAdded(Component c)
		{
			if (!s_awoken.Contains(c))
			{
				s_awoken.Add(c);
				CallMessage(c, "Awake", null);
			}
			Behaviour b = c as Behaviour;
			if (b != null && b.enabled && !c.m_destroyed && c.gameObject.IsRunning)
				Enable(b);
		}

		static void Enable(Behaviour b)
		{
			if (!s_started.Contains(b) && !s_pending_start.Contains(b)) s_pending_start.Add(b);
			CallMessage(b, "OnEnable", null);
		}

		static void Disable(Behaviour b)
		{
			CallMessage(b, "OnDisable", null);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (b.enabled) ComponentAdded(b);
			else if (s_awoken.Contains(b)) CallMessage(b, "OnDisable", null);
		}

		internal static void ComponentStopping(Component c)
		{
			Behaviour b = c as Behaviour;
			if (b != null && b.enabled && s_awoken.Contains(c)) Disable(b);
		}

		internal static void Destroyed(Component c)
		{
			if (s_awoken.Remove(c)) CallMessage(c, "OnDestroy", null);
			s_started.Remove(c);
			s_pending_start.Remove(c);
			if (c is MonoBehaviour) StopAllCoroutines((MonoBehaviour)c);
		}

		internal static void QueueDestroy(Object obj, float when) { s_destroy_queue.Add(new KeyValuePair<Object, float>(obj, when)); }

		// ---- messages ----

		internal static MethodInfo FindMethod(Type type, string name)
		{
			Dictionary<string, MethodInfo> cache;
			if (!s_methods.TryGetValue(type, out cache)) s_methods[type] = cache = new Dictionary<string, MethodInfo>();
			MethodInfo found;
			if (cache.TryGetValue(name, out found)) return found;
			for (Type t = type; t != null && found == null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod) { found = m; break; }
			cache[name] = found;
			return found;
		}

		/// <summary>Calls a method by name, as the engine sends its messages; returns whether there was one.</summary>
		public static bool CallMessage(object target, string name, object arg)
		{
			MethodInfo m = FindMethod(target.GetType(), name);
			if (m == null) return false;
			ParameterInfo[] ps = m.GetParameters();
			object result;
			if (!Run(() => m.Invoke(target, ps.Length == 1 ? new[] { arg } : null), out result)) return true;
			if (result is IEnumerator && target is MonoBehaviour)
				StartCoroutine((MonoBehaviour)target, (IEnumerator)result, null);
			return true;
		}

		static bool Run(Func<object> f, out object result)
		{
			try { result = f(); return true; }
			catch (Exception e)
			{
				while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
				exceptionCount++;
				lastException = e;
				string[] trace = (e.StackTrace ?? "").Split('\n');
				Console.Error.WriteLine(e.GetType().Name + ": " + e.Message + "\n" + string.Join("\n", trace, 0, Math.Min(3, trace.Length)));
				result = null;
				return false;
			}
		}

		// The render, which draws nothing: the cameras' scripts get OnPreCull and OnPreRender, the
		// renderers' scripts OnWillRenderObject, then every script OnGUI.
		static void Render()
		{
			Broadcast("OnPreCull", go => go.GetComponent<Camera>() != null && go.GetComponent<Camera>().enabled);
			Broadcast("OnPreRender", go => go.GetComponent<Camera>() != null && go.GetComponent<Camera>().enabled);
			Broadcast("OnWillRenderObject", go => go.GetComponent<Renderer>() != null && go.GetComponent<Renderer>().enabled);
			GUI.labels.Clear();
			Broadcast("OnGUI");
		}

		static void Broadcast(string message, Func<GameObject, bool> filter = null)
		{
			foreach (GameObject go in SceneObjects())
			{
				if (!go.IsRunning || (filter != null && !filter(go))) continue;
				foreach (Component c in go.m_components.ToArray())
				{
					Behaviour b = c as Behaviour;
					if (b == null || !b.enabled || c.m_destroyed || !go.IsRunning || !s_started.Contains(c)) continue;
					CallMessage(c, message, null);
				}
			}
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			if (routine == null) return null;
			if (!owner.gameObject.IsRunning)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { m_owner = owner, m_routine = routine, m_method = method };
			co.m_stack.Push(routine);
			Step(co);
			if (!co.m_done) s_coroutines.Add(co);
			return co;
		}

		// Advances a coroutine to its next yield; what it yields says when it goes on.
		static void Step(Coroutine co)
		{
			co.m_wait = null;
			while (co.m_stack.Count > 0)
			{
				IEnumerator top = co.m_stack.Peek();
				object moved;
				if (!Run(() => top.MoveNext(), out moved) || !(bool)moved)
				{
					co.m_stack.Pop();
					if (moved == null) { co.m_stack.Clear(); break; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator) { co.m_stack.Push((IEnumerator)y); continue; }
				co.m_wait = y;
				if (y is WaitForSeconds) co.m_resume_time = Time.time + ((WaitForSeconds)y).m_seconds;
				return;
			}
			co.m_done = true;
		}

		static bool Ready(Coroutine co, string phase)
		{
			object w = co.m_wait;
			if (w is WaitForEndOfFrame) return phase == "end";
			if (phase != "update") return false;
			if (w is WaitForSeconds) return Time.time >= co.m_resume_time;
			if (w is Coroutine) return ((Coroutine)w).m_done;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			return true;
		}

		static void RunCoroutines(string phase)
		{
			foreach (Coroutine co in s_coroutines.ToArray())
			{
				if (co.m_done || !Ready(co, phase)) continue;
				if (!co.m_owner || !co.m_owner.gameObject.IsRunning) { co.m_done = true; continue; }
				Step(co);
			}
			s_coroutines.RemoveAll(c => c.m_done);
		}

		internal static void StopCoroutine(MonoBehaviour owner, object which)
		{
			foreach (Coroutine co in s_coroutines)
				if (co.m_owner == owner && (co == which || co.m_routine == which || (which is string && co.m_method == (string)which)))
					co.m_done = true;
		}

		internal static void StopAllCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine co in s_coroutines)
				if (ReferenceEquals(co.m_owner, owner)) co.m_done = true;
		}

		// ---- the frame ----

		/// <summary>Runs frames one after another.</summary>
		public static void Frames(int count)
		{
			for (int i = 0; i < count && !quitRequested; ++i) Frame();
		}

		/// <summary>Runs one frame of the player loop.</summary>
		public static void Frame()
		{
			Time.BeginFrame(frameTime);
			Input.BeginFrame();
			beforeFrame?.Invoke();
			SceneManagement.SceneManager.RunPendingLoads();

			RunStarts();

			s_fixed_accumulator += Time.deltaTime;
			int steps = 0;
			while (s_fixed_accumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f && steps < 8)
			{
				s_fixed_accumulator -= Time.fixedDeltaTime;
				steps++;
				Time.BeginFixedStep();
				Broadcast("FixedUpdate");
				Physics2D.Step(Time.fixedDeltaTime);
				Time.EndFixedStep();
			}

			RunStarts();
			Broadcast("Update");
			RunCoroutines("update");
			Broadcast("LateUpdate");
			Render();
			RunCoroutines("end");
			DestroyQueued();
			Time.EndFrame();
		}

		/// <summary>Runs the Start of the components enabled since the last frame, as the engine does
		/// before its input is handled.</summary>
		public static void RunStarts()
		{
			while (s_pending_start.Count > 0)
			{
				Component[] pending = s_pending_start.ToArray();
				s_pending_start.Clear();
				foreach (Component c in pending)
				{
					Behaviour b = c as Behaviour;
					if (c.m_destroyed || s_started.Contains(c) || (b != null && !b.isActiveAndEnabled)) continue;
					s_started.Add(c);
					CallMessage(c, "Start", null);
				}
			}
		}

		static void DestroyQueued()
		{
			foreach (var pair in s_destroy_queue.ToArray())
			{
				if (pair.Value > Time.time) continue;
				s_destroy_queue.Remove(pair);
				if (pair.Key) pair.Key.DestroyNow();
			}
		}
	}
}
