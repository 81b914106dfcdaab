/*
 * Stops the owner's controller and attacks at start and resumes them in reverse order at end.
 * Collapsing keeps the larger time.
 */
using UnityEngine;

public class AffectorStun : Affector {
	public override void StartAf() {
		base.StartAf();
		_behaviourCtrl.StopCtrl();
		_behaviourCtrl.StopAttack();
	}
	
	public override void UpdateAf() {
	}
	
	public override void EndAf() {
		_behaviourCtrl.ResumeAttack();
		_behaviourCtrl.ResumeCtrl();
	}
	
	public override void CollapseWith(Affector af) {
		if (af.time > curentTime)
			curentTime = af.time;
	}
}
