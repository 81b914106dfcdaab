/*
 * Base class for timed or permanent effects attached to a player. Apply stores the owner, sets the
 * remaining time and calls EnableTalent. Update then calls UpdateTalent while time remains or
 * lifeTime is negative, and counts the time down. When the time runs out it calls DisableTalent
 * and destroys the object. Subclasses supply the three abstract hooks.
 */
using UnityEngine;

public abstract class Talent : MonoBehaviour
{
    [HideInInspector]
    public TalentType type;

    [HideInInspector]
    public int level = -1;

    public float lifeTime = -1; //negative - infinite

    [HideInInspector]
    public float currentTime;

    protected GameObject talentOwner;

    //server only
    public virtual int RegisterKill( int expAward ) { return expAward; }

    /// <summary>
    /// timeOffset is added to lifeTime, e.g. lifeTime 10 with offset -2 leaves 8 seconds. Infinite
    /// talents start with a negative currentTime, so only the lifeTime check keeps them running.
    /// </summary>
    public void Apply( GameObject owner, float timeOffset )
    {
        currentTime = lifeTime + timeOffset;
        talentOwner = owner;
        EnableTalent();
    }

    public void DestroyTalent()
    {
        DisableTalent();
        transform.parent = null;
        Destroy( gameObject );
    }

    public abstract void UpdateTalent();

    public abstract void DisableTalent();

    public abstract void EnableTalent();


    // Use this for initialization
    private void Start()
    {

    }

    // Update is called once per frame
    private void Update()
    {
        // 0.001 serves as zero here. A finite talent whose time is already at or below it is
        // destroyed on the next frame through DestroyTalent.
        if (currentTime > 0.001f || lifeTime < 0)
        {
            UpdateTalent();

            if (currentTime > 0.001f)
            {
                currentTime -= Time.deltaTime;
                // Same order as DestroyTalent: disable first, then detach and destroy.
                if (currentTime < 0.001f)
                {
                    DisableTalent();
                    transform.parent = null;
                    Destroy( gameObject );
                }
            }
        }
        else
        {
            DestroyTalent();
        }
    }

    public enum TalentType
    {
        T_Invisible, //AB_Stealth

        T_MoreHP,
        T_Magneto,
        T_Rage,
        T_XPMultiply,
        T_Invulnerability, //AB_Invincibility        
        T_SpreadFactor, //AB_ScatteringFire
        T_IncreaseWeaponAmmo,
        T_Firearms,

        T_AbilityCooldown,

        T_IncreaseGunDamage,
        T_IncreaseTowerDamage,
        T_Melee,
        T_IncreaseWeaponPerkChance,
        /// <summary>
        /// Used by the talents UI as the marker for an empty slot.
        /// </summary>
        T_Number,
        T_ReloadingMult
    }

}
