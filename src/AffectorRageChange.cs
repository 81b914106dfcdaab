/*
 * Adds rageCount to the owner's rage once at start, only when the owner is a player. A negative
 * value lowers it, and collapsing only logs an error.
 */
using UnityEngine;

public class AffectorRageChange : Affector {
	public float rageCount; 

	public override void StartAf() {
		base.StartAf();
		if(Player.IsPlayer(owner)) {
			Player pl = owner.GetComponent<Player>();
			pl.rage += rageCount;
		}
	}
	
	public override void UpdateAf() {
	}
	
	public override void EndAf() {
	}
	
	public override void CollapseWith(Affector af) {
		Debug.LogError("Don't do it, I dare you!");
	}
}
