using UnityEngine;

// The match scene (scene 2) as it holds its core, for the match tests: PhotonNet (the boot scene's object, kept
// across loads), GameManager with two spawn points per team, the main camera with CameraManager, the HUD's
// joysticks, TouchCtrl, the team counters, and the player prefabs built of the game's own components.
// Below, the parts that the other match scene builders (CombatScene, AIScene, EconomyScene, TowerScene, WaveScene) share.
public static class MatchScene
{
	// Spawn points one unit above the ground, where a player's capsule (height 2) stands.
	public static readonly Vector3[] team0Spawns = { new Vector3(-20, 1, -5), new Vector3(-20, 1, 5) };
	public static readonly Vector3[] team1Spawns = { new Vector3(20, 1, -5), new Vector3(20, 1, 5) };

	// Set on each build of scene 2, for the tests to drive.
	public static GameManager gameManager;
	public static NGUIJoystick movementJoystick, firingJoystick;

	// Builds PhotonNet as the boot scene holds it (it loads scene 1, the menu, left empty here) and registers scene 2.
	public static void Boot()
	{
		Host.RegisterScene(1, () => { });
		Host.RegisterScene(2, Build);
		Host.Build(() =>
		{
			Net();

			// The menu's skill table, kept across loads; no skills are levelled here.
			new GameObject("LevelingSystem").AddComponent<LevelingSystem>();

			RifleGuns().tutorialGun = "Rifle";
		});
		Host.RunFrames(2);
	}

	static GameObject PlayerPrefab(bool remote)
	{
		var go = Host.Prefab(new GameObject(remote ? "RemotePlayer" : "Player"));
		var body = go.AddComponent<CapsuleCollider>();
		body.radius = 0.5f; body.height = 2f;
		go.AddComponent<Rigidbody>();
		go.AddComponent<NavMeshObstacle>();
		go.AddComponent<PhotonView>();
		go.AddComponent<HealthPlayer>().health = new LevelingFloat(100);
		go.AddComponent<AffectorsReceiver>();
		go.AddComponent<AbilityController>();
		go.AddComponent<TalentsManager>();
		go.AddComponent<PlayerAnimationBase>();
		go.AddComponent<PlayerBehaviourController>();
		go.AddComponent<PlayerInputController>();
		var move = go.AddComponent<PlayerMovementController>();
		var guns = go.AddComponent<PlayerGunController>();
		var player = go.AddComponent<Player>();
		player.remotePlayer = remote;
		player.respawnTime = 5f;
		// Respawn grows by up to 10 s over the first 100 s of the match; the other additions are off.
		player.addRespByTime = new Vector2(0, 10);
		player.addRespByTime_time = new Vector2(0, 100);
		player.addRespByLastDeath_time = new Vector2(0, 60);

		var bone = Go("Body", go);
		move.rotationBone = bone.transform;
		guns.gunPosition = guns.gunFirePos = Go("GunPosition", bone).transform;
		return go;
	}

	// Scene 2 as the scene holds it; GameManager's Awake instantiates the local player, before the HUD looks for it.
	static void Build()
	{
		new GameObject("GameState").AddComponent<GameState>();
		Ground();
		new GameObject("GroupCtrl").AddComponent<GroupCtrl>();

		var cam = MainCamera();
		var cameraManager = CameraRig(cam);
		var deathSounds = cam.AddComponent<DeathSoundsCtrl>();
		deathSounds.listener = cam.AddComponent<AudioListener>();
		deathSounds.maxDistance = 50f;
		cameraManager.followSpeed = cameraManager.followSpeedWhenTactic = 1f;

		var local = PlayerPrefab(false).GetComponent<Player>();
		var remote = PlayerPrefab(true).GetComponent<Player>();
		local.remotePlayerPrefab = remote.gameObject;
		local.playerAIPrefab = remote.playerAIPrefab = Host.Prefab(Go("PlayerAI"));
		local.playerAIPrefab.AddComponent<PlayerAI>();

		gameManager = Viewed<GameManager>("GameManager");
		gameManager.playerPrefab = local.gameObject;
		gameManager.teamSpawn1 = new[] { Go("Spawn0_0", null, team0Spawns[0]), Go("Spawn0_1", null, team0Spawns[1]) };
		gameManager.teamSpawn2 = new[] { Go("Spawn1_0", null, team1Spawns[0]), Go("Spawn1_1", null, team1Spawns[1]) };

		for (int team = 0; team < 2; team++) Viewed<MonsterKiller>("MonsterKiller" + team).team = team;
		Viewed<WaveController>("WaveController");
		Viewed<TowersController>("TowersController");
		Viewed<HealthSync>("HealthSync").sendingPeriodInSeconds = 0.25f;
		Viewed<InGameStatisticCtrl>("InGameStatistic");
		new GameObject("Walls").AddComponent<Walls>();
		GuiSounds();
		// The bots' waypoint net: one node at each base.
		Go("AINode0", null, team0Spawns[0]).AddComponent<PlayerAINet>().team = 0;
		Go("AINode1", null, team1Spawns[0]).AddComponent<PlayerAINet>().team = 1;

		var hud = new GameObject("HUD");
		var main = MainHud(hud, hud);
		movementJoystick = main.movementJoystick;
		firingJoystick = main.firingJoystick;
		var respawnLabel = Go("RespawnTime", hud);
		respawnLabel.AddComponent<UILabel>();
		respawnLabel.AddComponent<RespawnTimeVisualCtrl>();
		new GameObject("TouchCtrl").AddComponent<TouchCtrl>();
	}

	// The match from the room to the frame where every player has loaded and inited (PhotonNet.LoadLevel(2)).
	public static void Start(int team, int seqId, bool ai)
	{
		Boot();
		JoinRoom(team, seqId, ai);
		PhotonNet.LoadLevel(2);
		Host.RunUntil(() => Equals(PhotonNetwork.player.customProperties["inited"], true));
		Host.RunFrames(2);
	}

	// Joins a room on the in-process server as the menu leaves it before PhotonNet.LoadLevel(2): the player's
	// team, seq_id and PlayFab id, the room's AI switch, PhotonNet's team and the game state.
	public static void JoinRoom(int team, int seqId, bool ai)
	{
		PlayFabCtrl.RegisterPlayFabUser("m1player", "password1", (ok, error) => { });
		Host.RunUntil(() => PlayFabCtrl.isLogged);
		PhotonNetwork.ConnectToBestCloudServer(PhotonNet.PhotonGameVersion);
		Host.RunUntil(() => PhotonNetwork.insideLobby);
		PhotonNet.CreateRoom("match", 4, false);
		Host.RunUntil(() => PhotonNetwork.inRoom);
		var props = new ExitGames.Client.Photon.Hashtable();
		props["team"] = team;
		props["seq_id"] = seqId;
		props["playFabId"] = PlayFabCtrl.PlayFabId;
		PhotonNetwork.player.SetCustomProperties(props);
		var room = new ExitGames.Client.Photon.Hashtable();
		room[GameManager.AI_ROOM_PROPERTY] = ai;
		PhotonNetwork.room.SetCustomProperties(room);
		PhotonNet.This.teamID = team;
		GameState.OnStartGame();
		Host.RunFrames(1);
	}

	// ---- Parts that every match scene builder uses ----

	public static GameObject Go(string name, GameObject parent = null, Vector3 at = default(Vector3))
	{
		var go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent.transform, false);
		go.transform.localPosition = at;
		return go;
	}

	// A scene object that RPCs reach: its PhotonView (scene view id; 0: none) and the script.
	public static T Viewed<T>(string name, int viewID = 0, GameObject parent = null) where T : Component
	{
		var go = Go(name, parent);
		go.AddComponent<PhotonView>().viewID = viewID;
		return go.AddComponent<T>();
	}

	// PhotonNet as the boot scene holds it (kept across loads).
	public static PhotonNet Net()
	{
		var net = Go("PhotonNet");
		net.AddComponent<PhotonView>().viewID = 1;
		var photonNet = net.AddComponent<PhotonNet>();
		net.AddComponent<EventsHistory>();
		return photonNet;
	}

	// The main camera looking down on the field, with the match's money.
	public static GameObject MainCamera(int viewID = 2)
	{
		var cam = Go("Main Camera");
		cam.tag = "MainCamera";
		cam.transform.position = new Vector3(0, 20, -10);
		cam.transform.rotation = Quaternion.Euler(60, 0, 0);
		cam.AddComponent<Camera>();
		cam.AddComponent<PhotonView>().viewID = viewID;
		cam.AddComponent<MoneyController>();
		return cam;
	}

	// The ground: a box of 400 x 400 whose top is at the given height.
	public static GameObject Ground(float top = 0)
	{
		var ground = Go("Ground");
		ground.transform.position = new Vector3(0, top - 0.5f, 0);
		ground.AddComponent<BoxCollider>().size = new Vector3(400, 1, 400);
		return ground;
	}

	// The main camera's CameraManager: its phantom prefab (a body that follows the player) and the player mode's bounds.
	public static CameraManager CameraRig(GameObject cam)
	{
		var cm = cam.AddComponent<CameraManager>();
		cm.phontomePrefab = Host.Prefab(Go("CameraPhantom"));
		cm.phontomePrefab.AddComponent<Rigidbody>().useGravity = false;
		cm.playerModeConstrain = Go("PlayerModeConstrain");
		return cm;
	}

	// The GUI sounds: one channel serves the interface and the speech.
	public static GuiSoundsController GuiSounds()
	{
		var go = Go("GuiSounds");
		go.AddComponent<AudioSource>();
		var gui = go.AddComponent<GuiSoundsController>();
		gui.channel = gui.chanelSpeechComment = gui.chanelSpeechPlayer = gui.chanelSpeechOther = go.AddComponent<SoundsChannel>();
		return gui;
	}

	// The fight HUD's NGUIMainHUD: the move and fire sticks and the coin label on ui, the fade on the HUD.
	public static NGUIMainHUD MainHud(GameObject hud, GameObject ui)
	{
		var main = hud.AddComponent<NGUIMainHUD>();
		main.allowStartWithoutAvatar = true;
		main.fade = Go("Fade", hud);
		Go("Label_Coins", ui).AddComponent<UILabel>();
		main.movementJoystick = Go("MoveStick", ui).AddComponent<NGUIJoystick>();
		main.firingJoystick = Go("FireStick", ui).AddComponent<NGUIJoystick>();
		return main;
	}

	// The gun's prefab (the start's, MenuScenes.GunPrefab): a FireCtrl firing straight up to 30 m.
	public static GameObject GunPrefab(float frequency = 10f)
	{
		var gun = MenuScenes.GunPrefab("Rifle", typeof(FireCtrl));
		var fire = gun.GetComponent<FireCtrl>();
		fire.frequency = frequency;
		fire.shootingDistance = 30f;
		fire.horizontalSpreading = 0f;
		fire.verticalSpreading = 0f;
		fire.bulletMaxOffset = 0f;
		fire.bodyTypeMultipliers = new[] { new FireCtrlBase.DamageMultiplierForBodyType { bodyType = GroupCtrl.BodyType.Mechanical, multiplier = 1.5f } };
		return gun;
	}

	// The gun catalogue kept across loads: one rifle of GunPrefab.
	public static GunController RifleGuns()
	{
		return Guns(Gun("Rifle", new GunController.Prototype { type = GunController.Type.middle, prefab = GunPrefab(),
			clipSizeMin = 10, clipSizeMax = 10, damageMin = 10, damageMax = 10, reloadTimeMin = 1, reloadTimeMax = 1 }));
	}

	// GunController with its catalogue of guns; the first is the default one.
	public static GunController Guns(params GunController.GunSettings[] guns)
	{
		var gc = Go("GunController").AddComponent<GunController>();
		gc.guns = guns;
		gc.defaultGun = guns[0].name;
		return gc;
	}

	// A gun of GunController's catalogue as the inspector holds it: its default prototype, no perks.
	public static GunController.GunSettings Gun(string name, GunController.Prototype prototype, bool unlocked = true)
	{
		prototype.customPerks = new string[0];
		return new GunController.GunSettings { name = name, unlocked = unlocked, defaultPrototype = prototype,
			availablePerks = new GunController.StringProbability[0], customPrototypes = new GunController.Prototype[0] };
	}
}
