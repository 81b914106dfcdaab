/*
 * Fires hitscan shots: damage comes at once from raycasts, or goes straight to listed targets,
 * while spawned bullet objects only draw each shot. UpdateImpl paces firing by frequency and drops
 * destroyed targets. It then takes one of three paths: tower fire at every listed target, player
 * fire at listed targets, or free aim along the shotDirs and shotPoints lists. Each path builds a
 * look rotation, adds random spread and offset per pellet, and hands the final rotation and length
 * to MakeShot. Init sets the raycast mask and the averaged bullet speed that the shot and
 * hit-sound code read.
 */
using System.Collections;
using UnityEngine;

public class FireCtrl : FireCtrlBase
{
    public float verticalSpreading = 1.5f;
    public float horizontalSpreading = 1.5f;
    /// <summary>
    /// Pellets per shot. The tower path damages once per pellet, the listed-target path once per
    /// target whatever this count is, and the free-aim path once per pellet per direction that
    /// hits.
    /// </summary>
    public int multishot = 1;
    public float bulletMaxOffset = 0.1f; // Shotgun trajectories offsets from the center.
    public bool forTower = false;
    public float shootingHeight = 1f; // Rifles shooting from above.
    /// <summary>
    /// One prefab is picked at random for each visual bullet, and Init averages their Bullet speeds
    /// for hit-sound timing.
    /// </summary>
    public GameObject[] bulletPrefab;

    /// <summary>
    /// When true, a shot whose first ray meets a tower the owner can't target leaves out layer 11
    /// for its damage ray; when false, the shot aims at that tower instead.
    /// </summary>
    public bool shootThroughTower = true;


    /// <summary>
    /// Read only for hit-sound delays; keeps 50 when no prefabs are set.
    /// </summary>
    private float bulletSpeed = 50f;
    int layerMask;
    IInvisible _iInvisible;

    public override void OnTouchBegin()
    {
        base.OnTouchBegin();
    }

    public override void OnTouchEnd()
    {
        base.OnTouchEnd();
    }
    
    public override void Init()
    {
        // Caches the owner's child IInvisible, which MakeShot reads on every shot.
        base.Init();
        _iInvisible = ownerUnit.GetComponentInChildren(typeof(IInvisible)) as IInvisible;
        // -1 has every bit set, and subtracting 1 << 2 (4) clears bit 2 alone, so the mask starts
        // as every layer but 2; the next lines also drop 16 to 19 and 21.
        layerMask = -1 - (1 << 2);
        layerMask = layerMask & ~(1 << 16);
        layerMask = layerMask & ~(1 << 17);
        layerMask = layerMask & ~(1 << 18);
        layerMask = layerMask & ~(1 << 19);
        layerMask = layerMask & ~(1 << 21);

        // Averages prefab speeds, e.g. speeds 40 and 60 give 50; every prefab must carry a Bullet
        // component.
        if(bulletPrefab != null && bulletPrefab.Length > 0)
        {
            bulletSpeed = 0;
            foreach(GameObject pref in bulletPrefab)
            {
                bulletSpeed += pref.GetComponent<Bullet>().speed;
            }
            bulletSpeed /= bulletPrefab.Length;
        }
    }

    public override void MakeShot(Vector3 shotOrigin, Quaternion shotRotation, float distToTarget, Vector3 dir)// Actually makes the shot by instantiating a new bullet from the prefab, using the param as settings.
    {
        // Called once per pellet by every fire path.
        base.MakeShot(shotOrigin, shotRotation, distToTarget,dir);
        // The bullet spawns only when the shooter or the aimed end point (origin plus forward
        // times distance) is visible in fog of war; when exactly one of them is, the bullet gets
        // fog of war enabled, otherwise disabled.
        bool isVisible = !_iInvisible.isFogOfWarInvisible;
        bool targetVisible = FogOfWarUnit.IsVisible(shotOrigin + shotRotation * Vector3.forward * distToTarget, 0);
        if (bulletPrefab.Length > 0)
        {
            if(targetVisible || isVisible)
            {
                GameObject sA = Spawner.Spawn(bulletPrefab[Random.Range(0, bulletPrefab.Length)], shotOrigin, shotRotation);
                Bullet bullet = sA.GetComponent<Bullet>();
                bullet.dist = distToTarget;
                if(isVisible != targetVisible)
                {
                    bullet.EnableFogOfWar(true);
                }
                else
                {
                    bullet.EnableFogOfWar(false);
                }
            }
        }
    }

    /// <summary>
    /// Reports whether a ray from firePos, or from spawnPoint when firePos is unset, toward shootTo
    /// first hits something whose Health equals that of expectHit. The ray reaches twice
    /// shootingDistance, but a hit only counts within shootingDistance measured on the XZ plane.
    /// </summary>
    public override bool TryToHit(Vector3 shootTo, GameObject expectHit)
    {
        RaycastHit hit = new RaycastHit();
        int mLayerMask = layerMask;
        // A local, non-remote player also leaves out layer 10, on a copy, so the shared mask keeps
        // it.
        if(ownerUnit != null)
            if(ownerUnit.IsPlayer)
                if (!ownerUnit.GetComponent<Player>().remotePlayer)
                mLayerMask = mLayerMask & ~(1 << 10);
        Transform p = (firePos != null) ? firePos : spawnPoint;
        Vector3 dir = shootTo - p.position;
        dir.Normalize();
        if (Physics.Raycast(p.position, dir, out hit, shootingDistance*2f, mLayerMask))
        {
            if(FireCtrlBase.DistanceXZ(p.position, hit.point)< shootingDistance)
            return Health.FindHealth(hit.transform.gameObject) == Health.FindHealth(expectHit);
        }
        return false;
    }

    /// <summary>
    /// Each of multishot rounds damages every listed target and plays an immediate hit sound, then
    /// aims a visual bullet at the target's collider center with the exact distance. No ray is
    /// cast, so nothing in between blocks the hit; listed targets must be non-null, as UpdateImpl
    /// ensures.
    /// </summary>
    void FireAsTower()
    {
        for (int b = 0; b < multishot; b++)
        {
            foreach (GameObject target in shotTargets)
            {
                UnitBase targetUnit = UnitBase.Find(target);
                Hashtable custom = null;
                if (targetUnit.Damage(CalculateDamage(targetUnit.health, ref custom), owner, custom))
                {
                    ApplyAffectorsTo(targetUnit.gameObject);
                }
                PlayHitSound(targetUnit, 0f);
                // This is a default rotation.
                Quaternion rotation = new Quaternion();

                float distToTarget = shootingDistance;
                Vector3 dir = Vector3.zero;
                dir = target.GetComponentInChildren<Collider>().bounds.center - spawnPoint.position;
                distToTarget = dir.magnitude;
                dir.Normalize();
                // Crossing dir with world up, then crossing back with dir, gives an up vector
                // square to dir, so the look rotation has no roll; e.g. dir along +Z gives leftV
                // along -X and upV along +Y.
                Vector3 leftV = Vector3.Cross(dir, Vector3.up);
                leftV.Normalize();
                Vector3 upV = Vector3.Cross(leftV, dir);
                upV.Normalize();
                rotation.SetLookRotation(dir, upV);
                MakeShot(spawnPoint.position, rotation, distToTarget, dir);
            }
        }
    }

    /// <summary>
    /// Damages each listed target once, then sends multishot visual pellets toward it with random
    /// spread. A pellet whose ray hits within range is cut to the hit distance and takes the spread
    /// direction as dir; otherwise it keeps the full shootingDistance length.
    /// </summary>
    void FireAsPlayerToTargets() // Actually shoot the calculated way; does the raycast and the math to angle the shot correctly.
    {
        foreach (GameObject target in shotTargets)
        {
            UnitBase targetUnit = UnitBase.Find(target);
            Hashtable custom = null;
            if (targetUnit.Damage(CalculateDamage(targetUnit.health, ref custom), owner, custom))
            {
                ApplyAffectorsTo(targetUnit.gameObject);
            }

            Quaternion rotation = new Quaternion();

            float distToTarget = shootingDistance;
            Vector3 dir = Vector3.zero;

            dir = target.GetComponentInChildren<Collider>().bounds.center - spawnPoint.position;
            dir.Normalize();
            Vector3 leftV = Vector3.Cross(dir, Vector3.up);
            leftV.Normalize();
            Vector3 upV = Vector3.Cross(leftV, dir);
            upV.Normalize();

            RaycastHit hit = new RaycastHit();
            for (int b = 0; b < multishot; b++) // Make the appropriate count of shots.
            {
                distToTarget = shootingDistance;
                rotation.SetLookRotation(dir, upV);

                // Each bound works out to spreading times spreadFactor degrees; e.g. 1.5 with
                // spreadFactor 0.5 draws pitch and yaw each from -0.75 to 0.75, and spreadFactor 0
                // gives a straight shot.
                Quaternion spreadRot = Quaternion.Euler(Random.Range(-(verticalSpreading - verticalSpreading * (1 - spreadFactor)), verticalSpreading - verticalSpreading * (1 - spreadFactor)), Random.Range(-(horizontalSpreading - horizontalSpreading * (1 - spreadFactor)), horizontalSpreading - horizontalSpreading * (1 - spreadFactor)), 0);
                // Random start offset of up to bulletMaxOffset per axis, given only to the visual
                // bullet, not to the ray.
                Vector3 baseOffsetPoint = new Vector3(Random.Range(-bulletMaxOffset, bulletMaxOffset), Random.Range(-bulletMaxOffset, bulletMaxOffset), Random.Range(-bulletMaxOffset, bulletMaxOffset));

                rotation *= spreadRot;
                if (Physics.Raycast(spawnPoint.position, rotation * Vector3.forward, out hit, shootingDistance*2f, layerMask))
                if(FireCtrlBase.DistanceXZ(spawnPoint.position, hit.point)< shootingDistance)
                {
                    distToTarget = hit.distance;
                    dir = rotation * Vector3.forward;
                    dir.Normalize();
                }
                CalculateHitSound(targetUnit);

                MakeShot(spawnPoint.position + baseOffsetPoint, rotation, distToTarget, dir);
            }
        }
    }
    /// <summary>
    /// Delays the hit sound by the bullet's travel time; e.g. a unit 25 away at bulletSpeed 50
    /// waits 0.5 s. With multishot above 1, a jitter of up to 0.12 s either way gives 0.38 to 0.62
    /// s, clamped at zero.
    /// </summary>
    protected void CalculateHitSound(UnitBase unit)
    {
        if (unit == null)
            return;
        float dist = Vector3.Distance(this.transform.position, unit.transform.position);
        float delay = (multishot > 1) ? Mathf.Clamp(dist / bulletSpeed + Random.Range(-0.12f, 0.12f), 0f, float.MaxValue) : dist / bulletSpeed;
        PlayHitSound(unit, delay);
    }

    /// <summary>
    /// With playMzFlashOnlyShots off, effects and sounds play every frame while firing; with it on,
    /// only on frames when a shot goes out. A shot goes out once Time.time passes lastFireTime + 1
    /// / frequency, e.g. every 0.25 s at frequency 4, and each one costs one magazine bullet.
    /// </summary>
    public override void UpdateImpl()
    {
        if (disabled)  // You can disable shooting by setting that var to true.
            return;

        if (!firing)  // Actual shoot, by mouse or UI button.
            return;

        if (!playMzFlashOnlyShots)// Preparing flash and sounds.
        {
            PlayFx();
            PlaySounds();
        }
        if (Time.time > lastFireTime + 1f / frequency) {
            
			if (playMzFlashOnlyShots)// Preparing flash and sounds.
			{
                PlayFx();
                PlaySounds();
            }
            // Stepping a back after a removal keeps the entry that slides into the freed slot from
            // being skipped.
            for (int a = 0; a < shotTargets.Count; a++)
            {
                if(shotTargets[a] == null)
                {
                    shotTargets.RemoveAt(a);
                    a--;
                }
            }
            // The tower path fires whether or not targets remain, so an empty list still uses a
            // magazine bullet and restarts the timer.
            if(forTower)
            {
                lastFireTime = Time.time;
                magazineBulletCount -= 1;
               this.FireAsTower();
            }
            else
            {
                if (shotTargets.Count > 0)
                {
                    lastFireTime = Time.time;
                    magazineBulletCount -= 1;
                    this.FireAsPlayerToTargets();
                }
                else
                {
                    // Free aim with no listed targets: each round fires along every entry of
                    // shotDirs, with one spread and offset shared by all directions in that round.
                    // shotPoints is read with the same index, so it needs at least as many entries
                    // as shotDirs.
                    lastFireTime = Time.time;
                    magazineBulletCount -= 1;                    
                    Quaternion rotation = new Quaternion();
                    Vector3 dir = Vector3.zero;
                    float distToTarget = shootingDistance;
                    RaycastHit hit = new RaycastHit();
                    UnitBase punit;
                    Transform p = (firePos != null) ? firePos : spawnPoint;
                    for (int b = 0; b < multishot; b++) // Make the appropriate count of shots.
                    {

                        Quaternion spreadRot = Quaternion.Euler(Random.Range(-(verticalSpreading - verticalSpreading * (1 - spreadFactor)), verticalSpreading - verticalSpreading * (1 - spreadFactor)), Random.Range(-(horizontalSpreading - horizontalSpreading * (1 - spreadFactor)), horizontalSpreading - horizontalSpreading * (1 - spreadFactor)), 0);

                        Vector3 baseOffsetPoint = new Vector3(Random.Range(-bulletMaxOffset, bulletMaxOffset), Random.Range(-bulletMaxOffset, bulletMaxOffset), Random.Range(-bulletMaxOffset, bulletMaxOffset));
                        for(int i=0; i<shotDirs.Count; i++)
                        {
                                bool ignoreTower = false;
                                // This first ray only decides where to aim; damage comes from the
                                // later ray along the final spread direction.
                                if (Physics.Raycast(p.position, shotDirs[i], out hit, shootingDistance * 2f, layerMask)
                                    && FireCtrlBase.DistanceXZ(p.position, hit.point) < shootingDistance)
                                    {
                                        punit = UnitBase.Find(hit.transform.gameObject);
                                        bool isTower = (punit != null) ? (punit.GetComponent<Tower>() != null) : false;
                                        ignoreTower = isTower && (!punit.CanTargetingFrom(ownerUnit));
                                        // Aims at the hit collider's center when the owner can
                                        // target that unit, or when it is an untargetable tower
                                        // and shootThroughTower is false, so the shot stops on the
                                        // tower.
                                        if ((punit != null) && (punit.CanTargetingFrom(ownerUnit)) || ((ignoreTower) && (shootThroughTower == false)))
                                        {
                                            dir = hit.collider.bounds.center - p.position;
                                            dir.Normalize();
                                            Vector3 leftV = Vector3.Cross(dir, Vector3.up);
                                            leftV.Normalize();
                                            Vector3 upV = Vector3.Cross(leftV, dir);
                                            upV.Normalize();
                                            rotation.SetLookRotation(dir, upV);
                                        }
                                        else
                                        {
                                            // Otherwise aims at this direction's shot point lifted
                                            // by shootingHeight, e.g. one unit above it for the
                                            // default 1. A second in-range ray that way sets the
                                            // aim at its hit point, unless the first hit was a
                                            // tower; failing that, the aim follows the lifted
                                            // direction.
                                            Vector3 dir2 = (shotPoints[i] - p.position);
                                            dir2.y += shootingHeight;
                                            dir2.Normalize();
                                            if ((isTower == false) && (Physics.Raycast(p.position, dir2, out hit, shootingDistance * 2f, layerMask)) && (FireCtrlBase.DistanceXZ(p.position, hit.point) < shootingDistance))
                                            {
                                                dir = (hit.point - p.position);
                                                dir.Normalize();
                                                Vector3 leftV = Vector3.Cross(dir, Vector3.up);
                                                leftV.Normalize();
                                                Vector3 upV = Vector3.Cross(leftV, dir);
                                                upV.Normalize();
                                                rotation.SetLookRotation(dir, upV);
                                            }
                                            else
                                            {
                                                rotation.SetLookRotation(dir2, Vector3.up);
                                            }
                                        }
                                   
                                }
                                else
                                {
                                    // Nothing in range: aim along the raw direction.
                                    rotation.SetLookRotation(shotDirs[i], Vector3.up);
                                }
                                int shotMask = layerMask;
                                if(ignoreTower && shootThroughTower)
                                    {
                                        // This clears layer 11 in a per-shot copy of the mask,
                                        // so only this shot excludes it.
                                        shotMask = layerMask & ~(1 << 11);
                                    }
                                    // Spread is applied after aiming, and the length resets to
                                    // full range in case the damage ray misses.
                                    rotation = rotation * spreadRot;
                                    distToTarget = shootingDistance;
                                    dir = rotation * Vector3.forward;
                            if (Physics.Raycast(p.position, rotation * Vector3.forward , out hit, shootingDistance * 2f, shotMask))
                                 if (FireCtrlBase.DistanceXZ(p.position, hit.point) < shootingDistance)
                                 {
                                    // Only units the owner can target are damaged, but the hit
                                    // sound is requested for any in-range hit; CalculateHitSound
                                    // returns at once when no unit was found.
                                    punit = UnitBase.Find(hit.collider.gameObject);
                                    if(punit!=null)
                                        if(punit.CanTargetingFrom(ownerUnit))
                                        {
                                            Hashtable custom = null;
                                            float damageValue = CalculateDamage(punit.health, ref custom);
                                            if (punit.Damage(damageValue, owner, custom))
                                            {
                                                ApplyAffectorsTo(punit.gameObject);
                                            }
                                        }
                                        CalculateHitSound(punit);
                                    distToTarget = hit.distance;
                                    dir = rotation * Vector3.forward;
                                    dir.Normalize();
                                    }
                                
                                float pd = Vector3.Distance(spawnPoint.position, spawnPoint.position);
                                // The visual bullet starts at spawnPoint plus the pellet offset,
                                // while the rays start at p, which may be firePos.
                                MakeShot(spawnPoint.position + baseOffsetPoint, rotation, distToTarget-pd, dir);
                        }
                    }
                }
			}
		}
    }
}
