// Stand-in for Unity's colliders and Rigidbody (engine not rebuilt): shapes placed by the transform, ray and
// overlap tests, and a body that the physics step moves by its velocity, gravity and forces.
using System;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
	public enum RigidbodyConstraints { None = 0, FreezeRotation = 112, FreezeAll = 126 }

	// A collider's world shape: a core (segment a-b, or an oriented box: center a, rotation, half extents) grown by r.
	internal struct Shape
	{
		public Vector3 a, b, half;
		public Quaternion rot;
		public float r;
		public bool box;

		public Vector3 Closest(Vector3 p)
		{
			if (!box) return OnSegment(a, b, p);
			Vector3 l = Quaternion.Inverse(rot) * (p - a);
			l = new Vector3(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y), Mathf.Clamp(l.z, -half.z, half.z));
			return a + rot * l;
		}
		public bool Contains(Vector3 p) { return (Closest(p) - p).sqrMagnitude <= r * r + (box ? 1e-10f : 0f); }

		public Bounds Bounds()
		{
			Vector3 ext = Abs(rot * new Vector3(half.x, 0, 0)) + Abs(rot * new Vector3(0, half.y, 0)) + Abs(rot * new Vector3(0, 0, half.z));
			ext += Vector3.one * r;
			var bounds = new Bounds(a, ext * 2f);
			bounds.Encapsulate(new Bounds(b, ext * 2f));
			return bounds;
		}

		// Entry distance of the ray (direction normalized); false when missed or when the origin is inside.
		public bool Raycast(Vector3 o, Vector3 d, out float t, out Vector3 normal)
		{
			t = float.PositiveInfinity; normal = Vector3.zero;
			if (Contains(o)) return false;
			if (box)
			{
				var inv = Quaternion.Inverse(rot);
				Vector3 lo = inv * (o - a), ld = inv * d;
				float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; int axis = 0;
				for (int i = 0; i < 3; i++)
				{
					float li = At(lo, i), di = At(ld, i), hi = At(half, i);
					if (Mathf.Abs(di) < 1e-8f) { if (Mathf.Abs(li) > hi) return false; continue; }
					float t1 = (-hi - li) / di, t2 = (hi - li) / di;
					if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
					if (t1 > tmin) { tmin = t1; axis = i; }
					tmax = Mathf.Min(tmax, t2);
				}
				if (tmin > tmax || tmin < 0f) return false;
				t = tmin;
				normal = rot * (Axis(axis) * (At(ld, axis) > 0 ? -1f : 1f));
				return true;
			}
			SphereEntry(o, d, a, r, ref t);
			SphereEntry(o, d, b, r, ref t);
			float len = (b - a).magnitude;
			if (len > 1e-6f)
			{
				Vector3 n = (b - a) / len, m = o - a;
				Vector3 dp = d - Vector3.Dot(d, n) * n, mp = m - Vector3.Dot(m, n) * n;
				float qa = Vector3.Dot(dp, dp), qb = Vector3.Dot(mp, dp), qc = Vector3.Dot(mp, mp) - r * r, disc = qb * qb - qa * qc;
				if (qa > 1e-10f && disc >= 0f)
				{
					float tc = (-qb - (float)Math.Sqrt(disc)) / qa, along = Vector3.Dot(m + tc * d, n);
					if (tc >= 0f && along >= 0f && along <= len && tc < t) t = tc;
				}
			}
			if (float.IsInfinity(t)) return false;
			Vector3 p = o + d * t;
			normal = (p - OnSegment(a, b, p)).normalized;
			return true;
		}

		static void SphereEntry(Vector3 o, Vector3 d, Vector3 c, float r, ref float t)
		{
			Vector3 m = o - c;
			float b = Vector3.Dot(m, d), cc = Vector3.Dot(m, m) - r * r, disc = b * b - cc;
			if (disc < 0f) return;
			float e = -b - (float)Math.Sqrt(disc);
			if (e >= 0f && e < t) t = e;
		}
		static Vector3 OnSegment(Vector3 a, Vector3 b, Vector3 p)
		{
			Vector3 ab = b - a;
			float l = ab.sqrMagnitude;
			return l < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
		}
		internal static float At(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }
		internal static Vector3 Axis(int i) { return i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward; }
		static Vector3 Abs(Vector3 v) { return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z)); }
	}

	public class PhysicMaterial : Object
	{
		public float dynamicFriction = 0.6f, staticFriction = 0.6f;
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		public Rigidbody attachedRigidbody { get { return go.GetComponentInParent<Rigidbody>(); } }
		public Bounds bounds { get { return shape.Bounds(); } }
		internal bool live { get { return !destroyed && enabled && go.activeInHierarchy; } }
		internal virtual Shape shape { get { return new Shape { a = transform.position, b = transform.position, rot = Quaternion.identity }; } }

		public PhysicMaterial material { get { return m_Material ?? (m_Material = new PhysicMaterial()); } set { m_Material = value; } }
		PhysicMaterial m_Material;

		// This collider alone, whatever its layer.
		public bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
		{
			hit = new RaycastHit();
			float t; Vector3 normal;
			if (!shape.Raycast(ray.origin, ray.direction, out t, out normal) || t > maxDistance) return false;
			hit.point = ray.GetPoint(t); hit.normal = normal; hit.distance = t; hit.collider = this;
			return true;
		}
		internal static float MaxScale(Vector3 s) { return Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		internal override Shape shape
		{
			get
			{
				Vector3 c = transform.TransformPoint(center);
				return new Shape { a = c, b = c, rot = Quaternion.identity, r = radius * MaxScale(transform.lossyScale) };
			}
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
		internal override Shape shape
		{
			get
			{
				Vector3 c = transform.TransformPoint(center), s = transform.lossyScale;
				Vector3 half = new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z)) * 0.5f;
				return new Shape { a = c, b = c, rot = transform.rotation, half = half, box = true };
			}
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f, height = 2f;
		public int direction = 1;
		internal override Shape shape
		{
			get
			{
				Vector3 c = transform.TransformPoint(center), s = transform.lossyScale;
				float r = radius * MaxScale(s), h = Mathf.Max(0f, height * Mathf.Abs(Shape.At(s, direction)) * 0.5f - r);
				Vector3 w = transform.rotation * Shape.Axis(direction) * h;
				return new Shape { a = c - w, b = c + w, rot = Quaternion.identity, r = r };
			}
		}
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity, angularVelocity;
		public float mass = 1f, drag, angularDrag = 0.05f;
		public bool useGravity = true, isKinematic;
		public RigidbodyConstraints constraints;
		internal Vector3 pendingAcceleration, pendingVelocity;

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
		/// <summary>
		/// Sets the transform at once, whereas Unity's MovePosition takes effect during the next
		/// physics step.
		/// </summary>
		public void MovePosition(Vector3 p) { transform.position = p; }
		public void MoveRotation(Quaternion q) { transform.rotation = q; }
		public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
		public void AddForce(Vector3 force, ForceMode mode)
		{
			float m = mass > 0f ? mass : 1f;
			switch (mode)
			{
				case ForceMode.Force: pendingAcceleration += force / m; break;
				case ForceMode.Acceleration: pendingAcceleration += force; break;
				case ForceMode.Impulse: pendingVelocity += force / m; break;
				case ForceMode.VelocityChange: pendingVelocity += force; break;
			}
		}

		// One physics step: forces, gravity and drag change the velocity, the velocity moves the body.
		internal void Step(float dt)
		{
			Vector3 acc = pendingAcceleration, dv = pendingVelocity;
			pendingAcceleration = pendingVelocity = Vector3.zero;
			if (isKinematic) return;
			if (constraints == RigidbodyConstraints.FreezeAll) { velocity = Vector3.zero; return; }
			velocity += dv + acc * dt;
			if (useGravity) velocity += Physics.gravity * dt;
			if (drag > 0f) velocity *= 1f / (1f + drag * dt);
			// No contacts are resolved here, so the body passes straight through colliders, and
			// angularVelocity, angularDrag and FreezeRotation never act on it; Unity's step
			// resolves collisions and turns the body as well.
			transform.position += velocity * dt;
		}
	}
}
