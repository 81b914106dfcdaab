/*
 * A flamethrower shot that lives for a single frame. Start fixes a horizontal firing direction
 * from the shooter towards the destination. The first Update then damages every wave enemy inside
 * a cone: within `angle` degrees of that direction and within maxDist of the shooter. The
 * projectile then destroys itself. Affectors and hit sounds apply only when Damage reports
 * success.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlamethrowerProjectile : ProjectileBasic
{
	public float angle;
	private Vector3 dir;
	public float maxDist;

	protected override void Start()
	{
		base.Start();

		dir = destination - who.transform.position;
		// Flattening keeps the cone horizontal, so enemies above or below the shooter are judged
		// by bearing alone.
		dir.y = 0f;
		dir.Normalize();
	}

	public override void Explode()
	{
		base.Explode();
	}

	void Update()
	{
		List<Wave> waves = WaveController.GetWaves();
		UnitBase sourceUnit = UnitBase.Find(who);

		foreach(Wave wave in waves)
        {
            List<Wave.Enemy> enemies = wave.GetEnemies();
			foreach (Wave.Enemy enemy in enemies)
			{
				Vector3 targetDir = enemy.go.transform.position - who.transform.position;
				// Distance is taken before flattening, so the maxDist check includes height while
				// the angle check ignores it.
				float distance = targetDir.magnitude;
				
				targetDir.y = 0f;
				targetDir.Normalize();
				
				float a = Vector3.Angle(dir, targetDir);
				if(a > angle)
					continue;
				if(distance > maxDist)
					continue;

				if(enemy.aiEnemy.unit.CanDamageFrom(sourceUnit) && enemy.aiEnemy.unit.Damage(damage, sourceUnit))
				{
					ApplyAffectorsTo(enemy.go);
					PlayHitSound(enemy.aiEnemy.unit);
				}
			}
		}
		Spawner.Destroy(gameObject);
	}
}
