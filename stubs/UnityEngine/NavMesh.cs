// Stand-in for Unity's navigation (engine not rebuilt): an agent that walks straight to its destination at its speed,
// and NavMesh queries answered from the straight line (every point is on the mesh, every path is complete).
using System;

namespace UnityEngine
{
	public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

	public struct NavMeshHit
	{
		public Vector3 position, normal;
		public float distance;
		public bool hit;
	}

	public class NavMeshPath
	{
		public Vector3[] corners = new Vector3[0];
		public NavMeshPathStatus status = NavMeshPathStatus.PathInvalid;
		public void ClearCorners() { corners = new Vector3[0]; }
	}

	public static class NavMesh
	{
		public const int AllAreas = -1;

		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			hit = new NavMeshHit { position = sourcePosition, normal = Vector3.up, distance = 0f, hit = true };
			return true;
		}

		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
		{
			path.corners = new[] { sourcePosition, targetPosition };
			path.status = NavMeshPathStatus.PathComplete;
			return true;
		}
	}

	public class NavMeshObstacle : Behaviour
	{
		public float radius = 0.5f;
	}

	public class NavMeshAgent : Behaviour
	{
		public float speed = 3.5f, stoppingDistance, radius = 0.5f;
		public int avoidancePriority = 50;
		public bool updateRotation = true;
		Vector3 target, currentVelocity;
		bool hasTarget, stopped, velocitySet;

		public Vector3 destination { get { return hasTarget ? target : transform.position; } set { SetDestination(value); } }
		public bool SetDestination(Vector3 target) { this.target = target; hasTarget = true; return true; }
		public bool pathPending { get { return false; } }
		public NavMeshPathStatus pathStatus { get { return NavMeshPathStatus.PathComplete; } }
		public NavMeshPath path
		{
			get
			{
				var p = new NavMeshPath { status = NavMeshPathStatus.PathComplete };
				if (hasTarget) p.corners = new[] { transform.position, target };
				return p;
			}
		}
		public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) { return NavMesh.CalculatePath(transform.position, targetPosition, NavMesh.AllAreas, path); }

		// Distance on the ground plane: the agent walks flat and takes the destination's height. An agent that has
		// walked up to its stopping distance (within rounding) reports that distance, so it counts as arrived.
		public float remainingDistance
		{
			get
			{
				if (!hasTarget) return 0f;
				float d = Flat(target - transform.position).magnitude;
				return d - stoppingDistance < 1e-4f ? Mathf.Min(d, stoppingDistance) : d;
			}
		}
		public Vector3 desiredVelocity
		{
			get
			{
				if (!hasTarget || stopped || remainingDistance <= stoppingDistance) return Vector3.zero;
				return Flat(target - transform.position).normalized * speed;
			}
		}
		// A velocity set from outside moves the agent for the next step instead of its own.
		public Vector3 velocity { get { return currentVelocity; } set { currentVelocity = value; velocitySet = true; } }

		public void Stop() { stopped = true; currentVelocity = Vector3.zero; }
		public void Resume() { stopped = false; }
		public void Move(Vector3 offset) { transform.position += offset; }
		public bool Warp(Vector3 newPosition) { transform.position = newPosition; hasTarget = false; currentVelocity = Vector3.zero; return true; }

		// Run by Physics.Step once a frame for enabled agents of active objects.
		internal void Step(float dt)
		{
			if (dt <= 0f) return;
			Vector3 pos = transform.position, move;
			if (velocitySet) { velocitySet = false; move = currentVelocity * dt; }
			else
			{
				Vector3 want = desiredVelocity;
				if (want == Vector3.zero) { currentVelocity = Vector3.zero; return; }
				move = want.normalized * Mathf.Min(speed * dt, remainingDistance - stoppingDistance);
			}
			Vector3 next = pos + move;
			if (hasTarget && !stopped) next.y = target.y;
			transform.position = next;
			currentVelocity = move / dt;
			Vector3 flat = Flat(move);
			if (updateRotation && flat.sqrMagnitude > 1e-8f) transform.rotation = Quaternion.LookRotation(flat);
		}

		static Vector3 Flat(Vector3 v) { return new Vector3(v.x, 0f, v.z); }
	}
}
