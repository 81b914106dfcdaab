// The host's part of scenes 0 and 1 (the scenes are not in the repository): the objects they hold, built of the
// game's own components with the fields the scene sets.
using System;
using UnityEngine;

public static class MenuScenes
{
	public static UserPanel userPanel;
	public static GameObject signInButton, signUpButton, mainPanel;

	public static void Register()
	{
		Host.RegisterScene(0, BootScene);
		Host.RegisterScene(1, MenuScene);
	}

	// Scene 0: PhotonNet with its PhotonView, the reliable RPC history and the Photon connection, chat and match
	// controllers, which live on with it past every scene; it loads the menu.
	static void BootScene()
	{
		var net = Make("PhotonNet", null, typeof(PhotonView), typeof(PhotonNet), typeof(EventsHistory), typeof(PhotonConnectionCtrl), typeof(PhotonChatCtrl), typeof(PhotonMatchCtrl));
		net.GetComponent<PhotonView>().viewID = 1;
	}

	// Scene 1: the menu's controllers, the login panel and the main panel it opens.
	static void MenuScene()
	{
		var ctrl = Make("Controllers", null, typeof(PlayFabCtrl), typeof(GameState), typeof(Equipment), typeof(LevelingSystem));
		ctrl.GetComponent<PlayFabCtrl>().titleId = "HEROES";
		ctrl.GetComponent<GameState>().state = GameState.State.InMenu;
		var guns = ctrl.AddComponent<GunController>();
		guns.guns = new[] { Gun("Machinegun", GunController.Type.middle, 8, 12, 30, 40), Gun("Shotgun", GunController.Type.heavy, 25, 35, 6, 8), Gun("Sword", GunController.Type.sword, 30, 45, 1, 1) };
		guns.defaultGun = guns.tutorialGun = "Machinegun";
		guns.gunPrice = 100; guns.randomGunPrice = 60; guns.sellReturn = 40;

		var root = Make("UI Root", null, typeof(UIRoot));
		Slots(root.transform);
		LoadingScreen();
		mainPanel = MainPanel(root.transform);
		// The panels that take the main panel's place on screen sit beside it, closed.
		var panel = mainPanel.GetComponent<MatchGamePanel>();
		foreach (var beside in new[] { panel.armory, panel.shop, panel.settingsPanel, panel.libraryPanel })
		{
			beside.transform.SetParent(root.transform, false);
			beside.SetActive(false);
		}

		var login = Make("LoginPanel", root.transform, typeof(UserPanel));
		userPanel = login.GetComponent<UserPanel>();
		userPanel.panel = mainPanel;
		userPanel.userName = Input("UserName", login.transform).label;
		userPanel.userPassword = Input("Password", login.transform).label;
		userPanel.loginWithFacebook = Make("Facebook", login.transform, typeof(UIButton));
		userPanel.alert = Make("Alert", login.transform);
		userPanel.alertLabel = Make("AlertLabel", userPanel.alert.transform, typeof(UILabel)).GetComponent<UILabel>();
		userPanel.connectingScreen = Make("Connecting", login.transform);
		userPanel.connectingScreen.SetActive(false);
		signInButton = Button("SignIn", login.transform, userPanel, "OnSignIn");
		signUpButton = Button("SignUp", login.transform, userPanel, "OnSignUp");
	}

	// The main panel and the parts of it that it switches.
	static GameObject MainPanel(Transform root)
	{
		var go = Make("MainPanel", root);
		go.SetActive(false);
		var panel = go.AddComponent<MatchGamePanel>();
		panel.money = Label("Money", go.transform);
		panel.userName = Label("UserName", go.transform);
		panel.levelNumber = Label("Level", go.transform);
		panel.connectingStatus = Label("ConnectingStatus", go.transform);
		panel.unreadedMessageCount = Label("Unread", go.transform);
		panel.equipment = Make("Equipment", go.transform);
		panel.matchLayer = Make("MatchLayer", go.transform);
		panel.armory = Make("Armory", go.transform);
		panel.shop = Make("Shop", go.transform);
		panel.friends = Make("Friends", go.transform);
		panel.settingsPanel = Make("Settings", go.transform);
		panel.libraryPanel = Make("Library", go.transform);
		panel.connecting = Make("Connecting", go.transform);
		panel.CharacterCamera = Make("CharacterCamera", go.transform);
		panel.newTitleNewsIndicator = Make("NewsIndicator", go.transform);
		panel.chooseFriend = Make("ChooseFriend", go.transform).AddComponent<ChooseFriendPanel>();
		panel.chooseFriend.gameObject.SetActive(false);
		panel.chooseFriend.matchPanel = panel;
		panel.chooseFriend.grid = Make("Grid", panel.chooseFriend.transform, typeof(UIGrid)).GetComponent<UIGrid>();
		panel.chooseFriend.element = FriendRow();
		panel.chooseFriend.addFriendsTip = Make("AddFriendsTip", panel.chooseFriend.transform);
		panel.singleButton = Button("SingleButton", go.transform, panel, "OnStartSingle");
		panel.matchButton = Button("MatchButton", go.transform, panel, "OnMatchGame");
		panel.startButton = Button("StartButton", go.transform, panel, "OnStartBtn");
		panel.readyButton = Button("ReadyButton", go.transform, panel, "OnReadyBtn");
		panel.notReadyButton = Button("NotReadyButton", go.transform, panel, "OnNotReadyBtn");
		panel.abortMatchButton = Button("AbortMatchButton", go.transform, panel, "OnAbortMatch");
		panel.notMyButtons.Add(panel.abortMatchButton.GetComponent<UIButton>());
		return go;
	}

	// A friend row (prefab): the name, a button, a collider for the UI camera, the status icons.
	static GameObject FriendRow()
	{
		var row = Host.Prefab(Make("FriendRow", null, typeof(UILabel), typeof(UIButton), typeof(BoxCollider), typeof(FriendUnit)));
		var unit = row.GetComponent<FriendUnit>();
		unit.onlineColor = Color.green;
		unit.battleColor = Color.yellow;
		unit.battleIcon = Make("BattleIcon", row.transform);
		unit.messageIcon = Make("MessageIcon", row.transform);
		unit.addToFriendBtn = Make("AddButton", row.transform, typeof(UIButton));
		unit.addToFriendBtn.SetActive(false);
		return row;
	}

	// The overlay that fades in, loads the match and shows the players of the 2x2 slots.
	static void LoadingScreen()
	{
		var go = Make("LoadingScreen", null);
		var loading = go.AddComponent<LoadingScreenCtrl>();
		loading.panel = Make("Panel", go.transform, typeof(UIPanel)).GetComponent<UIPanel>();
		loading.backTexture = Make("Back", loading.panel.transform, typeof(UITexture)).GetComponent<UITexture>();
		for (int i = 0; i < 4; i++)
			loading.playersVisualInfos.Add(new DisconnectionPanel.PlayerVisualInfo { nameLabel = Label("Player" + i, loading.panel.transform), eqipmentGrid = Make("Equipment" + i, loading.panel.transform, typeof(UIGrid)).GetComponent<UIGrid>() });
	}

	// The private room's 2x2 team slots with their invite buttons and ready marks.
	static void Slots(Transform root)
	{
		var slots = Make("Slots", root, typeof(PhotonView)).AddComponent<MatchSlotsCtrl>();
		slots.photonView.viewID = 3;
		slots.team1 = new[] { Label("Team1Slot0", slots.transform), Label("Team1Slot1", slots.transform) };
		slots.team2 = new[] { Label("Team2Slot0", slots.transform), Label("Team2Slot1", slots.transform) };
		slots.inviteButtons = new InviteButton[4];
		slots.readyIndicators = new GameObject[4];
		for (int i = 0; i < 4; i++)
		{
			var invite = Make("Invite" + i, slots.transform, typeof(UIButton), typeof(UISprite)).AddComponent<InviteButton>();
			invite.index = i;
			invite.button = invite.GetComponent<UIButton>();
			invite.sprite = invite.GetComponent<UISprite>();
			invite.back = Make("Back", invite.transform, typeof(UISprite)).GetComponent<UISprite>();
			slots.inviteButtons[i] = invite;
			slots.readyIndicators[i] = Make("Ready" + i, slots.transform, typeof(UISprite));
		}
	}

	// A gun class as the scene's GunController lists it (the same stat ranges as the title's craft rules), with its prefab.
	public static GunController.GunSettings Gun(string name, GunController.Type type, float damageMin, float damageMax, int clipMin, int clipMax)
	{
		var prefab = GunPrefab(name, type == GunController.Type.sword ? typeof(FireCtrlMelee) : typeof(FireCtrl));
		return new GunController.GunSettings
		{
			name = name, unlocked = true, availablePerks = new GunController.StringProbability[0], customPrototypes = new GunController.Prototype[0],
			defaultPrototype = new GunController.Prototype { type = type, prefab = prefab, customPerks = new string[0], damageMin = damageMin, damageMax = damageMax, clipSizeMin = clipMin, clipSizeMax = clipMax, reloadTimeMin = 1, reloadTimeMax = 2 },
		};
	}

	// A gun's prefab: its fire control, whose shots leave from spawnPoint.
	public static GameObject GunPrefab(string name, Type fire)
	{
		var gun = Host.Prefab(Make(name, null, fire));
		gun.GetComponent<FireCtrlBase>().spawnPoint = Make("SpawnPoint", gun.transform).transform;
		return gun;
	}

	public static GameObject Make(string name, Transform parent, params Type[] components)
	{
		var go = new GameObject(name, components);
		if (parent != null) go.transform.SetParent(parent, false);
		return go;
	}

	public static UILabel Label(string name, Transform parent)
	{
		return Make(name, parent, typeof(UILabel)).GetComponent<UILabel>();
	}

	// An input field: typing sets its value, which its label shows.
	public static UIInput Input(string name, Transform parent)
	{
		var input = Make(name, parent, typeof(UILabel), typeof(UIInput)).GetComponent<UIInput>();
		input.label = input.GetComponent<UILabel>();
		return input;
	}

	public static GameObject Button(string name, Transform parent, MonoBehaviour target, string method)
	{
		var go = Make(name, parent, typeof(UIButton));
		go.GetComponent<UIButton>().onClick.Add(new EventDelegate(target, method));
		return go;
	}
}
