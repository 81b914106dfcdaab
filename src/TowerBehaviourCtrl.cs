/*
 * Adapts the shared behaviour-control interface to a stationary tower. Stop requests for control
 * and for attacking are reference-counted, so nested stop/resume pairs from different sources
 * release the tower only when the last caller resumes. Movement, physics, speed and facing
 * overrides are empty, and velocity reads as zero. Outgoing and incoming damage modifiers are kept
 * as lists of percentages, and every add or remove recomputes one multiplier and pushes it to the
 * tower or its health component.
 */
using UnityEngine;
using System.Collections.Generic;

public class TowerBehaviourCtrl : BehaviourCtrl
{
    private Tower _tower;

    /// <summary>
    /// Number of outstanding StopCtrl calls; the tower stays stopped while this is above zero.
    /// </summary>
    private int _StopCtrlCounter = 0;

    /// <summary>
    /// Number of outstanding StopAttack calls; firing stays disabled while this is above zero.
    /// </summary>
    private int _stopAttackCounter = 0;

    /// <summary>
    /// Percent values summed onto a base of 100, so an entry of 20 means +20%.
    /// </summary>
    private List<int> _additionalDamageModifers = new List<int>();
    /// <summary>
    /// Percent factors multiplied together: 50 halves the result and 150 raises it by half.
    /// </summary>
    private List<int> _multiplyDamageModifers = new List<int>();

    /// <summary>
    /// Same scheme as the outgoing lists, but combined into the health component's incoming-damage
    /// multiplier.
    /// </summary>
    private List<int> _additionalIncomingDamageModifers = new List<int>();
    private List<int> _multiplyIncomingDamageModifers = new List<int>();

    public override void StopCtrl()
    {
        // Each stop is counted, so two effects that stop the tower need two resumes before it runs
        // again.
        _StopCtrlCounter++;
        _tower.isStoped = true;
    }

    // Resume Ctrl
    public override void ResumeCtrl()
    {
        // An unmatched resume only logs and leaves the counter at zero, so the counter never goes
        // negative.
        if (_StopCtrlCounter <= 0)
        {
            Debug.Log("Mamafaka Alert!");
        }
        else _StopCtrlCounter--;

        // Checked after the decrement, so an unmatched resume at zero also clears isStoped.
        if (_StopCtrlCounter == 0)
        {
            _tower.isStoped = false;
        }
    }

    public override bool CtrlIsStoped { get {return _StopCtrlCounter > 0;} }

    public override void StopAttack()
    {
        // Counted the same way as StopCtrl, so firing stays disabled until every matching
        // ResumeAttack has arrived.
        _stopAttackCounter++;

        _tower.fireCtrl.DisableFiring(true);
    }

    public override void ResumeAttack()
    {
        if (_stopAttackCounter <= 0)
        {
            Debug.Log("Mamafaka Alert!");
        }
        else _stopAttackCounter--;

        // Firing is re-enabled only when the last outstanding stop has been released.
        if (_stopAttackCounter == 0)
        {
            _tower.fireCtrl.DisableFiring(false);
        }
    }

    public override bool AttackIsStoped { get {return _stopAttackCounter > 0;} }


    // Stop Nav Agent
    public override void StopNavAgent()
    {

    }

    // Resume NavAgent
    public override void ResumeNavAgent()
    {

    }

    // Stop Kinematic
    public override void StopKinematic()
    {

    }

    // Resume Kinematic
    public override void ResumeKinematic()
    {

    }

    // Constraints Freeze All
    public override void ConstraintsFreezeAll()
    {

    }

    // Constraints Unfreeze All
    public override void ConstraintsUnfreezeAll()
    {

    }

    // Constraints Freeze Rotation
    public override void ConstraintsFreezeRotation()
    {

    }

    // Constraints Unfreeze Rotation
    public override void ConstraintsUnfreezeRotation()
    {

    }

    // Add Force
    public override void AddForce(Vector3 velocityChange)
    {

    }

    // Velocity
    public override Vector3 velocity
    {
        get
        {
            // A tower never moves, so the getter returns zero and the setter ignores writes.
            return Vector3.zero;
        }

        set
        {

        }
    }


    // Set Speed
    public override void SetSpeed(float newSpeed)
    {

    }

    // Reset Speed
    public override void ResetSpeed()
    {

    }

    // Look At
    public override void LookAt(Vector3 dir)
    {

    }

    // Add Speed Modifer
    public override void AddSpeedModifer(int percent, SpeedModiferMode mode)
    {

    }

    // Remove Speed Modifer
    public override void RemoveSpeedModifer(int percent, SpeedModiferMode mode)
    {

    }

    public override void AddDamageModifer(int percent, DamageModiferMode mode)
    {
        switch (mode)
        {
            case DamageModiferMode.Add:
                // Duplicates are allowed: adding 10 twice stores two entries, and each needs its
                // own removal.
                _additionalDamageModifers.Add(percent);
                break;
            case DamageModiferMode.Multiply:
                _multiplyDamageModifers.Add(percent);
                break;
        }

        // The whole multiplier is recomputed from both lists on every change instead of being
        // adjusted step by step.
        _tower.SetDamageModifier(CalculateDamageMultiplier());
    }

    public override void RemoveDamageModifer(int percent, DamageModiferMode mode)
    {
        switch (mode)
        {
            case DamageModiferMode.Add:
                // List.Remove drops only the first matching value. A percent that was never added
                // only logs, and the multiplier is still recomputed.
                if (!_additionalDamageModifers.Remove(percent)) {
                    Debug.Log("Mamafaka Alert!");
                }
                break;
            case DamageModiferMode.Multiply:
                if (!_multiplyDamageModifers.Remove(percent)) {
                    Debug.Log("Mamafaka Alert!");
                }
                break;
        }

        _tower.SetDamageModifier(CalculateDamageMultiplier());
    }

    public override void AddIncomingDamageModifer(int percent, DamageModiferMode mode)
    {
        switch (mode)
        {
            case DamageModiferMode.Add:
                _additionalIncomingDamageModifers.Add(percent);
                break;
            case DamageModiferMode.Multiply:
                _multiplyIncomingDamageModifers.Add(percent);
                break;
        }

        // Incoming modifiers are written to the unit's health component and scale the damage the
        // tower receives.
        _tower.unit.health.onDamageMultiplier = CalculateIncomingDamageMultiplier();
    }

    public override void RemoveIncomingDamageModifer(int percent, DamageModiferMode mode)
    {
        switch (mode)
        {
            case DamageModiferMode.Add:
                if (!_additionalIncomingDamageModifers.Remove(percent)) {
                    Debug.Log("Mamafaka Alert!");
                }
                break;
            case DamageModiferMode.Multiply:
                if (!_multiplyIncomingDamageModifers.Remove(percent)) {
                    Debug.Log("Mamafaka Alert!");
                }
                break;
        }

        _tower.unit.health.onDamageMultiplier = CalculateIncomingDamageMultiplier();
    }

    /// <summary>
    /// Additive percents are summed onto 100, then scaled by the product of the multiplicative
    /// factors. Example: adds of +20 and -10 give 110, and a multiply of 50 gives 0.5, so the
    /// result is 1.10 × 0.5 = 0.55. A sum at or below zero, or a product at or below zero, returns
    /// 0 instead of a negative multiplier.
    /// </summary>
    protected float CalculateDamageMultiplier()
    {
        int additionalPercent = 100;

        foreach (var p in _additionalDamageModifers)
        {
            additionalPercent += p;
        }

        // Adds totalling -100 or less, such as -60 and -50 giving -10, clamp the result to 0.
        if (additionalPercent <= 0) return 0;

        float multiplyModifer = 1;

        foreach (var p in _multiplyDamageModifers)
        {
            multiplyModifer *= (float)p / 100.0f;
        }

        // A zero entry, or an odd number of negative entries, makes the product non-positive and
        // returns 0.
        if (multiplyModifer <= 0) return 0;

        return (float)additionalPercent / 100.0f * multiplyModifer;
    }

    /// <summary>
    /// Same formula as CalculateDamageMultiplier, applied to the incoming lists.
    /// </summary>
    protected float CalculateIncomingDamageMultiplier()
    {
        int additionalPercent = 100;

        foreach (var p in _additionalIncomingDamageModifers)
        {
            additionalPercent += p;
        }

        if (additionalPercent <= 0) return 0;

        float multiplyModifer = 1;

        foreach (var p in _multiplyIncomingDamageModifers)
        {
            multiplyModifer *= (float)p / 100.0f;
        }

        if (multiplyModifer <= 0) return 0;

        return (float)additionalPercent / 100.0f * multiplyModifer;
    }

    // ID
    public override int id
    {
        get
        {
            return _tower.uniqueId;
        }
    }

    public override int type
    {
        get
        {
            return Type;
        }
    }

    /// <summary>
    /// Static, so the tower behaviour type code can be read without an instance; the instance type
    /// property returns the same value.
    /// </summary>
    static public int Type
    {
        get
        {
            return ( int )BehaviourManager.BehaviourType.Tower;
        }
    }

    void OnEnable()
    {
        // Every method above dereferences _tower without a null check, so they rely on this lookup
        // having run and on a Tower being on the same GameObject.
        _tower = GetComponent<Tower>();
    }
}
