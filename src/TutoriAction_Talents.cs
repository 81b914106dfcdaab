/*
 * Tutorial step that registers each listed talent type with the PlayerBonusController found on or
 * under the local player.
 */
using UnityEngine;

public class TutoriAction_Talents : TutorialAction {

	public System.Collections.Generic.List<Talent.TalentType> talents = new System.Collections.Generic.List<Talent.TalentType>();

	public override void StartAction () {
		foreach (var item in talents) {
			Player.localPlayer.GetComponentInChildren<PlayerBonusController>().RegisterTalent(item);
		}
	}

}
