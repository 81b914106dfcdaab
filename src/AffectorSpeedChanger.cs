/*
 * Adds a speed modifier with the leveled percent and mode at start and removes the same pair at
 * end. InitLeveling binds percent to the player, and collapsing keeps the larger time.
 */
using UnityEngine;

public class AffectorSpeedChanger : Affector {
	public SpeedModiferMode mode;
	public LevelingInt percent;

	public override void StartAf() {
		base.StartAf();
		_behaviourCtrl.AddSpeedModifer(percent, mode);
	}
	
	public override void InitLeveling(int playerId) {
		base.InitLeveling(playerId);
		percent.playerId = playerId;
	}
	
	public override void UpdateAf() {
	}
	
	public override void EndAf() {
		_behaviourCtrl.RemoveSpeedModifer(percent, mode);
	}
	
	public override void CollapseWith(Affector af) {
		if (af.time > curentTime)
			curentTime = af.time;
	}
}
