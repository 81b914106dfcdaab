/*
 * While active, sends a multiple of each damage the owner takes back to its source. It subscribes
 * to the owner's damage event at start and unsubscribes at end.
 */
using UnityEngine;
using System.Collections;

public class AffectorReflection : Affector {
	public LevelingFloat damageReflectMult;

	public override void InitLeveling(int playerId) {
		base.InitLeveling(playerId);
		damageReflectMult.playerId = playerId;
	}

	public override void StartAf() {
		base.StartAf();
		Health.FindHealth(owner).onDamage += OnDamage;
	}
	
	public void OnDamage(GameObject who, float damage, Hashtable custom) {
		if(who == null) {
			return;
		}
		// The marker key keeps reflected damage from being reflected again. A null table is
		// replaced by a new one, and a given table gets the marker written into it.
		if(custom == null || !custom.Contains("AffectorReflection")) {
			if(custom == null) {
				custom = new Hashtable();
			}
			custom["AffectorReflection"] = true;
			UnitBase.Find(who).Damage(damage * damageReflectMult, UnitBase.Find(owner), custom);
		}
	}
	
	public override void UpdateAf() {
	}
	
	public override void EndAf() {
		Health.FindHealth(owner).onDamage -= OnDamage;
	}
	
	public override void CollapseWith(Affector af) {
		if (af.time > curentTime)
			curentTime = af.time;
	}
}
