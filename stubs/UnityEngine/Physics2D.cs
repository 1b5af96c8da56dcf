// Stand-in for the Unity engine's 2D physics (UnityEngine.Physics2D, LayerMask, Rigidbody2D,
// Collider2D, CircleCollider2D, BoxCollider2D, DistanceJoint2D, Collision2D, RaycastHit2D). Bodies
// move by their velocity each fixed step (with drag), colliders are circles and oriented boxes, the
// queries test them exactly, and pairs that begin to overlap get OnTriggerEnter2D or
// OnCollisionEnter2D. There is no solver: nothing bounces or pushes apart.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly string[] s_defaults = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
		static readonly string[] s_names = new string[32];

		static LayerMask() { SetLayerNames(); }

		/// <summary>The project's layer names (the stand-in's harness, not an engine API): index = layer
		/// number. The engine's built-in layers stay where names leaves them null.</summary>
		public static void SetLayerNames(params string[] names)
		{
			for (int i = 0; i < 32; ++i)
				s_names[i] = i < s_defaults.Length ? s_defaults[i] : "";
			for (int i = 0; i < names.Length && i < 32; ++i)
				if (names[i] != null) s_names[i] = names[i];
		}

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			return Array.IndexOf(s_names, layerName);
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string n in layerNames)
			{
				int layer = NameToLayer(n);
				if (layer >= 0) mask |= 1 << layer;
			}
			return mask;
		}
	}

	public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
	[Flags] public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezePosition = 3, FreezeAll = 7 }

	public sealed class Rigidbody2D : Component
	{
		[NonSerialized] Vector2 m_velocity;
		[NonSerialized] float m_angular_velocity;
		float m_mass = 1f;
		float m_drag;
		float m_angular_drag = 0.05f;
		RigidbodyType2D m_body_type;
		bool m_simulated = true;
		RigidbodyConstraints2D m_constraints;
		[NonSerialized] Vector2 m_force;
		[NonSerialized] float m_torque;
		[NonSerialized] Vector2? m_move_position;
		[NonSerialized] float? m_move_rotation;
		[NonSerialized] bool m_sleeping;

		public Vector2 velocity { get { return m_velocity; } set { m_velocity = value; m_sleeping = false; } }
		public float angularVelocity { get { return m_angular_velocity; } set { m_angular_velocity = value; m_sleeping = false; } }
		public float mass { get { return m_mass; } set { m_mass = Mathf.Max(value, 0.0001f); } }
		public RigidbodyType2D bodyType { get { return m_body_type; } set { m_body_type = value; } }
		public bool simulated { get { return m_simulated; } set { m_simulated = value; } }

		// The body's pose is its transform's: setting it moves the transform at once.
		public Vector2 position
		{
			get { return transform.position; }
			set { Vector3 p = transform.position; transform.position = new Vector3(value.x, value.y, p.z); }
		}

		public float rotation
		{
			get { return transform.eulerAngles.z; }
			set { transform.rotation = Quaternion.Euler(0f, 0f, value); }
		}

		/// <summary>
		/// This is always the body's position. Unity places the centre of mass from the attached
		/// colliders' area and density, or from centerOfMass, so there it can sit away from the
		/// transform.
		/// </summary>
		public Vector2 worldCenterOfMass { get { return position; } }

		public void MovePosition(Vector2 position) { m_move_position = position; m_sleeping = false; }

		public Vector2 GetPointVelocity(Vector2 point)
		{
			Vector2 r = point - worldCenterOfMass;
			float w = m_angular_velocity * Mathf.Deg2Rad;
			return m_velocity + new Vector2(-w * r.y, w * r.x);
		}

		internal bool InWorld { get { return m_simulated && !m_destroyed && gameObject != null && gameObject.IsRunning; } }

		// One fixed step: MovePosition/MoveRotation take effect, else the body moves by its velocity.
		internal void Integrate(float dt)
		{
			if (m_body_type == RigidbodyType2D.Static || m_sleeping)
			{
				m_force = Vector2.zero;
				m_torque = 0f;
				m_move_position = null;
				m_move_rotation = null;
				return;
			}
			// Dynamic bodies get no gravity here: velocity changes only by the accumulated force
			// and by drag. Unity also adds Physics2D.gravity times gravityScale to it each step.
			if (m_body_type == RigidbodyType2D.Dynamic)
			{
				m_velocity += m_force / m_mass * dt;
				// Torque is divided by mass, where Unity divides by the body's rotational inertia,
				// so spin-up differs for any body whose inertia is not equal to its mass.
				m_angular_velocity += m_torque / m_mass * Mathf.Rad2Deg * dt;
				m_velocity *= 1f / (1f + m_drag * dt);
				m_angular_velocity *= 1f / (1f + m_angular_drag * dt);
			}
			m_force = Vector2.zero;
			m_torque = 0f;
			if ((m_constraints & RigidbodyConstraints2D.FreezePositionX) != 0) m_velocity.x = 0f;
			if ((m_constraints & RigidbodyConstraints2D.FreezePositionY) != 0) m_velocity.y = 0f;
			if ((m_constraints & RigidbodyConstraints2D.FreezeRotation) != 0) m_angular_velocity = 0f;

			if (m_move_position.HasValue) { position = m_move_position.Value; m_move_position = null; }
			else if (m_velocity != Vector2.zero) position = position + m_velocity * dt;

			if (m_move_rotation.HasValue) { rotation = m_move_rotation.Value; m_move_rotation = null; }
			else if (m_angular_velocity != 0f) rotation = rotation + m_angular_velocity * dt;
		}
	}

	public class Collider2D : Behaviour
	{
		bool m_is_trigger;
		Vector2 m_offset;

		public bool isTrigger { get { return m_is_trigger; } set { m_is_trigger = value; } }
		public Vector2 offset { get { return m_offset; } set { m_offset = value; } }
		public Rigidbody2D attachedRigidbody { get { return gameObject.GetComponentInParent<Rigidbody2D>(); } }

		public Bounds bounds
		{
			get
			{
				Physics2D.Shape s = Shape();
				return new Bounds(new Vector3(s.center.x, s.center.y, transform.position.z), new Vector3(s.aabb.x * 2f, s.aabb.y * 2f, 0f));
			}
		}

		// The collider takes part in the physics: enabled, on a running object, its body simulated.
		internal bool InWorld
		{
			get
			{
				if (m_destroyed || !enabled || gameObject == null || !gameObject.IsRunning) return false;
				Rigidbody2D body = attachedRigidbody;
				return body == null || body.simulated;
			}
		}

		internal virtual Physics2D.Shape Shape() { return Physics2D.Shape.Circle(transform.TransformPoint(m_offset), 0f); }
	}

	public sealed class CircleCollider2D : Collider2D
	{
		float m_radius = 0.5f;

		public float radius { get { return m_radius; } set { m_radius = value; } }

		internal override Physics2D.Shape Shape()
		{
			Vector3 s = transform.lossyScale;
			return Physics2D.Shape.Circle(transform.TransformPoint(offset), m_radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)));
		}
	}

	public sealed class BoxCollider2D : Collider2D
	{
		Vector2 m_size = Vector2.one;

		public Vector2 size { get { return m_size; } set { m_size = value; } }

		internal override Physics2D.Shape Shape()
		{
			Vector3 s = transform.lossyScale;
			Vector2 half = new Vector2(Mathf.Abs(m_size.x * s.x), Mathf.Abs(m_size.y * s.y)) * 0.5f;
			return Physics2D.Shape.Box(transform.TransformPoint(offset), half, transform.eulerAngles.z);
		}
	}

	public class Joint2D : Behaviour
	{
		Rigidbody2D m_connected_body;

		public Rigidbody2D connectedBody { get { return m_connected_body; } set { m_connected_body = value; Reconfigure(); } }
		public Rigidbody2D attachedRigidbody { get { return GetComponent<Rigidbody2D>(); } }

		internal virtual void Reconfigure() { }
		internal virtual void Configure() { }
		internal virtual void Constrain() { }
	}

	public class AnchoredJoint2D : Joint2D
	{
		Vector2 m_anchor;
		Vector2 m_connected_anchor;

		public Vector2 anchor { get { return m_anchor; } set { m_anchor = value; Reconfigure(); } }
		public Vector2 connectedAnchor { get { return m_connected_anchor; } set { m_connected_anchor = value; Reconfigure(); } }

		internal Vector2 WorldAnchor() { return transform.TransformPoint(m_anchor); }

		internal Vector2 WorldConnectedAnchor() { return connectedBody.transform.TransformPoint(m_connected_anchor); }
	}

	public sealed class DistanceJoint2D : AnchoredJoint2D
	{
		float m_distance = 1f;
		bool m_max_distance_only;
		bool m_auto_configure_distance = true;
		[NonSerialized] bool m_configured;

		public float distance { get { return m_distance; } set { m_distance = value; m_auto_configure_distance = false; } }

		internal override void Reconfigure() { m_configured = false; }

		// An auto-configured joint takes the distance as found before the bodies first move.
		internal override void Configure()
		{
			if (!m_auto_configure_distance || m_configured) return;
			m_distance = (WorldAnchor() - WorldConnectedAnchor()).magnitude;
			m_configured = true;
		}

		// Keeps this body's anchor at the distance from the connected anchor (at most, with
		// maxDistanceOnly) by moving this body.
		internal override void Constrain()
		{
			Rigidbody2D body = attachedRigidbody;
			if (body == null || body.bodyType == RigidbodyType2D.Static) return;
			Vector2 a = WorldAnchor(), b = WorldConnectedAnchor();
			Vector2 d = a - b;
			float len = d.magnitude;
			if (m_max_distance_only ? len <= m_distance : Mathf.Abs(len - m_distance) < 1e-5f) return;
			Vector2 dir = len > 1e-6f ? d / len : Vector2.up;
			// Only this body is moved, straight to the distance, and its velocity is left alone.
			// Unity's solver shares the correction between both bodies and changes their
			// velocities too.
			body.position = body.position + (b + dir * m_distance - a);
		}
	}

	public struct ContactPoint2D
	{
		public Vector2 point { get; internal set; }
		public Vector2 normal { get; internal set; }
		public Collider2D collider { get; internal set; }
		public Collider2D otherCollider { get; internal set; }
		public Vector2 relativeVelocity { get; internal set; }
	}

	public class Collision2D
	{
		internal Collider2D m_collider, m_other_collider;
		internal Vector2 m_relative_velocity;
		internal ContactPoint2D[] m_contacts;

		/// <summary>The other object's collider.</summary>
		public Collider2D collider { get { return m_collider; } }
		/// <summary>The receiving object's own collider.</summary>
		public Collider2D otherCollider { get { return m_other_collider; } }
		public GameObject gameObject { get { return m_collider != null ? m_collider.gameObject : null; } }
		public Vector2 relativeVelocity { get { return m_relative_velocity; } }
	}

	public struct RaycastHit2D
	{
		internal Collider2D m_collider;

		public Collider2D collider { get { return m_collider; } }
		public Vector2 point { get; set; }
		public Vector2 normal { get; set; }
		public Vector2 centroid { get; set; }
		public float distance { get; set; }
		public float fraction { get; set; }
	}

	public static class Physics2D
	{

		static readonly HashSet<long> s_touching = new HashSet<long>();
		static readonly int[] s_ignore = new int[32];

		// ---- the world's shapes ----

		// A circle (radius) or an oriented box (half size, axes ax/ay); aabb is the half size of its
		// axis-aligned bounds.
		internal struct Shape
		{
			public bool box;
			public Vector2 center, half, ax, ay, aabb;
			public float radius;

			public static Shape Circle(Vector2 c, float r)
			{
				return new Shape { center = c, radius = r, aabb = new Vector2(r, r), ax = Vector2.right, ay = Vector2.up };
			}

			public static Shape Box(Vector2 c, Vector2 half, float angle_deg)
			{
				float a = angle_deg * Mathf.Deg2Rad;
				Vector2 ax = new Vector2(Mathf.Cos(a), Mathf.Sin(a)), ay = new Vector2(-ax.y, ax.x);
				Vector2 ext = new Vector2(Mathf.Abs(ax.x) * half.x + Mathf.Abs(ay.x) * half.y, Mathf.Abs(ax.y) * half.x + Mathf.Abs(ay.y) * half.y);
				return new Shape { box = true, center = c, half = half, ax = ax, ay = ay, aabb = ext };
			}

			// The point of the box nearest p, in world space.
			public Vector2 Closest(Vector2 p)
			{
				Vector2 d = p - center;
				float x = Mathf.Clamp(Vector2.Dot(d, ax), -half.x, half.x);
				float y = Mathf.Clamp(Vector2.Dot(d, ay), -half.y, half.y);
				return center + ax * x + ay * y;
			}
		}

		internal static bool Overlaps(Shape a, Shape b)
		{
			if (Mathf.Abs(a.center.x - b.center.x) > a.aabb.x + b.aabb.x || Mathf.Abs(a.center.y - b.center.y) > a.aabb.y + b.aabb.y) return false;
			if (!a.box && !b.box) return (a.center - b.center).sqrMagnitude <= (a.radius + b.radius) * (a.radius + b.radius);
			if (a.box && !b.box) return (a.Closest(b.center) - b.center).sqrMagnitude <= b.radius * b.radius;
			if (!a.box && b.box) return Overlaps(b, a);
			// Two oriented boxes: separating axes.
			Vector2 d = b.center - a.center;
			foreach (Vector2 axis in new[] { a.ax, a.ay, b.ax, b.ay })
			{
				float ra = a.half.x * Mathf.Abs(Vector2.Dot(a.ax, axis)) + a.half.y * Mathf.Abs(Vector2.Dot(a.ay, axis));
				float rb = b.half.x * Mathf.Abs(Vector2.Dot(b.ax, axis)) + b.half.y * Mathf.Abs(Vector2.Dot(b.ay, axis));
				if (Mathf.Abs(Vector2.Dot(d, axis)) > ra + rb) return false;
			}
			return true;
		}

		static List<Collider2D> WorldColliders()
		{
			var list = new List<Collider2D>();
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (!go.IsRunning) continue;
				foreach (Component c in go.m_components)
				{
					Collider2D col = c as Collider2D;
					if (col != null && col.InWorld) list.Add(col);
				}
			}
			return list;
		}

		static bool InMask(Collider2D c, int layerMask) { return (layerMask & (1 << c.gameObject.layer)) != 0; }

		// ---- queries ----

		static Collider2D[] OverlapAll(Shape shape, int layerMask)
		{
			var hits = new List<Collider2D>();
			foreach (Collider2D c in WorldColliders())
				if (InMask(c, layerMask) && Overlaps(c.Shape(), shape)) hits.Add(c);
			return hits.ToArray();
		}

		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask) { return OverlapAll(Shape.Circle(point, radius), layerMask); }

		public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask)
		{
			return OverlapAll(Shape.Box(point, new Vector2(Mathf.Abs(size.x), Mathf.Abs(size.y)) * 0.5f, angle), layerMask);
		}

		/// <summary>The nearest collider along the ray; a ray starting inside one hits it at once.</summary>
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			// Triggers are always hit, and a start inside a collider always gives a hit at
			// distance 0. These match Unity's default queriesHitTriggers and
			// queriesStartInColliders, which this stub has no way to turn off.
			var best = new RaycastHit2D();
			Vector2 dir = direction.normalized;
			if (dir == Vector2.zero) return best;
			float best_t = float.PositiveInfinity;
			foreach (Collider2D c in WorldColliders())
			{
				if (!InMask(c, layerMask)) continue;
				float t;
				Vector2 normal;
				if (!RayShape(c.Shape(), origin, dir, out t, out normal) || t > distance || t >= best_t) continue;
				best_t = t;
				best = new RaycastHit2D { m_collider = c, point = origin + dir * t, normal = normal, distance = t, centroid = origin + dir * t, fraction = float.IsInfinity(distance) ? t : t / distance };
			}
			return best;
		}

		static bool RayShape(Shape s, Vector2 o, Vector2 dir, out float t, out Vector2 normal)
		{
			t = 0f;
			normal = -dir;
			if (!s.box)
			{
				Vector2 m = o - s.center;
				float c = m.sqrMagnitude - s.radius * s.radius;
				if (c <= 0f) return true;
				float b = Vector2.Dot(m, dir);
				float disc = b * b - c;
				if (b > 0f || disc < 0f) return false;
				t = -b - Mathf.Sqrt(disc);
				normal = (o + dir * t - s.center).normalized;
				return true;
			}
			// The box in its own frame: slabs along its axes.
			Vector2 lo = new Vector2(Vector2.Dot(o - s.center, s.ax), Vector2.Dot(o - s.center, s.ay));
			Vector2 ld = new Vector2(Vector2.Dot(dir, s.ax), Vector2.Dot(dir, s.ay));
			if (Mathf.Abs(lo.x) <= s.half.x && Mathf.Abs(lo.y) <= s.half.y) return true;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			int axis = -1;
			float sign = 0f;
			for (int i = 0; i < 2; ++i)
			{
				float h = s.half[i];
				if (Mathf.Abs(ld[i]) < 1e-9f)
				{
					if (Mathf.Abs(lo[i]) > h) return false;
					continue;
				}
				float t1 = (-h - lo[i]) / ld[i], t2 = (h - lo[i]) / ld[i];
				float sg = -1f;
				if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; sg = 1f; }
				if (t1 > tmin) { tmin = t1; axis = i; sign = sg; }
				tmax = Mathf.Min(tmax, t2);
			}
			if (tmin > tmax || tmin < 0f || axis < 0) return false;
			t = tmin;
			normal = (axis == 0 ? s.ax : s.ay) * sign;
			return true;
		}

		// ---- the layer collision matrix ----

		public static void IgnoreLayerCollision(int layer1, int layer2) { IgnoreLayerCollision(layer1, layer2, true); }

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
		{
			if (ignore) { s_ignore[layer1] |= 1 << layer2; s_ignore[layer2] |= 1 << layer1; }
			else { s_ignore[layer1] &= ~(1 << layer2); s_ignore[layer2] &= ~(1 << layer1); }
		}

		public static bool GetIgnoreLayerCollision(int layer1, int layer2) { return (s_ignore[layer1] & (1 << layer2)) != 0; }

		// ---- the step ----

		// The layer collision matrix is the project's setting and stays.
		internal static void ResetWorld() { s_touching.Clear(); }

		static long PairKey(Collider2D a, Collider2D b)
		{
			int x = a.GetInstanceID(), y = b.GetInstanceID();
			if (x > y) { int t = x; x = y; y = t; }
			return ((long)x << 32) | (uint)y;
		}

		static bool Moves(Rigidbody2D b) { return b != null && b.bodyType != RigidbodyType2D.Static; }

		/// <summary>One fixed step: the bodies move, the joints hold, and pairs that begin to touch are told.</summary>
		internal static void Step(float dt)
		{
			var bodies = new List<Rigidbody2D>();
			var joints = new List<Joint2D>();
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (!go.IsRunning) continue;
				foreach (Component c in go.m_components)
				{
					if (c.m_destroyed) continue;
					if (c is Rigidbody2D && ((Rigidbody2D)c).InWorld) bodies.Add((Rigidbody2D)c);
					else if (c is Joint2D && ((Joint2D)c).enabled) joints.Add((Joint2D)c);
				}
			}
			// Only joints to a body in the world hold; one to a point of the world does nothing here.
			joints.RemoveAll(j => j.connectedBody == null || !j.connectedBody.InWorld);
			foreach (Joint2D j in joints) j.Configure();
			foreach (Rigidbody2D b in bodies) b.Integrate(dt);
			foreach (Joint2D j in joints) j.Constrain();
			Contacts();
		}

		/// <summary>
		/// Only Enter messages are sent. A pair that stops touching just leaves s_touching, with no
		/// OnTriggerExit2D or OnCollisionExit2D and none of the Stay messages Unity sends.
		/// </summary>
		static void Contacts()
		{
			List<Collider2D> cols = WorldColliders();
			int n = cols.Count;
			var shapes = new Shape[n];
			var owners = new Rigidbody2D[n];
			var order = new int[n];
			for (int i = 0; i < n; ++i)
			{
				shapes[i] = cols[i].Shape();
				owners[i] = cols[i].attachedRigidbody;
				order[i] = i;
			}
			// Sweep along x over the colliders' bounds.
			Array.Sort(order, (p, q) => (shapes[p].center.x - shapes[p].aabb.x).CompareTo(shapes[q].center.x - shapes[q].aabb.x));
			var now = new HashSet<long>();
			var begun = new List<KeyValuePair<Collider2D, Collider2D>>();
			for (int oi = 0; oi < n; ++oi)
			{
				int i = order[oi];
				float max_x = shapes[i].center.x + shapes[i].aabb.x;
				for (int oj = oi + 1; oj < n; ++oj)
				{
					int j = order[oj];
					if (shapes[j].center.x - shapes[j].aabb.x > max_x) break;
					Collider2D a = cols[i], b = cols[j];
					// Bodies joined by a joint are not skipped here, whereas Unity's joints, with
					// enableCollision off by default, stop their two bodies colliding.
					if (owners[i] == owners[j] && owners[i] != null) continue;
					// A pair counts when either body is not Static, so two Kinematic bodies, or a
					// Kinematic one and a static collider, get OnCollisionEnter2D here. Unity
					// sends that for such non-trigger pairs only when useFullKinematicContacts is
					// set.
					if (!Moves(owners[i]) && !Moves(owners[j])) continue;
					if (GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer)) continue;
					if (!Overlaps(shapes[i], shapes[j])) continue;
					long key = PairKey(a, b);
					now.Add(key);
					if (!s_touching.Contains(key)) begun.Add(new KeyValuePair<Collider2D, Collider2D>(a, b));
				}
			}
			s_touching.Clear();
			s_touching.UnionWith(now);

			foreach (var pair in begun)
			{
				Collider2D a = pair.Key, b = pair.Value;
				if (!a.InWorld || !b.InWorld) continue;
				if (a.isTrigger || b.isTrigger)
				{
					Tell(a, "OnTriggerEnter2D", b);
					Tell(b, "OnTriggerEnter2D", a);
				}
				else
				{
					Tell(a, "OnCollisionEnter2D", MakeCollision(a, b));
					Tell(b, "OnCollisionEnter2D", MakeCollision(b, a));
				}
			}
		}

		// The message goes to the collider's object and to its body's object if that is another one.
		static void Tell(Collider2D self, string message, object arg)
		{
			if (self.gameObject == null || self.m_destroyed) return;
			self.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			Rigidbody2D body = self.attachedRigidbody;
			if (body != null && body.gameObject != self.gameObject && !body.m_destroyed)
				body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}

		// What self's object is told: collider is the other one; the contact lies on self's surface
		// towards the other, its normal pointing from the other to self.
		static Collision2D MakeCollision(Collider2D self, Collider2D other)
		{
			// A single contact point is given, estimated from the two shapes' centres, where Unity
			// reports the points of the contact manifold. This Collision2D also exposes no
			// contacts or GetContacts.
			Shape s = self.Shape(), o = other.Shape();
			Vector2 toward = (o.box ? o.Closest(s.center) : o.center) - s.center;
			Vector2 point = s.box ? s.Closest(o.center) : s.center + toward.normalized * s.radius;
			Vector2 normal = toward.sqrMagnitude > 1e-12f ? -toward.normalized : Vector2.up;
			Rigidbody2D sb = self.attachedRigidbody, ob = other.attachedRigidbody;
			Vector2 rel = (ob != null ? ob.velocity : Vector2.zero) - (sb != null ? sb.velocity : Vector2.zero);
			var contact = new ContactPoint2D { point = point, normal = normal, collider = other, otherCollider = self, relativeVelocity = rel };
			return new Collision2D { m_collider = other, m_other_collider = self, m_relative_velocity = rel, m_contacts = new[] { contact } };
		}
	}
}
