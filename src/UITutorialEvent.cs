/*
 * Mirrors this object's enabled state into a named tutorial event, setting it true on enable and
 * false on disable. This happens only during the two tutorial game states.
 */
using UnityEngine;

public class UITutorialEvent : MonoBehaviour {
	public string eventName;
	
	void OnEnable() {
 		if(GameState.activeState != GameState.State.Tutorial_Menu && GameState.activeState != GameState.State.Tutorial) {
			return;
		}	
		
		TutorialEventsCtrl.SetEvent(this.eventName, true);
	}
	
	void OnDisable() {
 		if(GameState.activeState != GameState.State.Tutorial_Menu && GameState.activeState != GameState.State.Tutorial) {
			return;
		}	
		
		TutorialEventsCtrl.SetEvent(this.eventName, false);
	}
}
