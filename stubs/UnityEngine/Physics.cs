// Part of the plain stand-in of the Unity engine: colliders, rigidbodies and the physics settings.
// PhysicsWorld: a plain step once per frame (gravity, drag, velocity, spin), trigger enter/exit by world bounds
// (circles/spheres by distance) and a simple push-out-and-bounce for non-trigger pairs.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
	public enum ForceMode2D { Force, Impulse }
	public enum RigidbodyType2D { Dynamic, Kinematic, Static }

	public class Collider : Component
	{
		[SerializeField] bool m_Enabled = true;
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public bool isTrigger;
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		internal virtual float Radius { get { return 0f; } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
		/// <summary>
		/// These world bounds scale the size by lossyScale but ignore rotation, so a rotated box is
		/// treated as unrotated. Unity's collider bounds enclose the rotated box.
		/// </summary>
		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), PhysicsWorld.Abs(Vector3.Scale(size, transform.lossyScale))); } }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.one * 2f * Radius); } }
		internal override float Radius { get { return radius * PhysicsWorld.MaxScale(transform.lossyScale); } }
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
		public int direction = 1;
		public override Bounds bounds
		{
			get
			{
				var size = Vector3.one * 2f * radius;
				size[direction] = Mathf.Max(height, 2f * radius);
				return new Bounds(transform.TransformPoint(center), PhysicsWorld.Abs(Vector3.Scale(size, transform.lossyScale)));
			}
		}
		/// <summary>
		/// A capsule longer than two radii reports radius 0, so PhysicsWorld tests it as its
		/// axis-aligned bounds box. Unity collides the real capsule shape.
		/// </summary>
		internal override float Radius { get { return height <= 2f * radius ? radius * PhysicsWorld.MaxScale(transform.lossyScale) : 0f; } }
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger;
		public Vector2 offset;
		public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }
		public virtual Bounds bounds { get { return new Bounds(transform.TransformPoint(offset), Vector3.zero); } }
		internal virtual float Radius { get { return 0f; } }
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(offset), Vector3.one * 2f * Radius); } }
		internal override float Radius { get { var s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); } }
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;
		public bool useGravity = true;
		public bool isKinematic;
		public bool freezeRotation;
		public float sleepThreshold = 0.005f;
		public float maxAngularVelocity = 7f;
		bool _sleeping;
		Vector3 _acc, _angAcc;

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			if (isKinematic) return;
			_sleeping = false;
			PhysicsWorld.Apply(ref velocity, ref _acc, force, mode, mass);
		}
		public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddForce(new Vector3(x, y, z), mode); }
		/// <summary>
		/// Nothing in this class sets the sleeping flag, so IsSleeping always returns false. Unity
		/// puts a body to sleep once its energy stays below sleepThreshold.
		/// </summary>
		public bool IsSleeping() { return _sleeping; }

		internal void Step(float dt)
		{
			if (!isKinematic && !_sleeping)
			{
				velocity += ((useGravity ? Physics.gravity : Vector3.zero) + _acc) * dt;
				angularVelocity += _angAcc * dt;
				velocity *= Mathf.Clamp01(1f - drag * dt);
				angularVelocity *= Mathf.Clamp01(1f - angularDrag * dt);
				if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity.normalized * maxAngularVelocity;
				if (velocity != Vector3.zero) transform.position += velocity * dt;
				if (!freezeRotation && angularVelocity != Vector3.zero)
					transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * Mathf.Rad2Deg * dt, angularVelocity.normalized) * transform.rotation;
			}
			_acc = _angAcc = Vector3.zero;
		}
	}

	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float angularVelocity;
		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;
		public float gravityScale = 1f;
		public RigidbodyType2D bodyType;
		public bool freezeRotation;
		public bool simulated = true;
		bool _sleeping;
		Vector2 _acc;
		float _angAcc;

		public bool isKinematic { get { return bodyType == RigidbodyType2D.Kinematic; } set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; } }
		public Vector2 position { get { return transform.position; } set { transform.position = new Vector3(value.x, value.y, transform.position.z); } }
		public float rotation { get { return transform.eulerAngles.z; } set { transform.rotation = Quaternion.Euler(0, 0, value); } }

		public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
		{
			if (bodyType != RigidbodyType2D.Dynamic) return;
			_sleeping = false;
			if (mode == ForceMode2D.Impulse) velocity += force / mass;
			else _acc += force / mass;
		}
		/// <summary>
		/// As with Rigidbody, nothing here sets the flag, so this returns false and the 2D body
		/// never sleeps, unlike Unity.
		/// </summary>
		public bool IsSleeping() { return _sleeping; }

		// Kinematic bodies move by their velocities too; only dynamic ones feel gravity, forces and drag.
		internal void Step(float dt)
		{
			if (!simulated || bodyType == RigidbodyType2D.Static) return;
			if (bodyType == RigidbodyType2D.Dynamic && !_sleeping)
			{
				velocity += (Physics2D.gravity * gravityScale + _acc) * dt;
				angularVelocity += _angAcc * dt;
				velocity *= Mathf.Clamp01(1f - drag * dt);
				angularVelocity *= Mathf.Clamp01(1f - angularDrag * dt);
			}
			_acc = Vector2.zero;
			_angAcc = 0f;
			if (_sleeping) return;
			if (velocity != Vector2.zero) position += velocity * dt;
			if (!freezeRotation && angularVelocity != 0f) transform.rotation = Quaternion.AngleAxis(angularVelocity * dt, Vector3.forward) * transform.rotation;
		}
	}

	public struct ContactPoint { public Vector3 point { get; internal set; } public Vector3 normal { get; internal set; } public Collider thisCollider { get; internal set; } public Collider otherCollider { get; internal set; } }
	public struct ContactPoint2D { public Vector2 point { get; internal set; } public Vector2 normal { get; internal set; } public Collider2D collider { get; internal set; } public Collider2D otherCollider { get; internal set; } }

	public class Collision
	{
		public Collider collider { get; internal set; }
		public Rigidbody rigidbody { get; internal set; }
		public Vector3 relativeVelocity { get; internal set; }
		public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public class Collision2D
	{
		public Collider2D collider { get; internal set; }
		public Collider2D otherCollider { get; internal set; }
		public Rigidbody2D rigidbody { get; internal set; }
		public Vector2 relativeVelocity { get; internal set; }
		public ContactPoint2D[] contacts { get; internal set; } = new ContactPoint2D[0];
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public static class Physics
	{
		public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
		public static float bounceThreshold { get; set; } = 2f;
		public static float sleepThreshold { get; set; } = 0.005f;
		public static int solverIterationCount { get; set; } = 6;
	}

	public static class Physics2D
	{
		public static Vector2 gravity { get; set; } = new Vector2(0, -9.81f);
	}

	internal static class PhysicsWorld
	{
		class Shape { public Component Col, Body; public Bounds B; public float R; public bool Trigger, Is2D, Dynamic; }
		const float Bounce = 0.5f;
		static readonly List<Component> s_tracked = new List<Component>();
		static HashSet<(Component, Component)> s_touching = new HashSet<(Component, Component)>();

		internal static Vector3 Abs(Vector3 v) { return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z)); }
		internal static float MaxScale(Vector3 s) { s = Abs(s); return Mathf.Max(s.x, Mathf.Max(s.y, s.z)); }

		// Force / Acceleration act over the next step; Impulse / VelocityChange change the velocity now.
		internal static void Apply(ref Vector3 vel, ref Vector3 acc, Vector3 f, ForceMode mode, float mass)
		{
			switch (mode)
			{
				case ForceMode.Force: acc += f / mass; break;
				case ForceMode.Acceleration: acc += f; break;
				case ForceMode.Impulse: vel += f / mass; break;
				default: vel += f; break;
			}
		}

		// Called by the frame loop when a component becomes live and active.
		internal static void Track(Component c)
		{
			if ((c is Collider || c is Collider2D || c is Rigidbody || c is Rigidbody2D) && !s_tracked.Contains(c)) s_tracked.Add(c);
		}

		internal static void Reset()
		{
			s_tracked.Clear();
			s_touching.Clear();
			Physics.gravity = new Vector3(0, -9.81f, 0);
			Physics2D.gravity = new Vector2(0, -9.81f);
			Physics.bounceThreshold = 2f;
		}

		internal static void Step(float dt)
		{
			s_tracked.RemoveAll(c => c._destroyed);
			var live = s_tracked.FindAll(c => c._gameObject.activeInHierarchy);
			foreach (var c in live)
			{
				if (c is Rigidbody) ((Rigidbody)c).Step(dt);
				else if (c is Rigidbody2D) ((Rigidbody2D)c).Step(dt);
			}
			var shapes = new List<Shape>();
			foreach (var c in live)
			{
				var col = c as Collider;
				var col2 = c as Collider2D;
				if (col != null && col.enabled)
				{
					var body = col.attachedRigidbody;
					shapes.Add(new Shape { Col = c, Body = body, B = col.bounds, R = col.Radius, Trigger = col.isTrigger, Dynamic = body != null && !body.isKinematic });
				}
				else if (col2 != null && col2.enabled)
				{
					var body = col2.attachedRigidbody;
					if (body != null && !body.simulated) continue;
					shapes.Add(new Shape { Col = c, Body = body, B = col2.bounds, R = col2.Radius, Trigger = col2.isTrigger, Is2D = true, Dynamic = body != null && body.bodyType == RigidbodyType2D.Dynamic });
				}
			}
			var now = new HashSet<(Component, Component)>();
			for (int i = 0; i < shapes.Count; i++)
				for (int j = i + 1; j < shapes.Count; j++)
				{
					Shape a = shapes[i], b = shapes[j];
					bool trigger = a.Trigger || b.Trigger;
					// Pairs are not filtered by layer here. Unity skips any layer pair turned off
					// in its collision matrix.
					if (a.Is2D != b.Is2D || a.Body == b.Body || (!trigger && !a.Dynamic && !b.Dynamic) || a.Col._destroyed || b.Col._destroyed) continue;
					Vector3 n;
					float depth;
					if (!Overlap(a, b, out n, out depth)) continue;
					var key = (a.Col, b.Col);
					now.Add(key);
					bool enter = !s_touching.Contains(key);
					if (trigger)
					{
						if (!enter) continue;
						string msg = a.Is2D ? "OnTriggerEnter2D" : "OnTriggerEnter";
						Send(a, msg, b.Col);
						Send(b, msg, a.Col);
						continue;
					}
					Vector3 rel = Vel(a.Body) - Vel(b.Body);
					float share = a.Dynamic && b.Dynamic ? 0.5f : 1f;
					if (a.Dynamic) Push(a, n, depth * share);
					if (b.Dynamic) Push(b, -n, depth * share);
					// Only enter messages come from collisions in this stub. OnCollisionStay and
					// OnCollisionExit are never sent, nor is OnTriggerStay, including their 2D
					// forms. Unity sends these each physics step while touching and on separation.
					if (!enter) continue;
					// Each Collision gets a single contact point estimated from the shape centres.
					// Unity reports the actual contact points between the two shapes.
					var point = a.R > 0f ? a.B.center - n * a.R : b.R > 0f ? b.B.center + n * b.R : Vector3.Lerp(a.B.center, b.B.center, 0.5f);
					Send(a, a.Is2D ? "OnCollisionEnter2D" : "OnCollisionEnter", Hit(a, b, point, n, rel));
					Send(b, b.Is2D ? "OnCollisionEnter2D" : "OnCollisionEnter", Hit(b, a, point, -n, -rel));
				}
			var present = new HashSet<Component>();
			foreach (var s in shapes) if (!s.Col._destroyed && s.Col._gameObject.activeInHierarchy) present.Add(s.Col);
			foreach (var key in s_touching)
			{
				if (now.Contains(key) || !present.Contains(key.Item1) || !present.Contains(key.Item2)) continue;
				bool is2D = key.Item1 is Collider2D;
				if (!(is2D ? ((Collider2D)key.Item1).isTrigger || ((Collider2D)key.Item2).isTrigger : ((Collider)key.Item1).isTrigger || ((Collider)key.Item2).isTrigger)) continue;
				string msg = is2D ? "OnTriggerExit2D" : "OnTriggerExit";
				Send(shapes.Find(s => s.Col == key.Item1), msg, key.Item2);
				Send(shapes.Find(s => s.Col == key.Item2), msg, key.Item1);
			}
			s_touching = now;
		}

		// n: unit normal pointing from b towards a; depth: how far they overlap along it.
		static bool Overlap(Shape a, Shape b, out Vector3 n, out float depth)
		{
			Vector3 d = a.B.center - b.B.center;
			if (a.Is2D) d.z = 0f;
			if (a.R > 0f && b.R > 0f)
			{
				float dist = d.magnitude;
				depth = a.R + b.R - dist;
				n = dist > 1e-5f ? d / dist : Vector3.up;
				return depth > 0f;
			}
			Vector3 o = a.B.extents + b.B.extents - Abs(d);
			if (a.Is2D) o.z = float.PositiveInfinity;
			depth = Mathf.Min(o.x, Mathf.Min(o.y, o.z));
			n = Vector3.zero;
			if (depth <= 0f) return false;
			int axis = depth == o.x ? 0 : depth == o.y ? 1 : 2;
			n[axis] = d[axis] < 0f ? -1f : 1f;
			return true;
		}

		static Vector3 Vel(Component body)
		{
			if (body is Rigidbody) return ((Rigidbody)body).velocity;
			if (body is Rigidbody2D) return ((Rigidbody2D)body).velocity;
			return Vector3.zero;
		}

		// Moves a dynamic body out along n and reflects its velocity into n (bouncing only above the bounce threshold).
		static void Push(Shape s, Vector3 n, float depth)
		{
			s.Body.transform.position += n * depth;
			Vector3 v = Vel(s.Body);
			float vn = Vector3.Dot(v, n);
			if (vn >= 0f) return;
			// The bounce factor is fixed at 0.5 above the threshold, and there is no friction.
			// Unity takes both from the physic materials, whose default bounciness is 0, so by
			// default Unity does not bounce.
			v -= n * vn * (1f + (-vn > (s.Is2D ? 1f : Physics.bounceThreshold) ? Bounce : 0f));
			if (s.Body is Rigidbody) ((Rigidbody)s.Body).velocity = v;
			else ((Rigidbody2D)s.Body).velocity = v;
		}

		static object Hit(Shape self, Shape other, Vector3 point, Vector3 n, Vector3 rel)
		{
			if (self.Is2D)
				return new Collision2D { collider = (Collider2D)other.Col, otherCollider = (Collider2D)self.Col, rigidbody = other.Body as Rigidbody2D, relativeVelocity = rel,
					contacts = new[] { new ContactPoint2D { point = point, normal = n, collider = (Collider2D)other.Col, otherCollider = (Collider2D)self.Col } } };
			return new Collision { collider = (Collider)other.Col, rigidbody = other.Body as Rigidbody, relativeVelocity = rel,
				contacts = new[] { new ContactPoint { point = point, normal = n, thisCollider = (Collider)self.Col, otherCollider = (Collider)other.Col } } };
		}

		// As in Unity: to the collider's object and to its rigidbody's object when that is another one.
		static void Send(Shape s, string msg, object arg)
		{
			EngineLoop.SendMessageTo(s.Col._gameObject, msg, arg);
			if (s.Body != null && s.Body._gameObject != s.Col._gameObject && !s.Body._destroyed) EngineLoop.SendMessageTo(s.Body._gameObject, msg, arg);
		}
	}
}
