/*
 * Steers the bot's player along a NavMesh path. SetTarget follows a Transform and recomputes the
 * path once it has moved recalculatePathDist or more from the last path end. MoveToPoint goes to a
 * fixed point and recomputes only when the point changes or when forced. Each LateUpdate, unless
 * stop is set, it points movementDirection at the current path corner. It moves to the next corner
 * within stopingDistance and drops the path after the last one. Facing follows movement while the
 * player is not firing.
 */
using UnityEngine;


[RequireComponent(typeof(PlayerAI))]
public class PlayerAIMoveCtrl : MonoBehaviour
{
	public bool debugDrawPath;
	[HideInInspector]public bool stop = false;
	
	protected PlayerAI ai = null;
	
	public float stopingDistance = 1f;
	public float recalculatePathDist = 2f;
	
	protected Transform _target = null;
	protected Vector3 _targetPoint = Vector3.zero;
	
	private NavMeshPath path = null;
	private int currentPathPoint = 0;
	
	private NavMeshHit hit = new NavMeshHit();

	void OnDrawGizmos()
	{
		if (debugDrawPath && path != null && path.status != NavMeshPathStatus.PathInvalid)
		{
			Gizmos.color = Color.yellow;
			for (int i=1; i<path.corners.Length; ++i)
			{
				Gizmos.DrawLine(path.corners[i] + new Vector3(0, 1, 0), path.corners[i-1] + new Vector3(0, 1, 0));
			}
		}
	}
	
	void Start()
	{
		ai = GetComponent<PlayerAI>();
	}
	
	public void SetTarget(Transform target)
	{
		_target = target;
		
		_targetPoint = _target.position;
		CalculatePathTo(_targetPoint);
	}
	
	public void MoveToPoint(Vector3 point, bool forceRecalculate = false)
	{
		_target = null;
		
		// Unity's Vector3 equality is approximate, so a nearly identical point does not trigger a
		// new path.
		if ( ! forceRecalculate && _targetPoint == point)
		{
			return;
		}
		
		_targetPoint = point;
		CalculatePathTo(_targetPoint);
	}
	
	/// <summary>
	/// After a teleport, a path toward a fixed point is rebuilt from the new position. When
	/// following a Transform, the next update handles it instead.
	/// </summary>
	public void TeleportToPoint(Vector3 point)
	{
		ai.player.transform.position = point;
		
		if (_target == null && path != null)
		{
			MoveToPoint(_targetPoint, true);
		}
	}
	
	public NavMeshPathStatus getPathStatus()
	{
		if (path == null)
		{
			return NavMeshPathStatus.PathInvalid;
		}
		return path.status;
	}

	/// <summary>
	/// Reuses one NavMeshPath object. Both ends are snapped to the NavMesh within 5 units, all
	/// areas are allowed, and the corner index restarts at 0.
	/// </summary>
	private void CalculatePathTo(Vector3 pos)
	{
		if (path == null)
		{
			path = new NavMeshPath();
		}
		else
		{
			path.ClearCorners();
		}
		
		Vector3 start = FindNavmeshPoint(transform.position);
		Vector3 finish = FindNavmeshPoint(pos);
		
		NavMesh.CalculatePath(start, finish, -1, path);
		currentPathPoint = 0;
	}
	
	/// <summary>
	/// If no NavMesh point lies within 5 units, the raw position is used.
	/// </summary>
	private Vector3 FindNavmeshPoint(Vector3 objPos)
	{
		if (NavMesh.SamplePosition(objPos, out hit, 5f, -1))
		{
			return hit.position;
		}
		else
		{
			return objPos;
		}
	}
	
	void LateUpdate()
	{
		if (stop)
		{
			return;
		}
		
		UpdateMoveToTarget();
	}

	private void UpdateMoveToTarget()
	{
		if (ai.player.IsRespawning())
		{
			ai.player.moveController.movementDirection = Vector3.zero;
			return;
		}
		
		if (_target != null && Vector3.Distance(_target.transform.position, _targetPoint) >= recalculatePathDist)
		{
			_targetPoint = _target.transform.position;
			CalculatePathTo(_targetPoint);
		}
		
		if (path == null || path.status == NavMeshPathStatus.PathInvalid)
		{
			return;
		}
		
		// Example: with 3 corners, reaching corner index 2 raises the index to 3, which is 3 or
		// more, so the path ends and movement stops.
		if (Vector3.Distance(transform.position, path.corners[currentPathPoint]) < stopingDistance)
		{
			currentPathPoint++;
			if (currentPathPoint >= path.corners.Length)
			{
				path = null;
				currentPathPoint = 0;
				// Resetting the point means a later MoveToPoint to the same spot is not skipped,
				// unless that spot is the origin.
				_targetPoint = Vector3.zero;
				ai.player.moveController.movementDirection = Vector3.zero;
				
				return;
			}
		}
		
		ai.player.moveController.movementDirection = (path.corners[currentPathPoint] - transform.position).normalized;
		
		if (ai.player.fireController != null && ai.player.fireController.IsFiring() == false)
		{
			ai.player.moveController.facingDirection = ai.player.moveController.movementDirection;
		}
	}
}
