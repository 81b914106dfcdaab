/*
 * Pushes the owner forward every update. Non-AI owners lose attacks and optionally control. AI
 * owners stop navigating, freeze rotation and may swap their run animation, which is restored at
 * the end. Collisions can zero curentTime and cast a follow-up ability through the owner's
 * AbilityController, but only on the copy that is not remote.
 */
using UnityEngine;

public class AffectorCharge : Affector {
    public bool stopWhenAnyCollide;
    public bool stopWhenCollideHealth;
    public bool disablePlayerControll;

    public Ability abiltyWhenCollide;
    public Ability abiltyWhenCollideHealth;

    public AnimationClip run;
    public AnimationClip endWithCollison;
    public AnimationClip endWithoutCollison;
    /// <summary>
    /// Set once a follow-up ability is cast; stops further pushing and selects the end animation.
    /// </summary>
    bool endWithCollisionFlag = false;
        
    public float speed = 6;
    public float collisionDetectionHeight = 0.1f;
    public float runAnimSpeed = 1;
    public Vector2 runAnimSpeedBorders = new Vector2(0.1f, 5);
    public float runSpeed = 2f;

	/// <summary>
	/// Run animation settings saved in StartAf and restored in EndAf, only when run is set.
	/// </summary>
	AnimationClip _oldRunClip;
	float _oldRunAnimSpeed;
	Vector2 _oldRunAnimSpeedBorders = Vector3.zero;
	float _oldRunSpeed = 2f;

    UnitBase ownerUnit;

	public override void StartAf() {
        base.StartAf();

        if (_behaviourCtrl.GetComponentInChildren<AIEnemy>() == null) {
            if (disablePlayerControll) {
                _behaviourCtrl.StopCtrl();
            }
            _behaviourCtrl.StopAttack();
        }else{
		    _behaviourCtrl.StopNavAgent();
		    _behaviourCtrl.ConstraintsFreezeRotation();
		
		    if (run != null){
			    MeleeAnimation may = _behaviourCtrl.GetComponentInChildren<MeleeAnimation>();
			
		    	_oldRunClip = may.run;
			    _oldRunAnimSpeed = may.runAnimSpeed;
			    _oldRunAnimSpeedBorders = may.runAnimSpeedBorders;
			    _oldRunSpeed = may.runSpeed;
			
			    may.SetRunAnimation(run, runAnimSpeed, runAnimSpeedBorders, runSpeed);
		    }
        }
	
        ownerUnit = UnitBase.Find(owner);
    }
	
	public override void UpdateAf(){
        if(endWithCollisionFlag){
            return;
        }
		_behaviourCtrl.AddForce(owner.transform.forward * speed);
		// A constant downward push keeps the charging unit on the ground.
		_behaviourCtrl.AddForce(Vector3.down); // hack гравитация
	}
	
	public override void EndAf() {
        // выключаем affector
		_behaviourCtrl.velocity = Vector3.zero;

        if (_behaviourCtrl.GetComponentInChildren<AIEnemy>() == null) {
            if (disablePlayerControll) {
                _behaviourCtrl.ResumeCtrl();
            }
            _behaviourCtrl.ResumeAttack();
        }else{
		    _behaviourCtrl.ResumeNavAgent();
		    _behaviourCtrl.ConstraintsUnfreezeRotation();
		
		    
		    MeleeAnimation may = _behaviourCtrl.GetComponentInChildren<MeleeAnimation>();
		    if (may != null){
			    if (run != null){
				    may.SetRunAnimation(_oldRunClip, _oldRunAnimSpeed, _oldRunAnimSpeedBorders, _oldRunSpeed);
			    }
			    if (endWithCollisionFlag){
				    may.PlayAnim(endWithCollison);
			    }else{
				    may.PlayAnim(endWithoutCollison);
			    }
		    }
        }
	}
	
	public override void CollapseWith(Affector af){
		if (af.time > curentTime){
			curentTime = af.time;
		}
		// Averages speeds, e.g. charges at 6 and 10 merge into 8; assumes af is also an
		// AffectorCharge.
		speed = (speed + (af as AffectorCharge).speed)/2;
	}
    
    /// <summary>
    /// Layer 8 contacts are skipped. The first contact on a unit with Health that can be targeted
    /// from the owner is handled, then the loop stops.
    /// </summary>
    public override void CollisionStay(Collision collisionInfo){
        base.CollisionStay(collisionInfo);
        foreach (ContactPoint cp in collisionInfo.contacts) {
            
            if (cp.otherCollider.gameObject.layer == 8){//"Player"
                continue;
            }
            
            Health hp = Health.FindHealth(cp.otherCollider.gameObject);
            if (hp != null){
                UnitBase us = UnitBase.Find(hp.gameObject);
                if (us != null && us.CanTargetingFrom(ownerUnit)) {
                    if (stopWhenCollideHealth) {
                        curentTime = 0;
                    }
                    if (abiltyWhenCollideHealth != null && abiltyWhenCollideHealth.curCoolDownTime <= 0 && !remote){
                        owner.GetComponent<AbilityController>().Cast(abiltyWhenCollideHealth.name, false);
                        endWithCollisionFlag = true;
                    }
                    break;
                }
            }
        }
        return;
    }
    /// <summary>
    /// Unlike CollisionStay, any contact not on layer 8 may zero curentTime and cast
    /// abiltyWhenCollide, at most once per call through abilityCasted; the Health check then runs
    /// as in CollisionStay.
    /// </summary>
    public override void CollisionEnter(Collision col) {
        base.CollisionEnter(col);
        bool abilityCasted = false;
        foreach (ContactPoint cp in col.contacts) {
            if (cp.otherCollider.gameObject.layer == 8){//"Player"
                continue;
            }

            if (stopWhenAnyCollide) {
                curentTime = 0;
            }

            if (abiltyWhenCollide != null && abiltyWhenCollide.curCoolDownTime <= 0 && !remote && !abilityCasted) {
                owner.GetComponent<AbilityController>().Cast(abiltyWhenCollide.name, false);
                abilityCasted = true;
                endWithCollisionFlag = true;
            }

            Health hp = Health.FindHealth(cp.otherCollider.gameObject);
            if (hp != null){
                var us = UnitBase.Find(hp.gameObject);
                if (us != null && us.CanTargetingFrom(ownerUnit)){
                    if (stopWhenCollideHealth) {
                        curentTime = 0;
                    }
                    if (abiltyWhenCollideHealth != null && abiltyWhenCollideHealth.curCoolDownTime <= 0 && !remote){
                        owner.GetComponent<AbilityController>().Cast(abiltyWhenCollideHealth.name, false);
                        endWithCollisionFlag = true;
                    }
                    break;
                }
            }
            
        }
        return;
    }
}
