/*
 * Deals one hit of the configured damage to the owner's unit at start, credited to the creator.
 * Updating, ending and collapsing do nothing.
 */
using UnityEngine;

public class AffectorDamage : Affector {
	public float damage; 
	
	private Health ownerHealth;
	
	public override void StartAf() {
		curentTime = 0;
		base.StartAf();
		UnitBase.Find(owner).Damage(damage, creator, null);
	}
	
	public override void UpdateAf() {
	}
	
	public override void EndAf() {
	}
	
	public override void CollapseWith(Affector af) {
	}
}
