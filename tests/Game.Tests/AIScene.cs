using System.Collections.Generic;
using UnityEngine;
using static MatchScene;

// The match scene (scene 2) as the AI, fog-of-war and HUD tests need it, offline mode: GameManager with the player
// and remote player prefabs (the AI prefab on them), main camera, controllers (towers, waves, groups, health sync,
// bonuses, victory points, sounds), the fight HUD, a gun catalogue, an ability, a tower, the AI's waypoint net and
// tower nodes.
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

	// A player as the prefab holds it; local = the scene's player prefab, else the remote one.
	static GameObject markerPrefab, abilityTemplate;
	public static GameObject PlayerPrefab(bool remote, GameObject remotePrefab, GameObject aiPrefab)
	{
		var go = new GameObject(remote ? "RemotePlayer" : "Player");
		go.AddComponent<PhotonView>();
		go.AddComponent<CapsuleCollider>().center = new Vector3(0, 1, 0);
		go.AddComponent<Rigidbody>();
		go.AddComponent<NavMeshObstacle>();
		var rot = Go("rotation", go);
		Go("model", rot).AddComponent<MeshRenderer>();
		var gunPos = Go("gunPos", rot, new Vector3(0, 1, 0.3f));
		var move = go.AddComponent<PlayerMovementController>(); move.rotationBone = go.transform;
		go.AddComponent<PlayerInputController>();
		var guns = go.AddComponent<PlayerGunController>(); guns.gunPosition = gunPos.transform; guns.gunFirePos = gunPos.transform;
		go.AddComponent<UnitBase>();
		go.AddComponent<HealthPlayer>();
		go.AddComponent<PlayerBehaviourController>();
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
		Go("vision", go).AddComponent<FogOfWarCircleVision>().visibleRadius = 10;
		var shower = go.AddComponent<MinimapObjectShower>();
		shower.type = MinimapObjectShower.minimapObjetType.player;
		shower.spriteTemplate = markerPrefab;
		return go;
	}

	// The fight HUD: NGUIMainHUD with its sticks, coin label and fade, the health bars layer and the minimap.
	static void BuildHud(AIScene s)
	{
		s.hud = new GameObject("HUD"); s.hud.AddComponent<UIRoot>();
		var cam = Go("Camera", s.hud); cam.AddComponent<Camera>(); cam.AddComponent<UICamera>();
		var runtime = Go("RuntimeUI", s.hud);
		MainHud(s.hud, runtime).runtimeUI = runtime;
		Go("RespawnTimer", runtime).AddComponent<UILabel>().gameObject.AddComponent<RespawnTimeVisualCtrl>();
		Go("MatchTimer", runtime).AddComponent<UILabel>().gameObject.AddComponent<TimerVisualController>();
		Go("Weapon", runtime).AddComponent<NGUIWeaponController>().gunLabel = Go("Ammo", runtime).AddComponent<UILabel>();
		var warning = Go("Warning"); warning.AddComponent<UIWidget>().height = 30; Go("text", warning).AddComponent<UILabel>();
		s.warnings = Go("Warnings", runtime).AddComponent<NGUIIngameWarningsCtrl>();
		s.warnings.warningsPos = s.warnings.transform; s.warnings.defaultMessagePrefab = Host.Prefab(warning);

		var text = Go("EventText"); text.AddComponent<UILabel>();
		var texts = Go("EventTexts", runtime).AddComponent<NGUIEventTextController>();
		texts.root = s.hud.GetComponent<UIRoot>(); texts.textTemplate = Host.Prefab(text);

		var bar = Go("HealthBar");
		bar.AddComponent<NGUIHealthBox>().healthSprite = Go("fill", bar).AddComponent<UISprite>();
		var pbar = Go("PlayerHealthBar"); var pbox = pbar.AddComponent<NGUIHealthBoxPlayer>();
		pbox.healthSprite = Go("fill", pbar).AddComponent<UISprite>();
		pbox.rageSprite = Go("rage", pbar).AddComponent<UISprite>(); pbox.rageBar = pbox.rageSprite.gameObject;
		s.bars = Go("HealthBars", runtime).AddComponent<NGUIHealthBarsController>();
		s.bars.healthBarPrefab = Host.Prefab(bar);
		s.bars.playerHealthBarPrefab = Host.Prefab(pbar);

		s.minimap = Go("MiniMap", runtime).AddComponent<NGUIMiniMapController>();
		s.minimap.container = Go("Container", s.minimap.gameObject).AddComponent<UIWidget>();
		s.minimap.container.width = 200; s.minimap.container.height = 200;
		s.minimap.basicMapSprite = Go("Map", s.minimap.gameObject).AddComponent<UISprite>();
		// The map is turned: its bottom edge is at world x = 50, its left edge at world z = -50.
		s.minimap.leftButtomWorldPoint = new Vector2(50, -50); s.minimap.RightTopWorldPoint = new Vector2(-50, 50);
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
		PhotonNetwork.offlineMode = true;
		var s = new AIScene();
		var marker = new GameObject("Marker"); marker.AddComponent<UISprite>(); markerPrefab = Host.Prefab(marker);
		Host.Build(() =>
		{
			// First in the scene: its Awake spawns the local player, which the HUD and the rest look up.
			s.manager = new GameObject("GameManager").AddComponent<GameManager>();
			s.mainCamera = MainCamera();
			Go("LevelingSystem").AddComponent<LevelingSystem>();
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
			for (int t = 0; t < 2; t++) Viewed<MonsterKiller>("Points" + t, 0, ctrls).team = t;
			s.towers = ctrls.AddComponent<TowersController>();
			GuiSounds();
			BuildHud(s);

			var bullet = Go("Bullet"); bullet.AddComponent<Bullet>().speed = 20; bullet.AddComponent<MeshRenderer>();
			s.gunPrefab = GunPrefab(5);
			var fire = s.gunPrefab.GetComponent<FireCtrl>(); fire.bulletPrefab = new[] { Host.Prefab(bullet) }; fire.shootingDistance = 12;
			Guns(Gun("Rifle", new GunController.Prototype { type = GunController.Type.middle, prefab = s.gunPrefab,
				damageMin = 10, damageMax = 20, clipSizeMin = 10, clipSizeMax = 30, reloadTimeMin = 1, reloadTimeMax = 2 }, false));

			// An ability every player carries (the AI casts it), a tower the AI builds, bonuses it goes for.
			var ability = new GameObject("Blast"); var ab = ability.AddComponent<Ability>(); ab.abilityId = "Blast";
			s.abilityPrefab = Host.Prefab(ability);
			ab.coolDownTime.baseValue = 5; ab.coolDownMultiplier.baseValue = 1;

			var tower = new GameObject("Tower"); tower.AddComponent<CapsuleCollider>().center = new Vector3(0, 1, 0);
			tower.AddComponent<UnitBase>(); tower.AddComponent<TowerHealth>(); tower.AddComponent<TowerBehaviourCtrl>();
			var tw = tower.AddComponent<Tower>(); tw.towerType = Tower.Type.Type_Bomb;
			Go("model", tower).AddComponent<MeshRenderer>(); tower.AddComponent<FogOfWarUnit>().radius = 1;
			Host.Prefab(tower);
			var factory = Go("TowersFactory", ctrls).AddComponent<TowersFactory>();
			factory.towerPrefabs = new[] { new TowersFactory.TowerPrefab { upgrades = new List<GameObject> { tower } } };
			ctrls.AddComponent<TowersStore>().moneyCtrl = s.mainCamera.GetComponent<MoneyController>();
			var layer = new GameObject("TowerLayer"); layer.transform.position = new Vector3(0, -0.5f, 0);
			layer.AddComponent<BoxCollider>(); layer.AddComponent<MeshRenderer>(); layer.transform.localScale = new Vector3(100, 1, 20);
			s.towers.towerLayers.Add(new TowersController.TowerLayer { layerMesh = layer, permission = TowersController.LayerPermission.everybody });
			s.towers.cellSize = new Vector2(5, 5);
			var nodes = new GameObject("AITowerNodes").AddComponent<PlayerAITowerNodes>();
			nodes.nodesT0 = new[] { Go("t0", nodes.gameObject, new Vector3(-20, 0, 5)).transform };
			nodes.nodesT1 = new[] { Go("t1", nodes.gameObject, new Vector3(20, 0, 5)).transform };

			var bonus = new GameObject("Bonus"); bonus.AddComponent<SphereCollider>().isTrigger = true;
			bonus.AddComponent<Bonus>().talent = Talent.TalentType.T_Invisible;
			s.bonusSync = Viewed<BonusNetSync>("Bonuses", 0, ctrls);
			s.bonusSync.bonusPrefabs = new[] { Host.Prefab(bonus) };
			s.bonusSync.spawnPoints = new[] { Go("bonusPoint", ctrls, new Vector3(15, 0.5f, 6)).transform };
			s.bonusSync.spawnPeriod = 1;

			var ai = new GameObject("PlayerAI");
			ai.AddComponent<PlayerAI>(); ai.AddComponent<PlayerAIMoveCtrl>();
			var aiTowers = ai.AddComponent<PlayerAITowers>(); aiTowers.availableTypes = new[] { Tower.Type.Type_Bomb }; aiTowers.buildingTime = 1;
			ai.AddComponent<PlayerAIAbilities>().possibleAbilities = new[] { "Blast" };
			Host.Prefab(ai);
			abilityTemplate = s.abilityPrefab;
			var remote = Host.Prefab(PlayerPrefab(true, null, ai));
			var local = Host.Prefab(PlayerPrefab(false, remote, ai));

			Ground();

			// The AI's waypoint net (default net): a lane from one base to the other.
			s.net = new PlayerAINet[3];
			for (int i = 0; i < 3; i++)
			{
				s.net[i] = Go("net" + i, null, new Vector3(30 - 30 * i, 0, 0)).AddComponent<PlayerAINet>();
				if (i > 0) s.net[i].links.Add(s.net[i - 1]);
			}

			var spawn = new GameObject[4];
			for (int i = 0; i < 4; i++) spawn[i] = Go("spawn" + i, null, new Vector3(i < 2 ? -40 : 40, 0, i % 2 * 4));
			s.manager.playerPrefab = local;
			s.manager.teamSpawn1 = new[] { spawn[0], spawn[1] };
			s.manager.teamSpawn2 = new[] { spawn[2], spawn[3] };
		});
		return s;
	}
}
