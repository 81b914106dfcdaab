/*
 * Steers a unit's facing and corrects its position on top of a NavMeshAgent whose own rotation is
 * turned off. Every 0.2 seconds by default it samples a ground point below the unit into a
 * three-slot ring buffer, and it turns toward the motion from the oldest sample, so facing follows
 * actual movement rather than the agent's plans. A target position set from outside is blended
 * toward or teleported to, depending on the distance. The history is reset whenever the agent or
 * controller toggles or LookAt forces a facing, so stale samples cannot swing the unit around.
 * FixedUpdate zeroes the agent's velocity whenever the desired speed is at or below minVelocity.
 */
using System;
using UnityEngine;

public class Navigator : MonoBehaviour
{
    public bool flyMode;
    public Transform rotationPart;
    public bool reinforcementMode;
    public float latePosUpdateTime = 0.2f;

    const int LATE_POS_COUNT = 3;

    private NavMeshAgent agent;
    private bool _savedAgentState;
    private AIEnemy _ai;
    private bool _lookAtOnThisFrame;
    private Vector3 _targetPos;
    private bool targetPosUpdated;

    public float minVelocity = 0.7f;

    /// <summary>
    /// Ring buffer of recent ground points. _curentLateIndex is the next slot to overwrite, which
    /// is also the oldest sample.
    /// </summary>
    Vector3[] _latePos = new Vector3[LATE_POS_COUNT];
    private bool debugDrawing = true;
    private float _updLatePosTime;
    private int _curentLateIndex;

    public float blendStartDistance = 0.3f;
    public float blendEndDistance = 4f;

    void OnDrawGizmos()
    {
        if (debugDrawing)
        {
            Gizmos.color = Color.blue;
            for (int i = 0; i < _latePos.Length; i++)
            {
                Gizmos.DrawSphere(_latePos[i] + new Vector3(0,4,0), 0.1f);
            }
        }
    }

    void Start()
    {
        agent = GetComponent<NavMeshAgent>();
	    // Rotation is driven by UpdateRotation instead of the agent.
	    agent.updateRotation = false;
        ResetLatePos();
        _ai = GetComponent<AIEnemy>();
        // Records whether the navigator is active. LateUpdate compares against this to detect
        // changes.
        _savedAgentState = agent.enabled && !_ai.CtrlIsStoped;

        try
        {
            // Reinforcements on the local player's team get a capsule 0.2 smaller than their nav
            // obstacle. Any exception from missing components or the player is swallowed, which
            // leaves the collider unchanged.
            if (reinforcementMode && Player.localPlayer.teamID == GetComponent<UnitBase>().teamId)
            {
                var capsuleCollider = GetComponent<CapsuleCollider>();
                if (capsuleCollider != null)
                    capsuleCollider.radius = GetComponent<NavMeshObstacle>().radius - 0.2f;
            }
        }
        catch (Exception)
        {
            
        }
    }


    /// <summary>
    /// The facing is flattened to the horizontal plane. The flag makes the next LateUpdate skip
    /// movement-based rotation, and the history reset prevents old positions from turning the unit
    /// back.
    /// </summary>
    public void LookAt(Vector3 dir)
    {
        transform.forward = new Vector3(dir.x, 0, dir.z);
        if (rotationPart != null)
        {
              rotationPart.forward = transform.forward;
        }
        ResetLatePos();
        _lookAtOnThisFrame = true;
    }

    void FixedUpdate()
    {
        if (!agent.enabled)
            return;
        float desiredSpeed = agent.desiredVelocity.magnitude;

        // When the desired speed is at or below minVelocity (0.7 by default), the velocity is
        // zeroed to stop slow creeping.
        if (desiredSpeed > minVelocity)
        {
        }
        else
        {
            agent.velocity = Vector3.zero;
        }
    }   

    void LateUpdate()
    {
        var isAgentEnabled = agent.enabled && !_ai.CtrlIsStoped;
	    // Any switch of the agent or the controller stop state clears the history, so the first
	    // samples after the switch are not compared with a position from before it.
	    if (_savedAgentState != isAgentEnabled)
	    {
	        _savedAgentState = isAgentEnabled;
	        ResetLatePos();
	    }

	    if (!_savedAgentState)
	        return;

		if (_lookAtOnThisFrame)
		{
			_lookAtOnThisFrame = false;
			ResetLatePos();
			return;
		}

        UpdateRotation();
        UpdatePosition();
    }

    /// <summary>
    /// Write-only. Setting it starts a correction that UpdatePosition applies in later LateUpdates
    /// until the unit is within blendStartDistance.
    /// </summary>
    public Vector3 targetPosition
    {
        set
        {
            _targetPos = value;
            targetPosUpdated = true;
        }
    }

    private void UpdatePosition()
    {
       if (targetPosUpdated)
       {
           var distance = Vector3.Distance(transform.position, _targetPos);
           if(distance <= blendStartDistance) 
               targetPosUpdated = false;
           else
           {
               // The blend maps the distance between 0.3 and 4 onto 0 to 1. At distance 2.15 the
               // blend is 0.5, which is clamped to 0.4, so the unit moves 40% of the way this
               // frame. At 4 or more it teleports, and at 0.3 or less the correction ends.
               var blend = (distance - blendStartDistance)/(blendEndDistance - blendStartDistance);
               if (blend >= 1f)
               {
                   TeleportTo(_targetPos);
                   targetPosUpdated = false;
               }
               else
               {
                   blend = Mathf.Clamp(blend, 0.05f, 0.4f); 
                   MoveTo(Vector3.Lerp(transform.position, _targetPos, blend));
               }
           }
       }
    }

    protected void ResetLatePos()
    {
        for (int i = 0; i < _latePos.Length; i++)
        {
            _latePos[i] = transform.position;
        }
    }

    public void MoveTo(Vector3 position)
    {
        // With the agent on, the move goes through agent.Move so it stays on the navmesh.
        // Otherwise the rigidbody is moved.
        if (agent.enabled)
            agent.Move(position - transform.position);
        else
        {
            GetComponent<Rigidbody>().MovePosition(position);
        }
    }

    public void TeleportTo(Vector3 position)
    {
        transform.position = position;
        // Warp keeps the agent's internal position in sync with the transform.
        agent.Warp(position);
    }

    private void UpdateRotation()
    {
        if (Time.time > _updLatePosTime)
        {
            _updLatePosTime = Time.time + latePosUpdateTime;
            // Casts down from 1 unit above the pivot, up to 200 units, against layer 8 only. In
            // fly mode, or with no hit, the unit's own position is stored.
            var ray = new Ray(transform.position + new Vector3(0, 1f, 0), Vector3.down);
            RaycastHit hit;
            int mask = 1 << 8;
            if (!flyMode && Physics.Raycast(ray, out hit, 200f, mask))
            {
                _latePos[_curentLateIndex] = hit.point;                
            }
            else
            {
                _latePos[_curentLateIndex] = transform.position;
            }
            _curentLateIndex = (_curentLateIndex + 1) % LATE_POS_COUNT;
        }

        // After the index advances, it points at the oldest sample. The direction therefore spans
        // about two to three sample intervals of movement, and movement under 0.3 leaves the
        // facing unchanged.
        var dir = transform.position - _latePos[_curentLateIndex];
        if (dir.magnitude < 0.3f)
            return;

		var oldUp = rotationPart != null ? rotationPart.forward : transform.forward;

        var speedBasedSmooth = 1.0f;
        if (speedBasedSmooth < 0.06f)
            return;

	    // Under 90 degrees the vectors are slerped directly. Larger turns use a quaternion slerp
	    // toward LookRotation instead. In both cases the body keeps only the horizontal part,
	    // while rotationPart also gets the pitch.
	    var angle = Vector3.Angle(dir, oldUp);
	    if (angle < 90f)
	    { // rotation axis is sameish, dont use quat
		    dir = Vector3.Slerp(oldUp, dir, Time.deltaTime*4f*speedBasedSmooth);

		    transform.forward = new Vector3(dir.x, 0, dir.z);
		    if (rotationPart != null)
		    {
				rotationPart.forward = dir;
		    }
	    } else
	    {
			var look = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(dir.normalized), Time.deltaTime*5f*speedBasedSmooth);
			var tmp = look*Vector3.forward;
			transform.forward = new Vector3(tmp.x, 0, tmp.z);
			if (rotationPart != null)
			{
				rotationPart.rotation = look;
			}
	    }
    }

    void OnCollisionEnter(Collision col)
    {
        if (!agent.enabled)
            return;

        // A teammate player bumping the unit pushes the agent sideways. The offset is projected
        // onto the player's right axis, normalized and scaled to 3, so the unit steps aside along
        // the player's lateral axis.
        if (Player.IsPlayer(col.gameObject) && col.gameObject.GetComponent<Player>().teamID == GetComponent<Health>().teamId)
        {
            var dir = transform.position - col.transform.position;
            agent.velocity += Vector3.Project(dir, col.transform.right).normalized * 3f;
        }
    }

    /// <summary>
    /// Snaps to the nearest navmesh point within the radius on any area. If none is found, the
    /// input point is returned unchanged.
    /// </summary>
    public static Vector3 FindNavmeshPosition(Vector3 targetPos, float searchRadius = 2f)
    {
        NavMeshHit hit = new NavMeshHit();
        if (NavMesh.SamplePosition(targetPos, out hit, searchRadius, -1))
        {
            return hit.position;
        }
        return targetPos;
    }
}
