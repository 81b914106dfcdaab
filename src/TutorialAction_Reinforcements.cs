/*
 * Only when equipReinforcements is set, replaces the equip screen's default reinforcements with
 * the listed names and reinitializes the screen.
 */
using UnityEngine;

public class TutorialAction_Reinforcements : TutorialAction
{
	
	public bool equipReinforcements = false;
	public string[] reinforcementsToEquip;
	
	public override void StartAction ()
	{
		if(equipReinforcements)
		{
			SelectReinforcements();
		}
	}
	
	private void SelectReinforcements()
	{
		NGUIEquipController.This.defaultReinforcement = this.reinforcementsToEquip;
		NGUIEquipController.This.InitAll();
		
	}
	
}//end class
