// Stand-in for Unity's Physics, LayerMask, RaycastHit and Collision (engine not rebuilt): ray and sphere queries
// over the colliders of active objects, and a step that moves bodies and agents and sends trigger/collision messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public struct LayerMask
	{
		// Layer names: Unity's built-in ones and those the game's code uses (the host may set more).
		public static string[] layerNames = MakeNames();
		static string[] MakeNames()
		{
			var n = new string[32];
			n[0] = "Default"; n[1] = "TransparentFX"; n[2] = "Ignore Raycast"; n[4] = "Water"; n[5] = "UI";
			n[8] = "Player"; n[11] = "Tower"; n[16] = "TowerRadius"; n[17] = "FogOfWar"; n[18] = "TutorialWalls"; n[21] = "AreaOfVision";
			return n;
		}

		public int value;
		public static implicit operator int(LayerMask mask) { return mask.value; }
		public static implicit operator LayerMask(int mask) { return new LayerMask { value = mask }; }
		public static int NameToLayer(string layerName) { return Array.IndexOf(layerNames, layerName); }
	}

	public struct RaycastHit
	{
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
		public Rigidbody rigidbody { get { return collider == null ? null : collider.attachedRigidbody; } }
		public Transform transform
		{
			get { var rb = rigidbody; return rb != null ? rb.transform : collider == null ? null : collider.transform; }
		}
	}

	public struct ContactPoint
	{
		public Vector3 point, normal;
		public Collider thisCollider, otherCollider;
	}

	public class Collision
	{
		public Collider collider;
		public Rigidbody rigidbody;
		public Vector3 relativeVelocity;
		public ContactPoint[] contacts;
		public GameObject gameObject { get { return rigidbody != null ? rigidbody.gameObject : collider.gameObject; } }
		public Transform transform { get { return gameObject.transform; } }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		public static bool Raycast(Ray ray) { RaycastHit hit; return Raycast(ray, out hit, float.PositiveInfinity, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, out RaycastHit hit) { return Raycast(ray, out hit, float.PositiveInfinity, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) { return Raycast(ray, out hit, maxDistance, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
		{
			var all = RaycastAll(ray, maxDistance, layerMask);
			hit = all.Length > 0 ? all[0] : new RaycastHit();
			return all.Length > 0;
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
		{
			return Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask);
		}

		public static RaycastHit[] RaycastAll(Ray ray) { return RaycastAll(ray, float.PositiveInfinity, DefaultRaycastLayers); }
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
		{
			return RaycastAll(new Ray(origin, direction), maxDistance, layerMask);
		}
		// Hits nearest first.
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
		{
			var hits = new List<RaycastHit>();
			if (ray.direction == Vector3.zero) return hits.ToArray();
			foreach (var c in Colliders(layerMask))
			{
				RaycastHit hit;
				if (c.Raycast(ray, out hit, maxDistance)) hits.Add(hit);
			}
			return hits.OrderBy(h => h.distance).ToArray();
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius) { return OverlapSphere(position, radius, ~0); }
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
		{
			var list = new List<Collider>();
			foreach (var c in Colliders(layerMask))
			{
				var s = c.shape;
				if ((s.Closest(position) - position).magnitude <= radius + s.r) list.Add(c);
			}
			return list.ToArray();
		}

		static List<Collider> Colliders(int layerMask)
		{
			var list = new List<Collider>();
			foreach (var go in Host.objects)
			{
				if ((layerMask & (1 << go.layer)) == 0 || !go.activeInHierarchy) continue;
				foreach (var c in go.components)
				{
					var col = c as Collider;
					if (col != null && col.live) list.Add(col);
				}
			}
			return list;
		}

		// ---- the step the host runs once a frame ----
		class Pair { public Collider a, b; public bool trigger; }
		static Dictionary<long, Pair> touching = new Dictionary<long, Pair>();

		public static void Step()
		{
			float dt = Time.deltaTime;
			foreach (var go in Host.objects.ToArray())
			{
				if (!go.activeInHierarchy) continue;
				foreach (var c in go.components.ToArray())
				{
					if (c.destroyed) continue;
					if (c is Rigidbody) ((Rigidbody)c).Step(dt);
					else if (c is NavMeshAgent && ((NavMeshAgent)c).enabled) ((NavMeshAgent)c).Step(dt);
				}
			}
			Contacts();
		}

		static void Contacts()
		{
			var cols = Colliders(~0);
			var shapes = cols.Select(c => c.shape).ToArray();
			var boxes = shapes.Select(s => s.Bounds()).ToArray();
			var bodies = cols.Select(c => c.attachedRigidbody).ToArray();
			var present = new HashSet<Collider>(cols);
			var now = new Dictionary<long, Pair>();
			var events = new List<Action>();
			for (int i = 0; i < cols.Count; i++)
				for (int j = i + 1; j < cols.Count; j++)
				{
					Rigidbody ra = bodies[i], rb = bodies[j];
					if (ra == null && rb == null || ra != null && ra == rb || cols[i].go == cols[j].go) continue;
					bool trigger = cols[i].isTrigger || cols[j].isTrigger;
					if (!trigger && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic)) continue;
					if (!boxes[i].Intersects(boxes[j])) continue;
					Vector3 p, q;
					if (!Overlap(shapes[i], shapes[j], out p, out q)) continue;
					Collider a = cols[i], b = cols[j];
					long key = Math.Min(a.id, b.id) * 0x100000000L + Math.Max(a.id, b.id);
					bool was = touching.ContainsKey(key);
					now[key] = new Pair { a = a, b = b, trigger = trigger };
					if (trigger)
					{
						string msg = was ? "OnTriggerStay" : "OnTriggerEnter";
						events.Add(() => { Send(a, msg, b); Send(b, msg, a); });
					}
					else
					{
						string msg = was ? "OnCollisionStay" : "OnCollisionEnter";
						Vector3 n = (p - q).sqrMagnitude > 1e-12f ? (p - q).normalized : (boxes[i].center.y >= boxes[j].center.y ? Vector3.up : Vector3.down);
						Vector3 point = (p - n * shapes[i].r + q + n * shapes[j].r) * 0.5f;
						events.Add(() => { Send(a, msg, Hit(a, b, point, n)); Send(b, msg, Hit(b, a, point, -n)); });
						// Contacts are resolved only by pushing the bodies apart and cancelling
						// the velocity that closes the gap. Two moving bodies each take half the
						// depth whatever their masses, and there is no bounce or friction, unlike
						// Unity's solver.
						Separate(ra, rb, n, shapes[i].r + shapes[j].r - (p - q).magnitude);
					}
				}
			foreach (var old in touching)
			{
				if (now.ContainsKey(old.Key)) continue;
				Pair pr = old.Value;
				if (!present.Contains(pr.a) || !present.Contains(pr.b)) continue;
				if (pr.trigger) events.Add(() => { Send(pr.a, "OnTriggerExit", pr.b); Send(pr.b, "OnTriggerExit", pr.a); });
				else events.Add(() => { Send(pr.a, "OnCollisionExit", Hit(pr.a, pr.b, Vector3.zero, Vector3.zero)); Send(pr.b, "OnCollisionExit", Hit(pr.b, pr.a, Vector3.zero, Vector3.zero)); });
			}
			touching = now;
			foreach (var e in events) Host.Guard(e);
		}

		// Closest points of the two cores by alternating projection (both are convex), then the radii decide.
		static bool Overlap(Shape s, Shape t, out Vector3 p, out Vector3 q)
		{
			q = t.Closest((s.a + s.b) * 0.5f);
			p = s.Closest(q);
			for (int k = 0; k < 16; k++)
			{
				q = t.Closest(p);
				Vector3 np = s.Closest(q);
				if ((np - p).sqrMagnitude < 1e-10f) { p = np; break; }
				p = np;
			}
			float r = s.r + t.r;
			return (p - q).sqrMagnitude <= r * r + 1e-8f;
		}

		// Pushes the moving bodies apart along the normal (pointing from b to a) and stops their motion into each other.
		static void Separate(Rigidbody a, Rigidbody b, Vector3 n, float depth)
		{
			bool ma = Moves(a), mb = Moves(b);
			if (!ma && !mb || depth <= 0f) return;
			float share = ma && mb ? 0.5f : 1f;
			if (ma) { a.transform.position += n * depth * share; a.velocity -= n * Mathf.Min(0f, Vector3.Dot(a.velocity, n)); }
			if (mb) { b.transform.position -= n * depth * share; b.velocity -= n * Mathf.Max(0f, Vector3.Dot(b.velocity, n)); }
		}
		static bool Moves(Rigidbody b) { return b != null && !b.isKinematic && b.constraints != RigidbodyConstraints.FreezeAll; }

		static Collision Hit(Collider self, Collider other, Vector3 point, Vector3 normal)
		{
			Rigidbody mine = self.attachedRigidbody, theirs = other.attachedRigidbody;
			Vector3 v = (mine != null ? mine.velocity : Vector3.zero) - (theirs != null ? theirs.velocity : Vector3.zero);
			return new Collision
			{
				collider = other, rigidbody = theirs, relativeVelocity = v,
				contacts = new[] { new ContactPoint { point = point, normal = normal, thisCollider = self, otherCollider = other } }
			};
		}

		// Unity sends the message to the collider's object and to its rigidbody's object.
		static void Send(Collider to, string message, object arg)
		{
			if (to.go.activeInHierarchy) to.go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			var rb = to.attachedRigidbody;
			if (rb != null && rb.go != to.go && rb.go.activeInHierarchy) rb.go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}
	}
}
