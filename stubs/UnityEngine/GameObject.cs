// Stand-in for the Unity engine's GameObject, Component, Behaviour, MonoBehaviour and
// ScriptableObject: components, activation with the engine's Awake/OnEnable/OnDisable calls,
// messages by method name, coroutines run by the frame loop in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> m_components = new List<Component>();
		[NonSerialized] internal Transform m_transform;
		[NonSerialized] internal bool m_active_self = true;
		[NonSerialized] internal string m_tag = "Untagged";
		[NonSerialized] internal int m_layer;
		[NonSerialized] internal bool m_is_asset;

		public GameObject(string name) : this(name, true) { }

		internal GameObject(string name, bool add_to_scene)
		{
			this.name = name;
			m_transform = new Transform();
			AttachComponent(m_transform);
			if (add_to_scene) Engine.AddToScene(this);
		}

		internal void AttachComponent(Component c)
		{
			c.m_game_object = this;
			m_components.Add(c);
		}

		internal void ReplaceTransform(Transform t)
		{
			int i = m_components.IndexOf(m_transform);
			t.m_local_position = m_transform.m_local_position;
			t.m_local_rotation = m_transform.m_local_rotation;
			t.m_local_scale = m_transform.m_local_scale;
			t.m_parent = m_transform.m_parent;
			t.m_children.AddRange(m_transform.m_children);
			foreach (Transform c in t.m_children) c.m_parent = t;
			if (t.m_parent != null) t.m_parent.m_children[t.m_parent.m_children.IndexOf(m_transform)] = t;
			m_components[i] = t;
			t.m_game_object = this;
			m_transform = t;
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return m_active_self; } }
		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_transform; t != null; t = t.m_parent)
					if (!t.gameObject.m_active_self) return false;
				return true;
			}
		}
		/// <summary>
		/// Any string is stored here; Unity throws when setting a tag that is not defined in the
		/// tag manager.
		/// </summary>
		public string tag { get { return m_tag; } set { m_tag = value; } }
		/// <summary>
		/// Any int is stored here; Unity accepts only layers 0 to 31 and logs an error otherwise.
		/// </summary>
		public int layer { get { return m_layer; } set { m_layer = value; } }

		// Whether this object's root is in the running scene (not a prefab or asset) and active.
		internal bool IsRunning
		{
			get
			{
				Transform root = m_transform.root;
				return !root.gameObject.m_is_asset && !m_destroyed && activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (m_active_self == value) return;
			bool was_running = IsRunning;
			m_active_self = value;
			bool running = IsRunning;
			if (!was_running && running) Engine.Activate(this);
			else if (was_running && !running) Engine.Deactivate(this);
		}

		public Component AddComponent(Type type)
		{
			if (type == typeof(RectTransform))
			{
				if (!(m_transform is RectTransform)) ReplaceTransform(new RectTransform());
				return m_transform;
			}
			if (typeof(Transform).IsAssignableFrom(type))
				throw new InvalidOperationException("A GameObject has one Transform");
			foreach (RequireComponent req in type.GetCustomAttributes<RequireComponent>(true))
				foreach (Type r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (r != null && GetComponent(r) == null) AddComponent(r);
			Component c = (Component)CreateUninitialised(type);
			AttachComponent(c);
			if (IsRunning) Engine.ComponentAdded(c);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
				if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public T[] GetComponents<T>()
		{
			var r = new List<T>();
			foreach (Component c in m_components)
				if (!c.m_destroyed && c is T) r.Add((T)(object)c);
			return r.ToArray();
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return null;
			Component c = GetComponent(type);
			if (c != null) return c;
			foreach (Transform child in m_transform.m_children)
			{
				c = child.gameObject.GetComponentInChildren(type, includeInactive);
				if (c != null) return c;
			}
			return null;
		}

		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T), false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var r = new List<T>();
			CollectInChildren(r, includeInactive);
			return r.ToArray();
		}

		void CollectInChildren<T>(List<T> r, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return;
			r.AddRange(GetComponents<T>());
			foreach (Transform child in m_transform.m_children)
				child.gameObject.CollectInChildren(r, includeInactive);
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = m_transform; t != null; t = t.m_parent)
			{
				if (!t.gameObject.activeInHierarchy) continue;
				Component c = t.gameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			// Every MonoBehaviour is tried even on an inactive object, while Unity sends no
			// message to an inactive object.
			foreach (Component c in m_components.ToArray())
			{
				if (!(c is MonoBehaviour) || c.m_destroyed) continue;
				if (Engine.CallMessage(c, methodName, value)) received = true;
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string path = name.TrimStart('/');
				foreach (GameObject root in Engine.Roots())
				{
					if (!root.activeInHierarchy) continue;
					int slash = path.IndexOf('/');
					if (root.name != path.Substring(0, slash)) continue;
					Transform t = root.transform.Find(path.Substring(slash + 1));
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			foreach (GameObject go in Engine.SceneObjects())
				if (go.name == name && go.activeInHierarchy) return go;
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			var r = new List<GameObject>();
			foreach (GameObject go in Engine.SceneObjects())
				if (go.m_tag == tag && go.activeInHierarchy) r.Add(go);
			return r.ToArray();
		}

		internal override void DestroyNow()
		{
			if (m_destroyed) return;
			if (IsRunning) Engine.Deactivate(this);
			foreach (Transform child in m_transform.m_children.ToArray())
				child.gameObject.DestroyNow();
			foreach (Component c in m_components.ToArray())
			{
				Engine.Destroyed(c);
				c.m_destroyed = true;
			}
			if (m_transform.m_parent != null) m_transform.m_parent.m_children.Remove(m_transform);
			Engine.RemoveFromScene(this);
			m_destroyed = true;
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject m_game_object;

		public GameObject gameObject { get { return m_game_object; } }
		public Transform transform { get { return m_game_object?.m_transform; } }

		public bool CompareTag(string tag) { return gameObject.tag == tag; }
		public override string name { get { return m_game_object != null ? m_game_object.name : base.name; } set { if (m_game_object != null) m_game_object.name = value; else base.name = value; } }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
		public void SendMessage(string methodName, SendMessageOptions options) { gameObject.SendMessage(methodName, options); }

		internal override void DestroyNow()
		{
			if (m_destroyed) return;
			if (this is Transform) { gameObject.DestroyNow(); return; }
			if (gameObject != null && gameObject.IsRunning) Engine.ComponentStopping(this);
			Engine.Destroyed(this);
			gameObject?.m_components.Remove(this);
			m_destroyed = true;
		}
	}

	public class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (gameObject != null && gameObject.IsRunning) Engine.EnabledChanged(this);
			}
		}

		public bool isActiveAndEnabled { get { return m_Enabled && gameObject != null && gameObject.IsRunning; } }
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Engine.FindMethod(GetType(), methodName);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null);
			return Engine.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(Coroutine routine) { Engine.StopCoroutine(this, routine); }
		public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutine(this, routine); }
		public void StopCoroutine(string methodName) { Engine.StopCoroutine(this, methodName); }
	}

	public class ScriptableObject : Object
	{
		[NonSerialized] bool m_awoken;

		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)CreateUninitialised(type);
			so.Wake();
			return so;
		}

		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

		internal void Wake()
		{
			if (m_awoken) return;
			m_awoken = true;
			Engine.CallMessage(this, "Awake", null);
			Engine.CallMessage(this, "OnEnable", null);
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal string m_method;
		internal object m_wait;
		internal float m_resume_time;
		internal bool m_done;
		internal Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		internal void Complete() { isDone = true; }
	}
}
