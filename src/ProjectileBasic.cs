/*
 * Shared base for projectiles. It carries per-shot data set on spawn: shooter, damage, custom
 * table, destination, speed, target, multipliers and lifetime. It also owns the trail effect,
 * plays the explosion sound, and supplies group and team membership so GroupCtrl can decide damage
 * and targeting. Subclasses call base.Start to create the trail and base.Explode for the sound and
 * trail release, then add their own movement and hit logic. On hit they use ApplyAffectorsTo,
 * CalculateDamage and PlayHitSound. Visibility combines a counted invisibility with a separate
 * fog-of-war flag.
 */
using UnityEngine;
using System.Collections;

public abstract class ProjectileBasic : MonoBehaviour, IInvisible, ITarget
{
    /// <summary>
    /// Number of active invisibility requests; the projectile stays hidden while it is above zero.
    /// </summary>
    private int _invisibleCounter;
    private bool _fogOfWarInvisible;
    public bool useOwnerGroup;
    [HideInInspector]
    public GameObject                               who;
    [HideInInspector]
    public float                                    damage;
    [HideInInspector]
    public Hashtable                                custom;
    [HideInInspector]
    public Vector3                                  destination;
    [HideInInspector]
    public float                                    speed;
    [HideInInspector]
    public GameObject                               target;
    [HideInInspector]
    public FireCtrlBase.DamageMultiplierForBodyType[] bodyTypeMultipliers;
    [HideInInspector]
    public bool                                     itsFacke;
    [HideInInspector]
    public float                                    lifeTime;

    public GameObject                               trailFxPrefab;
    public Transform                                trailFxPos;
    protected GameObject                            _trailFx;
    public GameObject                               explosionSoundPrefab;
                                                    
    public GroupCtrl.Group                          _group;
    private int                                     _teamId;

    public string[]                                 gunAffectorsOnHit;
    public string[]                                 permanentGunAffectors;

    [HideInInspector]
    public float                                    perkChanceMultiplyer = 1.0f;

    public SoundCollideCtrl.BulletSoundType         bulletSoundType;

    protected virtual void Start()
    {
        CreateTrail();
    }

    protected virtual void OnDestroy()
    {
        DestroyTrail();
    }

    protected virtual void CreateTrail()
    {
        if (trailFxPrefab != null)
        {
            // The trail is parented to the anchor so it follows the projectile in flight.
            Transform t = trailFxPos != null ? trailFxPos : transform;
            
            _trailFx = Spawner.Spawn(trailFxPrefab, t.position, t.rotation);
            _trailFx.transform.parent = t;
        }
    }

    /// <summary>
    /// Detaches the trail and stops emission, so particles already emitted can finish rather than
    /// vanish with the projectile. Work happens only while the trail is still parented here. A
    /// second call, such as from OnDestroy after Explode, therefore does nothing.
    /// </summary>
    protected virtual void DestroyTrail()
    {
        if (null != _trailFx)
        {
            if (_trailFx.transform.parent == transform || (trailFxPos != null && _trailFx.transform.parent == trailFxPos))
            {
                _trailFx.transform.parent = null;
                _trailFx.GetComponent<ParticleSystem>().Stop();
            }
        }
    }

    public virtual void Explode()
    {
        // The sound is spawned only when the position passes the fog-of-war visibility check.
        if (explosionSoundPrefab != null && FogOfWarUnit.IsVisible(transform.position, 0))
        {
            Spawner.Spawn(explosionSoundPrefab, transform.position, Quaternion.identity);
        }

        DestroyTrail();
    }

    public GroupCtrl.Group group
    {
        get { return _group; }
        set {_group = value;}
    }

    public int teamId
    {
        get { return _teamId; }
        set {_teamId = value;}
    }

    public bool CanDamageFrom(ITarget itarget)
    {
        return GroupCtrl.CanDamageFrom(this, itarget);
    }

    public bool CanTargetingFrom(ITarget itarget)
    {
        return GroupCtrl.CanTargetingFrom(this, itarget);
    }

    public virtual void InitLeveling(int playerId)
    {
    }

    /// <summary>
    /// Applies every on-hit affector, then every permanent one, at the projectile's position. A
    /// name present in both lists is applied twice.
    /// </summary>
    public void ApplyAffectorsTo(GameObject target)
    {
        if (gunAffectorsOnHit != null && gunAffectorsOnHit.Length > 0)
        {
            foreach (string s in gunAffectorsOnHit)
            {
                GunAffectorsController.ApplyAffectorTo(s, who, target, transform.position, perkChanceMultiplyer);
            }
        }

        if (permanentGunAffectors != null && permanentGunAffectors.Length > 0)
        {
            foreach (string s in permanentGunAffectors)
            {
                GunAffectorsController.ApplyAffectorTo(s, who, target, transform.position, perkChanceMultiplyer);
            }
        }
    }

    /// <summary>
    /// Delegates to the shared calculation with this shot's damage and multipliers. `custom` is by
    /// reference, so the callee may change the caller's table.
    /// </summary>
    protected float CalculateDamage(Health targetHealth, ref Hashtable custom)
    {
        return FireCtrlBase.CalculateDamage(targetHealth, ref custom, damage, bodyTypeMultipliers);
    }

    protected virtual void PlayHitSound(UnitBase targetUnit, float timeDelay = 0f)
    {
        // The target's body type is passed along with the bullet sound type, so the same bullet
        // can sound different on different bodies.
        SoundCollideCtrl.Play(targetUnit.transform.position, bulletSoundType, targetUnit.health.bodyType, timeDelay);
    }

    /// <summary>
    /// Invisibility is reference-counted. Two requests raise the count to 2, and one release drops
    /// it to 1 without refreshing, so the projectile stays hidden. Visibility is refreshed on a
    /// release only when the count reaches zero or ignoreCounter forces it. A forced or surplus
    /// release clamps the count to 0.
    /// </summary>
    public void MakeInvisible(bool invisible, bool ignoreCounter = false)
    {
        if (invisible)
        {
            _invisibleCounter++;
            
            UpdateVisibility();
        }
        else
        {
            _invisibleCounter--;
            
            if (_invisibleCounter <= 0 || ignoreCounter)
            {
                _invisibleCounter = 0;
                UpdateVisibility();
            }
        }
    }

    public bool isInvisible
    {
        get { return _invisibleCounter > 0; }
    }

    public void MakeFogOfWarInvisible(bool invisible)
    {
        _fogOfWarInvisible = invisible;

        UpdateVisibility();
    }

    public bool isFogOfWarInvisible
    {
        get { return _fogOfWarInvisible; }
    }

    /// <summary>
    /// Either invisibility source hides the projectile. Only renderers are toggled, and renderers
    /// on particle systems or on the fog-of-war layer are skipped. The state is also pushed to
    /// every IInvisibleChild, including inactive ones.
    /// </summary>
    private void UpdateVisibility()
    {
        if (isInvisible || isFogOfWarInvisible)
        {
            Renderer[] rends = GetComponentsInChildren<Renderer>();

            foreach (Renderer rend in rends)
            {
                if (rend.GetComponent<ParticleSystem>() != null || rend.gameObject.layer == (int)GameLayers.FOG_OF_WAR)
                {
                    continue;
                }

                rend.enabled = false;
            }

            // invisible children
            IInvisibleChild[] invisibleChildren = GetComponentsInChildren<IInvisibleChild>(true);

            if (invisibleChildren != null)
            {
                foreach (IInvisibleChild child in invisibleChildren)
                {
                    child.MakeInvisible(true);
                }
            }
        }
        else
        {
            Renderer[] rends = GetComponentsInChildren<Renderer>();

            foreach (Renderer rend in rends)
            {
                if (rend.GetComponent<ParticleSystem>() != null || rend.gameObject.layer == (int)GameLayers.FOG_OF_WAR)
                {
                    continue;
                }

                rend.enabled = true;
            }

            // invisible children
            IInvisibleChild[] invisibleChildren = GetComponentsInChildren<IInvisibleChild>(true);

            if (invisibleChildren != null)
            {
                foreach (IInvisibleChild child in invisibleChildren)
                {
                    child.MakeInvisible(false);
                }
            }
        }
    }
}
