/*
 * Blocks attacking while active. A player unit's current gun is disabled and later re-enabled by
 * the name DisableCurrentGun returned; other units stop and resume attacking. Merging keeps the
 * longer duration.
 */
using UnityEngine;

public class AffectorAttackDisable : Affector {

	string disabledPlayerGun;
	
	public override void StartAf() {
        base.StartAf();
        if (_behaviourCtrl is PlayerBehaviourController) {
            disabledPlayerGun = _behaviourCtrl.GetComponent<PlayerGunController>().DisableCurrentGun();
        }else{
            _behaviourCtrl.StopAttack();
        }
	}
	
	public override void UpdateAf(){
	}
	
	public override void EndAf() {
        if (_behaviourCtrl is PlayerBehaviourController) {
            _behaviourCtrl.GetComponent<PlayerGunController>().EnableGun(disabledPlayerGun);
        }else{
            _behaviourCtrl.ResumeAttack();
        }
	}

	
	public override void CollapseWith(Affector af){
		if (af.time > curentTime){
			curentTime = af.time;
		}
	}
}
