// Stand-in for the Unity engine's UnityEngine.Object: names, destruction (a destroyed object equals
// null and tests false), Instantiate (a deep copy of serialized fields, references inside the copy
// pointed at their copies) and the scene searches.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int s_next_id = 1;
		[NonSerialized] internal bool m_destroyed;
		[NonSerialized] readonly int m_instance_id = s_next_id++;
		[NonSerialized] string m_name = "";

		public virtual string name { get { return m_name; } set { m_name = value ?? ""; } }

		public int GetInstanceID() { return m_instance_id; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		static bool IsAlive(Object o) { return !ReferenceEquals(o, null) && !o.m_destroyed; }

		public static implicit operator bool(Object o) { return IsAlive(o); }

		public static bool operator ==(Object a, Object b)
		{
			bool la = IsAlive(a), lb = IsAlive(b);
			if (!la || !lb) return la == lb;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public override bool Equals(object other)
		{
			if (other == null) return !IsAlive(this);
			return ReferenceEquals(this, other);
		}

		public override int GetHashCode() { return m_instance_id; }

		// ---- destruction ----

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (!IsAlive(obj)) return;
			Engine.QueueDestroy(obj, Time.time + t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (!IsAlive(obj)) return;
			obj.DestroyNow();
		}

		internal virtual void DestroyNow() { m_destroyed = true; }

		// ---- searches ----

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static Object[] FindObjectsOfType(Type type)
		{
			var result = new List<Object>();
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type == typeof(GameObject)) { result.Add(go); continue; }
				foreach (Component c in go.m_components)
					if (type.IsInstanceOfType(c) && !c.m_destroyed)
						result.Add(c);
			}
			return result.ToArray();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			Object[] all = FindObjectsOfType(typeof(T));
			T[] r = new T[all.Length];
			for (int i = 0; i < all.Length; ++i) r[i] = (T)all[i];
			return r;
		}

		// ---- instantiation ----

		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Clone(original, parent, instantiateInWorldSpace); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false); }

		static Object Clone(Object original, Transform parent, bool world_space)
		{
			if (!IsAlive(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source_go = original as GameObject ?? (original as Component)?.gameObject;
			if (source_go == null)
			{
				var plain_map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
				Object copy = (Object)CreateUninitialised(original.GetType());
				CopyFields(original, copy, plain_map);
				copy.name = original.name + "(Clone)";
				return copy;
			}

			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject clone = CloneHierarchy(source_go, map);
			foreach (var pair in new List<KeyValuePair<object, object>>(map))
				if (pair.Key is Component)
					CopyFields(pair.Key, pair.Value, map);
			clone.name = source_go.name + "(Clone)";

			Transform t = clone.transform;
			if (parent != null)
			{
				t.SetParent(parent, world_space);
			}
			if (parent != null && world_space)
			{
				t.position = source_go.transform.position;
				t.rotation = source_go.transform.rotation;
			}

			Engine.AddToScene(clone);
			if (original is Component)
				return (Object)map[original];
			return clone;
		}

		static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(source.name, false);
			map[source] = go;
			go.m_active_self = source.m_active_self;
			go.m_tag = source.m_tag;
			go.m_layer = source.m_layer;
			foreach (Component c in source.m_components)
			{
				if (c.m_destroyed) continue;
				Component nc;
				if (c is Transform)
				{
					if (c is RectTransform && !(go.m_transform is RectTransform))
						go.ReplaceTransform(new RectTransform());
					nc = go.m_transform;
				}
				else
				{
					nc = (Component)CreateUninitialised(c.GetType());
					go.AttachComponent(nc);
				}
				map[c] = nc;
			}
			foreach (Transform child in source.transform.m_children)
			{
				GameObject child_clone = CloneHierarchy(child.gameObject, map);
				child_clone.transform.m_parent = go.transform;
				go.transform.m_children.Add(child_clone.transform);
			}
			return go;
		}

		internal static object CreateUninitialised(Type type)
		{
			return Activator.CreateInstance(type, true);
		}

		static readonly Dictionary<Type, List<FieldInfo>> s_fields = new Dictionary<Type, List<FieldInfo>>();

		// The serialized fields: public ones and [SerializeField] ones of the game's types; every field
		// of the stand-in's own types but those marked [NonSerialized].
		internal static List<FieldInfo> SerializedFields(Type type)
		{
			List<FieldInfo> list;
			if (s_fields.TryGetValue(type, out list)) return list;
			list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				bool engine_type = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) continue;
					if (typeof(Delegate).IsAssignableFrom(f.FieldType) && !engine_type) continue;
					if (!engine_type && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					if (!engine_type && !IsSerializableType(f.FieldType)) continue;
					list.Add(f);
				}
			}
			s_fields[type] = list;
			return list;
		}

		static bool IsSerializableType(Type t)
		{
			// Arrays and lists nest here without limit, so a List of Lists or a jagged array is
			// copied. Unity's serializer skips nested collections, and there the clone's field
			// keeps its default.
			if (t.IsArray) return IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.Assembly == typeof(Object).Assembly) return true;
			return t.IsSerializable && !t.IsGenericType;
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in SerializedFields(src.GetType()))
				f.SetValue(dst, CopyValue(f.GetValue(src), map));
			if (dst is Object && src is Object)
				((Object)dst).m_name = ((Object)src).m_name;
		}

		static object CopyValue(object value, Dictionary<object, object> map)
		{
			if (value == null) return null;
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || value is string || value is Type) return value;
			object mapped;
			if (value is Object)
				return map.TryGetValue(value, out mapped) ? mapped : value;
			if (value is Delegate) return value;
			// A plain serializable object that two fields reach is shared by both fields in the
			// copy, and a null one stays null. Unity's serializer writes such objects inline, so
			// each field gets its own copy, and a null field of a serializable class comes back as
			// a new instance.
			if (map.TryGetValue(value, out mapped)) return mapped;
			if (t.IsArray)
			{
				Array a = (Array)value;
				Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
				map[value] = copy;
				for (int i = 0; i < a.Length; ++i) copy.SetValue(CopyValue(a.GetValue(i), map), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l = (IList)value;
				IList copy = (IList)Activator.CreateInstance(t);
				map[value] = copy;
				foreach (object o in l) copy.Add(CopyValue(o, map));
				return copy;
			}
			if (t.IsValueType)
			{
				if (t.Assembly == typeof(Object).Assembly || t.IsPrimitive) return value;
				object boxed = value;
				foreach (FieldInfo f in SerializedFields(t))
					f.SetValue(boxed, CopyValue(f.GetValue(value), map));
				return boxed;
			}
			if (!t.IsSerializable && t.Assembly != typeof(Object).Assembly) return value;
			if (typeof(IDictionary).IsAssignableFrom(t)) return value;
			object obj = CreateUninitialised(t);
			map[value] = obj;
			foreach (FieldInfo f in SerializedFields(t))
				f.SetValue(obj, CopyValue(f.GetValue(value), map));
			return obj;
		}
	}
}
