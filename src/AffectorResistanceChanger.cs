/*
 * Adds each listed resistance to the owner's affectors receiver at start and removes the same ones
 * at end. When enabled, it also increments the counter for resisting all negative affectors and
 * decrements it at end. Without a receiver, both steps are skipped.
 */
using UnityEngine;

public class AffectorResistanceChanger : Affector {
	public AffectorResistance[] resistances;
	public bool enableNegativeAfResisting;
	
	private AffectorsReceiver _receiver;

	public override void StartAf() {
		base.StartAf();
		_receiver = owner.GetComponentInChildren<AffectorsReceiver>();
		if(_receiver != null) {
			foreach(AffectorResistance af in resistances) {
				_receiver.AddDynamicResistance(af);
			}
			if(enableNegativeAfResisting) {
				_receiver.ResistAllNegativeAffectors++;
			}
		}
	}
	
	public override void UpdateAf() {
	}
	
	public override void EndAf() {
		if(_receiver != null) {
			foreach(AffectorResistance af in resistances) {
				_receiver.RemoveDynamicResistance(af);
			}
			if(enableNegativeAfResisting) {
				_receiver.ResistAllNegativeAffectors--;
			}
		}
	}
	
	public override void CollapseWith(Affector af) {
		if (af.time > curentTime)
			curentTime = af.time;
	}
}
