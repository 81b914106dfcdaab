/*
 * Implements a gun component's shared firing, reloading, damage, sound, muzzle-flash and
 * range-display logic. Touch events set the firing flag, and each frame Update cancels or starts
 * reloads, refills the magazine when a reload finishes, and calls the overridable UpdateImpl only
 * while the magazine has bullets or is unlimited. Aiming methods keep parallel lists of shot
 * points and directions that the fire-angle check, the elevation animation and subclasses read.
 * Damage is computed through CalculateDamage, which scales by body type and critical strikes and
 * records extra data in a Hashtable. That damage is applied at once or queued in delayedDamages,
 * which UpdDamageDelays drains when each entry falls due.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

// here is a base class for all the bullet guns
public class FireCtrlBase : MonoBehaviour, TouchCtrlSub
{
    [Serializable]
    public class DamageMultiplierForBodyType
    {
        public GroupCtrl.BodyType bodyType;
        public float multiplier = 1;
    }

    /// <summary>
    /// Every entry whose body type matches the target's scales the damage, so two entries for the
    /// same type compound.
    /// </summary>
    public DamageMultiplierForBodyType[] bodyTypeMultipliers;

    public const string RAGE_AWARD_MULT = "rageMult";
    /// <summary>
    /// Written into the damage Hashtable under RAGE_AWARD_MULT only when greater than zero.
    /// </summary>
    public float rageAwardMultiply = 0f;

    public float damageDelay = 0;
    /// <summary>
    /// When set, pending delayed damage is dropped as soon as the owner's control or attack is
    /// stopped.
    /// </summary>
    public bool interruptDamageDelays = false;
    // parameters //
    public float maxFireAngleDelta = 10; // maximum angle between target direction and point of fire
    public bool UnlimitedAmmo = false; // unlimited bullets
    public bool UnlimitedMagazine = false; // unlimited bullets


    public Transform spawnPoint;
    [HideInInspector]
    public Transform firePos;
    public float frequency = 10f; // shots per second
    public LevelingFloat damage = new LevelingFloat(20f); // damages per second

    public float shootingDistance = 100.0f;
    public float autoAimingFactor = 1.25f;

    public string[] gunAffectorsOnHit;// affectors on hit
    public string[] permanentGunAffectors;// affectors permanently applied

    //...sounds
    public AudioClip firingSound;
    public bool isFiringSoundLooped = true;
    public AudioClip firingEndSound;
    public AudioClip reloadingSound;
    //hitSound
    public SoundCollideCtrl.BulletSoundType bulletSoundType = SoundCollideCtrl.BulletSoundType.Bullet;


    //...reloading manage
    public LevelingInt magazineVolume = new LevelingInt(30);
    /// <summary>
    /// Bullets currently loaded; refilled from bulletCount by InstantReload.
    /// </summary>
    public int magazineBulletCount = 30;
    /// <summary>
    /// Reserve bullets outside the magazine; a reload cannot start while this is zero or less.
    /// </summary>
    public int bulletCount = 60;
    public LevelingFloat reloadingTime = new LevelingFloat(1.0f);
    /// <summary>
    /// Seconds without a shot, measured from lastFireTime, after which a magazine that is not full
    /// starts reloading by itself.
    /// </summary>
    public float autoReloadingDelay = 2.0f;

    // radius show
    public GameObject rangeShowPrefab; // prefab of range show object
    /// <summary>
    /// Backing field; the showRange setter also shows or hides the range object.
    /// </summary>
    bool _showRange = false;
    /// <summary>
    /// Created once from rangeShowPrefab and then reused by toggling it active.
    /// </summary>
    GameObject rangeShowObject; // real object

    [HideInInspector]
    public bool showRange
    {
        get
        {
            return _showRange;
        }
        set
        {
            _showRange = value;
            if (value)
            {
                ShowRange();
            }
            else
            {
                HideRange();
            }
        }
    }

    // muzzle flash
    public List<ParticleSystem> muzzleFlashs = new List<ParticleSystem>();
    public GameObject[] muzzleFlashsPrefabs;
    public Transform[] muzzleFalshPoints;
    public bool mzFlashInOwnerRoot = false;
    public bool clearMuzzleFlashWhenStoping = true;
    public bool stopMzFlashAutomatic = true; // if set to false, need to stop/play muzzle flash manually
    public bool playMzFlashOnlyShots = false;
    public bool orientedSpawnPoint = true; // if false the shot y coord is forced to be equal firepoint y cood

    #region __________Critical__Affectors__________
    /// <summary>
    /// Filled through AddCritical and emptied through RemoveCritical; Start creates it when it is
    /// null.
    /// </summary>
    public List<AffectorCriticalStrikes.CriticalStricke> _criticalStrices;
    public void AddCritical(AffectorCriticalStrikes.CriticalStricke crit)
    {
        // Duplicates are allowed, so the same strike added twice is rolled twice.
        _criticalStrices.Add(crit);
    }
    public void RemoveCritical(AffectorCriticalStrikes.CriticalStricke crit)
    {
        // Removes only the first matching entry, so one call undoes one AddCritical.
        if (_criticalStrices.IndexOf(crit) >= 0) _criticalStrices.Remove(crit);
    }

    /// <summary>
    /// Heal factors are summed and written into the damage Hashtable on every hit.
    /// </summary>
    public List<float> _healStricesfactors;
    public void AddHealFactor(float healFactor)
    {
        _healStricesfactors.Add(healFactor);
    }
    public void RemoveHealFactor(float healFactor)
    {
        if (_healStricesfactors.IndexOf(healFactor) >= 0) _healStricesfactors.Remove(healFactor);
    }
    #endregion

    // internal //
    [HideInInspector]
    public float spreadFactor = 1;

    [HideInInspector]
    public float damageMultiplier = 1;
    [HideInInspector]
    public float reloadingSpeedFactor = 1;
    [HideInInspector]
    protected bool disabled = false;

    [HideInInspector]
    public int addMagazineVolume = 0;

    [HideInInspector]
    public GameObject owner;
    protected PlayerAnimationBase playerAanim;
    protected TowerAnimation[] towerAnim;
    protected GunSoundsChannel firingSoundsChannel;
    protected UnitBase ownerUnit;

    /// <summary>
    /// shotDirs and shotPoints are kept parallel: AddShotTo and the Set methods always change both,
    /// so index i of one matches index i of the other.
    /// </summary>
    protected List<Vector3> shotDirs = new List<Vector3>();
    protected List<Vector3> shotPoints = new List<Vector3>();
    protected List<GameObject> shotTargets = new List<GameObject>(); // array of targets

    protected bool reloading = false;
    /// <summary>
    /// Shifted forward in OnEnable by the time spent disabled, so reload progress pauses while the
    /// component is off.
    /// </summary>
    protected float reloadingStartTime = -1;
    protected float lastFireTime = -1;

    protected bool firing = false;
    protected bool isPlayingFire = false;

    /// <summary>
    /// Deadline for the reload that starts after the magazine runs dry; only meaningful while
    /// needRelod is true.
    /// </summary>
    float speshialRelodingTime;
    bool needRelod = false;

    /// <summary>
    /// Hits waiting for their time to come; processed and removed in UpdDamageDelays.
    /// </summary>
    protected List<DelayedDamage> delayedDamages = new List<DelayedDamage>();

    protected float disableStartTime;

    /// <summary>
    /// Passed to every affector application, scaling the affector's chance.
    /// </summary>
    protected float _perkChanceMultiplyer = 1;
    public void SetPerkChanceMultiplyer(float value) { _perkChanceMultiplyer = value; }


    protected virtual float actualDamage
    {
        get
        {
            // The levelled base damage scaled by the runtime multiplier; for example 20 with
            // damageMultiplier 1.5 gives 30.
            return (float)damage * damageMultiplier;
        }
    }

    // target damage depending on body type settings. also check critical hits
    protected float CalculateDamage(Health targetHealth, ref Hashtable custom)
    {
        // The table is passed by ref, so a table created here reaches the caller and the static
        // overload.
        if (this.rageAwardMultiply > 0)
        {
            if (custom == null)
            {
                custom = new Hashtable();
            }
            custom[RAGE_AWARD_MULT] = this.rageAwardMultiply;
        }

        return CalculateDamage(targetHealth, ref custom,
            actualDamage, bodyTypeMultipliers, _criticalStrices, _healStricesfactors);
    }

    /// <summary>
    /// Applies the damage steps in order: body type, then at most one critical strike, then the
    /// heal-strike total. For example, 20 damage against a matching body-type multiplier of 1.5
    /// gives 30, and a critical strike of 2 then makes 60.
    /// </summary>
    public static float CalculateDamage(Health targetHealth, ref Hashtable custom, float damage,
        DamageMultiplierForBodyType[] bodyTypeMultipliers,
        List<AffectorCriticalStrikes.CriticalStricke> criticalStrices = null, List<float> healStricesfactors = null)
    {
        if (targetHealth != null && bodyTypeMultipliers != null && bodyTypeMultipliers.Length > 0)
        {
            GroupCtrl.BodyType bodyType = targetHealth.bodyType;

            foreach (DamageMultiplierForBodyType info in bodyTypeMultipliers)
            {
                if (info.bodyType == bodyType)
                    damage *= info.multiplier;
            }
        }

        if (criticalStrices != null && criticalStrices.Count > 0)
        {
            // A critical already marked in the table is not rolled again, so damage is never
            // multiplied by two crits.
            if (custom == null || !custom.Contains(AffectorCriticalStrikes.CRITICAL))
            {
                AffectorCriticalStrikes.CriticalStricke cstr = null;
                foreach (AffectorCriticalStrikes.CriticalStricke cs in criticalStrices)
                {
                    // Each strike rolls on its own; among those that succeed, the one with the
                    // largest multiplier wins. For example, with chances 0.2 and 0.5 and
                    // multipliers 2 and 1.5, a hit where both roll gets 2.
                    if (UnityEngine.Random.Range(0f, 1f) < cs.chance)
                    {
                        if (cstr == null || (cstr != null && cstr.multiplier < cs.multiplier))
                        {
                            cstr = cs;
                        }
                    }
                }
                if (cstr != null)
                {
                    damage *= cstr.multiplier;
                    if (custom == null)
                    {
                        custom = new Hashtable();
                    }
                    custom[AffectorCriticalStrikes.CRITICAL] = true;
                }
            }
        }

        if (healStricesfactors != null && healStricesfactors.Count > 0)
        {
            if (custom == null)
            {
                custom = new Hashtable();
            }
            float add = 0;
            // The value already stored must be a boxed float for this cast to work; it is added
            // to, not replaced. For example, 0.1 stored plus factors 0.2 and 0.3 gives 0.6.
            if (custom.Contains(AffectorHealStrikes.HEAL_STRIKE))
            {
                add = (float)custom[AffectorHealStrikes.HEAL_STRIKE];
            }
            foreach (float healStrike in healStricesfactors)
            {
                add += healStrike;
            }
            custom[AffectorHealStrikes.HEAL_STRIKE] = add;
        }

        return damage;
    }

    public virtual void DisableFiring(bool value)
    {
        // OnTouchEnd must run before disabled is set, because it returns early once disabled and
        // would leave firing set to true.
        if (value)
            OnTouchEnd();

        // Re-enabling does not resume firing; firing stays false until the next OnTouchBegin.
        disabled = value;
    }
	
	public bool IsDisabled()
	{
		return disabled;
	}
    public virtual float actualReloadTime
    {
        get
        {
            // A speed factor of 2 turns a 1 second reload into 0.5 seconds.
            return ((float)reloadingTime) / reloadingSpeedFactor;
        }
    }


    /// <summary>
    /// Distance on the horizontal plane only; from (0,5,0) to (3,0,4) gives 5, ignoring the height
    /// difference.
    /// </summary>
    public static float DistanceXZ(Vector3 from, Vector3 to)
    {
        from.y = 0;
        to.y = 0;
        return Vector3.Distance(from, to);
    }

    // event handlers //	

    // TouchCtrlSub implementation
    public virtual void OnTouchBegin()
    {
        if (disabled)
            return;

        firing = true;
    }

    // TouchCtrlSub implementation
    public virtual void OnTouchEnd()
    {
        // Effects and sounds stop even while disabled; only the firing flag is left alone in that
        // case.
        StopFx();
        StopSounds();

        if (disabled)
            return;

        firing = false;
    }

    // calls damage for every health of the selected unit groups
    public static void DoDamage(Action<UnitBase> damage, bool processWaves = true, bool processPlayers = true, bool processTowers = true, bool processWalls = true)
    {
        if (processWaves)
        {
            List<Wave> waves = WaveController.GetWaves();
            foreach (Wave wave in waves)
            {
                List<Wave.Enemy> enemies = wave.GetEnemies();
                foreach (Wave.Enemy enemy in enemies)
                {
                    UnitBase unit = enemy.aiEnemy.unit;
                    foreach (Health health in unit.allHealth)
                    {
                        if (health != null)
                            damage(health.unitBase);
                    }
                }
            }
        }

        if (processPlayers)
        {
            foreach (GameObject player in Player.allPlayers)
            {
                UnitBase unit = UnitBase.Find(player);
                foreach (Health health in unit.allHealth)
                {
                    if (health != null)
                        damage(health.unitBase);
                }
            }
        }

        if (processTowers)
        {
            foreach (TowersController.BuiltTower tower in TowersController.towers)
            {
                UnitBase unit = tower.unit;
                foreach (Health health in unit.allHealth)
                {
                    if (health != null)
                        damage(health.unitBase);
                }
            }
        }

        if (processWalls)
        {
            foreach (GameObject wall in Walls.walls)
            {
                if (wall == null)
                    continue;

                UnitBase unit = UnitBase.Find(wall);
                foreach (Health health in unit.allHealth)
                {
                    if (health != null)
                        damage(health.unitBase);
                }
            }
        }
    }

    void Start()
    {
        // Init runs first, and the critical and heal lists are created only afterwards, and only
        // when the inspector left them null.
        Init();
        if (_criticalStrices == null) _criticalStrices = new List<AffectorCriticalStrikes.CriticalStricke>();
        if (_healStricesfactors == null) _healStricesfactors = new List<float>();
    }

    void Update()
    {
        // Touching fire during a reload with bullets still in the magazine cancels the reload, so
        // shooting resumes at once.
        if (firing && reloading && magazineBulletCount > 0)
        {
            StopReloading();
        }
        else if (!UnlimitedMagazine
            && magazineBulletCount < magazineVolume
            && Time.time - lastFireTime >= autoReloadingDelay
            && !reloading)
            Reload();


        // Runs before the firing check, so a reload that finishes this frame lets UpdateImpl fire
        // in the same frame.
        UpdateReloading();

        float _time = Time.time;

        if (!reloading)
        {
            if (magazineBulletCount <= 0 && !UnlimitedMagazine)
            {
                // A dry magazine reloads after a 0.30 second pause: the first frame sets the
                // deadline and a later frame starts the reload. For example, running dry at t=10.0
                // reloads on the first frame at or after 10.3. If Reload refuses because the
                // reserve is empty, the cycle repeats.
                if (needRelod)
                {
                    if (_time >= speshialRelodingTime)
                    {
                        needRelod = false;
                        Reload();
                    }
                }
                else
                {
                    needRelod = true;
                    speshialRelodingTime = _time + 0.30f;
                }
            }
            else
            {
                // Subclasses put their per-frame shooting here; it is not called while reloading
                // or while the magazine is empty.
                UpdateImpl();
            }
        }

        GunRotateUpd();
        UpdDamageDelays();
    }

    protected void UpdDamageDelays()
    {
        // Uses ownerUnit, so Init must have run before delayed damage is queued.
        if (interruptDamageDelays && delayedDamages.Count > 0)
        {
            if (ownerUnit.ctrl.CtrlIsStoped || ownerUnit.ctrl.AttackIsStoped)
            {
                delayedDamages.Clear();
            }
        }

        if (delayedDamages.Count > 0)
        {
            // damage enemies with delay
            for (int i = 0; i < delayedDamages.Count; i++)
            {
                // Entries that are not yet due stay in the list, and due entries are handled in
                // list order.
                if (delayedDamages[i].time <= Time.time)
                {
                    if (delayedDamages[i].targetUnit != null)
                    {
                        // Affectors are applied only when Damage returns true; an entry whose
                        // target is already gone is dropped with no effect.
                        if (delayedDamages[i].targetUnit.Damage(
                            delayedDamages[i].healthDamage,
                            delayedDamages[i].who,
                            delayedDamages[i].custom))
                            ApplyAffectorsTo(delayedDamages[i].targetUnit.gameObject);
                        // Checked again after Damage so the hit sound is played only if the unit
                        // still exists.
                        if (delayedDamages[i].targetUnit != null)
                            PlayHitSound(delayedDamages[i].targetUnit);
                    }

                    delayedDamages.RemoveAt(i);
                    // Steps back after RemoveAt so the entry that moved into this slot is not
                    // skipped.
                    i--;
                }
            }
        }
    }

    float shotTargetAngle;
    /// <summary>
    /// Sets the player's shooting elevation: the unsigned angle between the first shot direction
    /// and its horizontal projection, from 0 to 90 degrees. For example, (0,1,1) gives 45. It then
    /// eases toward that angle at a rate of 6 times deltaTime.
    /// </summary>
    protected void GunRotateUpd()
    {
        if (playerAanim != null)
        {
            if (shotDirs.Count > 0)
            {
                Vector3 correctedDir = shotDirs[0].normalized;
                correctedDir.y = 0;
                shotTargetAngle = Vector3.Angle(shotDirs[0], correctedDir);
            }
            else
            {
                shotTargetAngle = 0;
            }
            playerAanim.shootingDirection = Mathf.Lerp(playerAanim.shootingDirection, shotTargetAngle, Time.deltaTime * 6);
        }
    }

    public virtual void Init()
    {
        // Without an explicit owner, the gun's own GameObject is used for parenting the range
        // object and muzzle flashes.
        if (owner == null)
            owner = gameObject;

        // Must come before InitLeveling and the component lookups, which all read ownerUnit.
        ownerUnit = UnitBase.Find(gameObject);

        InitLeveling();

        playerAanim = ownerUnit.GetComponentInChildren<PlayerAnimationBase>();
        towerAnim = ownerUnit.GetComponentsInChildren<TowerAnimation>();

        firingSoundsChannel = ownerUnit.GetComponentInChildren<GunSoundsChannel>();

        initMuzzleFlashs();
    }

    protected virtual void InitLeveling()
    {
        // Ties the levelled values to the owner's player so their level follows that player.
        damage.playerId = ownerUnit.playerId;
        reloadingTime.playerId = ownerUnit.playerId;
        magazineVolume.playerId = ownerUnit.playerId;
    }

    /// <summary>
    /// The base only plays animations and refreshes the elevation angle from the current first shot
    /// direction; subclasses receive the shot geometry.
    /// </summary>
    public virtual void MakeShot(Vector3 shotOrigin, Quaternion shotRotation, float distToTarget, Vector3 dir)
    {
        PlayAnims();

        if (shotDirs.Count > 0)
        {
            Vector3 correctedDir = shotDirs[0].normalized;
            correctedDir.y = 0;
            shotTargetAngle = Vector3.Angle(shotDirs[0], correctedDir);
        }
    }

    public virtual void PlayAnims()
    {
        if (playerAanim != null)
            playerAanim.MakeShot();

        if (towerAnim != null)
            foreach (TowerAnimation ta in towerAnim)
                ta.MakeShot();
    }

    public virtual bool TryToHit(Vector3 shootTo, GameObject expectHit)
    {
        // The base never blocks a hit; subclasses may override this to reject it.
        return true;
    }

    virtual public void UpdateImpl()
    {
    }

    public bool IsFiring()
    {
        return firing;
    }

    /// <summary>
    /// Both on-hit and permanent affectors are applied on every successful hit, scaled by the perk
    /// chance multiplier.
    /// </summary>
    public void ApplyAffectorsTo(GameObject target)
    {
        // On-hit and permanent lists go through the same call, so an affector named in both is
        // applied twice.
        if (gunAffectorsOnHit != null && gunAffectorsOnHit.Length > 0)
        {
            foreach (string affectorName in gunAffectorsOnHit)
            {
                GunAffectorsController.ApplyAffectorTo(affectorName, ownerUnit.gameObject, target, transform.position, _perkChanceMultiplyer);
            }
        }

        if (permanentGunAffectors != null && permanentGunAffectors.Length > 0)
        {
            foreach (string affectorName in permanentGunAffectors)
            {
                GunAffectorsController.ApplyAffectorTo(affectorName, ownerUnit.gameObject, target, transform.position, _perkChanceMultiplyer);
            }
        }
    }

    public bool targetInFireAngle
    {
        // Checks only the first shot direction; with no direction set, the target always counts as
        // in the fire angle.
        get
        {
            if (orientedSpawnPoint)
            {
                if (shotDirs.Count > 0)
                {
                    // When the spawn point faces within 45 degrees of straight up, the tolerance
                    // doubles; for example, maxFireAngleDelta 10 allows up to 20 degrees.
                    if (Vector3.Angle(Vector3.up, spawnPoint.forward) < 45)
                        return Vector3.Angle(shotDirs[0], spawnPoint.forward) < maxFireAngleDelta * 2.0f;
                    else
                        return Vector3.Angle(shotDirs[0], spawnPoint.forward) < maxFireAngleDelta;
                }
                else
                    return true;
            }
            else
            {
                return true;
            }
        }
    }


    /// <summary>
    /// Replaces any earlier shots with exactly one point and direction; shotTargets is left
    /// untouched.
    /// </summary>
    public void SetPlayerShotInfo(Vector3 dir, Vector3 point)
    {
        shotPoints.Clear();
        shotDirs.Clear();
        shotPoints.Add(point);
        shotDirs.Add(dir);
    }


    public Vector3 GetPlayerShotDir()
    {
        if (shotDirs.Count == 0)
        {
            // With no direction set, falls back to the forward axis of firePos, or of spawnPoint
            // when firePos is unset.
            Transform sp = (firePos != null) ? firePos : this.spawnPoint;
            return sp.forward;
        }

        return shotDirs[0];
    }

    public Vector3 GetPlayerShotPoint()
    {
        // Returns the zero vector when no point has been set, which cannot be told apart from a
        // real point at the origin.
        if (shotPoints.Count == 0)
            return Vector3.zero;

        return shotPoints[0];
    }

    public void SetForwardShotting()
    {
        Transform sp = (firePos != null) ? firePos : this.spawnPoint;
        shotPoints.Clear();
        shotDirs.Clear();
        // The aim point is placed 10 units ahead of the fire point.
        shotPoints.Add(sp.position + sp.forward * 10);
        shotDirs.Add(sp.forward);
    }

    public void SetForwardShotting(Vector3 dir)
    {
        Transform sp = (firePos != null) ? firePos : this.spawnPoint;
        shotPoints.Clear();
        shotDirs.Clear();
        shotPoints.Add(sp.position + dir * 10);
        shotDirs.Add(dir);
    }

    /// <summary>
    /// The direction points from the fire point to the target point; if the two coincide, Normalize
    /// leaves the zero vector.
    /// </summary>
    public void SetShotTo(Vector3 point)
    {
        Transform sp = (firePos != null) ? firePos : this.spawnPoint;

        shotPoints.Clear();
        shotDirs.Clear();

        shotPoints.Add(point);

        Vector3 dir = point - sp.position;
        dir.Normalize();
        shotDirs.Add(dir);
    }

    public void ClearShotPoints()
    {
        shotDirs.Clear();
        shotPoints.Clear();
        // Unlike the Set methods, this also forgets the collected targets.
        shotTargets.Clear();
    }

    /// <summary>
    /// Appends without clearing, so several shots can be aimed in one frame for multi-shot guns.
    /// </summary>
    public void AddShotTo(Vector3 point)
    {
        Transform sp = (firePos != null) ? firePos : this.spawnPoint;

        shotPoints.Add(point);

        Vector3 dir = point - sp.position;
        dir.Normalize();
        shotDirs.Add(dir);
    }

    public void AddShotTarget(GameObject target)
    {
        // A target is stored at most once, compared with ==.
        int idx = shotTargets.FindIndex(delegate(GameObject obj) { return obj == target; });
        if (idx >= 0) return;

        shotTargets.Add(target);
    }

    public Vector3 MakeDirTo(Vector3 point)
    {
        Transform sp = (firePos != null) ? firePos : this.spawnPoint;

        Vector3 dir = point -
            new Vector3(sp.position.x, sp.position.y, sp.position.z);

        // Flattening to the horizontal matches the orientedSpawnPoint setting, so the shot keeps
        // the fire point's height.
        if (!orientedSpawnPoint)
            dir.y = 0;

        dir.Normalize();
        return dir;
    }

    public void initMuzzleFlashs()
    {
        if (mzFlashInOwnerRoot)
        {
            if (owner == null)
                return;
        }

        // Spawning happens only once per gun. The early return for a missing owner comes before
        // the flag is set, so a later call can still spawn once an owner exists.
        if (mfInited) return;

        mfInited = true;

        int shift = 0;
        for (int i = 0; i < muzzleFalshPoints.Length; i++)
        {
            // Prefabs cycle over the flash points: with 2 prefabs and 5 points the indices are 0,
            // 1, 0, 1, 0, because shift goes up once per full pass.
            if ((i - shift * muzzleFlashsPrefabs.Length) >= muzzleFlashsPrefabs.Length)
                shift++;

            GameObject mzf = Spawner.Spawn(muzzleFlashsPrefabs[i - shift * muzzleFlashsPrefabs.Length],
                muzzleFalshPoints[i].position, muzzleFalshPoints[i].rotation);

            // Stopped and cleared at once so the flash does not play on spawn; PlayFx starts it
            // later.
            mzf.GetComponent<ParticleSystem>().Stop();
            mzf.GetComponent<ParticleSystem>().Clear();

            if (mzFlashInOwnerRoot)
                mzf.transform.parent = owner.transform;
            else
                mzf.transform.parent = muzzleFalshPoints[i];

            // The local transform is reset after parenting so the flash sits exactly on its
            // parent.
            mzf.transform.localRotation = Quaternion.identity;
            mzf.transform.localPosition = Vector3.zero;

            muzzleFlashs.Add(mzf.GetComponent<ParticleSystem>());
        }
    }

    bool mfInited = false;

    protected virtual void PlaySounds()
    {
        if (firingSoundsChannel != null)
        {
            firingSoundsChannel.EnsurePlaying(firingSound, isFiringSoundLooped);
            // The flag is set only when a channel exists, so StopSounds does nothing for guns
            // without one.
            isPlayingFire = true;
        }
    }

    protected virtual void StopSounds()
    {
        if (!isPlayingFire)
            return;

        if (firingSoundsChannel != null)
        {
            isPlayingFire = false;

            // An end clip replaces the looped sound on the same channel. With no end clip, a
            // looped sound is stopped, while a one-shot sound is left to finish.
            if (firingEndSound != null)
            {
                firingSoundsChannel.Play(firingEndSound, false);
            }
            else if (isFiringSoundLooped)
            {
                firingSoundsChannel.Stop();
            }
        }
    }

    protected virtual void PlayReloadingSound()
    {
        if (firingSoundsChannel != null)
        {
            firingSoundsChannel.EnsurePlaying(reloadingSound, true);
        }
    }

    protected virtual void StopReloadingSound()
    {
        if (firingSoundsChannel != null)
        {
            // Stops the whole channel, which also cuts any firing sound playing on it.
            firingSoundsChannel.Stop();
        }
    }

    protected virtual void PlayHitSound(UnitBase targetUnit, float timeDelay = 0f)
    {
        // Uses the target's main Health body type to pick the impact sound.
        SoundCollideCtrl.Play(targetUnit.transform.position, this.bulletSoundType,
            targetUnit.health.bodyType, timeDelay);
    }

    protected virtual void PlayFx()
    {
        foreach (ParticleSystem mzfs in muzzleFlashs)
        {
            if (mzfs == null)
                continue;

            // Only systems not already playing are started, so calling this every shot does not
            // restart the flash.
            if (!mzfs.isPlaying)
                mzfs.Play();
        }
    }

    protected virtual void StopFx()
    {
        // Guns that manage their flashes by hand opt out here.
        if (!stopMzFlashAutomatic)
            return;

        foreach (ParticleSystem mzfs in muzzleFlashs)
        {
            if (mzfs == null)
                continue;

            // Passing true stops child particle systems too.
            mzfs.Stop(true);
            if (clearMuzzleFlashWhenStoping)
                mzfs.Clear();
        }
    }

    protected virtual void ShowRange()
    {
        // Re-checks the flag, so a direct call does nothing unless showRange is on.
        if (!showRange)
            return;

        if (rangeShowObject == null)
        {
            // The object is created only when both the prefab and the owner exist.
            if (rangeShowPrefab != null && owner != null)
                rangeShowObject = (GameObject)GameObject.Instantiate(rangeShowPrefab);
        }
        else
        {
            rangeShowObject.SetActive(true);
        }

        if (rangeShowObject != null)
        {
            rangeShowObject.transform.parent = owner.transform;
            // Places the marker shootingDistance ahead of the owner, 1 unit up.
            rangeShowObject.transform.localPosition = new Vector3(0, 1, shootingDistance);
            rangeShowObject.transform.localRotation = new Quaternion();
        }
    }

    protected virtual void HideRange()
    {
        if (rangeShowObject == null)
            return;

        rangeShowObject.SetActive(false);
    }

    protected virtual void OnEnable()
    {
        // Pushes the reload start later by the disabled span. For example, a reload started at 5,
        // disabled at 5.4 and enabled at 9 restarts from 8.6, keeping 0.4 seconds of progress.
        reloadingStartTime += Time.time - disableStartTime;

        if (reloading)
        {
            PlayReloadingSound();
        }

        // Assigning the property to itself reruns its setter, so the range object reappears if it
        // was shown before disabling.
        showRange = showRange;
    }

    protected virtual void OnDisable()
    {
        disableStartTime = Time.time;
        if (reloading)
        {
            StopReloadingSound();
        }

        // Only hides the object; _showRange stays as it was, so OnEnable can restore it.
        HideRange();
    }

    protected virtual void UpdateReloading()
    {
        if (reloading)
        {
            // Computes the duration directly instead of reading actualReloadTime, so overriding
            // that property changes neither this check nor ReloadingPercent.
            if (Time.time - reloadingStartTime >= ((float)reloadingTime) / reloadingSpeedFactor)
                InstantReload();
        }
    }

    public virtual void InstantReload()
    {
        reloading = false;
        StopReloadingSound();

        if (UnlimitedAmmo)
        {
            // With unlimited ammo the magazine is filled without taking from the reserve.
            magazineBulletCount = magazineVolume + addMagazineVolume;
            return;
        }

        // For example, volume 30, extra 5 and 10 loaded give 25 needed; 60 in reserve leaves 35
        // loaded and 35 in reserve, while 12 in reserve gives 22 loaded and 0 in reserve.
        int needToReload = magazineVolume + addMagazineVolume - magazineBulletCount;

        if (bulletCount <= needToReload)
        {
            magazineBulletCount += bulletCount;
            bulletCount = 0;
        }
        else
        {
            magazineBulletCount += needToReload;
            bulletCount -= needToReload;
        }
    }

    public virtual void Reload()
    {
        // Effects and sounds stop even when the reload is then refused.
        StopFx();
        StopSounds();

        if (reloading || bulletCount <= 0)
            return;

        reloading = true;

        PlayReloadingSound();

        // Completion is judged against this time in UpdateReloading; OnEnable shifts it to account
        // for time spent disabled.
        reloadingStartTime = Time.time;
    }

    public virtual void StopReloading()
    {
        if (!reloading)
            return;

        StopReloadingSound();
        reloading = false;
    }

    public bool IsReloading()
    {
        return reloading;
    }

    public float ReloadingPercent()
    {
        // Reports full progress whenever no reload is running.
        if (!reloading)
            return 1.0f;

        // For example, a 1 second reload at speed factor 1 with 0.25 seconds elapsed gives 0.25;
        // the clamp keeps the value between 0 and 1.
        float perc = (Time.time - reloadingStartTime) /
            (((float)reloadingTime) / reloadingSpeedFactor);

        return Mathf.Clamp(perc, 0, 1);
    }

    public virtual string AmmoInfo()
    {
        string ainfo;

        // An unlimited magazine shows text instead of the loaded count; the reserve bulletCount is
        // not included.
        if (UnlimitedMagazine)
            ainfo = "unlim";
        else
            ainfo = magazineBulletCount.ToString();

        return ainfo;
    }
}
