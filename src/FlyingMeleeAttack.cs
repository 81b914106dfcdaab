/*
 * Moves a flyer toward its stand target at the height it had at Init. Once it arrives, it spawns a
 * projectile aimed at the target's collider center, at most attackFrequency times per second.
 * Damage is the flat damage value times a modifier set from outside, and attack distance is
 * measured on the horizontal plane only, so altitude never affects range.
 */
using System;
using UnityEngine;

public class FlyingMeleeAttack : AttackAgent
{
    public float attackFrequency;
    public float damage;
    public GameObject projectile;
    public Transform firePoint;
    public float projectileVelocity;

    protected Health health;
    protected NavMeshAgent agent;
    /// <summary>
    /// The Y captured in Init; every destination is forced to this height.
    /// </summary>
    float height;
    protected float lastAttackTime = -1;
    private float damageModifier = 1.0f;

    public override float GetDamage()
    {
        return damage * damageModifier;
    }

    public override void Init()
    {
        base.Init();
        agent = GetComponent<NavMeshAgent>();
        // SetTarget and Attack read height, so Init must run before them or destinations are
        // pinned to a height of 0.
        height = transform.position.y;
    }

    public override void InitLeveling(int playerId = 0)
    {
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

        // For example, (0,10,0) to (3,0,4) gives 5, ignoring the 10 units of height.
        return Vector3.Distance(myPos, hisPos);
    }

    public override void SetTarget(GameObject attack, GameObject stand)
    {
        base.SetTarget(attack, stand);
        health = Health.FindHealth(attack);
        Vector3 position = stand.transform.position;
        position.y = height;
        agent.SetDestination(position);
        agent.Resume();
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
        // The collider's bounds center aims at the middle of the body rather than the pivot;
        // without a collider the transform position is used.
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
            // Allows one shot per 1 / attackFrequency seconds, so 2 gives 0.5 s. With
            // lastAttackTime starting at -1, the first shot fires as soon as the flyer arrives.
            if (Time.time > lastAttackTime + 1 / attackFrequency)
            {
                // обстрел таргета
                GameObject projectileObj = Spawner.Spawn(projectile, firePoint.position, Quaternion.identity);
                Projectile projectileScript = projectileObj.GetComponent<Projectile>();
                projectileScript.who = gameObject;
                projectileScript.damage = damage * damageModifier;
                // The destination keeps the aim point's real height, not the flight height, so the
                // projectile travels down or up to the target's center.
                projectileScript.destination = pos;
                projectileScript.speed = projectileVelocity;

                lastAttackTime = Time.time;
            }
        }
    }

    protected bool HasReached()
    {
        // remainingDistance reads 0 while a new path is pending, so the flat distance to the destination must agree.
        return agent.remainingDistance <= agent.stoppingDistance && MathFS.Distance2D(agent.destination, transform.position) <= agent.stoppingDistance * 1.25f;
    }

    /// <summary>
    /// Signed angle in degrees between the two directions projected onto the plane perpendicular to
    /// axis; the sign comes from which way their cross product points along axis.
    /// </summary>
    protected static float AngleAroundAxis(Vector3 dirA, Vector3 dirB, Vector3 axis)
    {
        dirA = dirA - Vector3.Project(dirA, axis);
        dirB = dirB - Vector3.Project(dirB, axis);

        float angle = Vector3.Angle(dirA, dirB);
        return angle * (Vector3.Dot(axis, Vector3.Cross(dirA, dirB)) < 0 ? -1 : 1);
    }
}
