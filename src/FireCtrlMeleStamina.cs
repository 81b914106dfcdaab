/*
 * Melee weapon whose swings are paid from a regenerating stamina pool instead of ammo. UpdateImpl
 * runs the cycle: it regenerates stamina, hides the sector marker once its 0.1 s display ends, and
 * while firing, at the fire rate, spends stamina and hits each unit given to the DoDamage callback
 * that AceptTarget places inside the sector along a shot direction. A hit lands at once, or is
 * queued in delayedDamages when damageDelay is set. Spending can start a penalty window during
 * which regeneration stops.
 */
using UnityEngine;
using System.Collections;

public class FireCtrlMeleStamina : FireCtrlBase
{
    public bool unlimitedStamina;

    /// <summary>
    /// The pool cap is maxStamina * magazineVolume + addStamina; for example, 100 * 1 + 0 gives
    /// 100.
    /// </summary>
    public LevelingFloat maxStamina = new LevelingFloat(100);
    public float staminaPerShot = 25f;
    public LevelingFloat staminaPerSecond = new LevelingFloat(10f);
    /// <summary>
    /// Seconds that regeneration pauses after a swing that does not empty the pool; 0 turns this
    /// off.
    /// </summary>
    public float staminaRegenPenaltyTime = 0;
    /// <summary>
    /// Pause used instead when a swing drains the pool to zero.
    /// </summary>
    public float staminaEmptyPenaltyTime = 3f;

    public LevelingFloat sectorRadius;
    public LevelingFloat sectorAngle;
    public bool showSector;
    public bool normalizeSectorSirectionByY;
    public Vector3 SectorDrawingOffcet;

    protected GameObject _sectorObject;
    protected float showSectorTime = -1;

    protected float _curentStamina;
    protected float _lastStaminaUpdate;
    /// <summary>
    /// -1 means no penalty is running.
    /// </summary>
    protected float _staminaPenaltyEndTime = -1;

    [HideInInspector]
    public float addStamina = 0;
    public float addStaminaPerSecond = 0;

    protected override void InitLeveling()
    {
        base.InitLeveling();
        maxStamina.playerId = ownerUnit.playerId;
        staminaPerSecond.playerId = ownerUnit.playerId;
        sectorRadius.playerId = ownerUnit.playerId;
        sectorAngle.playerId = ownerUnit.playerId;
    }

    public override void PlayAnims()
    {
        base.PlayAnims();

        if (showSector)
        {
            ShowInGameSector();
        }

        // Refreshed on every swing, even with showSector off; UpdateImpl hides the marker once
        // this time passes.
        showSectorTime = Time.time + 0.1f;
    }

    public override void Init()
    {
        base.Init();
        // Ammo counters are disabled, so only the stamina check in UpdateImpl limits swings.
        UnlimitedAmmo = true;
        UnlimitedMagazine = true;

        _lastStaminaUpdate = Time.time;
        _curentStamina = maxStamina * magazineVolume;
    }

    /// <summary>
    /// Spends staminaPerShot, then may start a penalty. For example, 30 stamina at 25 per swing
    /// leaves 5 and starts the regen pause. The next swing clamps the pool to 0 and starts the 3 s
    /// empty pause. If the empty pause is 0, the regen pause applies instead.
    /// </summary>
    protected void StaminaShot()
    {
        if (unlimitedStamina)
            return;

        _curentStamina -= staminaPerShot;

        if (_curentStamina <= 0)
        {
            _curentStamina = 0;

            if (staminaEmptyPenaltyTime > 0)
            {
                _staminaPenaltyEndTime = Time.time + staminaEmptyPenaltyTime;
                return;
            }
        }

        if (staminaRegenPenaltyTime > 0)
        {
            _staminaPenaltyEndTime = Time.time + staminaRegenPenaltyTime;
            return;
        }
    }

    protected void UpdateStamina()
    {
        if (unlimitedStamina)
            return;

        // When the penalty ends, _lastStaminaUpdate is set to the penalty's end time so that regen
        // counts only from then. For example, with the end at 10.0 and the time now 10.3, regen
        // covers 0.3 s.
        if (_staminaPenaltyEndTime >= 0)
        {
            if (Time.time >= _staminaPenaltyEndTime)
            {
                var dif = Time.time - _staminaPenaltyEndTime;
                _staminaPenaltyEndTime = -1;
                _lastStaminaUpdate = Time.time - dif;
            }
            else
            {
                return;
            }
        }

        // Regen is scaled by reloadingTime and clamped to the cap. For example, rate 10 with
        // reloadingTime 1 adds 5 after 0.5 s.
        if (_curentStamina < maxStamina * magazineVolume + addStamina)
        {
            _curentStamina += ((Time.time - _lastStaminaUpdate) * (staminaPerSecond + addStaminaPerSecond) * reloadingTime);
            if (_curentStamina > maxStamina * magazineVolume + addStamina)
                _curentStamina = maxStamina * magazineVolume + addStamina;
        }
        // Updated even when the pool is full, so a later drain is not credited with the time spent
        // full.
        _lastStaminaUpdate = Time.time;
    }

    public float GetStaminaPersent()
    {
        // Ratio of current stamina to the current cap; for example, 50 of 100 gives 0.5.
        return _curentStamina / (maxStamina * magazineVolume + addStamina);
    }

    public override void UpdateImpl()
    {
        UpdateStamina();

        if (showSectorTime < Time.time && _sectorObject != null && _sectorObject.activeSelf)
            HideInGameSector();

        base.UpdateImpl();

        if (disabled)
            return;

        if (!firing)
            return;

        // A swing needs more than 2 stamina, but it may still overdraw; StaminaShot clamps the
        // pool at 0.
        if (_curentStamina <= 2)
            return;

        // At most one swing per 1/frequency seconds; frequency 2 allows one every 0.5 s.
        if (Time.time > lastFireTime + 1.0f / frequency)
        {
            lastFireTime = Time.time;

            // Stamina is spent once per swing, however many shot directions there are.
            StaminaShot();

            for (int i = 0; i < shotDirs.Count; i++)
            {
                // Each unit passed to the callback is tested against this direction's sector
                // before any damage.
                DoDamage((target) =>
                {
                    if (!AceptTarget(target, shotDirs[i]))
                        return;
                    Hashtable custom = null;

                    float damage = CalculateDamage(target.health, ref custom);

                    // With no delay, affectors apply only when Damage returns true, and the hit
                    // sound plays only if the target still exists.
                    if (damageDelay == 0)
                    {
                        if (target.Damage(damage, owner, custom))
                        {
                            ApplyAffectorsTo(target.gameObject);
                        }

                        if (target != null)
                        {
                            PlayHitSound(target);
                        }
                    }
                    else
                    {
                        // The hit is queued with a due time of now plus damageDelay.
                        delayedDamages.Add(new DelayedDamage(target, damage, ownerUnit, Time.time + damageDelay, custom));
                    }
                });
            }

            PlayAnims();
            PlayFx();
            PlaySounds();

        }
    }

    /// <summary>
    /// Cheap rejects come first: distance, then height on either side. Next comes a flat XZ test of
    /// the sector against the target's circle, and last the target's own permission check. For
    /// example, with target radius 1 and sectorRadius 3, a unit is rejected beyond 8 units or more
    /// than 2 units above or below.
    /// </summary>
    protected bool AceptTarget(UnitBase target, Vector3 direction)
    {
        var distVect = target.gameObject.transform.position - spawnPoint.position;
        if (distVect.magnitude > (target.radius + sectorRadius) * 2 || Mathf.Abs(distVect.y) * 2 > (target.radius + sectorRadius))
            return false;

        Vector2 pos = new Vector2(spawnPoint.position.x, spawnPoint.position.z);
        Vector2 dir = new Vector2(direction.x, direction.z);
        Vector2 cPos = new Vector2(target.gameObject.transform.position.x, target.gameObject.transform.position.z);
        if (!MathFS.IntersectSectorAndCircle(pos, dir, sectorRadius, sectorAngle, cPos, target.radius))
            return false;
        if (!target.CanDamageFrom(ownerUnit))
            return false;
        return true;
    }

    /// <summary>
    /// The first call builds the marker and its Sector component, and the colour is set only then.
    /// Later calls reactivate and reposition it. It is aimed along shotDirs[0], so shotDirs needs
    /// at least one entry; when normalizeSectorSirectionByY is set, the aim is kept horizontal.
    /// </summary>
    protected void ShowInGameSector()
    {
        if (_sectorObject == null)
        {
            _sectorObject = new GameObject("Sector Object");
            _sectorObject.transform.position = spawnPoint.position + SectorDrawingOffcet;
            var tmp = _sectorObject.transform.position + shotDirs[0];
            if (normalizeSectorSirectionByY)
                tmp.y = _sectorObject.transform.position.y;
            _sectorObject.transform.LookAt(tmp);
            var sector = _sectorObject.AddComponent<Sector>();
            sector.Draw(sectorRadius, sectorAngle);
            sector.color = new Color(0, 0, 1, 0.5f);
        }
        else
        {
            _sectorObject.SetActive(true);
            _sectorObject.transform.position = spawnPoint.position + SectorDrawingOffcet;
            var tmp = _sectorObject.transform.position + shotDirs[0];
            if (normalizeSectorSirectionByY)
                tmp.y = _sectorObject.transform.position.y;
            _sectorObject.transform.LookAt(tmp);
            var sector = _sectorObject.GetComponent<Sector>();
            sector.Draw(sectorRadius, sectorAngle);
        }
    }

    protected void HideInGameSector()
    {
        if (_sectorObject != null)
        {
            _sectorObject.SetActive(false);
        }
    }

    void OnDestroy()
    {
        // The marker is a separate root object, so it is destroyed along with this component.
        Destroy(_sectorObject);
    }

    public override string AmmoInfo()
    {
        if (unlimitedStamina)
            return string.Empty;

        // Shows whole stamina points, truncated; for example, 42.9 shows 42.
        return ((int)_curentStamina).ToString();
    }
}
