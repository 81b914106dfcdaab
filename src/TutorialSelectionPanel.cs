/*
 * Starts tutorial levels from a multiplayer room and records completion of part 1 in private
 * player data. LoadPart1 and LoadPart2 copy the player's team, hide and close the room, then load
 * level 3 or 4; LoadPart3 switches to the tutorial menu instead.
 */
using UnityEngine;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;

public class TutorialSelectionPanel : MonoBehaviour {

	public static bool part1Completed = true;

	public const string TUTORIAL_1_PLAYFAB_KEY = "tutoralPart1Completed";

	public static void CompleteTutorialPart_1()
	{
		try {
			Dictionary<string, string> dict = new Dictionary<string, string>();
			dict[TUTORIAL_1_PLAYFAB_KEY] = "true";
			PlayFabUserInfoCtrl.SavePrivateData(dict, null);
			// Set right after the save request without waiting for its result; an exception leaves
			// the flag unchanged.
			part1Completed = true;
		} catch (System.Exception ex) {
			Debug.LogError("save tutor 1 progress ERROR: " + ex);
		}
	}

	public string part1LevelName;
	public string part2LevelName;

	public void LoadPart1()
	{
		Preload();
		PhotonNet.LoadLevel(3);
	}

	public void LoadPart2()
	{
		Preload();
		PhotonNet.LoadLevel(4);
	}

	void Preload()
	{
		PhotonNet.This.teamID = (int)PhotonNetwork.player.customProperties["team"];
		MatchGamePanel.This.stayInRoom = true;

		PhotonNetwork.room.visible = false;
		PhotonNetwork.room.open = false;
	}

	public void LoadPart3()
	{
		GameState.OnTutorFrontend();
		LibraryPanel.StartFrontendTutor();
	}
}
