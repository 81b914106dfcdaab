/*
 * Runs a ground melee attack. Each Attack call walks the NavMesh agent to the stand point and
 * turns toward the target. Once close enough and off cooldown, it plays the attack animation and
 * applies damage either at once or after damageDelay. UpdateImpl runs every frame from the base
 * Update: it applies due delayed hits, drops pending hits when the behaviour controller stops and
 * interruptDamageDelays is set, and stops flashes and sounds shortly after attacks cease. Muzzle
 * flash particle systems are spawned once in Init, one per flash point, and then reused.
 */
using UnityEngine;
using System.Collections.Generic;

public class MeleeAttack : AttackAgent
{
    public float attackFrequency;
    public LevelingFloat damage;
    /// <summary>
    /// Seconds between the swing and the hit; 0 deals damage within the same Attack call.
    /// </summary>
    public float damageDelay;
    public bool interruptDamageDelays;

    public GameObject[] muzzleFlashsPrefabs;
    /// <summary>
    /// One flash is spawned for each point, with the prefabs assigned in rotation.
    /// </summary>
    public Transform[] muzzleFalshPoints;

    public bool mzFlashInOwnerRoot = false;
    public bool playMzFlashOnlyShots = false;

    protected UnitBase selfUnit;
    protected NavMeshAgent agent;
    protected MeleeAnimation animCtr;
    protected BehaviourCtrl behCtrl;

    /// <summary>
    /// Guards initMuzzleFlashs so that a repeated Init does not spawn the flashes twice.
    /// </summary>
    private bool mfInited = false;

    public List<ParticleSystem> muzzleFlashs = new List<ParticleSystem>();
    public bool clearMuzzleFlashWhenStoping = true;
    public bool stopMzFlashAutomatic = true;

    /// <summary>
    /// True once StopFx has run, until PlayFx starts the flashes again.
    /// </summary>
    protected bool _fxStoped = false;
    protected float lastAttackTime = -1;
    
    protected float damageModifier = 1.0f;

    /// <summary>
    /// Hits waiting for their due time; each records the target, the amount, the attacker and the
    /// time it is due.
    /// </summary>
    protected List<DelayedDamage> delayedDamages = new List<DelayedDamage>();

    public override float GetDamage()
    {
        return (float)damage * damageModifier;
    }

    public override void Init()
    {
        // Must be found before base.Init, which calls InitLeveling and reads selfUnit.playerId.
        selfUnit = UnitBase.Find(gameObject);
        base.Init();
        agent = GetComponent<NavMeshAgent>();
        animCtr = GetComponentInChildren<MeleeAnimation>();
        behCtrl = GetComponent<BehaviourCtrl>();
        initMuzzleFlashs();
        
    }

    public override void InitLeveling(int playerId = 0)
    {
        damage.playerId = selfUnit.playerId;
    }

    public void initMuzzleFlashs()
    {
        if (mfInited) return;
        mfInited = true;
        int number=0;
        for (int i = 0; i < muzzleFalshPoints.Length; ++i)
        {
            // Keeps the prefab index in range by moving to the next full cycle; for example, 2
            // prefabs and 5 points give indices 0, 1, 0, 1, 0.
            if (i-number*muzzleFlashsPrefabs.Length >= muzzleFlashsPrefabs.Length) number++;
            var mzFlash = Spawner.Spawn(muzzleFlashsPrefabs[i - number * muzzleFlashsPrefabs.Length],
                muzzleFalshPoints[i].position, muzzleFalshPoints[i].rotation);
            // Spawned flashes start stopped and empty, so they only show once PlayFx runs.
            mzFlash.GetComponent<ParticleSystem>().Stop();
            mzFlash.GetComponent<ParticleSystem>().Clear();
            // Parented either to the owner's root or to its own point, then reset locally so it
            // sits exactly at that parent.
            if (mzFlashInOwnerRoot)
            {
                mzFlash.transform.parent = transform;
            }
            else
            {
                mzFlash.transform.parent = muzzleFalshPoints[i];
            }
            mzFlash.transform.localRotation = Quaternion.identity;
            mzFlash.transform.localPosition = Vector3.zero;
            muzzleFlashs.Add(mzFlash.GetComponent<ParticleSystem>());
        }
    }

    protected virtual void PlayFx()
    {
        foreach (var muzzle in muzzleFlashs)
        {
            if (muzzle == null) continue;
            if (!muzzle.isPlaying)
            {
                muzzle.Play();
            }
        }
        _fxStoped = false;
    }
    protected virtual void StopFx()
    {
        if (_fxStoped)
        {
            return;
        }
        // With automatic stopping off, the flashes keep running and _fxStoped stays false.
        if (!stopMzFlashAutomatic)
        {
            return;
        }
        foreach (var muzzle in muzzleFlashs)
        {
            if (muzzle == null) continue;
            muzzle.Stop();
            if (clearMuzzleFlashWhenStoping)
            {
                muzzle.Clear();
            }
        }
        _fxStoped = true;
    }

    public override void SetDamageModifier(float modifier)
    {
        damageModifier = modifier;
    }

    public override float GetAttackDistanceTo(Vector3 pos)
    {
        float dist = float.MaxValue;

        NavMeshPath path = new NavMeshPath();
        // A disabled agent cannot compute a path, so the target counts as unreachable.
        if (!agent.enabled) return dist;
        agent.CalculatePath(pos, path);
        if (path.status == NavMeshPathStatus.PathComplete)
        {
            dist = 0.0f;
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
        if (agent.enabled)
        {
            agent.SetDestination(GetStandPoint(stand));
            agent.Resume();
        }
    }

    protected float Distance2D(Vector3 pos1, Vector3 pos2)
    {
        // pos1 and pos2 are value copies, so zeroing y leaves the caller's vectors untouched.
        pos1.y = pos2.y = 0;
        return Vector3.Distance(pos1, pos2);
    }

    protected void RotateToTarget()
    {
        var direction = attackTarget.transform.position - transform.position;
        direction.y = 0;
        // Blends the current forward toward the flat target direction by deltaTime * 3, so at 60
        // fps it turns about 5% of the way each frame.
        direction = Vector3.Lerp(transform.forward, direction.normalized, Time.deltaTime * 3f);
        behCtrl.LookAt(direction);
    }

    public override void Attack()
    {
        if (disabled)
        {
            return;
        }
        if (standTarget == null) return;
        if (attackTarget == null) return;

        Vector3 pos = GetStandPoint(standTarget);

        if (agent.enabled)
        {
            // Repaths only when a complete path leads somewhere else, or when there is no complete
            // path and none is being computed, so a correct or pending path is not reset on every
            // call.
            if (agent.pathStatus == NavMeshPathStatus.PathComplete && agent.destination != pos ||
                agent.pathStatus != NavMeshPathStatus.PathComplete &&
                !agent.pathPending)
            {
                agent.SetDestination(pos);
                agent.Resume();
            }
        }

        // Keeps facing the target while the same attack animation plays, even when out of range.
        if (animCtr != null && animCtr.SameAttackIsPlaying())
        {
            RotateToTarget();
        }

        // Both checks must pass: the remaining path within the stopping distance, and the flat
        // distance within 1.25 times it. For example, a stoppingDistance of 2 allows up to 2.5.
        if (HasReached() && Distance2D(pos, transform.position) <= agent.stoppingDistance * 1.25f)
        {
            RotateToTarget();

            // Allows one swing per 1 / attackFrequency seconds; with lastAttackTime starting at
            // -1, the first swing is allowed as soon as the agent arrives.
            if (Time.time > lastAttackTime + 1 / attackFrequency)
            {
                lastAttackTime = Time.time;
                if (targetUnit != null)
                {
                    if (animCtr != null) animCtr.Attack();

                    // The animation, flash and sound still play when the target cannot be damaged;
                    // only the damage is withheld.
                    if (targetUnit.CanDamageFrom(selfUnit))
                    {
                        if (damageDelay == 0)
                        {
                            targetUnit.Damage((float)damage * damageModifier, selfUnit);
                            PlayHitSound(targetUnit);
                        }
                        else
                        {
                            delayedDamages.Add(new DelayedDamage(
                                targetUnit, (float)damage * damageModifier, selfUnit,
                                Time.time + damageDelay));
                        }
                    }
                    PlayFx();
                    PlaySounds();
                }
            }
        }
    }

    public override void UpdateImpl()
    {
        base.UpdateImpl();

        // Returns early when there is no target and no pending hit; the flash and sound stop below
        // is skipped in that case too.
        if (targetUnit == null && delayedDamages.Count == 0) return;

        if (interruptDamageDelays && delayedDamages.Count > 0)
        {
            // A stopped controller cancels every pending hit together with the animation, flashes
            // and sounds.
            if (behCtrl.CtrlIsStoped || behCtrl.AttackIsStoped)
            {
                delayedDamages.Clear();
                if (animCtr != null) animCtr.StopAllAtack();
                StopFx();
                StopSounds();
            }
        }
        if (delayedDamages.Count > 0)
        {
            for (int i = 0; i < delayedDamages.Count; ++i)
            {
                if (delayedDamages[i].time <= Time.time)
                {
                    // Avoiding exceptions, if target already killed.
                    if (delayedDamages[i].targetUnit != null)
                    {
                        delayedDamages[i].targetUnit.Damage(delayedDamages[i].healthDamage, delayedDamages[i].who);
                        PlayHitSound(delayedDamages[i].targetUnit);
                    }
                    // The index steps back after the removal, so the entry that shifted into slot
                    // i is checked next.
                    delayedDamages.RemoveAt(i--);
                }
            }
        }

        if (!_fxStoped)
        {
            // Stops the effects once the target is gone, or once 0.2 s have passed after the next
            // swing was due. For example, a frequency of 1 with the last attack at 10 stops them
            // after 11.2.
            if (attackTarget == null || Time.time - 0.2f > lastAttackTime + 1 / attackFrequency)
            {
                StopFx();
                StopSounds();
            }
        }
    }

    public Vector3 GetStandPoint(GameObject obj)
    {
        // A tower hands each attacker its own approach position; any other object is approached at
        // its transform position.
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
        if (!agent.enabled) return false;
        // Infinity means the remaining distance is not yet known, and it is treated as not
        // arrived.
        if (agent.remainingDistance == Mathf.Infinity) return false;
        return agent.remainingDistance <= agent.stoppingDistance;
    }

    /// <summary>
    /// Signed angle in degrees between the two directions projected onto the plane perpendicular to
    /// axis; it is negative when their cross product points against axis.
    /// </summary>
    protected static float AngleAroundAxis(Vector3 dirA, Vector3 dirB, Vector3 axis)
    {
        dirA = dirA - Vector3.Project(dirA, axis);
        dirB = dirB - Vector3.Project(dirB, axis);

        float angle = Vector3.Angle(dirA, dirB);
        return angle * (Vector3.Dot(axis, Vector3.Cross(dirA, dirB)) < 0 ? -1 : 1);
    }
}
