/*
 * Casts an ability from its owner. It picks target ids, applies affector prefabs to them and to
 * the owner, and can launch a ballistic projectile and spawn a damage zone. On press,
 * OnEventPressed checks the cooldown and aims with FindDirection; on release it restores
 * attacking. Cast(bool) starts the cooldown and gathers the ids and types of players, wave enemies
 * and towers inside the circle or sector. It applies them through the array Cast overload and,
 * unless localOnly, forwards the same lists to AbilityController.RemoteCast, whose receiver can
 * resolve the ids back to objects. A static Hashtable shared by every Ability hands out per-caster
 * affector ids.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Ability : MonoBehaviour {
	public LevelingFloat rageCost;
	/// <summary>
	/// Each prefab here is instantiated once per target found within circleRadius; the circle test
	/// is skipped entirely while this array is empty.
	/// </summary>
	public Affector[] affectorsInCircle;
	public LevelingFloat circleRadius;

	/// <summary>
	/// Instantiated once per target that InSector accepts; a target inside both shapes receives
	/// both sets.
	/// </summary>
	public Affector[] affectorsInSector;
	public LevelingFloat sectorRadius;
	public LevelingFloat sectorAngle;
	/// <summary>
	/// When set, a sector outline is shown while the button is held and hidden on release.
	/// </summary>
	public bool drawSectorInGame = false;
	/// <summary>
	/// Position of the sector outline in the owner's local space.
	/// </summary>
	public Vector3 SectorDrawingOffcet = new Vector3 (0.0f, 0.0f, 0.0f);
	public GameObject sectorObjectPrefab;
	/// <summary>
	/// Created on the first show and then only toggled active, so one outline object exists per
	/// ability.
	/// </summary>
	private GameObject _sectorObject;

	/// <summary>
	/// Applied to the owner's own AffectorsReceiver on every cast, whether or not any targets were
	/// found.
	/// </summary>
	public Affector[] affectorsToSelf;

	public GameObject ballisticProjectilePrefab;
	public Vector3 ballisticProjectileSpawnOffcet;
	/// <summary>
	/// The projectile is aimed at the point this far along the cast direction from its spawn point.
	/// </summary>
	public float ballisticProjectileThrowDistance;
	/// <summary>
	/// Used both as flight time when solving the launch velocity and as the projectile's lifeTime.
	/// </summary>
	public float ballisticProjectileThrowTime;

	public GameObject damageZonePrefab;
	/// <summary>
	/// Only its length matters at spawn: Cast turns this vector to point along the cast direction.
	/// </summary>
	public Vector3 damageZoneSpawnOffset;

	[HideInInspector]
	public GameObject abilityOwner;

	private float _abilityCastedAt;

	/// <summary>
	/// Effective cooldown is coolDownTime * cooldownFactor * coolDownMultiplier; with the defaults
	/// 10 * 1 * 1 the ability is available again 10 seconds after StartCooldown.
	/// </summary>
	public LevelingFloat coolDownTime = new LevelingFloat(10.0f);
	public LevelingFloat coolDownMultiplier = new LevelingFloat(1.0f);

	[HideInInspector]
	public float cooldownFactor = 1.0f;
	/// <summary>
	/// Starts at -1 so curCoolDownTime is negative and the ability is usable immediately.
	/// </summary>
	private float _abilityWillBeAvailable = -1.0f;

	/// <summary>
	/// Positive while cooling down, zero or negative once available.
	/// </summary>
	public float curCoolDownTime {
		get {
			return _abilityWillBeAvailable - Time.time;
		}
	}

	/// <summary>
	/// Recorded on press; while true, Cast(bool) returns without casting or starting a new
	/// cooldown.
	/// </summary>
	protected bool _presedWhenCoolDown = false;
	public bool presedWhenCoolDown {
		get {
			return _presedWhenCoolDown;
		}
	}

	[HideInInspector]
	public Vector3 closestDir = Vector3.zero;

	[HideInInspector]
	public Vector3 currentCastDir = Vector3.zero;

	protected float pressedTime;

	public LevelingFloat precastTime;

    /// <summary>
    /// FindDirection considers only targets strictly closer than this.
    /// </summary>
    public float maxAutoAimDistance = 20;
    public bool interruptByMove = true;
    public bool stopMovment = true;

    /// <summary>
    /// When nonzero, Cast stops the owner's attack for this many seconds.
    /// </summary>
    public float attackDisableTime;
	/// <summary>
	/// Zero means no resume is pending; otherwise it holds the Time.time at which LateUpdate
	/// resumes attacking.
	/// </summary>
	protected float _resumeAttackTime = 0.0f;

    public bool ignoreGlobalCoolDown = false;

	public string abilityId;
    bool isMySector;
    /// <summary>
    /// Maps an owner id (boxed int) to the next counter value that GetAffectorId will use.
    /// </summary>
    static Hashtable affectorIdByCasterId = null;

    public static void Clear()
    {
        // Discards all counters, so ids for every caster restart from zero.
        affectorIdByCasterId = new Hashtable();
    }

	void Start() {
		// Only the first Ability to start creates the table; later ones keep the existing
		// counters.
		if (affectorIdByCasterId == null) {
			affectorIdByCasterId = new Hashtable();
		}
		InitLeveling();
	}

	private void InitLeveling() {
		// Binds each leveling value to the owning unit's player id.
		UnitBase unitBase = UnitBase.Find(gameObject);
		rageCost.playerId = unitBase.playerId;
		coolDownTime.playerId = unitBase.playerId;
		coolDownMultiplier.playerId = unitBase.playerId;
		circleRadius.playerId = unitBase.playerId;
		sectorRadius.playerId = unitBase.playerId;
		sectorAngle.playerId = unitBase.playerId;
		precastTime.playerId = unitBase.playerId;
	}

	void Update() {
	}

	void LateUpdate() {
		// While a resume is pending, keeps facing the cast direction each frame; once the time
		// passes, clears the marker and resumes attacking.
		if(_resumeAttackTime != 0.0f) {
			BehaviourCtrl behaviour = abilityOwner.GetComponentInChildren(typeof(BehaviourCtrl)) as BehaviourCtrl;
			if(Time.time >= _resumeAttackTime) {
				_resumeAttackTime = 0.0f;
				behaviour.ResumeAttack();
			} else {
				behaviour.LookAt(currentCastDir);
			}
		}
	}

	/// <summary>
	/// Packs the owner id into the high 32 bits and a per-owner counter into the low 32 bits. For
	/// example, owner 3 with counter 5 yields (3 &lt;&lt; 32) | 5 = 12884901893, and the counter
	/// becomes 6. The counter wraps to 0 after int.MaxValue. The table must exist first, through
	/// Start or Clear.
	/// </summary>
	public static long GetAffectorId(int ownerId) {
        int nextId = 0;
		if (affectorIdByCasterId[ownerId] == null) {
			affectorIdByCasterId[ownerId] = 0;
		} else {
			nextId = (int)affectorIdByCasterId[ownerId];
		}
        long result = ((long)ownerId << 32) | nextId;
        if (nextId == int.MaxValue) {
          nextId = 0;
        }
        else {
            nextId++;
        }
        affectorIdByCasterId[ownerId] = nextId;
        return result;
	}

	/// <summary>
	/// The id and type arrays are parallel: index i in one pairs with index i in the other. Any
	/// exception is caught and logged, so effects already applied before the failure stay applied.
	/// </summary>
	public void Cast(int[] enemiesInCircle, int[] enemyTypesInCircle, int[] enemiesInSector, int[] enemyTypesInSector, Vector3 castDir, bool remote) {
		try {
			BehaviourCtrl behaviour = abilityOwner.GetComponentInChildren(typeof(BehaviourCtrl)) as BehaviourCtrl;
			// Only arms the resume timer when none is pending, so repeated casts do not extend the
			// no-attack window.
			if(attackDisableTime != 0 && _resumeAttackTime == 0.0f) {
				behaviour.StopAttack();
				_resumeAttackTime = Time.time + attackDisableTime;
			}

			behaviour.LookAt(castDir);
			currentCastDir = castDir;

	        for (var i = 0; i < enemiesInCircle.Length; i++) {
	            GameObject enemy = BehaviourCtrl.Find(enemiesInCircle[i], enemyTypesInCircle[i]);
	            // Ids that no longer resolve to an object are logged and skipped. Objects without
	            // an AffectorsReceiver are silently skipped.
	            if(enemy == null) {
	                Debug.Log("Can't Find object int: " + enemiesInCircle[i] + " type: " + enemyTypesInCircle[i]);
	                continue;
	            }

	            AffectorsReceiver affectorsReceiver = enemy.GetComponentInChildren<AffectorsReceiver>();
	            if (affectorsReceiver == null) {
	                continue;
	            }



	            // Every affector instance gets a fresh id from the caster's counter, the remote
	            // flag of this call and the ability's current position.
	            foreach (Affector prefab in affectorsInCircle) {
					GameObject go = Instantiate(prefab.gameObject) as GameObject;
					go.GetComponent<Affector>().remote = remote;
					go.GetComponent<Affector>().id = GetAffectorId(behaviour.id);
					go.GetComponent<Affector>().creationPosition = transform.position;
	                affectorsReceiver.AddAffector(go, abilityOwner);
	            }
	        }

	        for (var i = 0; i < enemiesInSector.Length; i++) {
	            GameObject enemy = BehaviourCtrl.Find(enemiesInSector[i], enemyTypesInSector[i]);
	            if(enemy == null) {
	                Debug.Log("Can't Find object int: " + enemiesInSector[i] + " type: " + enemyTypesInSector[i]);
	                continue;
	            }

	            AffectorsReceiver affectorsReceiver = enemy.GetComponentInChildren<AffectorsReceiver>();
	            if (affectorsReceiver == null) {
	                continue;
	            }

				foreach (Affector prefab in affectorsInSector) {
					GameObject go = Instantiate(prefab.gameObject) as GameObject;
					go.GetComponent<Affector>().remote = remote;
					go.GetComponent<Affector>().id = GetAffectorId(behaviour.id);
					go.GetComponent<Affector>().creationPosition = transform.position;
	                affectorsReceiver.AddAffector(go, abilityOwner);
	            }
	        }

	        AffectorsReceiver abilityOwnerAffectors = abilityOwner.GetComponentInChildren<AffectorsReceiver>();
	        if (abilityOwnerAffectors != null) {
				foreach (Affector prefab in affectorsToSelf) {
					GameObject go = Instantiate(prefab.gameObject) as GameObject;
					go.GetComponent<Affector>().remote = remote;
					go.GetComponent<Affector>().id = GetAffectorId(behaviour.id);
					go.GetComponent<Affector>().creationPosition = transform.position;
	                abilityOwnerAffectors.AddAffector(go, abilityOwner);
	            }
	        }

	        // The launch velocity solves destination = start + v·t + ½·g·t² for v. For example,
	        // with t = 1, a target 10 units along x and gravity (0, -9.81, 0), v = (10, 4.905, 0).
	        // Projectiles without BallisticRangeProjectile keep zero velocity.
	        if (ballisticProjectilePrefab != null) {
	            // The spawn offset is taken in the owner's local space.
	            Vector3 source = abilityOwner.transform.TransformPoint(ballisticProjectileSpawnOffcet);
	            Vector3 destination = source + castDir * ballisticProjectileThrowDistance;

	            GameObject projectile = Spawner.Spawn(ballisticProjectilePrefab, source, Quaternion.identity);
	            Vector3 impulse = Vector3.zero;

	            if(projectile.GetComponentInChildren<BallisticRangeProjectile>() != null) {
	                impulse = (destination - projectile.GetComponent<Rigidbody>().position - ballisticProjectileThrowTime * ballisticProjectileThrowTime * Physics.gravity * 0.5f)/ballisticProjectileThrowTime;
	            }

	            projectile.GetComponent<Rigidbody>().velocity = impulse;
	            ProjectileBasic projData = projectile.GetComponent<ProjectileBasic>();
	            projData.who = abilityOwner;
	            Health ownerHealth = Health.FindHealth(abilityOwner);
	            // The projectile takes the owner's team, and its group only when useOwnerGroup is
	            // set.
	            projData.teamId = ownerHealth.teamId;
				if (projData.useOwnerGroup) {
					projData.group = ownerHealth.group;
				}
	            projData.destination = destination;
	            projData.lifeTime = ballisticProjectileThrowTime;
	            projData.InitLeveling(UnitBase.Find(abilityOwner).playerId);
	        }

			if (damageZonePrefab != null) {
	            // Rotating with an unlimited angle and zero magnitude change points the offset
	            // along castDir while keeping its length. For example, offset (0,0,2) with castDir
	            // (1,0,0) gives (2,0,0).
	            Vector3 spawnPos = abilityOwner.transform.position + Vector3.RotateTowards(damageZoneSpawnOffset, castDir, float.MaxValue, 0);
	            DamageZonesController.SpawnZone(damageZonePrefab,spawnPos, abilityOwner.transform.rotation, abilityOwner);
	        }
    	} catch (System.Exception e) {
        	Debug.LogError(e);
    	}
	}

	public void StartCooldown() {
		_abilityWillBeAvailable = Time.time + coolDownTime*cooldownFactor*(float)coolDownMultiplier;
	}

	/// <summary>
	/// Starts the cooldown first, then gathers targets and casts locally with remote = false.
	/// </summary>
	public virtual void Cast (bool localOnly) {
		if (_presedWhenCoolDown) {
			return;
		}

		StartCooldown();

		Vector3 castDir;

		// A player owner uses the direction chosen during the press; any other owner casts
		// straight ahead.
		if (Player.IsPlayer(abilityOwner)) {
			castDir = closestDir;
		} else {
			castDir = abilityOwner.transform.forward;
	        castDir.Normalize();
		}

		BehaviourCtrl behaviour = abilityOwner.GetComponentInChildren(typeof(BehaviourCtrl)) as BehaviourCtrl;
		behaviour.LookAt(castDir);
		currentCastDir = castDir;

	    List<int> enemiesInCircle = new List<int>();
		List<int> enemyTypesInCircle = new List<int>();

        List<int> enemiesInSector = new List<int>();
        List<int> enemyTypesInSector = new List<int>();

        // Skips the owner and invisible players. The circle test here measures centre-to-centre
        // distance.
        foreach (GameObject player in Player.allPlayers) {
            if (player == abilityOwner) {
                continue;
            }
            if (player.GetComponentInChildren<Player>().isInvisible) {
                continue;
            }
			BehaviourCtrl behaviourCtrl = player.GetComponentInChildren(typeof(BehaviourCtrl)) as BehaviourCtrl;
			UnitBase unitBase = UnitBase.Find(player);

			if(affectorsInCircle.Length > 0) {
	            float distance = Vector3.Distance(player.transform.position, abilityOwner.transform.position);
	            if(distance <= circleRadius && distance >= 0.0f) {
					enemiesInCircle.Add(behaviourCtrl.id);
					enemyTypesInCircle.Add(behaviourCtrl.type);
	            }
			}

			if(affectorsInSector.Length > 0) {
				if(InSector(unitBase, castDir)) {
						enemiesInSector.Add(behaviourCtrl.id);
						enemyTypesInSector.Add(behaviourCtrl.type);
					}

			}
        }

        List<Wave> waves = WaveController.GetWaves();

        foreach (Wave wave in waves) {
			List<Wave.Enemy> enemies = wave.GetEnemies();
			foreach(Wave.Enemy enemy in enemies) {
				if(enemy.go == abilityOwner) {
					continue;
				}

				BehaviourCtrl behaviourCtrl = enemy.go.GetComponentInChildren(typeof(BehaviourCtrl)) as BehaviourCtrl;
				UnitBase unitBase = UnitBase.Find(enemy.go);

				if(affectorsInCircle.Length > 0) {
		            float distance = Vector3.Distance(enemy.go.transform.position, abilityOwner.transform.position);
					// Wave enemies are tested against their edge rather than their centre: an
					// enemy of radius 1 at 6 units is inside a circleRadius of 5.
					distance -= unitBase.radius;

		            if(distance <= circleRadius) {
						enemiesInCircle.Add(behaviourCtrl.id);
						enemyTypesInCircle.Add(behaviourCtrl.type);
		            }

				}

				if(affectorsInSector.Length > 0) {
					if(InSector(unitBase, castDir)) {
						enemiesInSector.Add(behaviourCtrl.id);
						enemyTypesInSector.Add(behaviourCtrl.type);
					}

				}
			}
        }

        // Towers are tested through their shell object and, like players, by centre distance.
        foreach(TowersController.BuiltTower item in TowersController.towers) {
        	GameObject tower = item.towerShell;
			if(tower == abilityOwner) {
				continue;
			}

			BehaviourCtrl behaviourCtrl = tower.GetComponentInChildren(typeof(BehaviourCtrl)) as BehaviourCtrl;
			UnitBase unitBase = UnitBase.Find(tower);

        	if(affectorsInCircle.Length > 0) {
				float distance = Vector3.Distance(tower.transform.position, abilityOwner.transform.position);
				if(distance <= circleRadius && distance >= 0.0f) {
					enemiesInCircle.Add(behaviourCtrl.id);
					enemyTypesInCircle.Add(behaviourCtrl.type);
				}
			}

			if(affectorsInSector.Length > 0) {
				if(InSector(unitBase, castDir)) {
					enemiesInSector.Add(behaviourCtrl.id);
					enemyTypesInSector.Add(behaviourCtrl.type);
				}

			}
		}

        // The local call applies effects immediately. The same id and type lists go to RemoteCast
        // so they can be replayed elsewhere.
        Cast(enemiesInCircle.ToArray(), enemyTypesInCircle.ToArray(), enemiesInSector.ToArray(), enemyTypesInSector.ToArray(), castDir, false);
        if (!localOnly) {
	       abilityOwner.GetComponentInChildren<AbilityController>().RemoteCast(abilityId, castDir, enemiesInCircle, enemyTypesInCircle, enemiesInSector, enemyTypesInSector);
        }
	}

/// <summary>
/// First rejects targets whose height differs from the owner's by more than sectorRadius. It then
/// tests the sector and the target's radius circle in the XZ plane.
/// </summary>
protected bool InSector(UnitBase targetUnit, Vector3 castDir) {
		if(Mathf.Abs(targetUnit.transform.position.y - abilityOwner.transform.position.y) > sectorRadius) {
			return false;
		}
		Vector2 abilityOwnerPos = new Vector2(abilityOwner.transform.position.x, abilityOwner.transform.position.z);
		Vector2 castDirV2 = new Vector2(castDir.x, castDir.z);
		Vector2 enemyPos = new Vector2(targetUnit.transform.position.x, targetUnit.transform.position.z);
		if(!MathFS.IntersectSectorAndCircle(abilityOwnerPos, castDirV2, sectorRadius, sectorAngle, enemyPos, targetUnit.radius)) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// A press during cooldown only sets the flag. Otherwise it stops attacking, auto-aims and
	/// records the press time.
	/// </summary>
	public virtual void OnEventPressed(bool pressed) {
		if (pressed) {
			if (curCoolDownTime > 0.0f) {
				_presedWhenCoolDown = true;
			} else {
				_presedWhenCoolDown = false;
			}

			if (!_presedWhenCoolDown) {
				abilityOwner.GetComponentInChildren<Player>().aiming = true;

				BehaviourCtrl behaviour = abilityOwner.GetComponentInChildren(typeof(BehaviourCtrl)) as BehaviourCtrl;
				if(behaviour != null) {
					behaviour.StopAttack();
				}

				Vector3 castDir = FindDirection();
				behaviour.LookAt(castDir);
				currentCastDir = castDir;
				closestDir = castDir;

				pressedTime = Time.time;

				if (drawSectorInGame) {
					ShowInGameSector();
				}
			}
		} else {
			// Release always clears aiming and resumes attacking, even if the press was ignored
			// because of the cooldown.
			abilityOwner.GetComponentInChildren<Player>().aiming = false;

			BehaviourCtrl behaviour = abilityOwner.GetComponentInChildren(typeof(BehaviourCtrl)) as BehaviourCtrl;
			if(behaviour != null) {
				behaviour.ResumeAttack();
			}

			if (drawSectorInGame) {
				HideInGameSector();
			}

			if (Player.IsPlayer(abilityOwner)) {
				// If the button was held longer than half a second, the auto-aimed direction is
				// dropped in favour of the owner's current facing.
				if (Time.time - pressedTime > 0.5f) {
					closestDir = abilityOwner.transform.forward;
	        		closestDir.Normalize();
				}

				behaviour.LookAt(closestDir);
				currentCastDir = closestDir;
			}
		}
	}

	/// <summary>
	/// Scores each candidate within range as (maxAutoAimDistance - distance) * (90 - angle) for
	/// wave enemies and towers, and as (maxAutoAimDistance - distance) * (180 - angle) * 8 for
	/// players. The angle is measured from the owner's forward. With a range of 20, an enemy 10
	/// units away at 30° scores 600, while a player at the same spot scores 12000. A score of 0
	/// still beats the initial -1. Candidates that cannot be targeted are skipped. With no
	/// candidate the result is the owner's forward, normalized.
	/// </summary>
	public Vector3 FindDirection() {
		Health abilityUserHealth = Health.FindHealth(abilityOwner);

		Vector3 dir = abilityOwner.transform.forward;
		float closestRange = -1.0f;

        List<Wave> waves = WaveController.GetWaves();
        foreach(Wave wave in waves) {
			List<Wave.Enemy> enemies = wave.GetEnemies();
			foreach(Wave.Enemy enemy in enemies) {
				if(enemy.go == abilityOwner) {
					continue;
				}

				Vector3 distVector = enemy.go.transform.position - abilityOwner.transform.position;
				if (distVector.magnitude < maxAutoAimDistance) {
					float rangeRatio = maxAutoAimDistance - distVector.magnitude;
					rangeRatio *= 90.0f - Mathf.Clamp(Vector3.Angle(distVector, abilityOwner.transform.forward), 0.0f, 90.0f);
	                if (rangeRatio > closestRange) {
	                    Health enemyHealth = Health.FindHealth(enemy.go);
	                    // With no Health on the owner there is no targeting check, and the
	                    // candidate is accepted.
	                    if(abilityUserHealth != null && !enemyHealth.CanTargetingFrom(abilityUserHealth)) {
		                    
			                continue;
			       		} 
		                {

		                    dir = distVector;
		                    closestRange = rangeRatio;
		                }
	                }
	            }
			}
		}

        foreach(TowersController.BuiltTower item in TowersController.towers) {
        	GameObject tower = item.tower.gameObject;
			if(tower == abilityOwner) {
				continue;
			}

			Vector3 distVector = tower.transform.position - abilityOwner.transform.position;
			if (distVector.magnitude < maxAutoAimDistance) {
				float rangeRatio = maxAutoAimDistance - distVector.magnitude;
				rangeRatio *= 90.0f - Mathf.Clamp(Vector3.Angle(distVector, abilityOwner.transform.forward), 0.0f, 90.0f);
                if (rangeRatio > closestRange) {
                    if(abilityUserHealth != null && !item.towerHealth.CanTargetingFrom(abilityUserHealth)) {
	                    
		                continue;
		       		} 
	                {
                        dir = distVector;
                        closestRange = rangeRatio;
                    }
                }
	        }
		}

        foreach (GameObject player in Player.allPlayers) {
			if(player == abilityOwner) {
				continue;
			}

			Player playerData = player.GetComponentInChildren<Player>();
			if(playerData.isInvisible || playerData.IsRespawning()) {
				continue;
			}

			Vector3 distVector = player.transform.position - abilityOwner.transform.position;
			if (distVector.magnitude < maxAutoAimDistance) {
				float rangeRatio = maxAutoAimDistance - distVector.magnitude;
				rangeRatio *= (180.0f -Mathf.Clamp(Vector3.Angle(distVector, abilityOwner.transform.forward), 0.0f, 180.0f)) * 8;
                if (rangeRatio > closestRange) {
                    Health enemyHealth = Health.FindHealth(player);
                    if(abilityUserHealth != null && !enemyHealth.CanTargetingFrom(abilityUserHealth)) {
	                    
		                continue;
		       		} 
	                {
	                    dir = distVector;
	                    closestRange = rangeRatio;
	                }
                }
	        }
		}
        dir.Normalize();
        return dir;
	}

	/// <summary>
	/// Without a prefab, a procedural Sector is built, and on each later show it is redrawn so the
	/// current leveled radius and angle apply. The object is parented to the owner at
	/// SectorDrawingOffcet.
	/// </summary>
	protected void ShowInGameSector() {
		if (_sectorObject == null) {
			if (sectorObjectPrefab == null) {
				_sectorObject = new GameObject("Sector Object");
				Sector _sector = _sectorObject.AddComponent<Sector>();
				_sector.Draw(sectorRadius, sectorAngle);
			} else {
				_sectorObject = (GameObject)GameObject.Instantiate(sectorObjectPrefab);
			}
			_sectorObject.transform.parent = abilityOwner.transform;
			_sectorObject.transform.localPosition = SectorDrawingOffcet;
			_sectorObject.transform.localRotation = default(Quaternion);
		} else {
			_sectorObject.SetActive(true);

			if (sectorObjectPrefab == null)
			{
				Sector _sector = _sectorObject.GetComponent<Sector>();
				_sector.Draw(sectorRadius, sectorAngle);
			}
		}
	}

	/// <summary>
	/// Hides the outline but keeps the object for reuse.
	/// </summary>
	protected void HideInGameSector() {
		if (_sectorObject != null) {
			_sectorObject.SetActive(false);
		}
	}
}

/// <summary>
/// Serializable Inspector record pairing an ability prefab with cast and precast animation names
/// and sounds; ability and cooldownFactor are hidden from the Inspector.
/// </summary>
[System.Serializable]
public class AbilityTemplate {
	public GameObject abilityPrefab;

	[HideInInspector]
	public Ability ability;

	public string castAnimation;
	public string preCastAnimation;
	public AudioClip castSound;
	public AudioClip precastSound;

	[HideInInspector]
	public float cooldownFactor = 1.0f;

}
