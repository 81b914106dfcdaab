/*
 * A BehaviourCtrl for objects that do not move or act. Nearly every movement, attack, physics and
 * speed override is empty or returns a fixed value, so calls from shared code leave the object
 * unchanged. It does keep incoming-damage modifiers, combined by
 * CalculateIncomingDamageMultiplier. It also keeps a static registry of live instances, added in
 * Awake and removed in OnDestroy, which Find searches by id.
 */
using System.Collections.Generic;
using UnityEngine;

public class StaticBehaviourCtrl : BehaviourCtrl
{
    /// <summary>
    /// Static, so entries outlive scenes and leave only through OnDestroy.
    /// </summary>
    private static List<StaticBehaviourCtrl> allStaticBehaviours = new List<StaticBehaviourCtrl>();

    private List<int> _additionalIncomingDamageModifers = new List<int>();
    private List<int> _multiplyIncomingDamageModifers = new List<int>();

    /// <summary>
    /// Returned as id, and -1 unless set in the inspector. Awake logs duplicates but still
    /// registers both, so Find returns whichever was registered first.
    /// </summary>
    public int innerId = -1;

    public static List<StaticBehaviourCtrl> GetAllBehaviours()
    {
        return allStaticBehaviours;
    }

    /// <summary>
    /// Linear scan that returns null when no instance has the id.
    /// </summary>
    public static StaticBehaviourCtrl Find( int id )
    {
        foreach (var item in allStaticBehaviours)
        {
            if (item.id == id)
                return item;
        }
        return null;
    }

    void OnDestroy()
    {
        allStaticBehaviours.Remove( this );
    }

    public override void StopCtrl()
    {
    }
    public override void ResumeCtrl()
    {
    }
    public override bool CtrlIsStoped
    {
        get { return false; }
    }

    public override void StopAttack()
    {
    }
    public override void ResumeAttack()
    {
    }
    public override bool AttackIsStoped
    {
        get { return false; }
    }

    public override void StopNavAgent()
    {
    }
    public override void ResumeNavAgent()
    {
    }

    public override void StopKinematic()
    {
    }
    public override void ResumeKinematic()
    {
    }

    public override void ConstraintsFreezeAll()
    {
    }
    public override void ConstraintsUnfreezeAll()
    {
    }
    public override void ConstraintsFreezeRotation()
    {
    }
    public override void ConstraintsUnfreezeRotation()
    {
    }

    public override void AddForce( Vector3 velocityChange )
    {
    }
    public override Vector3 velocity
    {
        get { return Vector3.zero; }
        set { }
    }

    public override void AddSpeedModifer( int percent, SpeedModiferMode mode )
    {
    }
    public override void RemoveSpeedModifer( int percent, SpeedModiferMode mode )
    {
    }
    public override void AddDamageModifer( int percent, DamageModiferMode mode )
    {
    }
    public override void RemoveDamageModifer( int percent, DamageModiferMode mode )
    {
    }


    /// <summary>
    /// Each call adds a separate list entry, so the same percent added twice must be removed twice.
    /// </summary>
    public override void AddIncomingDamageModifer( int percent, DamageModiferMode mode )
    {
        switch (mode)
        {
            case DamageModiferMode.Add:
                _additionalIncomingDamageModifers.Add( percent );
                break;
            case DamageModiferMode.Multiply:
                _multiplyIncomingDamageModifers.Add( percent );
                break;
        }
    }
    /// <summary>
    /// Remove takes out one matching value; removing a percent that was never added only logs a
    /// message.
    /// </summary>
    public override void RemoveIncomingDamageModifer( int percent, DamageModiferMode mode )
    {
        switch (mode)
        {
            case DamageModiferMode.Add:
                if (!_additionalIncomingDamageModifers.Remove( percent ))
                    Debug.Log( "Mamafaka Alert!" );
                break;
            case DamageModiferMode.Multiply:
                if (!_multiplyIncomingDamageModifers.Remove( percent ))
                    Debug.Log( "Mamafaka Alert!" );
                break;
        }
    }

    /// <summary>
    /// Add-mode percents are summed onto 100, and multiply-mode percents are multiplied as
    /// fractions. For example, adds of +20 and -10 give 110, and multiplies of 50 and 200 give 1.0,
    /// for a result of 1.1. A sum at or below 0, or a product at or below 0, gives 0.
    /// </summary>
    protected float CalculateIncomingDamageMultiplier()
    {
        int add = 100;
        foreach (var n in _additionalIncomingDamageModifers)
        {
            add += n;
        }
        if (add <= 0)
            return 0;

        float multiply = 1;
        foreach (var n in _multiplyIncomingDamageModifers)
        {
            multiply *= n / 100.0f;
        }
        if (multiply <= 0)
            return 0;

        return ( float )add / 100 * multiply;
    }




    public override void SetSpeed( float newSpeed )
    {
    }
    public override void ResetSpeed()
    {
    }

    public override void LookAt( Vector3 dir )
    {
    }

    public override int id
    {
        get { return innerId; }
    }
    public override int type
    {
        get { return Type; }
    }

    /// <summary>
    /// Static so the type value can be read without an instance; the instance property returns the
    /// same value.
    /// </summary>
    public static int Type
    {
        get { return ( int )BehaviourManager.BehaviourType.Static; }
    }

    /// <summary>
    /// The duplicate check runs before this instance is added, so it never matches itself.
    /// </summary>
    void Awake()
    {
        foreach (var bc in allStaticBehaviours)
        {
            if (bc.innerId == innerId)
            {
                Debug.LogError( "StaticBehaviourCtrl duplicate found!!! Objects: " + bc.gameObject.name
                                + " and " + gameObject.name );
            }
        }

        allStaticBehaviours.Add( this );
    }
}
