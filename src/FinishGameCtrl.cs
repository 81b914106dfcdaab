/*
 * Runs the end-of-match sequence once. It records progress and rewards, stops wave spawning,
 * notifies listeners, moves the camera to the winning side and plays the result sound. Two
 * unscaled-time deadlines checked in Update then activate the winning team's objects and later
 * show the finish board and pause. The static entry point reaches the instance stored in Awake.
 */
using UnityEngine;

public class FinishGameCtrl : MonoBehaviour {
	public delegate void OnGameFinishedDlg();
	public static OnGameFinishedDlg onGameFinished = null;

	/// <summary>
	/// Level and level points as they were before this game's rewards, captured in UpdCurrency.
	/// </summary>
	public static int startCurrentLevel;
	public static int startCurrentLevelPoints;
	public float finishBoardDelay = 3.0f;
	public float objectactivateDelay = 1.2f;
	public Transform t0winCameraPos;
	public Transform t1winCameraPos;
	public GameObject[] activateObjects_t0win;
	public GameObject[] activateObjects_t1win;
	public FogOfWarPlaneVision finishGameVision;
	public TutorialAction[] actions;
	public AudioClip loseSound;
	public AudioClip winSound;
	public GameObject[] activateObj_onWin;
	public GameObject[] activateObj_onLose;

	private static FinishGameCtrl This = null;
	private bool finished = false;
	private bool needShowFinishBoard = false;
	private float finishBoardShowTime = -1;
	private bool needActivateObjects = false;
	private float activateObjectsTime;


	public static void FinishThisGame(bool lost) {
		if (This == null) {
			return;
		}
		This.FinishThisGameImpl(lost);
	}

	void FinishThisGameImpl(bool lost) {
		// Later calls are ignored, so the sequence and its rewards run once per instance.
		if (finished) {
			return;
		}
		finished = true;
		GameState.FinishThisGame();
		UpdCurrency(lost);
		WaveController.spawnEnabled = false; // prohibit spawn infinite waves after game end
		if (onGameFinished != null) {
			onGameFinished();
		}
		PhotonStatistic.LogRPCStats();
		UpdCamera(lost);
		needActivateObjects = true;
		// Unscaled time keeps these deadlines moving whatever the time scale is.
		activateObjectsTime = Time.unscaledTime + objectactivateDelay;
		finishGameVision.team = Player.localPlayer.teamID;
		finishGameVision.gameObject.SetActive(true);
		needShowFinishBoard = true;
		finishBoardShowTime = Time.unscaledTime + finishBoardDelay;
		if (actions != null) {
			foreach (TutorialAction action in actions) {
				action.StartAction();
			}
		}
		if (lost) {
			GuiSoundsController.PlayClip(loseSound, GuiSoundsController.Chanel.SpeechCommentator, false, false);
		} else {
			GuiSoundsController.PlayClip(winSound, GuiSoundsController.Chanel.SpeechCommentator, false, false);
		}
		// send message to analytics
		InGameStatisticCtrl.FinishGame(lost);

		ActivateObjects2(lost);
	}

	void ActivateObjects2(bool lost){
		GameObject[] objects;
		if (lost){
			objects = activateObj_onLose;

		}
		else
		{
			objects = activateObj_onWin;
		}
		if (objects == null)
			return;
		foreach (GameObject obj in objects)
		{
			obj.SetActive(true);
		}
	}

	void UpdCamera(bool lost) {
		CameraManager.playerModeAvailable = false;
		CameraManager.tacticModeAvailable = false;

		CameraManager.This.followSpeedWhenTactic = 2.0f;
		CameraManager.This.followSpeed = 2.0f;

		Transform dest;
		if (lost) {
			// The camera always goes to the winning team's spot: a team 0 player who lost looks at
			// t1winCameraPos.
			dest = Player.localPlayer.teamID == 0 ? t1winCameraPos : t0winCameraPos;
		} else {
			dest = Player.localPlayer.teamID == 0 ? t0winCameraPos : t1winCameraPos;
		}
		CameraManager.LookAtWorldPos(dest.transform.position);
	}

	void UpdCurrency(bool lost) {
		// A failure in the reward update is logged, so the rest of the finish sequence still runs.
		try {
			startCurrentLevel = PlayFabUserInfoCtrl.currentLevel;
			startCurrentLevelPoints = PlayFabUserInfoCtrl.currentLevelPoints;

			// Update Lab. level points
			PlayerLevelPoints.OnFinishGame(lost);
			// Update professionalism points and gold from game as Lab. level gold for next games
			PlayerLevelGold.OnFinishGame(lost);

			PlayFabUserInfoCtrl.OnFinishGame();
		} catch (System.Exception e) {
			Debug.LogError("Can't add curency: " + e);
		}
	}

	void Awake() {
		This = this;
	}

	void Update() {
		if (!finished) {
			return;
		}
		// The board is shown finishBoardDelay after finishing, 3 s by default. The objects below
		// follow objectactivateDelay, 1.2 s by default, so they normally appear first.
		if (needShowFinishBoard && Time.unscaledTime >= finishBoardShowTime) {
			needShowFinishBoard = false;
			NGUIMainHUD.ShowFinishBoard();
			GunSoundsChannel.StopAllChanels();
			PauseCtrl.SetPause(true);
		}

		if (needActivateObjects && Time.unscaledTime >= activateObjectsTime) {
			needActivateObjects = false;
			// True when team 0 won: either the local player is on team 0 and won, or the local
			// player is on another team and lost. For example, team 1 and lost selects
			// activateObjects_t0win.
			if (Player.localPlayer.win && Player.localPlayer.teamID == 0 ||
			    !Player.localPlayer.win && Player.localPlayer.teamID != 0) {
				if (activateObjects_t0win != null) {
					foreach (GameObject obj in activateObjects_t0win) {
						obj.SetActive(true);
					}
				}
			} else {
				if (activateObjects_t1win != null) {
					foreach (GameObject obj in activateObjects_t1win) {
						obj.SetActive(true);
					}
				}
			}
		}
	}
}
