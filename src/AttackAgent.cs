using UnityEngine;

/// <summary>
/// Init calls InitLeveling before looking up the sound channel. Subclasses that read fields in
/// InitLeveling must set them before calling base.Init.
/// </summary>
public abstract class AttackAgent : MonoBehaviour
{
    [HideInInspector]
    public bool disabled = false;

    public SoundCollideCtrl.BulletSoundType bulletSoundType;

    // Firing sound.
    public AudioClip firingSound;
    // Should it be looped until attack ends (must be true for
    // machinegun-like attack).
    public bool isFiringSoundLooped;
    // At the moment when attack ends play this sound (e.g. reload sound
    // for machinegun-like).
    public AudioClip firingEndSound;
    protected GunSoundsChannel firingSoundsChannel;
    protected bool isPlayingFireSound = false;

    protected GameObject attackTarget;
    protected GameObject standTarget;
    protected UnitBase targetUnit;

    public abstract void InitLeveling(int playerId = 0);
    public abstract float GetAttackDistanceTo(Vector3 pos);
    public abstract float GetDamage();
    public abstract void Attack();
    public abstract void SetDamageModifier(float modifier);

    public virtual void Init()
    {
        InitLeveling();
        firingSoundsChannel = GetComponentInChildren<GunSoundsChannel>();
    }

    protected virtual void PlayHitSound(UnitBase targetUnit, float timeDelay = 0)
    {
        SoundCollideCtrl.Play(
                targetUnit.transform.position,
                bulletSoundType,
                targetUnit.health.bodyType,
                timeDelay);
    }

    protected virtual void PlaySounds()
    {
        if (firingSoundsChannel != null)
        {
            firingSoundsChannel.EnsurePlaying(firingSound, isFiringSoundLooped);
            isPlayingFireSound = true;
        }
    }

    protected virtual void StopSounds()
    {
        // This does nothing unless PlaySounds actually started the channel. An end clip replaces
        // the loop, a looped clip with no end clip is stopped, and a one-shot clip is left to
        // finish.
        if (!isPlayingFireSound) return;

        if (firingSoundsChannel != null)
        {
            isPlayingFireSound = false;

            if (firingEndSound != null) firingSoundsChannel.Play(firingEndSound, false);
            else if (isFiringSoundLooped) firingSoundsChannel.Stop();
        }
    }

    /// <summary>
    /// Assigns target to attack and stand point.
    /// </summary>
    /// <param name="attack">Target to attack.</param>
    /// <param name="stand">Where to stand.</param>
    public virtual void SetTarget(GameObject attack, GameObject stand)
    {
        attackTarget = attack;
        // targetUnit can be null when the target has no UnitBase, so subclasses check it before
        // use.
        targetUnit = UnitBase.Find(attackTarget);
        standTarget = stand;
    }

    public GameObject GetTarget()
    {
        return attackTarget;
    }

    public UnitBase GetTargetUnit()
    {
        return targetUnit;
    }

    // Called when agent got damage.
    public virtual void OnDamage(GameObject who)
    {
    }

    public bool IsLocal()
    {
        // This needs an AIEnemy on this object and Player.localPlayer to be set.
        return GetComponent<AIEnemy>().teamId == Player.localPlayer.teamID;
    }

    // Hook for update.
    public virtual void UpdateImpl()
    {
    }

    void Update()
    {
        UpdateImpl();
    }
}
