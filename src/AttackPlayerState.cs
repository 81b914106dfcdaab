/*
 * Enemy state that attacks one player, identified across clients by PhotonView viewID. On the
 * master, CanEnter chooses either a player that just hit this unit or the first in-range player it
 * can target. Enter then broadcasts that choice so every client aims the attack agent at it.
 * Damage seen on a non-master client is forwarded with the network time to OnGotDamageFrom, which
 * keeps only the newest report. Clients only keep attacking; the master alone ends the state on
 * death, timeout, lost sight or range.
 */
using UnityEngine;

class AttackPlayerState : AIState 
{
	public bool debugDrawing = false;

	NavMeshAgent agent;
	AttackAgent attackAgent;
	bool isRangeAttack = false;
	RangeAttack rangeAttack;
	AIController controller;

	GameObject _canAttackPlayer = null;
	/// <summary>
	/// The setter caches the Player component so Update can check invisibility each frame without a
	/// lookup; a null value keeps the old cached component.
	/// </summary>
	GameObject canAttackPlayer
	{
		get
		{
			return _canAttackPlayer;
		}
		set
		{
			_canAttackPlayer = value;
			if ( value != null )
				canAttackPlayerComp = canAttackPlayer.GetComponentInChildren<Player>();
		}
	}
	GameObject gotDamageFrom = null;
	float gotDamageTime = 0;
	Player canAttackPlayerComp;

	public float vetoIfNotVisible = 1.5f;
	float vetoIfNotVisible_time = -1;

	public float stoppingDistance = 1;
	public float attackDistance = 10;
	public float attackDistanceOnDamage = 10;
	public float breakAttackOnDamage = 12;
	public Color debugColor = new Color( 1.0f, 1.0f, 1.0f, 0.5f );
	public int onLeaveAvoidancePriority = 50;
	public int onEnterAvoidancePriority = 45;
	public int onAttackAvoidancePriority = 40;

	/// <summary>
	/// True when entry came from being hit, which lets Update chase beyond attackDistance for a
	/// while.
	/// </summary>
	bool enteredByAttack = false;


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

	/// <summary>
	/// Ignored when no player has the viewID. Otherwise the target is stored, but the agent is
	/// retargeted only while the state is entered.
	/// </summary>
	void AttackPlayerState_ChangeTarget( object[] parameters )
	{
		int viewId = (int)parameters[0];
		foreach( GameObject go in Player.allPlayers )
		{
			if ( go.GetComponent<PhotonView>().viewID == viewId )
			{
				canAttackPlayer = go;
				if ( entered )
					SetTarget( canAttackPlayer );
				break;
			}
		}
	}

	/// <summary>
	/// Relies on CanEnter or an earlier RPC having set canAttackPlayer, whose viewID is then
	/// broadcast.
	/// </summary>
	public override bool Enter( AIController ctrl )
	{
		controller = ctrl;
		lastTimeEntered = Time.time;

		SetTarget( canAttackPlayer );

		if ( PhotonNetwork.isMasterClient )
			AIManager.ReliableRPC( "AttackPlayerState_ChangeTarget", thisEnemy.uniqueId, canAttackPlayer.GetComponent<PhotonView>().viewID );

		entered = true;
		enabled = true;
		agent.avoidancePriority = onEnterAvoidancePriority;
		return true;
	}

	protected void SetTarget( GameObject player )
	{
		agent.stoppingDistance = stoppingDistance;
		attackAgent.SetTarget( player, player );
	}

	public override void Leave()
	{
		controller = null;
		lastTimeLeft = Time.time;
		if ( agent.enabled )
			agent.Stop();
		gotDamageFrom = null;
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

		if ( Time.time <= vetoIfNotVisible_time )
			return false;

		if ( attackAgent.disabled )
			return false;

		// The attacker is preferred when it is within attackDistanceOnDamage by both measures; if
		// not, it is dropped and the range scan runs.
		if ( gotDamageFrom != null )
		{
			attackAgent.OnDamage( gotDamageFrom );

			if ( MathFS.Distance2D( transform.position, gotDamageFrom.transform.position ) < attackDistanceOnDamage )
			{
				if ( attackAgent.GetAttackDistanceTo( gotDamageFrom.transform.position ) < attackDistanceOnDamage )
				{
					canAttackPlayer = gotDamageFrom;
					gotDamageFrom = null;

					enteredByAttack = true;
					return true;
				}
			}
		}
		gotDamageFrom = null;

		// Takes the first qualifying player in allPlayers order, not the nearest.
		foreach( GameObject go in Player.allPlayers )
		{
			Player player = go.GetComponentInChildren< Player >();
			if ( player.isInvisible )
				continue;
			Vector3 playerPos = go.transform.position;
			if ( MathFS.Distance2D( transform.position, playerPos ) > attackDistance )
				continue;

			Health health = Health.FindHealth( go );
			if ( health.IsDead() )
				continue;
            if ( !health.CanTargetingFrom( thisHealth ) )
				continue;

			var newDist = attackAgent.GetAttackDistanceTo( playerPos );
			if ( newDist <= attackDistance )
			{
				enteredByAttack = false;
				canAttackPlayer = go;
				return true;
			}
		}
		return false;
	}

	public override void GotDamageFrom( GameObject go )
	{
		if ( go != null && Player.IsPlayer( go ) )
		{
			Player player = go.GetComponentInChildren< Player >();
			if ( player.isInvisible )
				return;
			
			GameObject playerGo = go;

            Health health = Health.FindHealth( go );
            if ( health.CanTargetingFrom( thisHealth ) )
			{
				// The master records the hit directly. Other clients send it with
				// PhotonNetwork.time so the master can order the reports.
				if ( PhotonNetwork.isMasterClient )
				{
					gotDamageFrom = playerGo;
					gotDamageTime = Time.time;
				}
				else
				{
					int viewId = playerGo.GetComponent<PhotonView>().viewID;
					AIManager.ReliableRPC( "OnGotDamageFrom", thisEnemy.uniqueId, viewId, PhotonNetwork.time );
				}
			}
		}
	}
	public void OnGotDamageFrom( object[] parameters )
	{
		int viewId = (int)parameters[0];
		double time = (double)parameters[1];
		// The network time is mapped onto the local frame clock; older or repeated reports are ignored.
		float localTime = Time.time - (float)( PhotonNetwork.time - time );
		// Example: with Time.time 100, network time now 5000.3 and a report sent at 5000.1,
		// localTime is 99.8, and it is accepted only if it is later than gotDamageTime.
		if ( localTime > gotDamageTime )
		{
			foreach( GameObject go in Player.allPlayers )
			{
				if ( go.GetComponent<PhotonView>().viewID == viewId )
				{
					gotDamageFrom = go;
					break;
				}
			}
			// The timestamp advances even when no player matches the viewID.
			gotDamageTime = localTime;
		}
	}

	public override void Synch()
	{
		if ( PhotonNetwork.isMasterClient )
			AIManager.ReliableRPC( "AttackPlayerState_ChangeTarget", thisEnemy.uniqueId, canAttackPlayer.GetComponent<PhotonView>().viewID );
	}

	void Update()
	{
		if ( !entered )
			return;
		if ( canAttackPlayer == null || canAttackPlayerComp.isInvisible )
		{
			if ( PhotonNetwork.isMasterClient )
			{
				controller.OnLeave( this );
				Leave();
			}
			return;
		}
		if ( MoveState.HasReached( agent ) )
			agent.avoidancePriority = onAttackAvoidancePriority;
		else
			agent.avoidancePriority = onEnterAvoidancePriority;

		// Non-master clients only attack; every exit decision stays on the master.
		if ( !PhotonNetwork.isMasterClient )
		{
			attackAgent.Attack();
			return;
		}

		if ( canAttackPlayer.GetComponentInChildren<Health>().IsDead() )
		{
			controller.OnLeave( this );
			Leave();
			agent.Stop();
			return;
		}

		if ( continueState >= 0 && Time.time - lastTimeEntered > continueState )
		{
			controller.OnLeave( this );
			Leave();
			return;
		}

		if ( vetoIfNotVisible > 0 && isRangeAttack )
		{
			if ( rangeAttack.HasReached() && !rangeAttack.IsVisible( rangeAttack.GetTargetUnit().collider ) )
			{
				controller.OnLeave( this );
				Leave();
				vetoIfNotVisible_time = Time.time + vetoIfNotVisible;
				return;
			}
		}

		Vector3 playerPos = canAttackPlayer.transform.position;

		float dist = attackAgent.GetAttackDistanceTo( playerPos );
		// After a hit, the unit keeps chasing until it is back within attackDistance or
		// breakAttackOnDamage seconds have passed since the hit. Example: with attackDistance 10,
		// a player at 14 and a limit of 12, the unit stays 5 s after the hit; at 13 s it leaves
		// unless the player is within 10.
		if ( enteredByAttack )
		{
			if ( dist <= attackDistance || Time.time - gotDamageTime > breakAttackOnDamage )
				enteredByAttack = false;
		}
		if ( dist > attackDistance && !enteredByAttack )
		{
			controller.OnLeave( this );
			Leave();
			return;
		}

		attackAgent.Attack();
	}
}
