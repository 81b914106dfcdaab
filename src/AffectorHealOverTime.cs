/*
 * Heals the owner's unit periodically, with the owner credited as its own healer. heal and
 * frequency are leveled values bound to a player id by InitLeveling. Each heal is heal times the
 * seconds since the last one. A frequency at or below zero makes a heal due on every update.
 */
using UnityEngine;

public class AffectorHealOverTime : Affector {
	public LevelingFloat heal;
	public LevelingFloat frequency = new LevelingFloat(1);
	
	private UnitBase ownerUnit;
	
	private float lastTimeHeal = -1;
	private float nextTimeHeal = -1;
	
	public override void StartAf() {
		base.StartAf();
		ownerUnit = UnitBase.Find(owner);
		
		lastTimeHeal = Time.time;
		if (frequency <= 0f) {
			nextTimeHeal = lastTimeHeal;
		} else {
			nextTimeHeal = lastTimeHeal + 1f / frequency;
		}
	}

	public override void InitLeveling(int playerId) {
		base.InitLeveling(playerId);
		heal.playerId = playerId;
		frequency.playerId = playerId;
	}
	
	public override void UpdateAf() {
		if (nextTimeHeal <= Time.time) {
			// e.g. heal 5 with frequency 1 gives about 5 per second-long gap.
			ownerUnit.Heal((Time.time - lastTimeHeal) * heal, ownerUnit, null);
			lastTimeHeal = Time.time;
			
			if (frequency <= 0f) {
				nextTimeHeal = lastTimeHeal;
			} else {
				nextTimeHeal = lastTimeHeal + 1f / frequency;
			}
		}
	}
	
	public override void EndAf() {
	}
	
	public override void CollapseWith(Affector af) {
		if (af.time > curentTime)
			curentTime = af.time;
	}
}
