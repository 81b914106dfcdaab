/*
 * Acts as the player's behaviour controller. Awake caches the sibling player, movement, input and
 * gun components. Control, attacking, nav agent, kinematic state and rigidbody constraints each
 * have a counted stop and resume pair, so nested stops need matching resumes before an effect is
 * undone. Movement forces added during a frame are merged and clamped in LateUpdate, then applied
 * as velocity changes in FixedUpdate. Speed, outgoing damage and incoming damage each keep lists
 * of additive and multiplicative percent modifiers; every add or remove recomputes the value and
 * pushes it to the movement controller, the player or its health.
 */
using UnityEngine;
using System.Collections.Generic;

class PlayerBehaviourController : BehaviourCtrl {

    /// <summary>
    /// Reads through the cached player, so it is only valid after Awake has run.
    /// </summary>
    public override  int id {
        get {
            return player.playerId;
        }
    }

    public override int type {
        get {
            return Type;
        }
    }

    /// <summary>
    /// Static so callers can get the behaviour type without an instance; the instance type property
    /// returns the same value.
    /// </summary>
    public static int Type {
        get {
            return ( int )BehaviourManager.BehaviourType.Player;
        }
    }

    /// <summary>
    /// All four components must sit on the same GameObject. The base speed is captured from the
    /// movement controller before any modifier has been applied.
    /// </summary>
    void Awake() {
        player = GetComponent<Player>();
        moveCtrl = GetComponent<PlayerMovementController>();
        inputCtrl = GetComponent<PlayerInputController>();
        gunCtrl = GetComponent<PlayerGunController>();
        _basicSpeed = moveCtrl.walkingSpeed;
    }

    public override void LookAt(Vector3 dir) {
        moveCtrl.LookAt(dir);
    }

    /// <summary>
    /// Every call bumps the counter, so two stops need two resumes. Friction on the collider
    /// material is raised to 5 so the body resists sliding while control is off.
    /// </summary>
    public override void StopCtrl() {
        _StopCtrlCounter++;
        player.disabled = true;
        GetComponent<Collider>().material.dynamicFriction = 5;
        GetComponent<Collider>().material.staticFriction = 5;
        GetComponent<Collider>().material = GetComponent<Collider>().material; // Magic from eternity. Its needed!
    }

    /// <summary>
    /// A resume at zero only logs and leaves the counter at zero. Control and zero friction come
    /// back only when the count reaches zero; for example, two StopCtrl calls and one ResumeCtrl
    /// leave the counter at 1 and the player still disabled.
    /// </summary>
    public override void ResumeCtrl() {
        if (_StopCtrlCounter <= 0)
            Debug.Log("Mamafaka Alert!");
        else
            _StopCtrlCounter--;

        if (_StopCtrlCounter == 0) {
            player.disabled = false;
            GetComponent<Collider>().material.dynamicFriction = 0;
            GetComponent<Collider>().material.staticFriction = 0;
            GetComponent<Collider>().material = GetComponent<Collider>().material; // Magic from eternity. Its needed!
        }
    }

    public override bool CtrlIsStoped {
        get {
            return _StopCtrlCounter > 0;
        }
    }
    #region _StopAttack
    /// <summary>
    /// Counted like StopCtrl; the gun stays disabled until every stop is matched by a resume.
    /// </summary>
    public override void StopAttack() {
        _stopAttackCounter++;
        gunCtrl.attackDisable = true;
    }

    public override void ResumeAttack() {
        if (_stopAttackCounter <= 0)
            Debug.Log("Mamafaka Alert!");
        else
            _stopAttackCounter--;

        if (_stopAttackCounter == 0) {
            gunCtrl.attackDisable = false;
        }
    }

    public override bool AttackIsStoped {
        get {
            return _stopAttackCounter > 0;
        }
    }
    #endregion
   
    #region _StopNavAgent
    /// <summary>
    /// Only the counter changes here; no component is touched.
    /// </summary>
    public override void StopNavAgent() {
        _StopNavAgentCounter++;
    }

    public override void ResumeNavAgent() {
        if (_StopNavAgentCounter <= 0)
            Debug.Log("Mamafaka Alert!");
        else
            _StopNavAgentCounter--;
    }
    #endregion

    #region _StopKinematic
    public override void StopKinematic() {
        _StopKiematicCounter++;
    }

    public override void ResumeKinematic() {
        if (_StopKiematicCounter <= 0)
            Debug.Log("Mamafaka Alert!");
        _StopKiematicCounter--;
    }
    #endregion

 
    #region Constraints
    /// <summary>
    /// Nested freezes are counted; when the last one is released, constraints return to
    /// FreezeRotation rather than to no constraints.
    /// </summary>
    public override void ConstraintsFreezeAll() {
        _ConstraintsFreezeAllCounter++;
        GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
    }


    public override void ConstraintsUnfreezeAll() {
        if (_ConstraintsFreezeAllCounter <= 0)
            Debug.Log("Mamafaka Alert!");
        else
            _ConstraintsFreezeAllCounter--;

        if (_ConstraintsFreezeAllCounter == 0) {
            GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation;
        }
    }

    /// <summary>
    /// Only the counter changes here; the rigidbody constraints are not touched.
    /// </summary>
    public override void ConstraintsFreezeRotation() {
        _ConstraintsFreezeRotationCounter++;
    }


    public override void ConstraintsUnfreezeRotation() {
        if (_ConstraintsFreezeRotationCounter <= 0)
            Debug.Log("Mamafaka Alert!");
        else
            _ConstraintsFreezeRotationCounter--;
    }
    #endregion

    /// <summary>
    /// Values are velocity changes collected within the current frame; LateUpdate merges them.
    /// </summary>
    public override void AddForce(Vector3 velocityChange) {
        forcesOnFrame.Add(velocityChange);
    }
    /// <summary>
    /// Sums the frame's forces, then caps the sum at the largest projection of any single force
    /// onto it, so pushes in the same direction do not stack past the strongest. Example: (3,0,0)
    /// twice sums to (6,0,0), each projects to 3, result (3,0,0). Opposite forces (3,0,0) and
    /// (-3,0,0) sum to zero and stay zero.
    /// </summary>
    void LateUpdate()
    {
        _resultForces = Vector3.zero;
        foreach (var force in forcesOnFrame)
        {
            _resultForces += force;
        }
        
        float maxForceOnFrame = 0;
        foreach (var force in forcesOnFrame)
        {
            float sizeOfForceOnResultDir = Vector3.Project(force, _resultForces).magnitude;
            if (sizeOfForceOnResultDir > maxForceOnFrame)
                maxForceOnFrame = sizeOfForceOnResultDir;
        }

        _resultForces = Vector3.ClampMagnitude(_resultForces, maxForceOnFrame);

        // Emptied so the next frame starts a fresh set.
        forcesOnFrame.Clear();
    }

    /// <summary>
    /// The merged force persists until the next LateUpdate, so it is applied on every physics step
    /// in between. Upward velocity is removed first.
    /// </summary>
    void FixedUpdate() {
        if (_resultForces.magnitude > 0)
        {
            Vector3 currentVelocity = GetComponent<Rigidbody>().velocity;
            if (currentVelocity.y > 0.0f)
            {
                currentVelocity.y = 0f;
                GetComponent<Rigidbody>().velocity = currentVelocity;
            }

            currentVelocity.y = 0f;
            // Within 90 degrees of the horizontal velocity the force acts as a target: the
            // difference is added, so horizontal velocity becomes the force. Example: velocity
            // (2,0,0), force (5,0,0) adds (3,0,0). Otherwise the whole force is added: velocity
            // (-2,0,0) with force (5,0,0) ends at (3,0,0).
            if (Vector3.Angle(currentVelocity, _resultForces) < 90f)
            {
                currentVelocity = _resultForces - currentVelocity;
                GetComponent<Rigidbody>().AddForce(currentVelocity, ForceMode.VelocityChange);
            }
            else
            {
                GetComponent<Rigidbody>().AddForce(_resultForces, ForceMode.VelocityChange);
            }
        }
    }

    #region PlayerBehaviourCtrl
    public override Vector3 velocity {
        get {
            return GetComponent<Rigidbody>().velocity;
        }
        set {
            GetComponent<Rigidbody>().velocity = value;
        }
    }

    #region Speed_Modifers
    /// <summary>
    /// Percentages go into the list chosen by mode; an unknown mode stores nothing but the speed is
    /// still recomputed.
    /// </summary>
    public override void AddSpeedModifer(int percent, SpeedModiferMode mode) {
        switch (mode) {
            case SpeedModiferMode.Add:
                _additionalSpeedModifers.Add(percent);
                break;
            case SpeedModiferMode.Multiply:
                _multiplySpeedModifers.Add(percent);
                break;
            default:
                break;
        }
        UpdateSpeed();
    }
    /// <summary>
    /// List Remove takes out only the first matching value, so each stored percent must be removed
    /// once per add; a value that is not present is logged.
    /// </summary>
    public override void RemoveSpeedModifer(int percent, SpeedModiferMode mode) {
        switch (mode) {
            case SpeedModiferMode.Add:
                if (!_additionalSpeedModifers.Remove(percent))
                    Debug.Log("Mamafaka Alert!");
                break;
            case SpeedModiferMode.Multiply:
                if (!_multiplySpeedModifers.Remove(percent))
                    Debug.Log("Mamafaka Alert!");
                break;
            default:
                break;
        }
        UpdateSpeed();
    }
    #endregion

    #region Damage_Modifers
    /// <summary>
    /// Same list handling as the speed modifiers; the recomputed multiplier goes to the player.
    /// </summary>
    public override void AddDamageModifer(int percent, DamageModiferMode mode) {
        switch (mode) {
            case DamageModiferMode.Add:
                _additionalDamageModifers.Add(percent);
                break;
            case DamageModiferMode.Multiply:
                _multiplyDamageModifers.Add(percent);
                break;
            default:
                break;
        }
        player.damageMultiplier = CalculateDamageMultiplier();
    }
    public override void RemoveDamageModifer(int percent, DamageModiferMode mode) {
        switch (mode) {
            case DamageModiferMode.Add:
                if (!_additionalDamageModifers.Remove(percent))
                    Debug.Log("Mamafaka Alert!");
                break;
            case DamageModiferMode.Multiply:
                if (!_multiplyDamageModifers.Remove(percent))
                    Debug.Log("Mamafaka Alert!");
                break;
            default:
                break;
        }
        player.damageMultiplier = CalculateDamageMultiplier();
    }
    #endregion

    #region Incoming_Damage_Modifers
    /// <summary>
    /// Same list handling; the recomputed multiplier goes to the player's health and scales damage
    /// received.
    /// </summary>
    public override void AddIncomingDamageModifer(int percent, DamageModiferMode mode) {
        switch (mode) {
            case DamageModiferMode.Add:
                _additionalIncomingDamageModifers.Add(percent);
                break;
            case DamageModiferMode.Multiply:
                _multiplyIncomingDamageModifers.Add(percent);
                break;
            default:
                break;
        }
        player.health.onDamageMultiplier = CalculateIncomingDamageMultiplier();
    }
    public override void RemoveIncomingDamageModifer(int percent, DamageModiferMode mode) {
        switch (mode) {
            case DamageModiferMode.Add:
                if (!_additionalIncomingDamageModifers.Remove(percent))
                    Debug.Log("Mamafaka Alert!");
                break;
            case DamageModiferMode.Multiply:
                if (!_multiplyIncomingDamageModifers.Remove(percent))
                    Debug.Log("Mamafaka Alert!");
                break;
            default:
                break;
        }
        player.health.onDamageMultiplier = CalculateIncomingDamageMultiplier();
    }
    #endregion
    #endregion

    /// <summary>
    /// The new base takes effect at once only while no SetSpeed override is active; otherwise it is
    /// used on the next ResetSpeed.
    /// </summary>
    public void SetBasikSpeed(float value) {
        _basicSpeed = value;
        UpdateSpeed();
    }
    /// <summary>
    /// Does nothing while SetSpeed has overridden the speed.
    /// </summary>
    protected void UpdateSpeed() {
        if (_speedIsReseted)
            moveCtrl.SetWalkingSpeed(CalculateSpeed());
    }
    /// <summary>
    /// Bypasses all speed modifiers until ResetSpeed is called.
    /// </summary>
    public override void SetSpeed(float newSpeed) {
        _speedIsReseted = false;
        moveCtrl.SetWalkingSpeed(newSpeed);
    }
    public override void ResetSpeed() {
        _speedIsReseted = true;
        UpdateSpeed();
    }

    /// <summary>
    /// Additive percents are summed onto 100, multiplicative percents are multiplied as fractions,
    /// and a non-positive sum or product gives 0. Example: base 5, add [20, -10] gives 110,
    /// multiply [50] gives 0.5, result 5 * 1.1 * 0.5 = 2.75.
    /// </summary>
    protected float CalculateSpeed() {
        // Add
        int sumAdd = 100;
        foreach (var per in _additionalSpeedModifers)
            sumAdd += per;
        if (sumAdd <= 0)
            return 0;
        // Multiply
        float multMulti = 1;
        foreach (var per in _multiplySpeedModifers) 
		{
			multMulti *= (per / 100f);
		}

		if (multMulti <= 0)
			return 0;

        return _basicSpeed * (sumAdd / 100f) * multMulti;
    }
    /// <summary>
    /// Same rules as CalculateSpeed without a base value, so with no modifiers the result is 1.
    /// </summary>
    protected float CalculateDamageMultiplier() {
        // Add
        int sumAdd = 100;
        foreach (var per in _additionalDamageModifers)
            sumAdd += per;
        if (sumAdd <= 0)
            return 0;
        // Multiply
        float multMulti = 1;
        foreach (var per in _multiplyDamageModifers) {
			multMulti *= (per / 100f);
		}

		if (multMulti <= 0)
			return 0;


        return (sumAdd / 100f) * multMulti;
    }
    /// <summary>
    /// Same rules; with no modifiers incoming damage is left at factor 1.
    /// </summary>
    protected float CalculateIncomingDamageMultiplier() {
        // Add
        int sumAdd = 100;
        foreach (var per in _additionalIncomingDamageModifers)
            sumAdd += per;
        if (sumAdd <= 0)
            return 0;
        // Multiply
        float multMulti = 1;
        foreach (var per in _multiplyIncomingDamageModifers) {
			multMulti *= (per / 100f);
		}
					
		if(multMulti <= 0)
			return 0;
			
        return (sumAdd / 100f) * multMulti;
    }



    
    
    /// <summary>
    /// Each counter holds how many stops are still unmatched; a resume takes effect only when its
    /// counter reaches zero.
    /// </summary>
    int _stopAttackCounter = 0;

    int _StopCtrlCounter = 0;

    int _ConstraintsFreezeAllCounter = 0;
    int _ConstraintsFreezeRotationCounter = 0;
    int _StopNavAgentCounter = 0;
    int _StopKiematicCounter = 0;

    /// <summary>
    /// True while speed comes from the base value and modifiers; false after SetSpeed.
    /// </summary>
    bool _speedIsReseted = true;
    float _basicSpeed = 0;

    List<int> _additionalSpeedModifers = new List<int>();
    List<int> _multiplySpeedModifers = new List<int>();

    List<int> _additionalDamageModifers = new List<int>();
    List<int> _multiplyDamageModifers = new List<int>();

    List<int> _additionalIncomingDamageModifers = new List<int>();
    List<int> _multiplyIncomingDamageModifers = new List<int>();

    PlayerMovementController moveCtrl;
    PlayerInputController inputCtrl;
    PlayerGunController gunCtrl;
    Player player;
    /// <summary>
    /// Filled by AddForce during a frame and emptied in LateUpdate.
    /// </summary>
    private List<Vector3> forcesOnFrame = new List<Vector3>();
    /// <summary>
    /// Merged force from the last LateUpdate; FixedUpdate reads it.
    /// </summary>
    private Vector3 _resultForces = Vector3.zero;
}
