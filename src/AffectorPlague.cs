/*
 * Damages the owner every tickTime seconds, credited to the creator. On a separate timer, it
 * applies the listed gun affectors to other units within infectionRadius of the owner.
 * damagePerTick is leveled and gets its player id from InitLeveling.
 */
using UnityEngine;

public class AffectorPlague : Affector {
	public LevelingFloat damagePerTick;
	public float tickTime = 0.5f;
	public float guAffectorsTickTime = 1f;
	public float infectionRadius = 3f;
	public string[] gunAffectorsPerTick;
	
	private UnitBase ownerUnit;
	private UnitBase creatorUnit;
	private UnitBase.Data creatorData;

	private float _nextDamageTime;
	private float _nextAffectorTime;
	
	public override void InitLeveling(int playerId) {
		base.InitLeveling(playerId);
		damagePerTick.playerId = playerId;
	}
	
	public override void StartAf() {
		base.StartAf();
		ownerUnit = UnitBase.Find(owner);
		creatorUnit = UnitBase.Find(creator);
		creatorData = creatorUnit.data;
		
		_nextDamageTime = Time.time + tickTime;
		// With no affector names, the spread timer is parked at float.MaxValue so it never comes
		// due.
		if(gunAffectorsPerTick != null && gunAffectorsPerTick.Length > 0) {
			_nextAffectorTime = Time.time + guAffectorsTickTime;
		} else {
			_nextAffectorTime = float.MaxValue;
		}
	}
	
	public override void UpdateAf() {
		if(Time.time >= _nextDamageTime) {
			// The next time is advanced from the scheduled time, not from Time.time, so ticks stay
			// on a fixed grid. Each update handles at most one tick even when several are overdue.
			_nextDamageTime += tickTime;
			ownerUnit.Damage(damagePerTick, creatorUnit, creatorData, null);
		}
		
		if(Time.time >= _nextAffectorTime) {
			_nextAffectorTime += guAffectorsTickTime;

			FireCtrlBase.DoDamage(delegate(UnitBase target) {
				if(Vector3.Distance(owner.transform.position, target.transform.position) < infectionRadius) {
					if(ownerUnit != target) {
						foreach(string affName in gunAffectorsPerTick) {
							// Each affector is applied as coming from the creator, with the
							// owner's position as its origin.
							GunAffectorsController.ApplyAffectorTo(affName, creator, target.gameObject, owner.transform.position);
						}
					}
				}
			}, true, true, true, true);
		}
	}
	
	public override void EndAf() {
	}
	
	public override void CollapseWith(Affector af) {
		if (af.time > curentTime) {
			curentTime = af.time;
		}
	}
}
