/*
 * Gives a flyer a hitscan attack. It hovers at its Init height over the stand target and, at most
 * attackFrequency times per second, casts a ray from firePoint toward the target's "FireTarget"
 * child, or toward the target itself. Damage goes to the first unit the ray hits, or to the attack
 * target when nothing is hit, and in both cases only if that unit can be targeted from this one.
 * MakeShot then spawns a visual bullet sized to the distance travelled and plays the muzzle
 * flashes. Damage is a LevelingFloat tied to the owner's player id, multiplied by an external
 * modifier.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class FlyingRangeAttack : AttackAgent
{
    public float attackFrequency;
    public LevelingFloat damage;
    public GameObject bulletPrefab;
    public Transform firePoint;

    protected UnitBase selfUnit;
    protected NavMeshAgent agent;

    float height;
    public List<ParticleSystem> muzzleFlashs = new List<ParticleSystem>();
    protected float lastAttackTime = -1;

    private float damageModifier = 1.0f;

    public override float GetDamage()
    {
        return (float)damage * damageModifier;
    }

    public override void Init()
    {
        // selfUnit must be set before base.Init, because base.Init calls InitLeveling, which reads
        // selfUnit.playerId.
        selfUnit = UnitBase.Find(gameObject);
        base.Init();
        agent = GetComponent<NavMeshAgent>();
        height = transform.position.y;
    }

    public override void InitLeveling(int playerId = 0)
    {
        damage.playerId = selfUnit.playerId;
    }

    /* External force modifying */
    public override void SetDamageModifier(float modifier)
    {
        damageModifier = modifier;
    }

    public override float GetAttackDistanceTo(Vector3 pos)
    {
        Vector3 myPos = transform.position;
        Vector3 hisPos = pos;

        // To avoid height objections.
        myPos.y = 0;
        hisPos.y = 0;

        return Vector3.Distance(myPos, hisPos);
    }

    public override void SetTarget(GameObject attack, GameObject stand)
    {
        base.SetTarget(attack, stand);
        Vector3 position = stand.transform.position;
        position.y = height;
        agent.SetDestination(position);
        agent.Resume();
    }

    /// <summary>
    /// Purely visual, since Attack has already applied the damage; dist tells the bullet how far it
    /// travels.
    /// </summary>
    public virtual void MakeShot(Vector3 shotOrigin, Quaternion shotRotation, float distToTarget, Vector3 dir)
    {
        GameObject bulletObj = Spawner.Spawn(bulletPrefab, shotOrigin, shotRotation);
        Bullet bullet = bulletObj.GetComponent<Bullet>();
        bullet.dist = distToTarget;

        foreach (var muzzle in muzzleFlashs)
        {
            // Flashes that are already playing are left running rather than restarted.
            if (!muzzle.isPlaying) muzzle.Play();
        }
    }

    public override void Attack()
    {
        if (disabled)
        {
            return;
        }
        if (standTarget == null) return;

        Vector3 pos;
        var col = standTarget.GetComponentInChildren<Collider>();
        if (col != null) pos = col.bounds.center;
        else pos = standTarget.transform.position;

        // Actually here we may put our hero to stand point, but we need to
        // keep height.
        Vector3 position = pos;
        position.y = height;
        agent.SetDestination(position);
        agent.Resume();

        if (HasReached())
        {
            var direction = attackTarget.transform.position - transform.position;
            direction.Normalize();
            if (Time.time > lastAttackTime + 1 / attackFrequency)
            {
                // Set before the ray is cast, so the cooldown applies even when no damage lands.
                lastAttackTime = Time.time;

                var rotation = new Quaternion();
                // Aims at a child named "FireTarget" when there is one, and falls back to the
                // target's own transform.
                var newTarget = FindTransform(attackTarget.transform, "FireTarget");
                if (newTarget == null)
                {
                    newTarget = attackTarget.transform;
                }
                Vector3 fireRay = newTarget.position - firePoint.position;
                fireRay.Normalize();
                float dist = Vector3.Distance(firePoint.position, newTarget.position);
                // Starts from Unity's default raycast layers and clears individual bits below.
                int layerMask = Physics.DefaultRaycastLayers;
                layerMask &= ~(1 << 16); // Exclude projectile layer.
                layerMask &= ~((1 << 17) | (1 << 18) | (1 << 19) | (1 << 21)); // Skip the layers FireCtrl's shots skip.
                RaycastHit hit = new RaycastHit();
                // The ray is only as long as the distance to the aim point, so anything beyond the
                // target is ignored.
                if (Physics.Raycast(firePoint.position, fireRay, out hit, dist, layerMask))
                {
                    // Trying to hit.
                    UnitBase unitBase = UnitBase.Find(hit.transform.gameObject);
                    // A hit on a non-unit, or on a unit this one cannot target, deals nothing, but
                    // the shot still counts.
                    if (unitBase != null && unitBase.CanTargetingFrom(selfUnit))
                    {
                        unitBase.Damage((float)damage * damageModifier, selfUnit);
                    }
                    // Shortens the visual bullet so it stops at the object that was hit.
                    dist = hit.distance;
                }
                else
                {
                    // If not then hit the target itself.
                    UnitBase unitBase = UnitBase.Find(attackTarget);
                    if (unitBase != null && unitBase.CanTargetingFrom(selfUnit))
                    {
                        unitBase.Damage((float)damage * damageModifier, selfUnit);
                    }
                }

                // Builds an up vector perpendicular to the fire ray, so the bullet's rotation has
                // no roll relative to world up.
                Vector3 right = Vector3.Cross(fireRay, Vector3.up);
                right.Normalize();
                Vector3 up = Vector3.Cross(right, fireRay);
                up.Normalize();
                rotation.SetLookRotation(fireRay, up);

                MakeShot(firePoint.position, rotation, dist, fireRay);
            }
        }
    }

    protected bool HasReached()
    {
        // remainingDistance reads 0 while a new path is pending, so the flat distance to the destination must agree.
        return agent.remainingDistance <= agent.stoppingDistance && MathFS.Distance2D(agent.destination, transform.position) <= agent.stoppingDistance * 1.25f;
    }

    protected static float AngleAroundAxis(Vector3 dirA, Vector3 dirB, Vector3 axis)
    {
        dirA = dirA - Vector3.Project(dirA, axis);
        dirB = dirB - Vector3.Project(dirB, axis);

        float angle = Vector3.Angle(dirA, dirB);
        return angle * (Vector3.Dot(axis, Vector3.Cross(dirA, dirB)) < 0 ? -1 : 1);
    }

    /// <summary>
    /// Returns parent if it has the name, otherwise the first direct child with that name,
    /// otherwise null. GetComponentInChildren returns parent's own Transform, and enumerating a
    /// Transform yields only its direct children, so grandchildren are never searched.
    /// </summary>
    public static Transform FindTransform(Transform parent, string name)
    {
        if (parent.name == name)
        {
            return parent;
        }
        var allChilds = parent.GetComponentInChildren<Transform>();
        foreach (Transform tr in allChilds)
        {
            if (tr.name == name)
            {
                return tr;
            }
        }
        return null;
    }
}
