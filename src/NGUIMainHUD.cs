/*
 * Drives the in-match HUD as a scene-wide singleton: Awake stores the instance in the static This,
 * so the static accessors and ExitToMenu work only after that runs. OnEnable caches the local
 * player, its gun controller and the coin label, and Update then refreshes that label every frame
 * from the MoneyController on the main camera. Leaving the match goes OnSettingExit, then the
 * confirm window, then SettingsExitConfirm, then ExitToMenu, then OnExitToMenu, which clears the
 * network session, blanks the saved LastRoom entry and loads scene 1.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

public class NGUIMainHUD : MonoBehaviour {

	protected enum State {
		SelectTowers,
		PlaceTowers,
		Fight,
	}

	/// <summary>
	/// OnEnable only moves SelectTowers on to PlaceTowers, so with this starting value the state
	/// stays Fight.
	/// </summary>
	State		state = State.Fight;

	//RuntimeUI is containment for all elements used in fight
	public GameObject 	runtimeUI;
	public NGUIJoystick movementJoystick;
	public NGUIJoystick firingJoystick;
	
	public GameObject	finishBoard;
	public GameObject	fade;
	public GameObject	settings;
	public GameObject	settingExitConfirm;
	public bool			allowStartWithoutAvatar;
	public int			defaultAbilitiesCount = 4;
	
	private 	PlayerGunController playerGunCtrl;
	private 	bool 				startDragging;
	private  	UILabel 			moneyLabel;
	private		UILabel				loserLabel;
	private		GameObject 			player;
	
	private		int					buttonsState = 0;
	private		GameObject			selectTowersPanel;
	private		GameObject			selectAbilitiesPanel;
	
	/// <summary>
	/// Holds the HUD camera depth that OnSettings saves and OnSettingsBack puts back.
	/// </summary>
	private		float				savingDepth = 2f;
	
	public static NGUIJoystick MovementJoystick {
		get {
			return This.movementJoystick;
		}
	}
	public static NGUIJoystick FiringJoystick {
		get {
			return This.firingJoystick;
		}
	}
	
	public static void ShowFinishBoard() {
		This.runtimeUI .SetActive(false);
		This.finishBoard.SetActive(true);
			
	}
	
	public static void ExitToMenu() {
		This.OnExitToMenu();		
	}
	
	public void OnExitToMenu() {
		PhotonNet.Clear();
		PhotonNet.LeaveRoom();
		
		Dictionary<string, string>  data = new Dictionary<string, string>();
		// Stores an empty string under LastRoom in the player's private data before the scene
		// changes.
		data["LastRoom"] = string.Empty;
		PlayFabUserInfoCtrl.SavePrivateData(data, null);
		
		Application.LoadLevel(1);
	}
	
	public void OnSettings() {
		settings.SetActive(true);
		// The depth is saved before it is raised by 10, so with a depth of 2 the settings view
		// draws at 12 and OnSettingsBack restores 2.
		savingDepth = GetComponentInChildren<Camera>().depth;
		GetComponentInChildren<Camera>().depth += 10.0f;
	}
	
	public void OnSettingsBack() {
		settings.SetActive(false);
		GetComponentInChildren<Camera>().depth = savingDepth;
	}
	
	public void OnSettingExit() {
		settingExitConfirm.SetActive(true);
		NGUIConfirmWindow confirmWnd = settingExitConfirm.GetComponent<NGUIConfirmWindow>();
		// The callback is assigned, not added, so each call replaces any handler left from an
		// earlier open.
		confirmWnd.onConfirm = SettingsExitConfirm;
	}
	
	void SettingsExitConfirm(bool value) {
		settingExitConfirm.SetActive(false);
		if (value == true) {
			// In the tutorial, part one is marked complete before leaving.
			if (GameState.activeState == GameState.State.Tutorial) {
				TutorialSelectionPanel.CompleteTutorialPart_1();
			}
			
			NGUIMainHUD.ExitToMenu();
		}
	}
	
	static	NGUIMainHUD This;
	
	void Update() {
		MoneyController moneyCounter = Camera.main.GetComponent<MoneyController>();
		// moneyLabel is set in OnEnable; Update relies on that having run first.
		moneyLabel.text = moneyCounter.curMoneyCount.ToString();
		
		if (Input.GetKeyDown(KeyCode.F6)) {
			// F6 toggles the HUD camera, hiding or showing the whole HUD.
			GetComponentInChildren<Camera>().enabled = !GetComponentInChildren<Camera>().enabled;
		}
	}
	
	void EnableButtons(bool enable) {
		UIButton[] buttons = GetComponentsInChildren<UIButton>();
		foreach (UIButton button in buttons) {
			button.isEnabled = enable;
		}
	}
	
#region Monobehavior premade funcs	
	void Awake() {
		This = this;
	}

	// Use this for initialization
	void Start() {
		// Turns the HUD off when equipment has not loaded, unless allowStartWithoutAvatar is set.
		if ( ! PlayFabEquipmentCtrl.loaded && !allowStartWithoutAvatar) {
			gameObject.SetActive(false);
			return;
		}
	}
	
	void WhenAllInited() {
		fade.SetActive(false);
	}
		
	
	void OnEnable() {
		// The fade stays up in networked play until WhenAllInited hides it; single-player starts
		// without it.
		fade.SetActive(!PhotonNet.isPlayingSingle);
		// Player.localPlayer must already exist when the HUD is enabled.
		player = Player.localPlayer.gameObject;
		
		if (state == State.SelectTowers) {
			state = State.PlaceTowers;
		}
		
		playerGunCtrl = player.GetComponent<PlayerGunController>();
		
		//Money is containment for indicators UI. 
		GameObject 	moneyControl = GameObject.Find("Label_Coins");
		moneyLabel = moneyControl.GetComponent<UILabel>();
	}
#endregion
}
