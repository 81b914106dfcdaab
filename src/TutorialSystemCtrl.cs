/*
 * Each frame during a tutorial state, polls the current step and swaps to the step it returns,
 * stopping the old one and starting the new one. Awake resets the shared UI and saved-object
 * lists.
 */
using UnityEngine;

public class TutorialSystemCtrl : MonoBehaviour {
	public TutorialStep currentStep;

    public static bool playerUnlimitRage = false;
	
	void Awake() {
		TutorialAction_UIElements.uiElements = new System.Collections.Generic.List<GameObject>();
        TutorialAction_GameObjects.savedObjects = new System.Collections.Generic.List<GameObject>();
	}
	
	void Start() {
		if(this.currentStep != null) {
			this.currentStep.StartStep();
		}
	}
	
	void Update() {
		if(this.currentStep == null) {
			return;
		}
		
		if(GameState.activeState != GameState.State.Tutorial && GameState.activeState != GameState.State.Tutorial_Menu) {
			return;
		}
		
		TutorialStep newStep = this.currentStep.UpdateTransitions();
		
		if(newStep != null) {
			this.currentStep.StopStep();
			this.currentStep = newStep;
			this.currentStep.StartStep();
		}

        // Reached only while a step is set and a tutorial state is active. It adds 2 rage per
        // frame, so the gain depends on frame rate.
        if (playerUnlimitRage)
        {
            Player.localPlayer.rage += 2;
        }
	}
}
