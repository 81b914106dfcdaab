/*
 * Tutorial step that switches bonus spawning on or off globally.
 */
using UnityEngine;

public class TutorialAction_Bonuses : TutorialAction {

	public bool spawnBonuses = true;

	public override void StartAction () {
		BonusNetSync.SpawnBonuses = spawnBonuses;
	}
}
