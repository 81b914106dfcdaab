using System.Collections.Generic;
using UnityEngine;

// The match scene (scene 2) as the AI, fog-of-war and HUD tests need it, offline mode: GameManager with the player
// and remote player prefabs (the AI prefab on them), main camera, controllers (towers, waves, groups, health sync,
// bonuses, victory points, sounds), the fight HUD, a gun catalogue, an ability, a tower, the AI's waypoint net and
// tower nodes. The game's static lists are cleared first (a torn-down engine never runs OnDestroy).
public class AIScene
{
	public GameManager manager;
	public GameObject hud, mainCamera, gunPrefab;
	public NGUIHealthBarsController bars;
	public NGUIMiniMapController minimap;
	public GameObject abilityPrefab;
	public TowersController towers;
	public PlayerAINet[] net;
	public BonusNetSync bonusSync;
	public NGUIIngameWarningsCtrl warnings;

	// Game classes declared without "public" (HealthPlayer, PlayerBehaviourController ...).
	public static System.Type Internal(string name) { return typeof(Player).Assembly.GetType(name); }

	// Unity's serializer never leaves a serialized array, list or [Serializable] class field null: a
	// component added in the editor holds empty ones. Done for every component of the tree.
	public static GameObject Inspector(GameObject root)
	{
		foreach (var c in root.GetComponentsInChildren<Component>(true)) Fill(c, 0);
		return root;
	}

	static void Fill(object o, int depth)
	{
		if (o == null || depth > 3) return;
		var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
		for (var t = o.GetType(); t != null && t.Assembly == typeof(Player).Assembly; t = t.BaseType)
			foreach (var f in t.GetFields(flags | System.Reflection.BindingFlags.DeclaredOnly))
			{
				if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true))) continue;
				if (f.IsDefined(typeof(System.NonSerializedAttribute), true)) continue;
				var ft = f.FieldType; var v = f.GetValue(o);
				if (v == null && ft.IsArray) f.SetValue(o, System.Array.CreateInstance(ft.GetElementType(), 0));
				else if (v == null && ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, System.Activator.CreateInstance(ft));
				else if (ft.IsClass && !typeof(Object).IsAssignableFrom(ft) && ft.IsSerializable && ft != typeof(string) && !ft.IsArray && ft.GetConstructor(System.Type.EmptyTypes) != null)
				{
					if (v == null) { v = System.Activator.CreateInstance(ft); f.SetValue(o, v); }
					Fill(v, depth + 1);
				}
			}
	}

	public static void ClearStatics()
	{
		Player.allPlayers.Clear(); Player.remotePlayers.Clear(); Player.localPlayer = null;
		FogOfWarCircleVision.Circles.Clear(); FogOfWarPlaneVision.planes.Clear();
		PlayerAINet.defaultNet.Clear(); PlayerAINet.nets.Clear();
		Bonus.allBonuses.Clear(); MinimapObjectShower.allMapObjects.Clear();
		CapturePoint.allPoints.Clear();
		PhotonNet.players.Clear();
		// Lists the game fills in Awake and empties in OnDestroy, which a torn-down engine never calls.
		var flags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic;
		((System.Collections.IList)typeof(MonsterKiller).GetField("allCounters", flags).GetValue(null)).Clear();
		typeof(MonsterKiller).GetField("currentSender", flags).SetValue(null, null);
	}

	// A player as the prefab holds it; local = the scene's player prefab, else the remote one.
	static GameObject markerPrefab, abilityTemplate;
	public static GameObject PlayerPrefab(bool remote, GameObject remotePrefab, GameObject aiPrefab)
	{
		var go = new GameObject(remote ? "RemotePlayer" : "Player");
		go.AddComponent<PhotonView>();
		go.AddComponent<CapsuleCollider>().center = new Vector3(0, 1, 0);
		go.AddComponent<Rigidbody>();
		go.AddComponent<NavMeshObstacle>();
		var rot = new GameObject("rotation"); rot.transform.parent = go.transform;
		var model = new GameObject("model"); model.transform.parent = rot.transform; model.AddComponent<MeshRenderer>();
		var gunPos = new GameObject("gunPos"); gunPos.transform.parent = rot.transform; gunPos.transform.localPosition = new Vector3(0, 1, 0.3f);
		var move = go.AddComponent<PlayerMovementController>(); move.rotationBone = go.transform;
		go.AddComponent<PlayerInputController>();
		var guns = go.AddComponent<PlayerGunController>(); guns.gunPosition = gunPos.transform; guns.gunFirePos = gunPos.transform;
		go.AddComponent<UnitBase>();
		go.AddComponent(Internal("HealthPlayer"));
		go.AddComponent(Internal("PlayerBehaviourController"));
		go.AddComponent<AffectorsReceiver>();
		go.AddComponent<AbilityController>().abilities = new[] { new AbilityTemplate { abilityPrefab = abilityTemplate } };
		go.AddComponent<PlayerAnimationBase>();
		go.AddComponent<TalentsManager>();
		var player = go.AddComponent<Player>();
		player.remotePlayer = remote;
		player.remotePlayerPrefab = remotePrefab;
		player.playerAIPrefab = aiPrefab;
		player.respawnTime = 5;
		player.addRespByTime_time = new Vector2(0, 600);
		player.addRespByLastDeath_time = new Vector2(0, 60);
		go.AddComponent<FogOfWarFader>();
		go.AddComponent<FogOfWarUnit>().radius = 1;
		Widget<FogOfWarCircleVision>("vision", go).GetComponent<FogOfWarCircleVision>().visibleRadius = 10;
		var shower = go.AddComponent<MinimapObjectShower>();
		shower.type = MinimapObjectShower.minimapObjetType.player;
		shower.spriteTemplate = markerPrefab;
		return go;
	}

	static GameObject Widget<T>(string name, GameObject parent) where T : Component
	{
		var go = new GameObject(name); if (parent != null) go.transform.parent = parent.transform; go.AddComponent<T>(); return go;
	}

	// The fight HUD: NGUIMainHUD with its sticks, coin label and fade, the health bars layer and the minimap.
	static void BuildHud(AIScene s)
	{
		s.hud = new GameObject("HUD"); s.hud.AddComponent<UIRoot>();
		var cam = Widget<Camera>("Camera", s.hud); cam.AddComponent<UICamera>();
		var runtime = new GameObject("RuntimeUI"); runtime.transform.parent = s.hud.transform;
		var main = s.hud.AddComponent<NGUIMainHUD>();
		main.allowStartWithoutAvatar = true;
		main.runtimeUI = runtime;
		main.movementJoystick = Widget<NGUIJoystick>("MoveStick", runtime).GetComponent<NGUIJoystick>();
		main.firingJoystick = Widget<NGUIJoystick>("FireStick", runtime).GetComponent<NGUIJoystick>();
		Widget<UILabel>("Label_Coins", runtime);
		Widget<UILabel>("RespawnTimer", runtime).AddComponent<RespawnTimeVisualCtrl>();
		Widget<UILabel>("MatchTimer", runtime).AddComponent<TimerVisualController>();
		Widget<NGUIWeaponController>("Weapon", runtime).GetComponent<NGUIWeaponController>().gunLabel = Widget<UILabel>("Ammo", runtime).GetComponent<UILabel>();
		var warning = new GameObject("Warning"); warning.AddComponent<UIWidget>().height = 30; Widget<UILabel>("text", warning);
		s.warnings = Widget<NGUIIngameWarningsCtrl>("Warnings", runtime).GetComponent<NGUIIngameWarningsCtrl>();
		s.warnings.warningsPos = s.warnings.transform; s.warnings.defaultMessagePrefab = Host.Prefab(warning);
		main.fade = new GameObject("Fade"); main.fade.transform.parent = s.hud.transform;

		var text = new GameObject("EventText"); text.AddComponent<UILabel>();
		var texts = Widget<NGUIEventTextController>("EventTexts", runtime).GetComponent<NGUIEventTextController>();
		texts.root = s.hud.GetComponent<UIRoot>(); texts.textTemplate = Host.Prefab(text);

		var bar = new GameObject("HealthBar"); var box = bar.AddComponent<NGUIHealthBox>();
		box.healthSprite = Widget<UISprite>("fill", bar).GetComponent<UISprite>();
		var pbar = new GameObject("PlayerHealthBar"); var pbox = pbar.AddComponent<NGUIHealthBoxPlayer>();
		pbox.healthSprite = Widget<UISprite>("fill", pbar).GetComponent<UISprite>();
		pbox.rageBar = Widget<UISprite>("rage", pbar); pbox.rageSprite = pbox.rageBar.GetComponent<UISprite>();
		s.bars = Widget<NGUIHealthBarsController>("HealthBars", runtime).GetComponent<NGUIHealthBarsController>();
		s.bars.healthBarPrefab = Host.Prefab(bar);
		s.bars.playerHealthBarPrefab = Host.Prefab(pbar);

		var map = Widget<NGUIMiniMapController>("MiniMap", runtime);
		s.minimap = map.GetComponent<NGUIMiniMapController>();
		s.minimap.container = Widget<UIWidget>("Container", map).GetComponent<UIWidget>();
		s.minimap.container.width = 200; s.minimap.container.height = 200;
		s.minimap.basicMapSprite = Widget<UISprite>("Map", map).GetComponent<UISprite>();
		s.minimap.leftButtomWorldPoint = new Vector2(-50, -50); s.minimap.RightTopWorldPoint = new Vector2(50, 50);
		Inspector(s.hud);
	}

	// The match begins as PhotonNet begins it once everyone has loaded: GameManager fills the empty slots
	// (all but the local player's, team 0 seq 0) with AI players.
	public void StartMatch()
	{
		PhotonNet.players.Add(new PhotonNet.PlayerInfo { team = 0, seq_id = 0, playerID = 0 });
		Host.RunFrames(2);
		PhotonNet.SendMsg("WhenAllLoaded");
		PhotonNet.SendMsg("WhenAllInited");
		Host.RunFrames(2);
	}

	// A player joining over the network, as PhotonNet's CreatePlayer RPC makes it.
	public static Player Remote(Vector3 pos, int team, int id)
	{
		var p = Player.CreateRemotePlayer(pos, Quaternion.identity, team, PhotonNetwork.AllocateViewID(), id, "p" + id).GetComponent<Player>();
		// Its owner's client then sends its gun (RPCAddGun) and the choice (RPCRemoteSelectGun).
		p.gunController.AddGun(GunController.CreateDefault());
		p.gunController.ChooseGun(0);
		return p;
	}

	public static Player[] AIPlayers()
	{
		var list = new List<Player>();
		foreach (var go in Player.allPlayers) if (go.GetComponentInChildren<PlayerAI>() != null) list.Add(go.GetComponent<Player>());
		return list.ToArray();
	}

	public static AIScene Build()
	{
		ClearStatics();
		PhotonNetwork.offlineMode = true;
		var s = new AIScene();
		var marker = new GameObject("Marker"); marker.AddComponent<UISprite>(); markerPrefab = Host.Prefab(marker);
		Host.Build(() =>
		{
			// First in the scene: its Awake spawns the local player, which the HUD and the rest look up.
			s.manager = new GameObject("GameManager").AddComponent<GameManager>();
			s.mainCamera = new GameObject("Main Camera"); s.mainCamera.tag = "MainCamera";
			s.mainCamera.AddComponent<Camera>();
			s.mainCamera.AddComponent<PhotonView>();
			s.mainCamera.AddComponent<MoneyController>();

			Inspector(Widget<LevelingSystem>("LevelingSystem", null));
			var ctrls = new GameObject("Controllers");
			ctrls.AddComponent<GameState>().state = GameState.State.InGame;
			ctrls.AddComponent<PhotonView>();
			ctrls.AddComponent<WaveController>().enableSpawn = false;
			ctrls.AddComponent<GroupCtrl>();
			ctrls.AddComponent<Walls>();
			ctrls.AddComponent<HealthSync>().sendingPeriodInSeconds = 0.2f;
			ctrls.AddComponent<InGameStatisticCtrl>();
			var death = ctrls.AddComponent<DeathSoundsCtrl>(); death.maxDistance = 100;
			death.listener = s.mainCamera.AddComponent<AudioListener>();
			for (int t = 0; t < 2; t++) Widget<PhotonView>("Points" + t, ctrls).AddComponent<MonsterKiller>().team = t;
			s.towers = ctrls.AddComponent<TowersController>();
			var sounds = ctrls.AddComponent<GuiSoundsController>();
			sounds.channel = Widget<AudioSource>("Main", ctrls).AddComponent<SoundsChannel>();
			sounds.chanelSpeechComment = Widget<AudioSource>("Comment", ctrls).AddComponent<SoundsChannel>();
			sounds.chanelSpeechPlayer = Widget<AudioSource>("Speech", ctrls).AddComponent<SoundsChannel>();
			sounds.chanelSpeechOther = Widget<AudioSource>("Other", ctrls).AddComponent<SoundsChannel>();
			Inspector(ctrls);
			BuildHud(s);

			var gun = new GameObject("Rifle");
			var bullet = new GameObject("Bullet"); bullet.AddComponent<Bullet>().speed = 20; bullet.AddComponent<MeshRenderer>();
			var fire = gun.AddComponent<FireCtrl>(); fire.bulletPrefab = new[] { Host.Prefab(bullet) }; fire.shootingDistance = 12; fire.frequency = 5;
			fire.spawnPoint = Widget<Transform>("spawn", gun).transform; fire.spawnPoint.localPosition = new Vector3(0, 1, 0.5f);
			s.gunPrefab = Host.Prefab(Inspector(gun));
			var gc = new GameObject("GunController").AddComponent<GunController>();
			gc.defaultGun = "Rifle";
			gc.guns = new[] { new GunController.GunSettings {
				name = "Rifle", availablePerks = new GunController.StringProbability[0], customPrototypes = new GunController.Prototype[0],
				defaultPrototype = new GunController.Prototype { type = GunController.Type.middle, prefab = s.gunPrefab, damageMin = 10, damageMax = 20,
					clipSizeMin = 10, clipSizeMax = 30, reloadTimeMin = 1, reloadTimeMax = 2 } } };

			// An ability every player carries (the AI casts it), a tower the AI builds, bonuses it goes for.
			var ability = new GameObject("Blast"); var ab = ability.AddComponent<Ability>(); ab.abilityId = "Blast";
			s.abilityPrefab = Host.Prefab(Inspector(ability));
			ab.coolDownTime.baseValue = 5; ab.coolDownMultiplier.baseValue = 1;

			var tower = new GameObject("Tower"); tower.AddComponent<CapsuleCollider>().center = new Vector3(0, 1, 0);
			tower.AddComponent<UnitBase>(); tower.AddComponent<TowerHealth>(); tower.AddComponent(Internal("TowerBehaviourCtrl"));
			var tw = tower.AddComponent<Tower>(); tw.towerType = Tower.Type.Type_Bomb;
			Widget<MeshRenderer>("model", tower); tower.AddComponent<FogOfWarUnit>().radius = 1;
			Host.Prefab(Inspector(tower));
			var factory = Widget<TowersFactory>("TowersFactory", ctrls).GetComponent<TowersFactory>();
			factory.towerPrefabs = new[] { new TowersFactory.TowerPrefab { upgrades = new List<GameObject> { tower } } };
			ctrls.AddComponent<TowersStore>().moneyCtrl = s.mainCamera.GetComponent<MoneyController>();
			var layer = new GameObject("TowerLayer"); layer.transform.position = new Vector3(0, -0.5f, 0);
			layer.AddComponent<BoxCollider>(); layer.AddComponent<MeshRenderer>(); layer.transform.localScale = new Vector3(100, 1, 20);
			s.towers.towerLayers.Add(new TowersController.TowerLayer { layerMesh = layer, permission = TowersController.LayerPermission.everybody });
			s.towers.cellSize = new Vector2(5, 5);
			var nodes = new GameObject("AITowerNodes").AddComponent<PlayerAITowerNodes>();
			nodes.nodesT0 = new[] { Widget<Transform>("t0", nodes.gameObject).transform };
			nodes.nodesT1 = new[] { Widget<Transform>("t1", nodes.gameObject).transform };
			nodes.nodesT0[0].position = new Vector3(-20, 0, 5); nodes.nodesT1[0].position = new Vector3(20, 0, 5);

			var bonus = new GameObject("Bonus"); bonus.AddComponent<SphereCollider>().isTrigger = true;
			bonus.AddComponent<Bonus>().talent = Talent.TalentType.T_Invisible;
			s.bonusSync = Widget<PhotonView>("Bonuses", ctrls).AddComponent<BonusNetSync>();
			s.bonusSync.bonusPrefabs = new[] { Host.Prefab(bonus) };
			s.bonusSync.spawnPoints = new[] { Widget<Transform>("bonusPoint", ctrls).transform };
			s.bonusSync.spawnPoints[0].position = new Vector3(15, 0.5f, 6);
			s.bonusSync.spawnPeriod = 1;

			var ai = new GameObject("PlayerAI");
			ai.AddComponent<PlayerAI>(); ai.AddComponent<PlayerAIMoveCtrl>();
			var aiTowers = ai.AddComponent<PlayerAITowers>(); aiTowers.availableTypes = new[] { Tower.Type.Type_Bomb }; aiTowers.buildingTime = 1;
			ai.AddComponent<PlayerAIAbilities>().possibleAbilities = new[] { "Blast" };
			Host.Prefab(ai);
			abilityTemplate = s.abilityPrefab;
			var remote = Host.Prefab(Inspector(PlayerPrefab(true, null, ai)));
			var local = Host.Prefab(Inspector(PlayerPrefab(false, remote, ai)));

			// Thick, so falling bodies of the physics stand-in do not pass through it.
			var ground = new GameObject("Ground"); ground.transform.position = new Vector3(0, -10, 0);
			ground.AddComponent<BoxCollider>().size = new Vector3(200, 1, 200); ground.transform.localScale = new Vector3(1, 20, 1);

			// The AI's waypoint net (default net): a lane from one base to the other.
			s.net = new PlayerAINet[3];
			for (int i = 0; i < 3; i++)
			{
				s.net[i] = new GameObject("net" + i).AddComponent<PlayerAINet>();
				s.net[i].transform.position = new Vector3(30 - 30 * i, 0, 0);
				if (i > 0) s.net[i].links.Add(s.net[i - 1]);
			}

			var spawn = new GameObject[4];
			for (int i = 0; i < 4; i++) { spawn[i] = new GameObject("spawn" + i); spawn[i].transform.position = new Vector3(i < 2 ? -40 : 40, 0, i % 2 * 4); }
			s.manager.playerPrefab = local;
			s.manager.teamSpawn1 = new[] { spawn[0], spawn[1] };
			s.manager.teamSpawn2 = new[] { spawn[2], spawn[3] };
		});
		return s;
	}
}
