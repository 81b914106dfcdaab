/*
 * Makes the enemy claim a free attack point on a tower and attack it. CanEnter first prefers a
 * tower that recently damaged this enemy and lies within attackDistanceOnDamage, remembering it in
 * tryToAttack. Otherwise it accepts any targetable tower with a free point within attackDistance.
 * On the master, Enter picks the tower, writes this object into that tower's attackPointsCoverage
 * slot and broadcasts the tower id and point index. Other clients claim the slot they received
 * earlier through AttackTowerState_ChangeTarget. Leave frees the slot with Tower.ReleasePoint, and
 * Update ends the state on timeout or when the tower is gone.
 */
using UnityEngine;

class AttackTowerState : AIState
{
	GameObject tower = null;
	
	public float attackDistance = 10.0f;
	public float attackDistanceOnDamage = 10.0f;	
	public float stoppingDistance = 1.0f;
	
	public bool debugDrawing = false;
	public Color debugColor = new Color(1.0f, 1.0f, 1.0f, 0.5f);

	/// <summary>
	/// Index into the tower's attack points; -1 means no point is held.
	/// </summary>
	int attackPoint = -1;

	private NavMeshAgent agent;
	private AttackAgent attackAgent;
	private AIController controller;

	/// <summary>
	/// Set by GotDamageFrom and cleared by the next CanEnter, so a hit counts for one decision
	/// only.
	/// </summary>
	GameObject gotDamageFrom = null;
	GameObject tryToAttack = null;
	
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
	}

	/// <summary>
	/// If the tower id cannot be resolved, the point is reset to -1 so no slot is referenced.
	/// </summary>
	private void AttackTowerState_ChangeTarget(object[] parameters)
	{
		int uniqueTowerId = (int)parameters[0];
		int attackPointId = (int)parameters[1];

		tower = TowersController.FindTower(uniqueTowerId);
		attackPoint = attackPointId;
		if(tower == null) attackPoint = -1;
	}

	public override bool Enter(AIController ctrl)
	{
		if(PhotonNetwork.isMasterClient)
		{
			int ind = -1;
			// A tower chosen from damage is not range-checked again here, only checked for a free
			// point. tryToAttack is cleared either way so it is used once.
			if(tryToAttack != null)
			{
				Tower t = tryToAttack.GetComponentInChildren<Tower>();
				Health health = Health.FindHealth(tryToAttack);
				if(health.CanTargetingFrom(thisHealth))
				{
					float distance = float.MaxValue;
					int _ind = NearestAwailableTowerAttackPoint(t, ref distance);
					if(_ind >= 0)
					{
						ind = _ind;
						tower = tryToAttack;
					}  
				}
				tryToAttack = null;
			}
			else
			{
				// Each qualifying tower overwrites ind and tower, so the last qualifying entry in
				// TowersController.towers order is the one used.
				for(int i = 0; i < TowersController.towers.Count; i++)
				{
					GameObject g = TowersController.towers[i].towerShell;
					if(g == null) continue;

					if(MathFS.Distance2D(transform.position, g.transform.position) < attackDistance)
					{
						Tower t = g.GetComponentInChildren<Tower>();

						if(t != null)
						{
							Health health = Health.FindHealth(t.gameObject);
							if(health.CanTargetingFrom(thisHealth))
							{
								float distance = float.MaxValue;
								int _ind = NearestAwailableTowerAttackPoint(t, ref distance);
								if(_ind >= 0 && distance < attackDistance)
								{
									ind = _ind;
									tower = g;
								}
							}
						}
					}
				}
			}
			// No free point was found, so nothing has been claimed and entry fails.
			if(ind < 0)
			{
				return false;
			}
			
			// Marks the slot as taken so other enemies skip it in NearestAwailableTowerAttackPoint
			// and CanEnter.
			tower.GetComponentInChildren<Tower>().attackPointsCoverage[ind] = gameObject;
			AIManager.ReliableRPC("AttackTowerState_ChangeTarget", thisEnemy.uniqueId, 
				new object[]{tower.GetComponentInChildren<Tower>().uniqueId, ind});
			attackPoint = ind;
		}
		else
		{
			// Non-master clients depend on tower and attackPoint having already arrived through
			// the RPC.
			if(tower == null)
			{
				return false;
			}
			tower.GetComponentInChildren<Tower>().attackPointsCoverage[attackPoint] = gameObject;
		}

		agent.stoppingDistance = stoppingDistance;
		attackAgent.SetTarget(tower, tower);		
		controller = ctrl;
		lastTimeEntered = Time.time;

		enabled = true;
		entered = true;
		return true;
	}

	public override void Leave()
	{
		if(tower != null)
		{
			tower.GetComponentInChildren<Tower>().ReleasePoint(gameObject);
		}
		controller = null;
		lastTimeLeft = Time.time;
		agent.Stop();
		enabled = false;
		entered = false;
	}

	public override bool IsLocked()
	{
		return false;
	}

	/// <summary>
	/// Skips covered points and returns the index with the smallest attack-agent distance, writing
	/// that distance to dist. Example: point 0 covered, point 1 at 6 and point 2 at 4 gives 2 with
	/// dist 4. If every point is covered, it returns -1 and dist stays float.MaxValue.
	/// </summary>
	int NearestAwailableTowerAttackPoint(Tower t, ref float dist)
	{
		int ind = -1;
		float nearestDistance = float.MaxValue;
		for(int k = 0; k < t.attackPoints.Length; k++)
		{
			if(t.attackPointsCoverage[k] != null) continue;				
			float d = attackAgent.GetAttackDistanceTo(t.attackPoints[k].position);
			if(d < nearestDistance)
			{
				nearestDistance = d;
				ind = k;
			}
		}
		dist = nearestDistance;
		return ind;
	}

	public override bool CanEnter()
	{
		if(vetoState >= 0.0f && Time.time - lastTimeLeft < vetoState)
		{
			return false;
		}

		if(attackAgent.disabled == true)
		{
			return false;
		}

		if(gotDamageFrom != null && MathFS.Distance2D(transform.position, gotDamageFrom.transform.position) < attackDistanceOnDamage)
		{
			Tower t = gotDamageFrom.GetComponentInChildren<Tower>();
			if(t != null)
			{
				float dist = float.MaxValue;
				int ind = NearestAwailableTowerAttackPoint(t, ref dist);
				if(ind >= 0 && dist < attackDistanceOnDamage)
				{
					Health health = Health.FindHealth(t.gameObject);
					if(health.CanTargetingFrom(thisHealth))
					{
						tryToAttack = gotDamageFrom;
					}
					// The damage source is used once; entry succeeds only if its Health allowed
					// targeting.
					gotDamageFrom = null;
					return tryToAttack != null;
				}	
			}
		}
		// Cleared here too, so an out-of-range or pointless hit does not count in later calls.
		gotDamageFrom = null;

		int attackableTowerInd = -1;
		float nearestTower = float.MaxValue;
		// This scan only decides whether some tower qualifies; Enter repeats the selection. It
		// measures straight 2D distance to points, while Enter uses the attack agent's measure.
		for(int i = 0; i < TowersController.towers.Count; i++)
		{
			GameObject g = TowersController.towers[i].towerShell;
			if(g == null) continue;
			if(MathFS.Distance2D(g.transform.position, transform.position) > attackDistance) continue;
			Health health = Health.FindHealth(g.gameObject);
			if(health.CanTargetingFrom(thisHealth))
			{		
				Tower t = g.GetComponentInChildren<Tower>();

				for(int k = 0; k < t.attackPoints.Length; k++)
				{
					// Skips points that have no matching coverage slot.
					if(t.attackPointsCoverage.Length <= k) continue;
					if(t.attackPointsCoverage[k] != null) continue;
					
					float d = MathFS.Distance2D(transform.position, t.attackPoints[k].position);
					if(d < attackDistance && d < nearestTower)
					{
						attackableTowerInd = i;
						nearestTower = d;
					}
				}
			}
		}
		return attackableTowerInd >= 0;
	}
	/// <summary>
	/// Forwards the hit to the attack agent and remembers the source for the next CanEnter.
	/// </summary>
	public override void GotDamageFrom(GameObject go)
	{
		attackAgent.OnDamage(go);
		gotDamageFrom = go;
	}

	public override void Synch()
	{
		if(PhotonNetwork.isMasterClient)
		{
			AIManager.ReliableRPC("AttackTowerState_ChangeTarget", thisEnemy.uniqueId, 
				new object[]{tower.GetComponentInChildren<Tower>().uniqueId, 
				attackPoint});
		}
	}

	void Update()
	{
		if(!entered)
		{
			return;
		}
		
		// Only the master client checks the timeout and a missing tower; other clients keep
		// attacking while the tower is set.
		if(PhotonNetwork.isMasterClient)
		{
			if(continueState >= 0.0f && Time.time - lastTimeEntered > continueState)
			{
				controller.OnLeave(this);
				Leave();
				return;
			}
			if(tower == null)
			{
				controller.OnLeave(this);
				Leave();
				return;
			}
		}

		if(tower != null)
		{
			attackAgent.Attack();
		}
	}
}
