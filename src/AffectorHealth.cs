/*
 * At start, applies a one-shot damage and heal to the owner's unit, which is credited as its own
 * source. Zero values are skipped, and collapsing only logs an error.
 */
using UnityEngine;

public class AffectorHealth : Affector {
	public float damage; 
	public float heal; 

	public override void StartAf() {
		base.StartAf();
		UnitBase unit = UnitBase.Find(owner);
		if(damage != 0)
			unit.Damage(damage, unit, null);
		if(heal != 0)
			unit.Heal(heal, unit, null);
	}
	
	public override void UpdateAf() {
	}
	
	public override void EndAf() {
	}
	
	public override void CollapseWith(Affector af) {
		Debug.LogError("Don't do it, I dare you!");
	}
}
