/*
 * Enemy state that attacks another wave enemy. GotDamageFrom remembers an AI attacker that can be
 * targeted, and CanEnter prefers that attacker when it is close; otherwise CanEnter picks the
 * nearest eligible wave enemy by the attack agent's distance. The master announces the target by
 * BehaviourCtrl type and id, and clients resolve it in AttackEnemyState_ChangeTarget. Update
 * leaves on timeout or a lost target. For range attackers it also leaves when the target is out of
 * sight from the firing spot, and then blocks re-entry for vetoIfNotVisible seconds.
 */
using UnityEngine;

class AttackEnemyState : AIState 
{
	public bool attackAir = false;
	public bool debugDrawing = false;

	public float vetoIfNotVisible = 1.5f;
	/// <summary>
	/// Time.time until which CanEnter refuses entry; -1 means no block.
	/// </summary>
	float vetoIfNotVisible_time = -1;

	GameObject target = null;
	NavMeshAgent agent;
	AttackAgent attackAgent;
	bool isRangeAttack = false;
	RangeAttack rangeAttack;
	AIController controller;

	public float attackDistance = 10;
	public float attackDistanceOnDamage = 10;
	public float stoppingDistance = 1;
	public Color debugColor = new Color( 1.0f, 1.0f, 1.0f, 0.5f );
	public int onLeaveAvoidancePriority = 50;
	public int onEnterAvoidancePriority = 45;
	public int onAttackAvoidancePriority = 40;

	GameObject gotDamageFrom = null;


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
		if ( attackAgent is RangeAttack )
		{
			rangeAttack = attackAgent as RangeAttack;
			isRangeAttack = true;
		}
		agent = GetComponent<NavMeshAgent>();
	}

	GameObject tryToAttack;
	/// <summary>
	/// Stores the resolved target even when not entered, so a later Enter uses it; the agent is
	/// retargeted only while the state is active.
	/// </summary>
	void AttackEnemyState_ChangeTarget( object[] parameters )
	{
		int type = (int)parameters[0];
		int id = (int)parameters[1];
		target = BehaviourCtrl.Find( id, type );
		UpdateStopingDistance();
		if ( entered )
			attackAgent.SetTarget( target, target );
	}

	public override bool Enter( AIController ctrl )
	{
		// Needs CanEnter to have set target. On the master, Enter also fails if the target has no
		// BehaviourCtrl to identify it to clients.
		if ( target == null )
			return false;

		if ( PhotonNetwork.isMasterClient )
		{
			var cmp = BehaviourCtrl.FindCtrl( target );
			if ( cmp == null )
				return false;
			
			AIManager.ReliableRPC( "AttackEnemyState_ChangeTarget", thisEnemy.uniqueId, cmp.type, cmp.id );
		}
		UpdateStopingDistance();
		attackAgent.SetTarget( target, target );

		controller = ctrl;
		lastTimeEntered = Time.time;
		enabled = true;
		entered = true;
		agent.avoidancePriority = onEnterAvoidancePriority;
		return true;
	}

	/// <summary>
	/// Adds the target's own agent radius: for example, radius 0.5 plus stoppingDistance 1 stops
	/// the unit 1.5 from the target's centre. Targets without an agent use stoppingDistance alone.
	/// </summary>
	void UpdateStopingDistance()
	{
		float stopDist = stoppingDistance;
		if ( target != null && target.GetComponent<NavMeshAgent>() != null )
			stopDist = target.GetComponent<NavMeshAgent>().radius + stoppingDistance;
		agent.stoppingDistance = stopDist;
	}

	public override void Leave()
	{
		controller = null;
		lastTimeLeft = Time.time;
		agent.Stop();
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
		if ( vetoState >= 0 && Time.time - lastTimeLeft < vetoState )
			return false;

		if ( Time.time <= vetoIfNotVisible_time )
			return false;

		if ( attackAgent.disabled )
			return false;

		// The remembered attacker wins only if both its 2D distance and its attack distance are
		// under attackDistanceOnDamage. It is cleared either way, so each hit is used once.
		if ( gotDamageFrom != null )
		{
			if ( MathFS.Distance2D( gotDamageFrom.transform.position, transform.position ) < attackDistanceOnDamage )
			{
				if ( attackAgent.GetAttackDistanceTo( gotDamageFrom.transform.position ) < attackDistanceOnDamage )
				{
					target = gotDamageFrom;
					gotDamageFrom = null;
					return true;
				}
			}

			gotDamageFrom = null;
		}

		float closest = attackDistance;
		target = null;
		foreach( Wave wave in WaveController.GetWaves() )
		{
			if ( wave == null )
				continue;

			var enemies = wave.GetEnemies();
			for ( int i = 0; i < enemies.Count; i++ )
			{
				if ( enemies[i] == null )
					continue;

				// Skips this unit itself, missing objects, and flyers unless attackAir is set.
				if ( enemies[i].go == this.gameObject )
					continue;
				if ( enemies[i].go == null )
					continue;
				if ( enemies[i].isFlying && !attackAir )
					continue;

				var dist = MathFS.Distance2D(enemies[i].go.transform.position, transform.position );

				if ( dist > attackDistance )
					continue;

				Health health = Health.FindHealth( enemies[i].go );
				if ( health.hidden )
					continue;
                if ( !health.CanTargetingFrom( thisHealth ) )
					continue;

				dist = attackAgent.GetAttackDistanceTo( enemies[i].go.transform.position );
				// Ties keep the earlier enemy, because an equal distance is rejected.
				if ( dist >= closest )
					continue;

				closest = dist;
				target = enemies[i].go;
			}
		}

		return target != null;
	}

	/// <summary>
	/// Only AI enemies that can be targeted are remembered, and the attack agent is told about the
	/// hit at once.
	/// </summary>
	public override void GotDamageFrom( GameObject go )
	{
		if ( go != null && go.GetComponent<AIEnemy>() != null )
		{
            Health health = Health.FindHealth( go );
            if ( health.CanTargetingFrom( thisHealth ) )
			{
				attackAgent.OnDamage( go );
				gotDamageFrom = go;
			}
		}
	}

	public override void Synch()
	{
		if ( PhotonNetwork.isMasterClient )
		{
			var cmp = BehaviourCtrl.FindCtrl( target );
			if ( cmp == null )
				return;
			
			AIManager.ReliableRPC( "AttackEnemyState_ChangeTarget", thisEnemy.uniqueId, cmp.type, cmp.id );
		}
	}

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
			if ( vetoIfNotVisible > 0 && isRangeAttack )
			{
				// A ranged unit that has reached its spot but cannot see the target's collider
				// leaves the state and is blocked for vetoIfNotVisible seconds (1.5 by default).
				if ( rangeAttack.HasReached() && !rangeAttack.IsVisible( rangeAttack.GetTargetUnit().collider ) )
				{
					controller.OnLeave( this );
					Leave();
					vetoIfNotVisible_time = Time.time + vetoIfNotVisible;
					return;
				}
			}
		}
		if ( target == null )
		{
			controller.OnLeave( this );
			Leave();
			return;	
		}

		if ( target != null )
			attackAgent.Attack();
	}
}
