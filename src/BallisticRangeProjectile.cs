/*
 * Fires an area-damage shell along a ballistic arc that explodes once on touching something other
 * than the shooter or a same-team non-wall unit. Explode scans wave enemies, players, towers and
 * walls. It scales damage by the distance from the blast to each unit's surface, then spawns the
 * visual effect and an optional lingering damage zone before destroying itself.
 */
using UnityEngine;

public class BallisticRangeProjectile : ProjectileBasic {
	public LevelingFloat minDamage;
	public LevelingFloat maxDamage;
	public LevelingFloat damageRadius;
	public bool calculateOnGround = false;
	public GameObject explosionEffect;
	public GameObject damageZone;

	private UnitBase ownerUnit;
	private bool exploded = false;

	protected override void Start() {
		base.Start();
		// With lifeTime as the flight time, v is chosen so gravity brings the body onto
		// destination just as lifeTime runs out. A non-positive lifeTime leaves the existing
		// velocity alone.
		if (lifeTime > 0) {
			var velocity = (destination - GetComponent<Rigidbody>().position - lifeTime * lifeTime * Physics.gravity * 0.5f) / lifeTime;
			GetComponent<Rigidbody>().velocity = velocity;
		}
		ownerUnit = UnitBase.Find(who);
	}

	public override void InitLeveling(int playerId) {
		base.InitLeveling(playerId);
		minDamage.playerId = playerId;
		maxDamage.playerId = playerId;
		damageRadius.playerId = playerId;
	}

	void ProcessObject(UnitBase target, UnitBase source, float dist) {
		// Mines get affectors before the team check, so they receive them even from allies.
		if (target.health.group == GroupCtrl.Group.Mines) {
			ApplyAffectorsTo(target.gameObject);
		}
		if (!target.CanDamageFrom(source)) { // что бы не наносить урон по союзникам
			return;
		}
		// Falloff is linear from the centre. A dist of 2 with a radius of 8 gives rangeRate 0.75,
		// so min 10 and max 50 yield 40. At or beyond the radius the damage is min.
		float rangeRate = 1 - Mathf.Clamp(dist / damageRadius, 0f, 1f);
		float damage = Mathf.Lerp(minDamage, maxDamage, rangeRate);
		if (target.Damage(damage, source, null)) {
			ApplyAffectorsTo(target.gameObject);
			PlayHitSound(target, 0f);
		}
	}

	public override void Explode() {
		// The flag makes repeated triggers, including OnTriggerStay on every physics step, explode
		// at most once.
		if (exploded) {
			return; // if explode_method used from another bullet like smoke
		}
		base.Explode();
		if (ownerUnit == null) {
			Debug.LogWarning("SO WHAT WE DOO!?");
			Spawner.Destroy(gameObject);
			return;
		}
		// Captured before any ground snap, so the effect spawns at the impact point while damage
		// and the zone use the snapped point.
		Vector3 tPos = transform.position;

		if (calculateOnGround) {
			RaycastHit hitInfo = new RaycastHit();
			int mask = 256;
			if (Physics.Raycast(transform.position + Vector3.up * 10, Vector3.down, out hitInfo, 100, mask)) {
				transform.position = hitInfo.point;
			}
		}

		var waves = WaveController.GetWaves();
		foreach (Wave wave in waves) {
			var enemies = wave.GetEnemies();
			foreach (Wave.Enemy enemy in enemies) {
				float dist = Vector3.Distance(transform.position, enemy.go.transform.position);
				// A cheap pre-filter on centre distance with 10 units of slack, applied before the
				// target's radius is taken off.
				if (dist < (damageRadius + 10)) {
					UnitBase target = enemy.aiEnemy.unit;
					dist = Mathf.Clamp(dist - target.radius, 0, float.MaxValue);
					if (dist < damageRadius) {
						ProcessObject(target, ownerUnit, dist);
					}
				}
			}
		}

		foreach (var global_object in Player.allPlayers) {
			float dist = Vector3.Distance(transform.position, global_object.transform.position);
			UnitBase target = UnitBase.Find(global_object);
			dist = Mathf.Clamp(dist - target.radius, 0, float.MaxValue);
			if (dist < damageRadius) {
				ProcessObject(target, ownerUnit, dist);
			}
		}
		foreach (TowersController.BuiltTower towerData in TowersController.towers) {
			// Towers and walls are measured in the horizontal plane, while enemies and players use
			// full 3D distance.
			float dist = MathFS.Distance2D(transform.position, towerData.towerHealth.transform.position);
			dist = Mathf.Clamp(dist - towerData.towerHealth.unitBase.radius, 0, float.MaxValue);
			if (dist < damageRadius) {
				ProcessObject(towerData.unit, ownerUnit, dist);
			}
		}
		foreach (GameObject wallObj in Walls.walls) {
			if (wallObj == null) {
				continue;
			}
			float dist = MathFS.Distance2D(transform.position, wallObj.transform.position);
			UnitBase target = UnitBase.Find(wallObj);
			dist = Mathf.Clamp(dist - target.radius, 0, float.MaxValue);
			if (dist < damageRadius) {
				ProcessObject(target, ownerUnit, dist);
			}
		}

		if (explosionEffect && !isInvisible && !isFogOfWarInvisible) {
			GameObject explosion = Spawner.Spawn(explosionEffect, tPos, new Quaternion(0, 0, 0, 0));
			if (explosion != null && explosion.GetComponent<ParticleSystem>() != null) {
				explosion.GetComponent<ParticleSystem>().Play();
			}
		}

		if (damageZone) {
			DamageZonesController.SpawnZone(damageZone, transform.position, transform.rotation, who);
		}
		exploded = true;
		Spawner.Destroy(gameObject);
	}

	void OnTriggerEnter(Collider other) {
		if (other.gameObject == who) {
			return;
		}
		var otherUnit = UnitBase.Find(other.gameObject);
		// Same-team units do not set it off unless they are walls.
		if (otherUnit != null && ownerUnit != null && otherUnit.teamId == ownerUnit.teamId && otherUnit.health.group != GroupCtrl.Group.Wall) {
			return;
		}
		Explode();
	}

	void OnTriggerStay(Collider other) {
		OnTriggerEnter(other);
	}
}
