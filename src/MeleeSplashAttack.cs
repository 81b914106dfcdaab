/*
 * Runs a melee attack that damages every unit inside a sector in front of the attacker rather than
 * a single target. Each frame the attack steers the navigation agent toward a stand point next to
 * the target. Once the attacker is there, or its attack animation is already playing, it swings at
 * a fixed rate. Each candidate unit is filtered by a distance pre-check, a flat
 * sector-versus-circle test and a team check, then damaged right away or queued as delayed damage.
 * An optional red sector mesh is shown for 0.1 seconds after each swing and hidden again by
 * UpdateImpl.
 */
using System;
using UnityEngine;

public class MeleeSplashAttack : MeleeAttack
{
    public string[] gunAffectors;
    public float splashSectorRadius = 3f;
    public float splasSectrohAngle = 60f;
    public bool showIngameSector;
    /// <summary>
    /// Time after which the drawn sector is hidden. It starts at -1, so nothing is hidden before
    /// the first swing.
    /// </summary>
    protected float showSectorTime = -1f;
    protected float halfSplashSectorAngle;
    protected Vector3 SectorDrawingOffcet = new Vector3(0, 1, 0);
    /// <summary>
    /// Created lazily on the first swing and detached from the attacker, so OnDestroy must remove
    /// it explicitly.
    /// </summary>
    protected GameObject _sectorObject;

    public override void Init()
    {
        base.Init();
        halfSplashSectorAngle = splasSectrohAngle / 2.0f;
    }

    public override void UpdateImpl()
    {
        base.UpdateImpl();

        // ShowInGameSector pushes showSectorTime 0.1 seconds ahead. Once Time.time passes it, the
        // still-active sector is deactivated here.
        if (showSectorTime < Time.time && _sectorObject != null && _sectorObject.activeSelf)
            HideInGameSector();
    }


    public override void Attack()
    {
        
        if ( disabled )
            return;


        if ( standTarget == null )
            return;

        Vector3 standPoint = GetStandPoint(standTarget);
        if (agent.enabled)
        {
            // The destination is re-issued when a finished path leads somewhere other than the
            // current stand point, or when a path failed or is partial and no new path is being
            // computed. This keeps the agent following a moving target without resetting a path
            // that is still being calculated.
            if (agent.pathStatus == NavMeshPathStatus.PathComplete && agent.destination != standPoint ||
                agent.pathStatus != NavMeshPathStatus.PathComplete && !agent.pathPending)
            {
                agent.SetDestination(standPoint);
                agent.Resume();
            }
        }
            
            
        // A swing is allowed while the attack animation is already playing, even if the attacker
        // has drifted out of the stopping distance.
        if (HasReached() && Distance2D(standPoint, transform.position) <= agent.stoppingDistance || (animCtr != null && animCtr.SameAttackIsPlaying()))
        {
            RotateToTarget();
            // The cooldown is 1 / attackFrequency. With a frequency of 2, swings are at least 0.5
            // seconds apart.
            if ( Time.time > lastAttackTime + 1.0f / attackFrequency )
            {
                lastAttackTime = Time.time;
                if (animCtr != null )
                    animCtr.Attack();



                // DoDamage calls the lambda once per candidate unit. Each candidate is filtered
                // against the attacker's current forward direction.
                FireCtrlBase.DoDamage((target) =>
                                          {

                                              if (AceptTarget(target, transform.forward))
                                                  ProcessTarget(target);


                                          }, true, true, true, true);


                PlayFx();
                PlaySounds();

                if (showIngameSector)
                    ShowInGameSector();
            }



        }
    }



    /// <summary>
    /// Performs cheap rejections first. The 3D distance must not exceed twice the sum of radii, and
    /// the height gap must not exceed one sum. With target radius 0.5 and splash radius 3, a unit
    /// 7.5 units away or 4 units higher is rejected. Only then does it run the sector-circle
    /// intersection in the XZ plane.
    /// </summary>
    protected bool AceptTarget(UnitBase target, Vector3 direction)
    {
        var directionVector = target.gameObject.transform.position - transform.position;
        var magnitude = directionVector.magnitude;
        if (magnitude > (target.radius + splashSectorRadius) * 2 || Mathf.Abs(directionVector.y) > target.radius + splashSectorRadius)        
            return false;

        // Despite its name, this holds the attacker's own XZ position, which serves as the sector
        // apex.
        Vector2 localDirectionVector = new Vector2(transform.position.x, transform.position.z);
        Vector2 localDirection = new Vector2(direction.x, direction.z);
        Vector2 localCenter = new Vector2(target.gameObject.transform.position.x, target.gameObject.transform.position.z);
        // The full sector angle is passed here, not the half angle computed in Init.
        if (!MathFS.IntersectSectorAndCircle(localDirectionVector, localDirection, splashSectorRadius, splasSectrohAngle, localCenter, target.radius))
            return false;

        if (!target.CanDamageFrom(selfUnit))
            return false;

        return true;
    }


    /// <summary>
    /// Damage is snapshotted as damage times the modifier. With a positive delay it is queued with
    /// its due time. Gun affectors are applied immediately in either case, but only when
    /// ShouldApplyDamage allows it.
    /// </summary>
    private void ProcessTarget(UnitBase target)
    {
            if (damageDelay <= 0)
            {
                target.Damage((damage) * damageModifier, selfUnit, null);
                PlayHitSound(target);
            }
            else
                delayedDamages.Add(new DelayedDamage(target, (damage) * damageModifier, selfUnit, Time.time + damageDelay));

            if (UnitBase.ShouldApplyDamage(selfUnit, target))
                foreach (var gunAffector in gunAffectors)
                    GunAffectorsController.ApplyAffectorTo(gunAffector, gameObject, target.gameObject, transform.position);


    }










    protected void ShowInGameSector()
    {
        // Refreshing the hide time on each swing keeps the sector visible while swings follow each
        // other closely.
        showSectorTime = Time.time + 0.1f;
        if (_sectorObject == null)
        {
            _sectorObject = new GameObject("Sector Object");
            // The object is temporarily parented to take the offset and rotation in the attacker's
            // local space. It is then unparented so it stays where the swing happened.
            _sectorObject.transform.parent = gameObject.transform;
            _sectorObject.transform.localPosition = SectorDrawingOffcet;
            _sectorObject.transform.localRotation = new Quaternion();
            _sectorObject.transform.parent = null;
            Sector sector = _sectorObject.AddComponent<Sector>();
            sector.Draw(splashSectorRadius, splasSectrohAngle);
            // The colour is set only when the object is created. Later swings reuse the existing
            // Sector and redraw its shape.
            sector.color = new Color(1, 0, 0, 0.5f);
        }
        else
        {
            _sectorObject.SetActive(true);
            _sectorObject.transform.parent = gameObject.transform;
            _sectorObject.transform.localPosition = SectorDrawingOffcet;
            _sectorObject.transform.localRotation = new Quaternion();
            _sectorObject.transform.parent = null;
            Sector sector = _sectorObject.GetComponent<Sector>();
            sector.Draw(splashSectorRadius, splasSectrohAngle);
        }
    }



    protected void HideInGameSector()
    {
        if (_sectorObject != null)
            _sectorObject.SetActive(false);
    }

    private void OnDestroy()
    {
        // The sector object has no parent, so without this it would outlive the attacker.
        Destroy(_sectorObject);
    }
}
