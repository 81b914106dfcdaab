/*
 * Drives a suicide attacker along the NavMesh to its target and kills its own Health once it
 * arrives. It deals no direct damage, so GetDamage reports -1 and the damage modifier and leveling
 * do nothing. SetTarget and every Attack call re-aim the agent, and attack distance is measured as
 * NavMesh path length.
 */
using UnityEngine;

public class ExplosionAttack : AttackAgent
{
    /// <summary>
    /// Found among the children in Init; Attack calls Kill on it on arrival.
    /// </summary>
    protected Health health;
    private Explosion explosion;

    protected NavMeshAgent agent;
    protected float lastAttackTime = -1;

    public override float GetDamage()
    {
        return -1;
    }

    public override void SetDamageModifier(float modifier)
    {
    }

    public override void Init()
    {
        base.Init();
        agent = GetComponent<NavMeshAgent>();
        health = GetComponentInChildren<Health>();
    }

    public override void InitLeveling(int playerId = 0)
    {
    }

    public override float GetAttackDistanceTo(Vector3 pos)
    {
        // Unreachable or partial paths keep float.MaxValue, so they rank as out of reach.
        float dist = float.MaxValue;

        NavMeshPath path = new NavMeshPath();
        agent.CalculatePath(pos, path);
        if (path.status == NavMeshPathStatus.PathComplete)
        {
            dist = 0.0f;
            // Sums the corner-to-corner segments; for example, corners (0,0,0), (3,0,0) and
            // (3,0,4) give 3 + 4 = 7.
            for (int i = 1; i < path.corners.Length; ++i)
            {
                dist += Vector3.Distance(path.corners[i], path.corners[i - 1]);
            }
        }
        return dist;
    }

    public override void SetTarget(GameObject attack, GameObject stand)
    {
        base.SetTarget(attack, stand);
        // Heads for the stand point worked out from the attack target.
        agent.SetDestination(GetStandPoint(attackTarget));
        agent.Resume();
    }

    public override void Attack()
    {
        if (disabled)
        {
            return;
        }
        if (attackTarget == null) return;

        agent.SetDestination(GetStandPoint(attackTarget));
        agent.Resume();

        if (HasReached())
        {
            health.Kill();
        }
    }

    public Vector3 GetStandPoint(GameObject obj)
    {
        // A tower hands each attacker its own approach position through GetPointPosition; any
        // other target is approached at its transform position.
        if (obj.CompareTag("Tower"))
        {
            return obj.GetComponentInChildren<Tower>().GetPointPosition(gameObject);
        }
        else
        {
            return obj.transform.position;
        }
    }

    protected bool HasReached()
    {
        // remainingDistance reads 0 while a new path is pending, so the flat distance to the destination must agree.
        return agent.remainingDistance <= agent.stoppingDistance && MathFS.Distance2D(agent.destination, transform.position) <= agent.stoppingDistance * 1.25f;
    }

    /// <summary>
    /// Returns the signed angle in degrees between the two directions after flattening both onto
    /// the plane perpendicular to axis. For example, forward to right around up gives +90, and
    /// right to forward gives -90.
    /// </summary>
    protected static float AngleAroundAxis(Vector3 dirA, Vector3 dirB, Vector3 axis)
    {
        dirA = dirA - Vector3.Project(dirA, axis);
        dirB = dirB - Vector3.Project(dirB, axis);

        float angle = Vector3.Angle(dirA, dirB);
        return angle * (Vector3.Dot(axis, Vector3.Cross(dirA, dirB)) < 0 ? -1 : 1);
    }
}
