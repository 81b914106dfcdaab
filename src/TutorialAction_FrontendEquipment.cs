/*
 * Tutorial step for the equipment selection screen that clears the talent, ability or common
 * selections and scrolls the list to a section.
 */
using UnityEngine;

public class TutorialAction_FrontendEquipment : TutorialAction {

	public bool clearTalents;
	public bool clearAbility;
	public bool clearCommon;

	public bool scrollToTalents;
	public bool scrollToAbilities;
	public bool scrollToCommon;

	public override void StartAction () {
		if(clearTalents){
			SelectEquipment.ClearTalents();
		}
		if(clearAbility){
			SelectEquipment.ClearAbility();
		}
		if(clearCommon){
			SelectEquipment.ClearCommon();
		}
		// Clearing uses static calls, but scrolling goes through SelectEquipment.instance, so
		// scrolling needs the screen instance to exist.
		if(scrollToTalents){
			SelectEquipment.instance.ScrollToTalents();
		}
		if(scrollToAbilities){
			SelectEquipment.instance.ScrollToAbility();
		}
		if(scrollToCommon){
			SelectEquipment.instance.ScrollToCommon();
		}
	}

}
