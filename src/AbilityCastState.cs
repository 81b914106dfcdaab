/*
 * Drives an enemy through one timed ability cast: it picks a ready ability that has a target in
 * range, turns the unit toward that target, waits, casts, and then holds the state until the cast
 * and its after-delay have passed. Only the master client chooses and casts the ability. The
 * master sends the facing direction to other clients through RPCRotateToDirection, and every
 * client turns the unit in Update. Enter stores the choice in deferredAbility and sets the
 * deadlines deferredAbilityTime and timeToEnd. Update consumes them, Leave resets them, and
 * IsLocked stays true until timeToEnd passes.
 */
using UnityEngine;
using System.Collections.Generic;

public class AbilityCastState : AIState
{
	/// <summary>
	/// Inspector-set entry that pairs an ability with its reach, its wait times in seconds and a
	/// priority. FindAbilityForCast fills castDirection with the normalized direction to the chosen
	/// target.
	/// </summary>
	[System.Serializable]
	public class AbilityForCast
	{
		public Ability ability;
		public float distance;
		[HideInInspector]
		public Vector3 castDirection;
		/// <summary>
		/// Seconds between Enter and the earliest cast; the cast also waits until the unit faces
		/// the target.
		/// </summary>
		public float watingBeforeCast = 0.5f;
		public float watingAfterCast = 1.0f;
		/// <summary>
		/// When two ready abilities both have an acceptable target, the higher value wins; with
		/// equal priority the earlier entry is kept.
		/// </summary>
		public float priority = 1.0f;
	}
	//endof AbilityForCast


	AbilityForCast deferredAbility = null;
	/// <summary>
	/// Earliest Time.time at which Update may cast deferredAbility; Enter sets it.
	/// </summary>
	float deferredAbilityTime = 0;

	public AbilityForCast[] abilities;
	public bool checkPlayers = true;
	public bool checkEnemys = true;
	public bool checkTowers = false;

	public bool debugDrawing = false;

	public float rotateSpeed = 10f;
	public Color debugColor = new Color( 1.0f, 1.0f, 1.0f, 0.2f );

	NavMeshAgent agent;
	AttackAgent attackAgent;
	AIController controller;
	AbilityController abilityCtrl;
	/// <summary>
	/// Time.time after which the state stops being locked and Update leaves; Leave sets it to -1.
	/// </summary>
	float timeToEnd = 0;
	float attackDistance = 10.0f;

	/// <summary>
	/// Horizontal facing goal. Vector3.zero means no turn is pending, and Update treats that as
	/// already facing.
	/// </summary>
	Vector3 _directionForRotate = Vector3.zero;

	void OnDrawGizmos()
	{
		if ( debugDrawing )
		{
			Gizmos.color = debugColor;
			foreach( AbilityForCast ability in abilities )
				Gizmos.DrawSphere( transform.position, ability.distance );
		}
	}


	public override void Init() 
	{
		attackAgent = GetComponent<AttackAgent>();
		agent = GetComponent<NavMeshAgent>();
		abilityCtrl = GetComponent<AbilityController>();
		thisHealth = Health.FindHealth( gameObject );
	}

	/// <summary>
	/// On the master, a null result from FindAbilityForCast makes Enter leave at once and return
	/// false. Example: a 0.5 wait, a 1.0 precast and a 1.0 after-wait give a timeToEnd 2.5 s after
	/// entry, and Update recomputes it when the cast really happens.
	/// </summary>
	public override bool Enter( AIController ctrl )
	{
		controller = ctrl;
		lastTimeEntered = Time.time;

		if ( PhotonNetwork.isMasterClient ) 
		{
			AbilityForCast ability = FindAbilityForCast();
			if ( ability == null )
			{
				controller.OnLeave( this );
				Leave();
				return false;
			}
			if ( agent.enabled )
				agent.Stop();

			deferredAbility = ability;
			deferredAbilityTime = Time.time + ability.watingBeforeCast;
			timeToEnd = deferredAbilityTime + ability.ability.precastTime + deferredAbility.watingAfterCast;

			_directionForRotate = ability.castDirection;
			// Flattened so the unit only turns around its vertical axis; the same vector is sent
			// to other clients.
			_directionForRotate.y = 0;

			AIManager.RPC( "RPCRotateToDirection", thisEnemy.uniqueId, _directionForRotate.x, _directionForRotate.y, _directionForRotate.z );
		}

		entered = true;
		enabled = true;
		return true;
	}

	/// <summary>
	/// Receives the master's facing goal on every client. It is ignored while the state is
	/// disabled, so a message that arrives late cannot start a turn outside the state.
	/// </summary>
	void RPCRotateToDirection( object[] parameters )
	{
		if ( !enabled ) 
			return;

		_directionForRotate.x = (float)parameters[0];
		_directionForRotate.y = (float)parameters[1];
		_directionForRotate.z = (float)parameters[2];
	}

	/// <summary>
	/// Stops movement, faces the cast direction, stores that direction on the controller's ability
	/// instance found by id, and then casts it.
	/// </summary>
	void CastAbilityByNameRealization( string abilityId, Vector3 castDirection )
	{
		if ( agent.enabled )
			agent.Stop();
		GetComponentInChildren<AIEnemy>().LookAt( castDirection );
		abilityCtrl.Find( abilityId ).currentCastDir = castDirection;
		abilityCtrl.Cast( abilityId, false );
	}

	protected void RotateToDirection( Vector3 dir )
	{
		dir.y = 0;
		// Blends the current forward toward dir by deltaTime * rotateSpeed. With rotateSpeed 10 at
		// 50 fps, each frame covers 20% of the remaining gap, so the turn slows as it closes.
		dir = Vector3.Lerp( transform.forward, dir, Time.deltaTime * rotateSpeed );
		thisEnemy.unit.ctrl.LookAt( dir );
	}


	/// <summary>
	/// Checks every ability that is off cooldown against players, wave enemies and towers, as the
	/// flags enable. closest is shared across all abilities, so a target is accepted only if it is
	/// no farther than the target behind the current choice, and a new ability replaces the choice
	/// only with strictly higher priority. Example: A (priority 1, reach 10) accepts a player at 4,
	/// then B (priority 2, reach 5) accepts the same player because 4 does not exceed 4, and B
	/// becomes the choice.
	/// </summary>
	AbilityForCast FindAbilityForCast()
	{
		int abilityId = -1;
		float closest = float.MaxValue;
		for ( int i = 0; i < abilities.Length; i++ )
		{
			Ability ability = abilityCtrl.Find( abilities[i].ability.abilityId );
			if ( ability == null )
				continue;

			if ( ability.curCoolDownTime <= 0 )
			{
				if ( checkPlayers )
				{
					foreach ( GameObject t in Player.allPlayers )
					{
						Player player = t.GetComponentInChildren< Player >();
						if ( player.isInvisible )
							continue;
						if ( player.IsRespawning() )
							continue;
						// Works on a copy, so a rejected or lower-priority candidate does not
						// shrink the shared closest.
						float cl = closest;
						if ( !AcceptTarget( t, abilities[i], ref cl ) )
							continue;

						if ( abilityId < 0 )
						{
							abilityId = i;
						}
						else
						{
							if ( abilities[i].priority > abilities[abilityId].priority )
								abilityId = i;
						}

						// Direction and closest change only for the ability that is currently
						// chosen.
						if ( abilityId == i )
						{
							abilities[i].castDirection = t.transform.position - attackAgent.transform.position;
							abilities[i].castDirection.Normalize();
							closest = cl;
						}
					}
				}

				if ( checkEnemys )
				{
					foreach ( Wave wave in WaveController.GetWaves() )
					{
						if ( wave == null )
							continue;
						List< Wave.Enemy > enemies = wave.GetEnemies();
						for ( int j = 0; j < enemies.Count; j++ )
						{
							float cl = closest;
							if ( !AcceptTarget( enemies[j].go, abilities[i], ref cl ) )
								continue;
							
							if ( abilityId < 0 )
							{
								abilityId = i;
							}
							else
							{
								if ( abilities[i].priority > abilities[abilityId].priority )
									abilityId = i;
							}

							if ( abilityId == i )
							{
								abilities[i].castDirection = enemies[j].go.transform.position - attackAgent.transform.position;
								abilities[i].castDirection.Normalize();
								closest = cl;
							}
						}
					}
				}

				if ( checkTowers )
				{
					foreach( var t in TowersController.towers )
					{
						float cl = closest;
						if ( !AcceptTarget( t.tower.gameObject, abilities[i], ref cl, false ) )
							continue;

						if ( abilityId < 0 )
						{
							abilityId = i;
						}
						else
						{
							if ( abilities[i].priority > abilities[abilityId].priority )
								abilityId = i;
						}
						
						if ( abilityId == i )
						{
							abilities[i].castDirection = t.tower.transform.position - attackAgent.transform.position;
							abilities[i].castDirection.Normalize();
							closest = cl;
						}
					}
				}
			}
		}

		if ( abilityId < 0 )
			return null;
		return abilities[ abilityId ];
	}

	/// <summary>
	/// Rejects targets that are beyond the ability's reach or farther than closest by 2D distance,
	/// that are dead, or that cannot be targeted from this unit. With checkWalcable, the attack
	/// agent's distance must also pass both limits and becomes the new closest; otherwise the 2D
	/// distance is used. closest is written only on acceptance.
	/// </summary>
	bool AcceptTarget( GameObject target, AbilityForCast ability, ref float closest, bool checkWalcable = true )
	{
		Vector3 pos = target.transform.position;
		float distance = MathFS.Distance2D( pos, transform.position );
		if ( distance > ability.distance || distance > closest )
			return false;

		Health health = Health.FindHealth( target );
		if ( health.IsDead() )
			return false;
		if ( !health.CanTargetingFrom( thisHealth ) )
			return false;

		if ( checkWalcable )
		{
			distance = attackAgent.GetAttackDistanceTo( pos );
			if ( distance > ability.distance )
				return false;
			if ( distance > closest )
				return false;
		}
		else
		{
			distance = MathFS.Distance2D( pos, transform.position );
		}

		closest = distance;
		return true;
	}

	public override void Leave()
	{
		controller = null;
		lastTimeLeft = Time.time;
		if ( agent.enabled )
			agent.Stop();
		timeToEnd = -1;
		deferredAbility = null;
		_directionForRotate = Vector3.zero;
		entered = false;
		enabled = false;
	}

	public override bool IsLocked()
	{
		return Time.time < timeToEnd;
	}

	public override bool CanEnter()
	{
		// Entry is refused for vetoState seconds after leaving. Because FindAbilityForCast runs
		// here, it also writes castDirection as a side effect.
		if ( vetoState >= 0 && Time.time - lastTimeLeft < vetoState )
			return false;

		if ( FindAbilityForCast() != null )
			return true;
		return false;
	}

	public override void GotDamageFrom( GameObject go )
	{
	}

	/// <summary>
	/// Resends the current facing goal so clients can catch up.
	/// </summary>
	public override void Synch()
	{
		if ( PhotonNetwork.isMasterClient )
			AIManager.RPC( "RPCRotateToDirection", thisEnemy.uniqueId, _directionForRotate.x, _directionForRotate.y, _directionForRotate.z );
	}

	void Update()
	{
		if ( !entered )
			return;

		if ( _directionForRotate != Vector3.zero )
			RotateToDirection( _directionForRotate );

		if ( PhotonNetwork.isMasterClient )
		{
			// 2.5 degrees is the facing tolerance before casting; a zero goal skips the angle
			// wait.
			if ( Vector3.Angle( _directionForRotate, transform.forward ) < 2.5f || _directionForRotate == Vector3.zero )
			{
				if ( deferredAbility != null && deferredAbilityTime <= Time.time )
				{
					// The deadline restarts from the real cast time, because turning may have
					// delayed the cast past deferredAbilityTime.
					timeToEnd = Time.time + deferredAbility.ability.precastTime + deferredAbility.watingAfterCast;

					CastAbilityByNameRealization( deferredAbility.ability.abilityId, deferredAbility.castDirection );
					// Clearing both marks the cast as done; later frames only wait for timeToEnd
					// and then leave.
					deferredAbility = null;
					_directionForRotate = Vector3.zero;
				}
				else if ( Time.time >= timeToEnd )
				{
					controller.OnLeave( this );
					Leave();
					return;
				}
			}
		}
		// Runs on every client: unless continueState is negative, the state ends continueState
		// seconds after entry whatever the cast progress.
		if ( continueState >= 0 && Time.time - lastTimeEntered > continueState )
		{
			controller.OnLeave( this );
			Leave();
			return;
		}
	}
}
