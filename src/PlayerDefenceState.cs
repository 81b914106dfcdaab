/*
 * An AI state that makes a unit defend its own player by attacking whoever hurts that player. On
 * the master client it listens to the player's damage events and takes as target any attacker
 * within attackDistance that this unit may target. Enter checks range, sends the target to other
 * clients as a BehaviourCtrl type and id by reliable RPC, and hands it to the AttackAgent. Update
 * attacks every frame, while the master leaves the state through the controller on timeout, on
 * quiet time or when out of range.
 */
using UnityEngine;
using System.Collections;

public class PlayerDefenceState : AIState
{
	/// <summary>
	/// Seconds the state stays active after entry or after the target last damaged the player; see
	/// PlayerOnDamage.
	/// </summary>
	public float minAttackTime = 4;
	public float attackDistance = 10;
	public float stoppingDistance = 1;

	// debug
	public bool attackAir = false;
	public bool debugDrawing = false;
	public Color debugColor = new Color(1, 1, 1, 0.5f);


	private Player myPlayer;
	private GameObject playerAttacker;

	GameObject _target; //target for custom getter/setter
	IInvisible targetIInvisible = null; //target invisible interface


	/// <summary>
	/// The setter caches the target's IInvisible component so Update can drop a target that turns
	/// invisible.
	/// </summary>
	GameObject target
	{
		get { return _target; }
		set
		{
			_target = value;
			if (_target != null)
			{
				targetIInvisible = _target.GetComponentInChildren(typeof(IInvisible)) as IInvisible;
			}
		}
	}

	float startTargetingTime = 0;
	float startAttackTime = 0;

	NavMeshAgent agent;
	AttackAgent attackAgent;
	AIController controller = null;
	GameObject tryToAttack = null;

	public int onLeaveAvoidancePriority = 50;
	public int onEnterAvoidancePriority = 45;
	public int onAttackAvoidancePriority = 40;

	void OnDrawGizmos()
	{
		if (debugDrawing)
		{
			Gizmos.color = debugColor;
			Gizmos.DrawSphere(transform.position, attackDistance);
		}
	}

	public override void Init()
	{
		attackAgent = GetComponent<AttackAgent>();
		agent = GetComponent<NavMeshAgent>();

		// The player is found once, from the team id of this unit's Health.
		if (myPlayer == null)
		{
			int from = Health.FindHealth(gameObject).teamId;
			myPlayer = MoveNearPlayerState.FindPlayer(from, transform);
		}
		// Only the master subscribes, so only the master picks targets from damage; other clients
		// receive the target through PlayerDefenceState_ChangeTarget.
		if (PhotonNetwork.isMasterClient)
			myPlayer.health.onDamage += PlayerOnDamage;
	}

	/// <summary>
	/// RPC handler; parameters hold [type, id] in the order sent by Enter and Synch.
	/// </summary>
	void PlayerDefenceState_ChangeTarget(object[] parameters)
	{
		int targetId = (int)parameters[0];
		int targetType = (int)parameters[1];
		target = BehaviourCtrl.Find(targetType, targetId);
	}

	public override bool Enter(AIController ctrl)
	{
		if (target == null)
			return false;

		// With attackDistance 10, this rejects a target more than 10 from the player on the ground
		// plane, or more than 20 of attack distance from this unit. Clearing the target makes
		// CanEnter return false until a new attacker appears.
		if (myPlayer != null)
			if (MathFS.Distance2D(myPlayer.transform.position, target.transform.position) > attackDistance || attackAgent.GetAttackDistanceTo(target.transform.position) > attackDistance * 2)
			{
				target = null;
				return false;
			}

		if (PhotonNetwork.isMasterClient)
		{
			BehaviourCtrl tbc = BehaviourCtrl.FindCtrl(target);
			if (tbc == null)
				return false;

			AIManager.ReliableRPC("PlayerDefenceState_ChangeTarget", this.thisEnemy.uniqueId, new object[] { tbc.type, tbc.id });
		}

		agent.stoppingDistance = stoppingDistance;
		attackAgent.SetTarget(target, target);
		controller = ctrl;

		lastTimeEntered = Time.time;
		// The quiet-time countdown starts at entry.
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
		// Cooldown after leaving: with vetoState 3, entry is refused for 3 seconds after Leave; a
		// negative value turns the cooldown off.
		if (vetoState >= 0 && Time.time - lastTimeLeft < vetoState)
			return false;
		if (attackAgent.disabled)
			return false;
		if (myPlayer == null)
			return false;
		return target != null;
	}

	private void PlayerOnDamage(GameObject who, float damage, Hashtable custom)
	{
		if (who == null)
			return;

		// A hit from the current target restarts the timer, so the state lasts as long as the
		// target keeps hitting within minAttackTime.
		if (who == target)
		{
			startAttackTime = Time.time;
			return;
		}

		// This is a full 3D distance, unlike the ground-plane checks in Enter and Update.
		float distFromMe = Vector3.Distance(who.transform.position, myPlayer.transform.position);
		if (distFromMe > attackDistance)
			return;

		Health whoHealth = Health.FindHealth(who);
		if (whoHealth == null)
			return;

		if (!whoHealth.CanTargetingFrom(thisHealth))
			return;

		target = who;
	}

	public override void GotDamageFrom(GameObject go)
	{
	}

	public override void Synch()
	{
		if (PhotonNetwork.isMasterClient)
		{
			BehaviourCtrl tbc = BehaviourCtrl.FindCtrl(target);
			if (tbc == null)
				return;

			AIManager.ReliableRPC("PlayerDefenceState_ChangeTarget", this.thisEnemy.uniqueId, new object[] { tbc.type, tbc.id });
		}
	}


	void Update()
	{
		if (!entered)
			return;


		if (MoveState.HasReached(agent))
			agent.avoidancePriority = onAttackAvoidancePriority;
		else
			agent.avoidancePriority = onEnterAvoidancePriority;


		// Only the master leaves here; other clients just stop attacking and wait for the master's
		// decision.
		if (target == null || (targetIInvisible != null && targetIInvisible.isInvisible))
		{
			if (PhotonNetwork.isMasterClient)
			{
				controller.OnLeave(this);
				Leave();
			}
			return;
		}

		if (PhotonNetwork.isMasterClient)
		{
			if (continueState >= 0 && Time.time - lastTimeEntered > continueState)
			{
				controller.OnLeave(this);
				Leave();
				return;
			}
			if (Time.time - startAttackTime >= minAttackTime)
			{
				controller.OnLeave(this);
				Leave();
				return;
			}

			// The 1.2 factor adds slack: with defaults a target must be within 10 to enter but is
			// kept until it is beyond 12.
			if (MathFS.Distance2D(myPlayer.transform.position, target.transform.position) > attackDistance * 1.2f)
			{
				controller.OnLeave(this);
				Leave();
				return;
			}
			if (attackAgent.GetAttackDistanceTo(target.transform.position) > attackDistance * 2)
			{
				controller.OnLeave(this);
				Leave();
				return;
			}
		}

		// If the AttackAgent's target was changed elsewhere, Enter reapplies this state's target
		// and, on the master, sends it again.
		if (attackAgent.GetTarget() != null && attackAgent.GetTarget() != target)
			Enter(controller);

		attackAgent.Attack();
	}

	void OnDestroy()
	{
		// Removes the handler added in Init.
		myPlayer.health.onDamage -= PlayerOnDamage;
	}
}
