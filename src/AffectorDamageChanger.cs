/*
 * Adds an outgoing damage modifier to the owner's behaviour controller at start and removes the
 * same percent and mode at end. InitLeveling binds percent to the player, and collapsing keeps the
 * larger time.
 */
using UnityEngine;

public class AffectorDamageChanger : Affector {
	public DamageModiferMode mode; 
	public LevelingInt percent;
	
	public override void StartAf() {
		base.StartAf();
		_behaviourCtrl.AddDamageModifer(percent, mode);
	}

	public override void UpdateAf() {
	}
	
	public override void InitLeveling(int playerId) {
		base.InitLeveling(playerId);
		percent.playerId = playerId;
	}
	
	public override void EndAf() {
		_behaviourCtrl.RemoveDamageModifer(percent, mode);
	}
	
	public override void CollapseWith(Affector af) {
		if (af.time > curentTime)
			curentTime = af.time;
	}
}
