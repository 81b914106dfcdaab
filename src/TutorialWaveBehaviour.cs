/*
 * Extends wave tracking so that, while trackWaves is set, a tutorial event mirrors every frame
 * whether the waves list has any entries.
 */
using UnityEngine;

public class TutorialWaveBehaviour : WaveBehaviour {
	public string hasSomeEnemyEvent;
	
	protected override void Start() {
		base.Start();
	}
	
	protected override void Update() {
		base.Update();
		
		if(!this.trackWaves) {
			return;
		}
		
		if(this.waves.Count > 0) {
			TutorialEventsCtrl.SetEvent(this.hasSomeEnemyEvent, true);
		} else {
			TutorialEventsCtrl.SetEvent(this.hasSomeEnemyEvent, false);
		}
	}
}
