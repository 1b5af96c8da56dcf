// Stand-in for the Unity engine's Transform and RectTransform: the hierarchy, local and world
// position, rotation and scale, and Find by name or path. RectTransform keeps its layout values
// and works out its rect from them; nothing is laid out on a screen.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform m_parent;
		[NonSerialized] internal readonly List<Transform> m_children = new List<Transform>();
		internal Vector3 m_local_position = Vector3.zero;
		internal Quaternion m_local_rotation = Quaternion.identity;
		internal Vector3 m_local_scale = Vector3.one;

		public Vector3 localPosition { get { return m_local_position; } set { m_local_position = value; } }
		public Quaternion localRotation { get { return m_local_rotation; } set { m_local_rotation = value; } }
		public Vector3 localScale { get { return m_local_scale; } set { m_local_scale = value; } }

		public Vector3 position
		{
			get { return m_parent != null ? m_parent.TransformPoint(m_local_position) : m_local_position; }
			set { m_local_position = m_parent != null ? m_parent.InverseTransformPoint(value) : value; }
		}

		public Quaternion rotation
		{
			get { return m_parent != null ? m_parent.rotation * m_local_rotation : m_local_rotation; }
			set { m_local_rotation = m_parent != null ? Quaternion.Inverse(m_parent.rotation) * value : value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return m_local_rotation.eulerAngles; } set { m_local_rotation = Quaternion.Euler(value); } }

		public Vector3 lossyScale
		{
			get
			{
				Vector3 s = m_local_scale;
				for (Transform p = m_parent; p != null; p = p.m_parent)
					s = Mul(s, p.m_local_scale);
				return s;
			}
		}

		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value, Vector3.up); } }

		static Vector3 Mul(Vector3 v, Vector3 s) { return new Vector3(v.x * s.x, v.y * s.y, v.z * s.z); }
		static Vector3 Divide(Vector3 v, Vector3 s) { return new Vector3(s.x != 0f ? v.x / s.x : 0f, s.y != 0f ? v.y / s.y : 0f, s.z != 0f ? v.z / s.z : 0f); }

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 local = m_local_position + m_local_rotation * Mul(m_local_scale, p);
			return m_parent != null ? m_parent.TransformPoint(local) : local;
		}


		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 local = m_parent != null ? m_parent.InverseTransformPoint(p) : p;
			return Divide(Quaternion.Inverse(m_local_rotation) * (local - m_local_position), m_local_scale);
		}


		// ---- hierarchy ----

		public Transform parent { get { return m_parent; } set { SetParent(value, true); } }

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.m_parent != null) t = t.m_parent;
				return t;
			}
		}

		public int childCount { get { return m_children.Count; } }

		public Transform GetChild(int index) { return m_children[index]; }

		public void SetParent(Transform p) { SetParent(p, true); }

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == m_parent) return;
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			bool was_running = gameObject.IsRunning;
			GameObject old_root = root.gameObject;
			if (m_parent != null) m_parent.m_children.Remove(this);
			else Engine.RemoveFromScene(gameObject);
			m_parent = p;
			if (p != null) p.m_children.Add(this);
			else Engine.AddToScene(gameObject, false);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = p != null ? p.lossyScale : Vector3.one;
				m_local_scale = new Vector3(ps.x != 0 ? scale.x / ps.x : scale.x, ps.y != 0 ? scale.y / ps.y : scale.y, ps.z != 0 ? scale.z / ps.z : scale.z);
			}
			bool running = gameObject.IsRunning;
			if (!was_running && running) Engine.Activate(gameObject);
			else if (was_running && !running) Engine.Deactivate(gameObject);
		}

		public void SetAsLastSibling()
		{
			// An object with no parent is left where it is in this stub, while Unity moves it to
			// the end of the scene's root objects.
			if (m_parent == null) return;
			m_parent.m_children.Remove(this);
			m_parent.m_children.Add(this);
		}

		// Find by name, or by a path of names separated by '/'.
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t.m_children)
					if (c.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		public Transform FindChild(string n) { return Find(n); }

		public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }
	}

	public class RectTransform : Transform
	{
		public enum Axis { Horizontal, Vertical }

		public Vector2 pivot = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta = new Vector2(100f, 100f);

		/// <summary>
		/// Here this is only the local x and y, with z kept, while Unity measures it from the
		/// anchors, which this stub does not have.
		/// </summary>
		public Vector2 anchoredPosition
		{
			get { return new Vector2(m_local_position.x, m_local_position.y); }
			set { m_local_position = new Vector3(value.x, value.y, m_local_position.z); }
		}


		/// <summary>
		/// The rect is sized by sizeDelta alone here, while Unity adds sizeDelta to the span
		/// between the anchors. Example: pivot (0.5, 0.5) and sizeDelta (100, 100) give a rect at
		/// (-50, -50) with size 100 by 100.
		/// </summary>
		public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			Vector2 sd = sizeDelta;
			if (axis == Axis.Horizontal) sd.x = size; else sd.y = size;
			sizeDelta = sd;
		}

		public void GetWorldCorners(Vector3[] corners)
		{
			Rect r = rect;
			corners[0] = new Vector3(r.xMin, r.yMin, 0f);
			corners[1] = new Vector3(r.xMin, r.yMax, 0f);
			corners[2] = new Vector3(r.xMax, r.yMax, 0f);
			corners[3] = new Vector3(r.xMax, r.yMin, 0f);
			for (int i = 0; i < 4; ++i) corners[i] = TransformPoint(corners[i]);
		}
	}
}
