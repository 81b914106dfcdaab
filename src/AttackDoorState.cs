/*
 * Enemy state that attacks a wall by walking to one of its move points. The master chooses the
 * wall and point in CanEnter and shares them with other clients by reliable RPC. ChangeTarget
 * sends the wall's BehaviourCtrl type and id together with the stand point's index, and
 * AttackDoorState_ChangeTarget resolves them back into objects and hands both to the attack agent.
 * Update switches the avoidance priority between approaching and attacking and keeps calling
 * Attack.
 */
using UnityEngine;

class AttackDoorState : AIState 
{
	public bool debugDrawing = false;

	public float attackDistance = 10;
	public float stoppingDistance = 1;
	public Color debugColor = new Color( 1.0f, 1.0f, 1.0f, 0.5f );
	public int onLeaveAvoidancePriority = 50;
	public int onEnterAvoidancePriority = 40;
	public int onAttackAvoidancePriority = 40;

	protected GameObject target = null;
	protected GameObject standTarget = null;
	protected NavMeshAgent agent;
	protected AttackAgent attackAgent;
	protected AIController controller;


	void OnDrawGizmos()
	{
		if ( debugDrawing )
		{
			Gizmos.color = debugColor;
			Gizmos.DrawSphere( transform.position, attackDistance );
		}
	}

	
	public override void Init() 
	{
		attackAgent = GetComponent<AttackAgent>();
		agent = GetComponent<NavMeshAgent>();
	}

	/// <summary>
	/// Runs on the master and expects target to carry a BehaviourCtrl.
	/// </summary>
	protected virtual void ChangeTarget()
	{
		var cmp = target.GetComponent<BehaviourCtrl>();
		int standPointIndex = Walls.GetStandPointIndex( target, standTarget );
		AIManager.ReliableRPC( "AttackDoorState_ChangeTarget", thisEnemy.uniqueId, cmp.type, cmp.id, standPointIndex );
	}

	/// <summary>
	/// Drops the message when the ids are negative, the index is -1 or the wall cannot be found,
	/// which leaves the previous target in place.
	/// </summary>
	protected virtual void AttackDoorState_ChangeTarget( object[] parameters )
	{
		int type = (int)parameters[0];
		int id = (int)parameters[1];
		if ( id < 0 || type < 0 )
			return;
		int standPointIndex = (int)parameters[2];
		if ( standPointIndex == -1 )
			return;

		GameObject t = BehaviourCtrl.Find( id, type );
		if ( t == null )
			return;

		target = t;
		standTarget = Walls.FindStandPoint( target, standPointIndex );
		attackAgent.SetTarget( target, standTarget );
	}

	public override bool Enter( AIController ctrl )
	{
		agent.stoppingDistance = stoppingDistance;
		if ( target != null )
		{
			attackAgent.SetTarget( target, standTarget );
			if ( PhotonNetwork.isMasterClient )
				ChangeTarget();
		}

		controller = ctrl;
		lastTimeEntered = Time.time;
		entered = true;
		enabled = true;
		// Unity treats a lower avoidancePriority as more important, so the 40 used while
		// approaching or attacking outranks the 50 set on leave.
		agent.avoidancePriority = onEnterAvoidancePriority;
		return true;
	}

	public override void Leave()
	{
		controller = null;
		lastTimeLeft = Time.time;
		agent.Stop();
		entered = false;
		enabled = false;
		agent.avoidancePriority = onLeaveAvoidancePriority;
	}

	public override bool IsLocked()
	{
		return false;
	}

	public override bool CanEnter()
	{
		if ( vetoState >= 0 && Time.time - lastTimeLeft < vetoState )
			return false;

		if ( attackAgent.disabled )
			return false;

		// dist starts at attackDistance and shrinks to each accepted point's attack distance, so
		// the last point accepted is the nearest by that measure.
		float dist = attackDistance;
		target = null;
		foreach( Walls.WallInfo wi in Walls.allWallsInfo )
		{
			for( int i = 0; i < wi.movePoints.Length; i++ )
			{
				if ( wi.movePoints[i] == null )
					continue;
				if ( MathFS.Distance2D( wi.movePoints[i].transform.position, transform.position ) > dist )
					continue;
                Health health = Health.FindHealth( wi.wall );
                // Once the wall cannot be targeted, the rest of that wall's points are skipped.
                if ( !health.CanTargetingFrom( thisHealth ) )
					break;
				var newDist = attackAgent.GetAttackDistanceTo( wi.movePoints[i].transform.position );
				if ( newDist > dist )
					continue;
				dist = newDist;
				target = wi.wall;
				standTarget = wi.movePoints[i];
			}
		}
		if ( target != null )
		{
			// The nearest wall is kept, but the stand point is re-rolled among that wall's move
			// points (the integer Random.Range excludes its upper bound). A null roll keeps the
			// nearest point.
			foreach( Walls.WallInfo wi in Walls.allWallsInfo )
			{
				if ( wi.wall != target )
					continue;
				GameObject randomPoint = wi.movePoints[ Random.Range( 0, wi.movePoints.Length ) ];
				if ( randomPoint != null )
					standTarget = randomPoint;
				break;
			}
		}
		return target != null;
	}

	public override void GotDamageFrom( GameObject go )
	{
		attackAgent.OnDamage( go );
	}

	public override void Synch()
	{
		if ( PhotonNetwork.isMasterClient && target != null )
			ChangeTarget();
	}

	/// <summary>
	/// Every client keeps attacking while a target is set; only the master ends the state on
	/// timeout or when the target is lost.
	/// </summary>
	void Update()
	{
		if ( !entered )
			return;
		if ( MoveState.HasReached( agent ) )
			agent.avoidancePriority = onAttackAvoidancePriority;
		else
			agent.avoidancePriority = onEnterAvoidancePriority;

		if ( PhotonNetwork.isMasterClient )
		{
			if ( continueState >= 0 && Time.time - lastTimeEntered > continueState )
			{
				controller.OnLeave( this );
				Leave();
				return;
			}
			if ( target == null )
			{
				controller.OnLeave( this );
				Leave();
				return;
			}
		}

		if ( target != null )
			attackAgent.Attack();
	}
}
