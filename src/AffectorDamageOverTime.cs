/*
 * Damages the owner's unit repeatedly, credited to the creator and to the creator's data captured
 * at start. Each tick deals damagePerSecond times the seconds since the previous tick, so the
 * total follows the rate whatever the frequency.
 */
using UnityEngine;

public class AffectorDamageOverTime : Affector {
	public float damagePerSecond = 10;
	public float frequency = 1;
	
	private UnitBase ownerUnit;
	private UnitBase creatorUnit;
	private UnitBase.Data creatorData;
	
	private float lastTimeDamage = -1;
	private float nextTimeDamage = -1;
	
	public override void StartAf() {
		base.StartAf();
		ownerUnit = UnitBase.Find(owner);
		creatorUnit = UnitBase.Find(creator);
		creatorData = creatorUnit.data;

		lastTimeDamage = Time.time;
		// A frequency at or below zero makes the next tick due at once, so damage lands on every
		// update.
		if (frequency <= 0) {
			nextTimeDamage = lastTimeDamage;
		} else {
			nextTimeDamage = lastTimeDamage + 1f / frequency;
		}
	}
	
	public override void UpdateAf() {
		if (nextTimeDamage <= Time.time) {
			// With damagePerSecond 10 and frequency 2, a tick about 0.5 s after the last one deals
			// about 5.
			ownerUnit.Damage((Time.time - lastTimeDamage) * damagePerSecond, creatorUnit, creatorData, null);
			lastTimeDamage = Time.time;

			if (frequency <= 0) {
				nextTimeDamage = lastTimeDamage;
			} else {
				nextTimeDamage = lastTimeDamage + 1f / frequency;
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
