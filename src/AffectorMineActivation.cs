/*
 * At start, zeroes curentTime and, if the owner has a TowerBomb, starts its explosion. An owner
 * without a TowerBomb is left untouched.
 */
using UnityEngine;

public class AffectorMineActivation : Affector {
	public AffectorMineActivation() {
	}

	public override void StartAf() {
		base.StartAf();

		curentTime = 0;

		TowerBomb bomb = owner.GetComponent<TowerBomb>();
		if(bomb != null) {
			bomb.InitExplode();
		}
	}
	
	public override void UpdateAf() {
	}
	
	public override void EndAf() {
	}
	
	public override void CollapseWith(Affector af) {
		if (af.time > curentTime)
			curentTime = af.time;
	}
}
