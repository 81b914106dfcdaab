/*
 * Ranged weapon that fires projectile objects. At the fire rate, UpdateImpl pairs shotDirs by
 * index with shotTargets, aims at each targetable unit's collider centre within shootingDistance,
 * and calls MakeShot. MakeShot spawns one projectile at shotOrigin, or, when multiRocketsSpawners
 * is set, shares the spawners out among the targets: the first of each group is real and the rest
 * are flagged fakes. SpawnProjectile copies owner, team, damage, affectors and target onto the
 * ProjectileBasic and scales its lifetime by distance.
 */
using UnityEngine;
using System.Collections;

public class FireCtrlProjectile : FireCtrlBase
{
	public GameObject projectilePrefab;
	public float projectileVelocity;
    public Transform[] multiRocketsSpawners;
    /// <summary>
    /// When above 0, lifetime is multiplied by distToTarget divided by this value.
    /// </summary>
    public float timeScaleDistanceFacktor = 0.0f;

    public float lifeTime = 1.0f;

    /// <summary>
    /// Set by UpdateImpl before each MakeShot; SpawnProjectile and the spawner split both read it.
    /// </summary>
    GameObject curShotTarget = null;
    
	public override void MakeShot(Vector3 shotOrigin, Quaternion shotRotation, float distToTarget, Vector3 dir )
	{
        base.MakeShot(shotOrigin, shotRotation, distToTarget, dir);
        
		if (multiRocketsSpawners.Length > 0) {

            // Spawners are split evenly between targets, and a target not in the list gets all of
            // them. For example, with 6 spawners, 2 targets and target index 1, spawners 3 to 5
            // are used: 3 is real and 4 and 5 are fakes.
            int tgtIdx = shotTargets.IndexOf(curShotTarget);
 
            int rocketsPerTarget = tgtIdx < 0 ? multiRocketsSpawners.Length : multiRocketsSpawners.Length / shotTargets.Count;
            int startIdx = rocketsPerTarget * Mathf.Max(tgtIdx, 0);
            int endIdx = startIdx + rocketsPerTarget;

            // Only this first projectile keeps the real destination and the unjittered lifetime.
            SpawnProjectile(multiRocketsSpawners [startIdx].position, shotRotation, distToTarget, dir);
            ++startIdx;

            for (int i = startIdx; i < endIdx; ++i)
            {
                GameObject rocket = SpawnProjectile(multiRocketsSpawners[i].position, shotRotation, distToTarget, dir);
                var rocketScript = rocket.GetComponent<ProjectileBasic>();
                rocketScript.itsFacke = true;
                // Fakes aim along dir from their own spawner, offset by up to 0.5 on each axis.
                rocketScript.destination = multiRocketsSpawners[i].position + dir * distToTarget + new Vector3(Random.Range(0, 0.5f), Random.Range(0, 0.5f), Random.Range(0, 0.5f));

                float timeScale = 1.0f;
                // The fake scale never drops below 1/8; for example, distance 5 over factor 20
                // gives 0.25. The lifetime also gets 0.07 to 0.3 s added before scaling.
                if (timeScaleDistanceFacktor > 0.0f)
                    timeScale = Mathf.Clamp(timeScale * distToTarget / timeScaleDistanceFacktor, 1.0f/8.0f, float.MaxValue);
                rocketScript.lifeTime = (lifeTime + Random.Range(0.07f, 0.3f)) * timeScale;
            }	
        } else {		
            SpawnProjectile( shotOrigin, shotRotation, distToTarget, dir );
		}
        PlayFx();
        PlaySounds();
    }
    
    protected GameObject SpawnProjectile(Vector3 shotOrigin, Quaternion shotRotation, float distToTarget, Vector3 dir)
    {
        // Fire!
        GameObject projectile = Spawner.Spawn(projectilePrefab, shotOrigin, Quaternion.identity);
        var projectileScript = projectile.GetComponent<ProjectileBasic>();
        projectileScript.who = owner;
        projectileScript.teamId = ownerUnit.teamId;

        if (projectileScript.useOwnerGroup)
        {
            projectileScript.group = ownerUnit.health.group;
        }
		projectileScript.bodyTypeMultipliers = bodyTypeMultipliers;
        Hashtable custom = null;
        // Damage is computed once at spawn, with a null target; custom carries any extra data to
        // the projectile.
        projectileScript.damage = CalculateDamage(null, ref custom);
        projectileScript.custom = custom;

        projectileScript.destination = shotOrigin + dir * distToTarget;
        projectileScript.speed = projectileVelocity;
        // Null or left over from an earlier shot if UpdateImpl did not set it for this one.
        projectileScript.target = curShotTarget;

        {
            projectileScript.perkChanceMultiplyer = _perkChanceMultiplyer;
        }

        //настройки эффектов
        {
            projectileScript.gunAffectorsOnHit = gunAffectorsOnHit;
            projectileScript.permanentGunAffectors = permanentGunAffectors;

        }

        projectileScript.InitLeveling(ownerUnit.playerId);
        
        float timeScale = 1;
        if (timeScaleDistanceFacktor > 0)
        {
            // For example, distance 10 over factor 20 halves lifeTime.
            timeScale *= distToTarget / timeScaleDistanceFacktor;
        }

        projectileScript.lifeTime = lifeTime * timeScale;
        return projectile;
    }

    public override void UpdateImpl ()
	{
		if (disabled)
			return;

		if (!firing)
			return;

		if (Time.time > lastFireTime + 1.0f / frequency) {
			lastFireTime = Time.time;
			// One round per volley, however many targets are shot.
			magazineBulletCount --;

			Quaternion rotation;
			rotation = new Quaternion();
			
			float distToTarget = shootingDistance;

			Vector3 dir = Vector3.zero;
			for (int i = 0; i < shotDirs.Count; i++)
			{	
				// Directions without a matching target are skipped.
				if (shotTargets.Count <= i)
					continue;
				//определяем юнита не целясь
				UnitBase target = UnitBase.Find(shotTargets[i]);
				if (target != null &&  target.CanTargetingFrom(ownerUnit))
				{
					Collider collider = shotTargets[i].GetComponentInChildren<Collider>();
					
					// We want to shoot the last point the target was
					distToTarget = Vector3.Distance(spawnPoint.position, collider.bounds.center);

					// Don't shoot something too far away
					if (distToTarget < shootingDistance)
					{
						// Rotation of projectile, calculate it now so we know it before projectile creation
						dir = collider.bounds.center - spawnPoint.position;
						dir.Normalize();
						// Two cross products give an up vector perpendicular to dir, so the look
						// rotation has no roll.
						Vector3 sideVector = Vector3.Cross(dir, Vector3.up);
						sideVector.Normalize();
						Vector3 normal = Vector3.Cross(sideVector, dir);
						normal.Normalize();
						rotation.SetLookRotation(dir, normal);
                        curShotTarget = shotTargets[i];
						MakeShot(spawnPoint.position, rotation, distToTarget, dir);
					}
				}
			}
		}
	}

}
