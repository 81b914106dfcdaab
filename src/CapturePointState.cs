/*
 * Sends the enemy to a stand point of a nearby capture point that its team does not already fully
 * hold. CanEnter picks the first point in CapturePoint.allPoints that is within AgroDistance and
 * is neither locked nor fully captured by this team. On the master, Enter picks a stand point,
 * increments its owners count, sets the agent's destination and broadcasts the point id and
 * stand-point index. Other clients look up the same stand point from the values received through
 * CapturePointState_ChangeTarget. Leave decrements the owners count, and Update on the master
 * leaves on timeout, on lock, or once the team holds the point.
 */
using UnityEngine;
using System.Collections.Generic;

internal class CapturePointState : AIState
{

	public float AgroDistance = 4.0f;
	public float stoppingDistance = 3.0f;

	public int onLeaveAvoidancePriority = 50;
	public int onEnterAvoidancePriority = 45;
	public int onAttackAvoidancePriority = 40;

	protected NavMeshAgent agent;
	protected AIController controller;

	CapturePoint point2Capture;

	List<CapturePoint.StandPointUsage> myPoints;

	/// <summary>
	/// -1 means no stand point is held, so Leave knows whether to release one.
	/// </summary>
	int indexOfCurentStandPoint = -1;

	public override void Init()
	{
		agent = GetComponent<NavMeshAgent>();
		myPoints = new List<CapturePoint.StandPointUsage>();
	}

	private void CapturePointState_ChangeTarget(object[] parameters)
	{
		int uniqueId = (int)parameters[0];
		
		indexOfCurentStandPoint = (int)parameters[1];
		
		point2Capture = CapturePoint.Get(uniqueId);
	}

	public override bool Enter(AIController ctrl)
	{
		// These are set before any check, so they change even when Enter then returns false.
		controller = ctrl;
		lastTimeEntered = Time.time;
		agent.stoppingDistance = stoppingDistance;

		if(PhotonNetwork.isMasterClient)
		{
			// Starts with the first sorted point, then takes the first later point whose NavMesh
			// path is shorter than twice AgroDistance. Path length is the sum of the
			// corner-to-corner segments. With AgroDistance 4, the first point from index 1 on with
			// a path under 8 wins. An incomplete path stays at float.MaxValue and is never picked.
			CapturePoint.StandPointUsage [] points = point2Capture.GetSortedStandPoints();
			if(points == null || points.Length <= 0) return false;
			CapturePoint.StandPointUsage pointUsage = points[0];	
			
			if(points.Length > 1)
			{
				for(int i = 1; i < points.Length; i++)
				{
					NavMeshPath navpath = new NavMeshPath();
					agent.CalculatePath(points[i].standPoint.position, navpath);
					float distance = float.MaxValue;
					if( navpath.status == NavMeshPathStatus.PathComplete ) 
					{
						distance = 0.0f;
						for (var j = 1; j < navpath.corners.Length; ++j) 
						{ 
							distance += Vector3.Distance(navpath.corners[j], navpath.corners[j-1]);       
						}						
					}					
					
					if(distance < AgroDistance * 2.0f) 
					{
						pointUsage = points[i];
						break;
					}
				}
			}
			// This increment is paired with the decrement in Leave.
			pointUsage.owners ++;
			agent.SetDestination(pointUsage.standPoint.position);
			agent.Resume();	
			indexOfCurentStandPoint = pointUsage.index;
			SynchPoint();	
		}
		else
		{
			// Non-master clients use the point and index received through the RPC; without a
			// matching stand point they enter but do not move.
			if(point2Capture == null) return false;
			CapturePoint.StandPointUsage su = point2Capture.FindStandPointByIndex(indexOfCurentStandPoint);
			if(su != null)
			{
				agent.SetDestination(su.standPoint.position);
				agent.Resume();	
			}
		}
		enabled = true;
		entered = true;
		agent.avoidancePriority = onEnterAvoidancePriority;
		return true;
	}

	protected void SynchPoint()
	{
		int ind = indexOfCurentStandPoint;
		AIManager.ReliableRPC("CapturePointState_ChangeTarget", thisEnemy.uniqueId, 
			new object[]{point2Capture.uniqueId, ind});
	}

	public override void Leave()
	{
		// Only a valid index is released; -1 means no stand point is held.
		if(indexOfCurentStandPoint >= 0)
		{
			CapturePoint.StandPointUsage su = point2Capture.FindStandPointByIndex(indexOfCurentStandPoint);
			if(su != null)
			{
				su.owners --;
			}
		}
		controller = null;
		lastTimeLeft = Time.time;
		agent.Stop();
		indexOfCurentStandPoint = -1;
		enabled = false;
		entered = false;
		agent.avoidancePriority = onLeaveAvoidancePriority;
	}


	public override bool IsLocked()
	{
		return false;
	}		

	public override bool CanEnter()
	{
		if(vetoState >= 0.0f && Time.time - lastTimeLeft < vetoState)
		{
			return false;
		}

		foreach(CapturePoint p in CapturePoint.allPoints)
		{
			// Uses 3D distance, and the first qualifying point in list order is chosen.
			if((p.IsFullyCaptured() && p.CapturedByTeam() == thisEnemy.teamId) || p.IsLocked()) continue;
			if(Vector3.Distance(p.transform.position, this.transform.position) <= AgroDistance)
			{
				point2Capture = p;
				return true;
			}
		}
		return false;
    }
	public override void GotDamageFrom(GameObject go)
	{ 
	}

	public override void Synch()
	{
		if(PhotonNetwork.isMasterClient)
		{
			SynchPoint();
		}
	}

	public virtual void Update()
	{
		if(!entered)
		{
			return;
		}
		if(MoveState.HasReached(agent) == true)
		{
			agent.avoidancePriority = onAttackAvoidancePriority;
		}
		else
		{
			agent.avoidancePriority = onEnterAvoidancePriority;
		}

		if(PhotonNetwork.isMasterClient)
		{
			if(continueState >= 0.0f && Time.time - lastTimeEntered > continueState)
			{
				controller.OnLeave(this);
				Leave();
				return;
			}
			// Leaves once the point is gone, locked, or fully held by this enemy's team.
			if(point2Capture == null ||
			   point2Capture.state == CapturePoint.State.Lock ||
				(point2Capture.IsFullyCaptured() && point2Capture.CapturedByTeam() == thisEnemy.teamId))
			{
				controller.OnLeave(this);
				Leave();
				return;
			}
		}
	}
}
