/*
 * Gives a bot up to three abilities from its AbilityController and casts them automatically.
 * Outside the tutorial, Start picks them at random from possibleAbilities and enables casting;
 * SetAbilities can add named ones. Each Update, once the 3 second wait after the last cast is
 * over, FindAbilityForCast returns the first ability that is off cooldown, affordable with rage,
 * and has a valid target within 9 units. It also sets castDir toward that ability's nearest
 * target. The ability is then cast in that flat direction and its rage cost is taken off.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(PlayerAI))]
public class PlayerAIAbilities
	: MonoBehaviour
{
	protected List<Ability> _abilities = new List<Ability>();
	public string[] possibleAbilities = null;
	
	private PlayerAI ai = null;
	private AbilityController abilityCtrl;
	
	/// <summary>
	/// Stays false in the tutorial until other code sets it.
	/// </summary>
	public bool canCast = false;
	private float waitTime = 0.0f;
	
	void Start() 
	{
		ai = GetComponent<PlayerAI>();
		abilityCtrl = ai.player.GetComponent<AbilityController>();
		
		if(GameState.activeState != GameState.State.Tutorial)
		{
			SelectRandomAbilities();
			canCast = true;
		}
	}
	
	public void SelectRandomAbilities()
	{
		if (abilityCtrl == null || possibleAbilities == null)
		{
			return;
		}
		
		// Draws without replacement until 3 abilities are picked or the names run out, so duplicate
		// names are skipped. An unknown name stops filling early.
		List<string> remaining = new List<string>(possibleAbilities);
		// Abilities already added through SetAbilities count toward the limit of 3.
		while (_abilities.Count < 3 && _abilities.Count < possibleAbilities.Length && remaining.Count > 0)
		{
			int index = Random.Range(0, remaining.Count);
			string abilityName = remaining[index];
			remaining.RemoveAt(index);
			Ability ability = abilityCtrl.Find(abilityName);
			
			if (ability == null)
			{
				Debug.LogError("Unnown ability. add it to AbilityController: " + abilityName);
				return;
			}

			if (_abilities.Contains(ability) == false)
			{
				_abilities.Add(ability);	
			}
		}
	}
	
	/// <summary>
	/// Has no limit of three. It stops at the first unknown name, and the abilities added before it
	/// are kept.
	/// </summary>
	public void SetAbilities(string[] names)
	{
		if (abilityCtrl == null)
		{
			return;
		}
		
		foreach (string name in names)
		{
			Ability ability = abilityCtrl.Find(name);
			if (ability == null)
			{
				Debug.LogError("Unnown ability. add it to AbilityController-2: " + name);
				return;
			}
			
			if (_abilities.Contains(ability) == false)
			{
				_abilities.Add(ability);	
			}
		}
		
		return;
	}
	
	/// <summary>
	/// Written by FindAbilityForCast as a side effect and read by Update right after it.
	/// </summary>
	private Vector3 castDir;
	
	void Update()
	{
		if (!canCast)
		{
			return;
		}
		
		if (Time.time < waitTime)
		{
			return;
		}

		Ability ability = FindAbilityForCast();
		if (ability == null)
		{
			return;
		}

		// Flattens the aim onto the ground plane, then renormalises; for example (0.6, 0.8, 0)
		// becomes (1, 0, 0).
		castDir.y = 0;
		castDir.Normalize();
		ability.closestDir = castDir;
		ability.currentCastDir = castDir;
		abilityCtrl.Cast(ability.abilityId, false);
		// Rage is paid here, apart from the Cast call.
		ai.player.rage -= ability.rageCost;
		
		waitTime = Time.time + 3;
	}

	/// <summary>
	/// The first ability in list order that gets any accepted target fixes resultIndex. Later
	/// abilities still run their loops, but they cannot change castDir or closest. castDir ends up
	/// pointing at that ability's nearest accepted target among players, wave enemies and towers,
	/// in that search order.
	/// </summary>
	private Ability FindAbilityForCast()
	{
		int resultIndex = -1;
		float closest = float.MaxValue;
		
	    for (int i = 0; i < _abilities.Count; i++)
		{
			Ability ability = _abilities[i];
			if (ability.curCoolDownTime <= 0 && ai.player.rage >= ability.rageCost)
			{
				foreach (GameObject player in Player.allPlayers)
				{
					Player p = player.GetComponentInChildren<Player>();
					if (p.isInvisible || p.IsRespawning())
					{
						continue;
					}
					
					// Works on a copy, so closest only shrinks when the target belongs to the
					// chosen ability.
					float c = closest;
					if (AcceptTarget(player, ability, ref c) == false)
					{
						continue;
					}

					if (resultIndex < 0)
					{
						resultIndex = i;
					}
					if (resultIndex == i)
					{
						castDir = (player.transform.position - transform.position).normalized;
						closest = c;
					}
				}
				
				List<Wave> waves = WaveController.GetWaves();
				
				foreach (Wave wave in waves)
				{
					if (wave == null)
					{
						continue;
					}
					
					List<Wave.Enemy> enemies = wave.GetEnemies();
					for (int j=0; j<enemies.Count; ++j)
					{
						float c = closest;
						if (AcceptTarget(enemies[j].go, ability, ref c) == false)
						{
							continue;
						}
						
						if (resultIndex < 0)
						{
							resultIndex = i;
						}
						if (resultIndex == i)
						{
							castDir = (enemies[j].go.transform.position - transform.position).normalized;
							closest = c;
						}
					}
				}

				foreach (TowersController.BuiltTower tower in TowersController.towers)
				{
					float c = closest;
					if (AcceptTarget(tower.tower.gameObject, ability, ref c) == false)
					{
						continue;
					}
					
					if (resultIndex < 0)
					{
						resultIndex = i;
					}
					if (resultIndex == i)
					{
						castDir = (tower.tower.transform.position - transform.position).normalized;
						closest = c;
					}
				}
			}
		}
		
		if (resultIndex < 0)
		{
			return null;
		}
		
		return _abilities[resultIndex];
	}

	/// <summary>
	/// Uses 2D distance. A target is rejected beyond 9 units, or when farther than the current
	/// closest; an equal distance is accepted, so a later target wins ties. Dead targets, and those
	/// the bot's health may not target, are also rejected. On success closest is lowered to this
	/// distance.
	/// </summary>
	private bool AcceptTarget(GameObject target, Ability ability, ref float closest)
	{
		Vector3 t = target.transform.position; 
		float dist = MathFS.Distance2D(t, transform.position);
		if (dist > 9 || dist > closest)
		{
			return false;
		}
		
		Health health = Health.FindHealth(target);
		if (health.IsDead())
		{
			return false;
		}
		
		if (health.CanTargetingFrom(ai.player.health) == false)
		{
			return false;
		}
		
		closest = dist;
		return true;
	}
}
