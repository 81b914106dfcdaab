/*
 * Runs an AI state that attacks whatever target the enemy's owning player currently has. CanEnter
 * finds the owning player once and copies its curentTarget. It returns true only after that same
 * target has been held for targetTrackTime seconds and the target's Health allows targeting from
 * this enemy. On the master client, Enter sends the target through a reliable RPC, which reaches
 * AttackPlayerTargetState_ChangeTarget on the other clients. Update attacks every frame, and only
 * the master client decides when to leave: on timeout, on a player target switch after
 * minAttackTime, or when the target moves out of range.
 */
using UnityEngine;

public class AttackPlayerTargetState : AIState
{

	private Player myPlayer = null;
	UnityEngine.GameObject _target = null;
	/// <summary>
	/// Seconds the player's target must stay unchanged before CanEnter will return true.
	/// </summary>
	public float targetTrackTime = 1.0f;
	/// <summary>
	/// After Enter, a change of the player's target forces Leave only once this many seconds have
	/// passed since startAttackTime.
	/// </summary>
	public float minAttackTime = 2.0f;
	/// <summary>
	/// Enter needs a 2D player-to-target distance within this value, but Update leaves only past
	/// 1.2 times it. With 10, entry works up to 10 and leaving starts past 12, so the state does
	/// not flicker at the edge. Both also cap the agent's own attack distance at twice this value.
	/// </summary>
	public float attackDistance = 10.0f;
	public float stoppingDistance = 1.0f;
	public bool attackAir = false;

	public bool debugDrawing = false;
	public Color debugColor = new Color(1.0f, 1.0f, 1.0f, 0.5f);
	/// <summary>
	/// Leave, moving and attacking use 50, 45 and 40; a lower NavMeshAgent avoidancePriority makes
	/// other agents give way to this one.
	/// </summary>
	public int onLeaveAvoidancePriority = 50;
	public int onEnterAvoidancePriority= 45;
	public int onAttackAvoidancePriority = 40;

	private NavMeshAgent agent;
	private AttackAgent attackAgent;
	private AIController controller;
	private GameObject tryToAttack;

	/// <summary>
	/// Setting the target also caches its IInvisible component from its children, so Enter and
	/// Update can test invisibility without a lookup; null clears the cache.
	/// </summary>
	UnityEngine.GameObject target
	{
		get { return _target; }
		set
		{
			_target = value;
			if(_target != null)
			{
				targetIInvisible = _target.GetComponentInChildren(typeof(IInvisible)) as IInvisible;
			}
			else
			{
				targetIInvisible = null;	
			}
		}
	}


	private IInvisible targetIInvisible;

	private float startTargetingTime;
	private float startAttackTime;

	void OnDrawGizmos()
	{
		if(debugDrawing)
		{                                                   
			Gizmos.color = debugColor;
			Gizmos.DrawSphere(transform.position, attackDistance);
		}
	}

	public override void Init()
	{
		attackAgent = GetComponent<AttackAgent>();
		agent = GetComponent<NavMeshAgent>();	
		InitPlayer();
	}

	/// <summary>
	/// Resolves myPlayer only while it is null, so later calls cost nothing. If the player id
	/// lookup fails, it logs an error and takes the nearest player of this object's Health team.
	/// </summary>
	protected void InitPlayer()
	{
		if(myPlayer == null)
		{
			int teamId = Health.FindHealth(gameObject).teamId;
		
			Player player = Player.GetPlayer(thisEnemy.playerId);
			GameObject go = player != null ? player.gameObject : null;
			if(go != null)
			{
				myPlayer = go.GetComponent<Player>();
			}
			if(myPlayer == null)
			{
				UnityEngine.Debug.LogError("not found");
				myPlayer = MoveNearPlayerState.FindPlayer(teamId, transform);
			}
		}
	}

	/// <summary>
	/// Called by name through AIManager.ReliableRPC on receiving clients; it assigns through the
	/// property so the invisibility cache is refreshed.
	/// </summary>
	private void AttackPlayerTargetState_ChangeTarget(object[] parameters)
	{
		int index = (int)parameters[0];
		int type = (int)parameters[1];
		
		target = BehaviourCtrl.Find(type, index);
	}

	public override bool Enter(AIController ctrl)
	{
		// A target with no IInvisible component in its children is rejected here, as well as one
		// that is currently invisible.
		if(target == null || targetIInvisible == null || targetIInvisible.isInvisible == true)
		{
			return false;
		}

		// The range checks are skipped when no owning player was found.
		if(myPlayer != null)
		{
			if(MathFS.Distance2D(myPlayer.transform.position, target.transform.position) > attackDistance ||
				attackAgent.GetAttackDistanceTo(target.transform.position) > attackDistance * 2)
			{
				target = null;
				return false;
			}
		}

		// Only the master client broadcasts; other clients use the target the RPC set earlier. A
		// target with no BehaviourCtrl makes the master refuse entry.
		if(PhotonNetwork.isMasterClient)
		{
			BehaviourCtrl bh4AIPlayer = BehaviourCtrl.FindCtrl(target);
			if(bh4AIPlayer == null) return false;
			AIManager.ReliableRPC("AttackPlayerTargetState_ChangeTarget", thisEnemy.uniqueId, 
				new object[]{bh4AIPlayer.type, bh4AIPlayer.id});
		}
		agent.stoppingDistance = stoppingDistance;
		attackAgent.SetTarget(target, target);		
		controller = ctrl;
		lastTimeEntered = Time.time;
		// Starts the minAttackTime window that Update checks before honouring a target switch.
		startAttackTime = Time.time;
		enabled = true;
		entered = true;
		agent.avoidancePriority = onEnterAvoidancePriority;
		return true;
	}

	public override void Leave()
	{
		target = null;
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
		// Cooldown after leaving; a negative vetoState turns it off.
		if(vetoState >= 0.0f && Time.time - lastTimeLeft < vetoState)
		{
			return false;
		}
		if(attackAgent.disabled == true)
		{
			return false;
		}

		InitPlayer();
		if(myPlayer == null)
		{
			return false;
		}

		if(myPlayer.curentTarget == null)
		{
			target = null;
			return false;
		}
		// A new target restarts the tracking clock and refuses entry. For example, if the target
		// changes at t=3.0 with targetTrackTime 1.0, CanEnter can first return true at t=4.0.
		if(myPlayer.curentTarget != target)
		{
			target = myPlayer.curentTarget;
			startTargetingTime = Time.time;
			return false;
		}
		if((myPlayer.curentTarget == target) && 
			(Time.time - startTargetingTime >= targetTrackTime))
		{
			Health targetHealth = Health.FindHealth(target);
			if(targetHealth.CanTargetingFrom(thisHealth))
			{
				return true;
			}
		}
		return false;
	}

	public override void GotDamageFrom(GameObject go)
	{
	}

	/// <summary>
	/// Re-sends the current target; it does nothing if the target has no BehaviourCtrl.
	/// </summary>
	public override void Synch()
	{
		if(PhotonNetwork.isMasterClient)
		{
			BehaviourCtrl bh4AIPlayer = BehaviourCtrl.FindCtrl(target);
			if(bh4AIPlayer == null) return;
			AIManager.ReliableRPC("AttackPlayerTargetState_ChangeTarget", thisEnemy.uniqueId, 
				new object[]{bh4AIPlayer.type, bh4AIPlayer.id});
		}
	}

	void Update()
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

		// This check runs on every client, unlike the master-only checks below. OnLeave is called
		// before Leave because Leave clears controller.
		if((target == null) ||
			(targetIInvisible.isInvisible == true))
		{
			controller.OnLeave(this);
			Leave();
			return;
		}

		if(PhotonNetwork.isMasterClient)
		{
			// Time limit for staying in the state; a negative continueState turns it off.
			if(continueState >= 0.0f && Time.time - lastTimeEntered > continueState)
			{
				controller.OnLeave(this);
				Leave();
				return;
			}
			if(myPlayer.curentTarget != null && 
				myPlayer.curentTarget != target
				&& (Time.time - startAttackTime >= minAttackTime))
			{
				controller.OnLeave(this);
				Leave();
				return;
			}
			if(MathFS.Distance2D(myPlayer.transform.position, target.transform.position) > attackDistance * 1.2f ||
				attackAgent.GetAttackDistanceTo(target.transform.position) > attackDistance * 2)
			{
				controller.OnLeave(this);
				Leave();
				return;
			}
		}

		if(target != null)
		{
			attackAgent.Attack();
		}
	}
}
