using UnityEngine;

// The match scene (scene 2) as it holds its core, for the match tests: PhotonNet (the boot scene's object, kept
// across loads), GameManager with two spawn points per team, the main camera with CameraManager, the HUD's
// joysticks, TouchCtrl, the team counters, and the player prefabs built of the game's own components.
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
		// The game's own lists that OnDestroy would have emptied when the last test's objects went.
		Player.allPlayers.Clear();
		Player.remotePlayers.Clear();
		PlayerAINet.defaultNet.Clear();
		Host.RegisterScene(1, () => { });
		Host.RegisterScene(2, Build);
		Host.Build(() =>
		{
			var net = new GameObject("PhotonNet");
			net.AddComponent<PhotonView>();
			net.AddComponent<PhotonNet>();
			net.AddComponent<EventsHistory>();

			// The menu's skill table, kept across loads; no skills are levelled here.
			var leveling = new GameObject("LevelingSystem").AddComponent<LevelingSystem>();
			leveling.levels = new Level[0];
			leveling.playerSkills = leveling.towersSkills = new LevelingParameter[0];

			// The gun catalogue keeps itself across loads: one gun whose prefab holds a FireCtrl.
			var guns = new GameObject("GunController").AddComponent<GunController>();
			guns.defaultGun = guns.tutorialGun = "Rifle";
			guns.guns = new[] { new GunController.GunSettings { name = "Rifle", unlocked = true, availablePerks = new GunController.StringProbability[0],
				customPrototypes = new GunController.Prototype[0],
				defaultPrototype = new GunController.Prototype { type = GunController.Type.middle, prefab = GunPrefab(),
					clipSizeMin = 10, clipSizeMax = 10, damageMin = 10, damageMax = 10, reloadTimeMin = 1, reloadTimeMax = 1 } } };
		});
		Host.RunFrames(2);
	}

	// The game's internal classes (HealthPlayer, PlayerBehaviourController), added by type as a prefab holds them.
	static System.Type Game(string name) { return typeof(Player).Assembly.GetType(name); }

	static GameObject GunPrefab()
	{
		var gun = Host.Prefab(new GameObject("Rifle"));
		var fire = gun.AddComponent<FireCtrl>();
		fire.muzzleFlashsPrefabs = fire.bulletPrefab = new GameObject[0];
		fire.muzzleFalshPoints = new Transform[0];
		return gun;
	}

	static GameObject PlayerPrefab(bool remote)
	{
		var go = Host.Prefab(new GameObject(remote ? "RemotePlayer" : "Player"));
		var body = go.AddComponent<CapsuleCollider>();
		body.radius = 0.5f; body.height = 2f;
		go.AddComponent<Rigidbody>();
		go.AddComponent<NavMeshObstacle>();
		go.AddComponent<PhotonView>();
		((Health)go.AddComponent(Game("HealthPlayer"))).health = new LevelingFloat(100);
		go.AddComponent<AffectorsReceiver>().visualOptions = new AffectorVisualOptions[0];
		go.AddComponent<AbilityController>().abilities = new AbilityTemplate[0];
		go.AddComponent<TalentsManager>();
		go.AddComponent<PlayerAnimationBase>();
		go.AddComponent(Game("PlayerBehaviourController"));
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
		player.autoAimingGroups = new Player.AutoAimingGroup[0];

		var bone = new GameObject("Body");
		bone.transform.SetParent(go.transform, false);
		move.rotationBone = bone.transform;
		var gunPos = new GameObject("GunPosition");
		gunPos.transform.SetParent(bone.transform, false);
		guns.gunPosition = guns.gunFirePos = gunPos.transform;
		return go;
	}

	static GameObject Point(string name, Vector3 at)
	{
		var go = new GameObject(name);
		go.transform.position = at;
		return go;
	}

	// Scene 2 as the scene holds it; GameManager's Awake instantiates the local player, before the HUD looks for it.
	static void Build()
	{
		new GameObject("GameState").AddComponent<GameState>();
		var ground = Point("Ground", new Vector3(0, -0.5f, 0)).AddComponent<BoxCollider>();
		ground.size = new Vector3(200, 1, 200);
		var groups = new GameObject("GroupCtrl").AddComponent<GroupCtrl>();
		groups.canDamageGroups = groups.canTargetGroups = new GroupCtrl.GroupContact[0];

		var cam = new GameObject("Main Camera");
		cam.tag = "MainCamera";
		cam.transform.position = new Vector3(0, 20, -10);
		cam.transform.rotation = Quaternion.Euler(60, 0, 0);
		cam.AddComponent<Camera>();
		cam.AddComponent<PhotonView>();
		cam.AddComponent<MoneyController>();
		var cameraManager = cam.AddComponent<CameraManager>();
		var deathSounds = cam.AddComponent<DeathSoundsCtrl>();
		deathSounds.listener = cam.AddComponent<AudioListener>();
		deathSounds.sounds = new DeathSoundsCtrl.DeathSound[0];
		deathSounds.maxDistance = 50f;
		var phantom = Host.Prefab(new GameObject("CameraPhantom"));
		phantom.AddComponent<Rigidbody>().useGravity = false;
		cameraManager.phontomePrefab = phantom;
		cameraManager.playerModeConstrain = new GameObject("PlayerModeConstrain");
		cameraManager.followSpeed = cameraManager.followSpeedWhenTactic = 1f;

		var local = PlayerPrefab(false);
		var remote = PlayerPrefab(true);
		local.GetComponent<Player>().remotePlayerPrefab = remote;
		local.GetComponent<Player>().playerAIPrefab = remote.GetComponent<Player>().playerAIPrefab = AIPrefab();

		var managerGo = new GameObject("GameManager");
		managerGo.AddComponent<PhotonView>();
		gameManager = managerGo.AddComponent<GameManager>();
		gameManager.playerPrefab = local;
		gameManager.teamSpawn1 = new[] { Point("Spawn0_0", team0Spawns[0]), Point("Spawn0_1", team0Spawns[1]) };
		gameManager.teamSpawn2 = new[] { Point("Spawn1_0", team1Spawns[0]), Point("Spawn1_1", team1Spawns[1]) };

		for (int team = 0; team < 2; team++)
		{
			var counter = new GameObject("MonsterKiller" + team);
			counter.AddComponent<PhotonView>();
			counter.AddComponent<MonsterKiller>().team = team;
		}
		new GameObject("WaveController").AddComponent<PhotonView>().gameObject.AddComponent<WaveController>();
		var towers = new GameObject("TowersController");
		towers.AddComponent<PhotonView>();
		var towersCtrl = towers.AddComponent<TowersController>();
		towersCtrl.visibilityLayers = new string[0];
		towersCtrl.SeedPoints = new GameObject[0];
		var sync = new GameObject("HealthSync");
		sync.AddComponent<PhotonView>();
		sync.AddComponent<HealthSync>().sendingPeriodInSeconds = 0.25f;
		var statistic = new GameObject("InGameStatistic");
		statistic.AddComponent<PhotonView>();
		var stats = statistic.AddComponent<InGameStatisticCtrl>();
		stats.monsterGroups = stats.playerGroups = new System.Collections.Generic.List<GroupCtrl.Group>();
		stats.towerGroups = stats.reinforcementGroups = new System.Collections.Generic.List<GroupCtrl.Group>();
		new GameObject("Walls").AddComponent<Walls>().wallsInfo = new System.Collections.Generic.List<Walls.WallInfo>();
		var sounds = new GameObject("GuiSounds");
		sounds.AddComponent<AudioSource>();
		sounds.AddComponent<GuiSoundsController>().channel = sounds.AddComponent<SoundsChannel>();
		// The bots' waypoint net: one node at each base.
		Point("AINode0", team0Spawns[0]).AddComponent<PlayerAINet>().team = 0;
		Point("AINode1", team1Spawns[0]).AddComponent<PlayerAINet>().team = 1;

		var hud = new GameObject("HUD");
		var main = hud.AddComponent<NGUIMainHUD>();
		main.allowStartWithoutAvatar = true;
		main.fade = new GameObject("Fade");
		main.fade.transform.SetParent(hud.transform, false);
		new GameObject("Label_Coins").AddComponent<UILabel>().transform.SetParent(hud.transform, false);
		movementJoystick = main.movementJoystick = new GameObject("MoveStick").AddComponent<NGUIJoystick>();
		firingJoystick = main.firingJoystick = new GameObject("FireStick").AddComponent<NGUIJoystick>();
		var respawnLabel = new GameObject("RespawnTime");
		respawnLabel.transform.SetParent(hud.transform, false);
		respawnLabel.AddComponent<UILabel>();
		respawnLabel.AddComponent<RespawnTimeVisualCtrl>();
		new GameObject("TouchCtrl").AddComponent<TouchCtrl>();
	}

	static GameObject AIPrefab()
	{
		var go = Host.Prefab(new GameObject("PlayerAI"));
		go.AddComponent<PlayerAI>();
		return go;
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
}
