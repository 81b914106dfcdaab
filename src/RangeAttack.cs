/*
 * Drives a ranged attacker that walks to a stand point and turns toward its target. When its line
 * of sight is clear it fires at a fixed rate, optionally in bursts and after an animation wind-up.
 * Damage is applied to the target instantly when a shot fires. The spawned bullet only travels the
 * computed distance as a visual, and it is spawned only when the shooter or the impact point can
 * be seen through the fog of war. Muzzle-flash particle systems are created once in Init and
 * replayed with each shot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RangeAttack : AttackAgent
{
    public float attackFrequency;

    public LevelingFloat damage;
    public bool burstMode;
    public int burstShotCount = 5;
    public float burstPauseTime = 2.0f;
    public GameObject bulletPrefab;
    public Transform firePoint;
    public GameObject muzzleFlashPrefab;
    public Transform[] muzzleFlashPoints;
    public bool restartFx;

    public bool attackOnlyVisible = true;

    public float eyeOffsert = 0.5f;
    public float preshotDelay;

    public List<ParticleSystem> muzzleFlashs = new List<ParticleSystem>();

    /// <summary>
    /// Starts at -1, so the first shot is not held back by the cooldown.
    /// </summary>
    protected float lastAttackTime = -1;

    protected UnitBase selfTarget;
    protected NavMeshAgent agent;
    protected MeleeAnimation amimCtr;



    private float damageModifier = 1f;
    private IInvisible _iInvisible;
    private float _nextBurstTime;
    private int _burstShots;

    private float _animStartTime;



    public override float GetDamage()
    {
        return (damage) * damageModifier;
    }

    public override void Init()
    {
        // The unit is resolved before base.Init and the other components are looked up.
        selfTarget = UnitBase.Find(gameObject);

        base.Init();

        agent = GetComponent<NavMeshAgent>();
        amimCtr = GetComponentInChildren<MeleeAnimation>();
        _iInvisible = GetComponentInChildren(typeof(IInvisible)) as IInvisible;

        // One flash instance is created under each muzzle point so it follows that point. Its
        // particle system is kept for replay.
        if (muzzleFlashPoints != null && muzzleFlashPrefab != null)
            foreach (Transform t in muzzleFlashPoints)
            {
                GameObject flesh = Instantiate(muzzleFlashPrefab, t.position, t.rotation) as GameObject;
                flesh.transform.parent = t;
                muzzleFlashs.Add(flesh.GetComponent<ParticleSystem>());
            }
    }

    /// <summary>
    /// The player id is taken from this object's own unit rather than from the parameter.
    /// </summary>
    public override void InitLeveling(int playerId = 0)
    {
        damage.playerId = selfTarget.playerId;
    }

    public override void SetDamageModifier(float modifier)
    {
        damageModifier = modifier;
    }

    /// <summary>
    /// Height is ignored, so a target on a ledge counts only by its horizontal distance.
    /// </summary>
    public override float GetAttackDistanceTo(Vector3 pos)
    {
        Vector3 aPos = transform.position;
        Vector3 bPos = pos;
        aPos.y = 0;
        bPos.y = 0;
        return Vector3.Distance(aPos, bPos);
    }

    public override void SetTarget(GameObject attack, GameObject stand)
    {
        base.SetTarget(attack, stand);

        // The destination is the stand object's raw position, not the tower slot or
        // navmesh-snapped point used by Attack.
        Vector3 targetPoint = stand.transform.position;
        
        agent.SetDestination(targetPoint);
        agent.Resume();
    }

    public virtual void MakeShot(Vector3 shotOrigin, Quaternion shotRotation, float distToTarget, Vector3 dir)
    {
        // The bullet is spawned if the shooter is not hidden by fog or the impact point is
        // visible. When exactly one of these holds, the bullet gets fog-of-war handling enabled.
        bool doesBulletVisible = !_iInvisible.isFogOfWarInvisible;
        bool isItVisibleForEnemy = FogOfWarUnit.IsVisible(shotOrigin + shotRotation * Vector3.forward * distToTarget, 0.0f); 

        if (bulletPrefab != null && (doesBulletVisible || isItVisibleForEnemy))
        {
            GameObject bulletObj = Spawner.Spawn(bulletPrefab, shotOrigin, shotRotation);
            Bullet bullet = bulletObj.GetComponent<Bullet>();
            bullet.dist = distToTarget;

            if (doesBulletVisible != isItVisibleForEnemy) //ENEMY CANT SEE IT! setting as some enemy projectile
                bullet.EnableFogOfWar(true);
            else
                bullet.EnableFogOfWar(false);
        }

        foreach (ParticleSystem ps in muzzleFlashs)
        {
            // With restartFx the flash restarts on every shot. Otherwise a flash that is already
            // playing is left to finish.
            if ( restartFx ) {
                ps.Clear();
                ps.Play();
            } else if ( !ps.isPlaying ) {
                ps.Play();
            }
        }
    }

    public override void Attack()
    {
        if (disabled)
            return;

        if (standTarget == null)
            return;

        Vector3 standPoint = GetStandPoint(standTarget);
        
        if (agent.enabled)
        {
            // The destination is re-sent when a completed path points elsewhere, or when a failed
            // or partial path is not being recomputed.
            if (agent.pathStatus == NavMeshPathStatus.PathComplete && agent.destination != standPoint ||
                agent.pathStatus != NavMeshPathStatus.PathComplete && !agent.pathPending)
            {
                agent.SetDestination(standPoint);
                agent.Resume();
            }
        }

        Vector3 targetPoint;
        // The collider centre is aimed at when one exists. The same collider is passed to
        // IsVisible below.
        Collider targetColl = targetUnit.collider;
        if (targetColl != null)
            targetPoint = targetColl.bounds.center;
        else
            targetPoint = attackTarget.transform.position;

        Vector3 shotOrigin = firePoint != null ? firePoint.position : targetPoint;

        if (HasReached() && Distance2D(standPoint, transform.position) <= agent.stoppingDistance && IsVisible(targetColl))
        {
            Vector3 rotationDirection = attackTarget.transform.position - transform.position;
            rotationDirection.Normalize();
            var angle = AngleAroundAxis(transform.forward, rotationDirection, Vector3.up);
            // Turns by the signed yaw gap times 4 per second, so the remaining gap shrinks
            // gradually rather than snapping.
            transform.Rotate(new Vector3(0.0f, angle * 4.0f * Time.deltaTime, 0.0f));

            // In burst mode nothing fires until the pause after the previous burst has ended. The
            // 1 / attackFrequency cooldown applies between shots either way.
            if (!burstMode || Time.time >= _nextBurstTime)
                if (Time.time > lastAttackTime + 1.0f / attackFrequency)
                {
                    if (amimCtr != null)
                    {
                        // The wind-up is timed from when a new attack animation starts. Returning
                        // before lastAttackTime is updated retries every frame until preshotDelay
                        // has elapsed.
                        if (!amimCtr.SameAttackIsPlaying())
                            _animStartTime = Time.time;
                        amimCtr.Attack();
                        
                        if (preshotDelay > 0.0f && Time.time - _animStartTime < preshotDelay)
                            return;
                    }

                    if (burstMode)
                    {
                        // With 5 shots and a 2 second pause, the fifth shot resets the counter and
                        // blocks firing for the next 2 seconds.
                        _burstShots++;
                        if (_burstShots >= burstShotCount)
                        {
                            _burstShots = 0;
                            _nextBurstTime = Time.time + burstPauseTime;
                        }
                    }

                    lastAttackTime = Time.time;

                    if (targetUnit != null && targetUnit.CanDamageFrom(selfTarget))
                        targetUnit.Damage(damage * damageModifier, selfTarget);

                    // A child named FireTarget, if present, overrides the aim point for the bullet
                    // only. Damage has already been applied.
                    Transform t = FindTransform(attackTarget.transform, "FireTarget");
                    if (t != null)
                        targetPoint = t.position;

                    Vector3 shotDirection = targetPoint - shotOrigin;
                    shotDirection.Normalize();
                    float distToTarget = Vector3.Distance(shotOrigin, targetPoint);

                    // Builds an up vector perpendicular to the shot, so the bullet's rotation
                    // points along the shot while staying upright.
                    Vector3 binormal = Vector3.Cross(shotDirection, Vector3.up);
                    binormal.Normalize();
                    Vector3 normal = Vector3.Cross(binormal, shotDirection);
                    normal.Normalize();

                    Quaternion look = new Quaternion();
                    look.SetLookRotation(shotDirection, normal);

                    MakeShot(shotOrigin, look, distToTarget, shotDirection);

                    if (targetUnit != null)
                        PlayHitSound(targetUnit);
                }
        }
    }
        
    public bool HasReached()
    {

        // An infinite remaining distance means the agent has no known distance yet, which is
        // treated as not arrived.
        if (agent.remainingDistance == Mathf.Infinity)
            return false;
        return agent.remainingDistance <= agent.stoppingDistance;
    }

    public bool IsVisible(Collider enemyColl)
    {

        if (!attackOnlyVisible)
            return true;

        // A missing collider blocks the shot when visibility is required.
        if (enemyColl == null) {
            Debug.LogError("MAMA FAKA NETU COLLIDER-A!");
            return false;
        }

        Vector3 enemyVect = enemyColl.bounds.center;
        Vector3 originPoint = transform.position;
        originPoint.y += eyeOffsert;

        Vector3 direction = enemyVect - originPoint;
        // The ray is cast at twice the distance. The target counts as visible if nothing is hit or
        // the first hit is its own collider.
        float magnitude = direction.magnitude * 2;
        direction.Normalize();
        RaycastHit hit = new RaycastHit();

        int visMask = AIManager.visibilityLayer;

        return !(Physics.Raycast(originPoint, direction, out hit, magnitude, visMask) && hit.collider != enemyColl);
    }

    public Vector3 GetStandPoint(GameObject obj)
    {
        Vector3 standPoint = obj.transform.position;
        // Towers supply a per-attacker point around themselves. Every stand point is then snapped
        // to the navmesh within 2 units.
        if (obj.CompareTag("Tower"))
        {
            var tower = obj.GetComponentInChildren<Tower>();
            if (tower != null)
            {
                standPoint = tower.GetPointPosition(gameObject);
            }
        }
        return Navigator.FindNavmeshPosition(standPoint);
    }


    /// <summary>
    /// Returns the signed angle between the two directions around the axis. With the up axis, a
    /// positive value means turning from A to B is counter-clockwise seen from below, which is what
    /// Transform.Rotate about Y expects.
    /// </summary>
    protected static float AngleAroundAxis(Vector3 dirA, Vector3 dirB, Vector3 axis)
    {
        // Project A and B onto the plane orthogonal target axis
        dirA = dirA - Vector3.Project(dirA, axis);
        dirB = dirB - Vector3.Project(dirB, axis);

        // Find (positive) angle between A and B
        var angle = Vector3.Angle(dirA, dirB);

        // Return angle multiplied by sign of dot product between targetAxis and cross product of A and B 
        return angle * (
           (Vector3.Dot(axis, Vector3.Cross(dirA, dirB)) < 0) ? -1 : 1);
    }

    /// <summary>
    /// Only the parent itself and its direct children are checked.
    /// GetComponentInChildren&lt;Transform&gt; returns the parent's own transform, and enumerating
    /// it visits immediate children only.
    /// </summary>
    public static Transform FindTransform(Transform parent, string name)
    {
        if (parent.name == name)
            return parent;

        var r = parent.GetComponentInChildren<Transform>();
        foreach (Transform t in r)
            if (t.name == name)
                return t;

        return null;
    }

    private float Distance2D(Vector3 pos1, Vector3 pos2)
    {
        pos1.y = 0.0f;
        pos2.y = 0.0f;
        return Vector3.Distance(pos1, pos2);
    }

}
