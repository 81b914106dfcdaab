/*
 * Tutorial step that exits to the menu when loadMenu is set.
 */
using UnityEngine;

public class TutorialAction_LevelLoader : TutorialAction {

	public bool loadMenu;

	public override void StartAction () {
	
		if(loadMenu){
			NGUIMainHUD.ExitToMenu();
		}

	}

}
