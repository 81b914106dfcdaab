/*
 * Start registers builders for scenes 0, 1 and 2 with Host, loads scene 0, waits for the menu
 * scene and signs a new user up, throwing when sign-up fails. LoadMatch then sets the player's
 * room properties, makes a room and loads scene 2, whose builder Make sets the public fields and
 * calls MakeHud for the HUD. Those fields stay unset until scene 2 is built, so Start must come
 * before LoadMatch, and both before a test reads them. The static helpers build the NGUI prefabs
 * for the finish board, the level line and the missed-monster marks.
 */
using System.Collections.Generic;
using UnityEngine;
using static MatchScene;

// Builds the parts of the match scene (scene 2) that the economy and victory tests run on, as the scene holds
// them: the main camera with MoneyController, the local player, both teams' MonsterKillers, the finish
// controllers and the HUD with its finish board. Offline mode (one player, master) unless a test joins a room.
public class EconomyScene
{
	/// <summary>
	/// Set by Make and MakeHud when scene 2 loads; player and playerGo are set by LoadMatch once
	/// the local player is active.
	/// </summary>
	public GameObject cameraGo, playerGo, hudGo, finishBoard, exitButton, runtimeUI, winVision;
	public MoneyController money;
	public Player player;
	/// <summary>
	/// Indexed by team: killers[0] is team 0's, killers[1] team 1's.
	/// </summary>
	public MonsterKiller[] killers = new MonsterKiller[2];
	public NGUIWinnerPanel winnerPanel;
	public FinishBoardUI board;
	public UnlockLineCtrl line;
	public InGameStatisticCtrl statistic;
	public GameObject teamStatsPrefab;
	/// <summary>
	/// Gets the scene 1 PlayFab object when the menu scene is built.
	/// </summary>
	public List<GameObject> menuObjects = new List<GameObject>();

	/// <summary>
	/// Each makes a named child of parent with MatchScene.Go and adds the NGUI widget to it.
	/// </summary>
	static UILabel Label(string name, GameObject parent) { return Go(name, parent).AddComponent<UILabel>(); }
	static UISprite Sprite(string name, GameObject parent) { return Go(name, parent).AddComponent<UISprite>(); }

	// Scene 0 (PhotonNet, kept for the whole run), scene 1 (the menu's keepers: PlayFabCtrl, levels, guns) and
	// scene 2 (this match, built by Make); then starts at scene 0, which loads the menu, and signs a new user up
	// through PlayFabCtrl, reading the account's currencies and level as the menu does.
	public static EconomyScene Start(string user, int team = 0)
	{
		GameAnalyticsSDK.GameAnalytics.events.Clear();
		// Photon's offline mode lets CreateRoom in LoadMatch make a room locally, without a
		// server.
		PhotonNetwork.offlineMode = true;
		var s = new EconomyScene();
		Host.RegisterScene(0, () => Net().teamID = team);
		Host.RegisterScene(1, () =>
		{
			Go("GameState").AddComponent<GameState>().state = GameState.State.InMenu;
			// Installs a do-nothing handler only when none is set, so an existing one stays in
			// place.
			if (PlayFabUserInfoCtrl.onUpdateCurrency == null) PlayFabUserInfoCtrl.onUpdateCurrency = () => { };
			var pf = Go("PlayFab").AddComponent<PlayFabCtrl>();
			pf.titleId = "TEST";
			pf.debugLogToMonitor = false;
			var lv = Go("Leveling").AddComponent<LevelingSystem>();
			// Index 0 keeps Level's defaults; levels[1] needs 100 points to level up, levels[2]
			// 200 and levels[3] 300.
			lv.levels = new[] { new Level(), new Level { pointsForLevelUp = 100 }, new Level { pointsForLevelUp = 200 }, new Level { pointsForLevelUp = 300 } };
			RifleGuns();
			s.menuObjects.Add(pf.gameObject);
		});
		Host.RegisterScene(2, () => s.Make(team));
		Host.LoadLevel(0);
		// Loading scene 0 leads on to scene 1, so reaching loadedLevel 1 means the menu is up; one
		// more frame runs before sign-up.
		Host.RunUntil(() => Application.loadedLevel == 1);
		Host.RunFrames(1);

		// A null ok means no answer yet; if RunUntil gives up while it is still null, the check
		// below throws as for a failed login, with no error text.
		bool? ok = null;
		string error = null;
		PlayFabCtrl.RegisterPlayFabUser(user, "password1", (r, e) => { ok = r; error = e; });
		Host.RunUntil(() => ok != null);
		if (ok != true) throw new System.Exception("login failed: " + error);
		bool? info = null;
		// Reads the account's currencies and level; only the arrival of the answer is awaited.
		PlayFabUserInfoCtrl.UpdateUserInfo(r => info = r);
		Host.RunUntil(() => info != null);
		return s;
	}

	// The match starts as the menu starts it: player properties set, then PhotonNet.LoadLevel(2).
	public void LoadMatch()
	{
		// Room properties read by the match: the PlayFab id, the team field and a seq_id of 0.
		var props = new ExitGames.Client.Photon.Hashtable();
		props["playFabId"] = PlayFabCtrl.PlayFabId;
		props["team"] = team;
		props["seq_id"] = 0;
		PhotonNetwork.player.SetCustomProperties(props);
		PhotonNetwork.CreateRoom("offline", new RoomOptions(), TypedLobby.Default);
		// Even offline, the room only exists after a frame runs, so the wait comes before the
		// scene load.
		Host.RunUntil(() => PhotonNetwork.room != null);
		GameState.OnStartGame();
		PhotonNet.LoadLevel(2);
		// The null check on money keeps the wait from reading it before Make has run; the count
		// being above zero waits for the start money of 100 set below.
		Host.RunUntil(() => Player.localPlayer != null && Player.localPlayer.gameObject.activeInHierarchy && money != null && money.curMoneyCount > 0);
		player = Player.localPlayer;
		playerGo = player.gameObject;
		Host.RunFrames(10);
	}

	/// <summary>
	/// Set by Make when scene 2 is built; LoadMatch reads it for the team property.
	/// </summary>
	int team;

	void Make(int team)
	{
		this.team = team;
		Go("GameState").AddComponent<GameState>().state = GameState.State.InGame;
		// Button prefabs the game's UI takes: a selection sprite and one reinforcement button
		// unlocked at level 1, with a cost label and two dot sprites.
		var selection = Host.Prefab(Go("selection_sprite"));
		selection.AddComponent<UISprite>();
		var reinf = Host.Prefab(Go("Reinf_Level1"));
		reinf.AddComponent<UIButton>();
		var reinfButton = reinf.AddComponent<ReinforcementUIHandler>();
		reinfButton.unlockLevel = 1;
		reinfButton.cost = Label("Cost", reinf);
		reinfButton.spawnedPoints = new[] { Go("Dot1", reinf), Go("Dot2", reinf) };
		foreach (var dot in reinfButton.spawnedPoints) dot.AddComponent<UISprite>();
		var buttons = Go("Buttons").AddComponent<GameButtonPrefabs>();
		buttons.selection = selection;
		buttons.reinforcements = new[] { reinf };

		GuiSounds();
		Go("GroupCtrl").AddComponent<GroupCtrl>();
		Go("Walls").AddComponent<Walls>();
		Ground();

		// Main camera: money and the camera manager.
		cameraGo = MainCamera();
		money = cameraGo.GetComponent<MoneyController>();
		// Starts at 100 and pays 5 every 2 s; the economy test expects exactly +5 after 2 s.
		money.startSessionMouneyCount = 100;
		money.moneyPerTick = 5;
		money.moneyTickDelay = 2f;
		CameraRig(cameraGo);

		// The local player: GameManager puts a copy of the prefab at the team's spawn point.
		var prefab = Host.Prefab(Go("Player"));
		prefab.AddComponent<PhotonView>();
		prefab.AddComponent<CapsuleCollider>();
		prefab.AddComponent<Rigidbody>();
		var health = prefab.AddComponent<HealthPlayer>();
		health.myGroup = GroupCtrl.Group.Player;
		health.drawHealth = false;
		var p = prefab.AddComponent<Player>();
		p.remotePlayerPrefab = Host.Prefab(Go("RemotePlayer"));
		prefab.AddComponent<PlayerMovementController>().rotationBone = prefab.transform;
		prefab.AddComponent<PlayerInputController>();
		var guns = prefab.AddComponent<PlayerGunController>();
		// The gun's position and its fire position are the same child transform.
		guns.gunPosition = guns.gunFirePos = Go("GunPosition", prefab).transform;
		prefab.AddComponent<PlayerBehaviourController>();
		// Talents: a picked T_AbilityCooldown bonus makes ability cooldowns shorter per level, for 20 s.
		var talentPrefab = Host.Prefab(Go("Talent_Cooldown"));
		var talent = talentPrefab.AddComponent<TalentAbilityCooldownFactor>();
		// The economy test reads 0.8 as the cooldown factor at talent level 1 and 0.6 at level 2.
		talent.cooldownFactors = new[] { 0.8f, 0.6f, 0.5f };
		talent.lifeTime = 20;
		prefab.AddComponent<TalentsManager>().talentPrefabs = new[] { new TalentsManager.TalentPrefab { type = Talent.TalentType.T_AbilityCooldown, prefab = talentPrefab } };
		var abilityPrefab = Host.Prefab(Go("AB_Dash"));
		var ability = abilityPrefab.AddComponent<Ability>();
		ability.abilityId = "AB_Dash";
		prefab.AddComponent<AbilityController>().abilities = new[] { new AbilityTemplate { abilityPrefab = abilityPrefab } };
		prefab.AddComponent<PlayerBonusController>();
		// The Viewed numbers here (3, 4, 5, 12, 13, 14) and the killers' view ids 10 and 11 are
		// all different.
		var manager = Viewed<GameManager>("GameManager", 3);
		manager.spawnAI = false;
		manager.playerPrefab = prefab;
		manager.teamSpawn1 = new[] { Go("Spawn_T0", manager.gameObject) };
		// Team 0 spawns at the manager's Spawn_T0 child, team 1 40 units along x.
		manager.teamSpawn2 = new[] { Go("Spawn_T1", manager.gameObject, new Vector3(40, 0, 0)) };
		Viewed<WaveController>("Waves", 4);

		// Victory points of both teams, at their bases.
		for (int t = 0; t < 2; t++)
		{
			// Team 0's killer stands at x = -20, team 1's at x = 60.
			var go = Go("MonsterKiller_T" + t, null, new Vector3(t == 0 ? -20 : 60, 0, 0));
			go.AddComponent<PhotonView>().viewID = 10 + t;
			go.AddComponent<BoxCollider>().isTrigger = true;
			var mk = go.AddComponent<MonsterKiller>();
			mk.team = t;
			// Each team starts with 50 victory points.
			mk.VictoryPointsLeft = 50;
			// One empty clip per sound array, so each array holds one entry.
			mk.missMyMonsterSounds = new AudioClip[] { new AudioClip() };
			mk.missEnemyMonsterSounds = new AudioClip[] { new AudioClip() };
			killers[t] = mk;
		}

		// Match-wide controllers.
		var ctrl = Go("GameControllers");
		var gold = ctrl.AddComponent<PlayerLevelGold>();
		// End-of-match rewards: 200 gold on a win and 50 on a loss; 150 points on a win, 40 on a
		// loss, and 0.5 points per victory point lost.
		gold.winGold = 200;
		gold.lostGold = 50;
		var points = ctrl.AddComponent<PlayerLevelPoints>();
		points.winPoints = 150;
		points.lostPoints = 40;
		points.pointsPerLosedVictoryPoint = 0.5f;
		statistic = Viewed<InGameStatisticCtrl>("Statistic", 12, ctrl);
		statistic.monsterGroups = new List<GroupCtrl.Group> { GroupCtrl.Group.Monster };
		statistic.playerGroups = new List<GroupCtrl.Group> { GroupCtrl.Group.Player };
		Viewed<TowersController>("Towers", 5).autoSeedPoints = true;
		Viewed<HealthSync>("HealthSync", 14, ctrl);
		Viewed<PauseCtrl>("Pause", 13, ctrl);
		var finish = ctrl.AddComponent<FinishGameCtrl>();
		finish.t0winCameraPos = Go("T0Win", ctrl, new Vector3(-30, 0, 0)).transform;
		finish.t1winCameraPos = Go("T1Win", ctrl, new Vector3(30, 0, 0)).transform;
		winVision = Go("FinishVision", ctrl);
		winVision.AddComponent<MeshRenderer>();
		finish.finishGameVision = winVision.AddComponent<FogOfWarPlaneVision>();
		// The finish vision object starts inactive; FinishGameCtrl holds its FogOfWarPlaneVision.
		winVision.SetActive(false);

		MakeHud();
	}

	void MakeHud()
	{
		hudGo = Go("HUD");
		hudGo.AddComponent<Camera>();
		var hud = hudGo.AddComponent<NGUIMainHUD>();
		hud.allowStartWithoutAvatar = true;
		runtimeUI = Go("RuntimeUI", hudGo);
		hud.runtimeUI = runtimeUI;
		hud.fade = Go("Fade", hudGo);
		// No field holds this label; it exists only under its name.
		Label("Label_Coins", runtimeUI);
		var texts = Go("EventTexts", runtimeUI).AddComponent<NGUIEventTextController>();
		texts.root = hudGo.AddComponent<UIRoot>();
		texts.textTemplate = Host.Prefab(Go("EventText"));
		texts.textTemplate.AddComponent<UILabel>();

		// Victory point bars.
		var bars = Go("WinnerPanel", runtimeUI);
		winnerPanel = bars.AddComponent<NGUIWinnerPanel>();
		winnerPanel.spriteT0 = Sprite("T0", bars);
		winnerPanel.spriteT1 = Sprite("T1", bars);
		winnerPanel.spriteT0Change = Sprite("T0Change", bars);
		winnerPanel.spriteT0Change.gameObject.AddComponent<TweenAlpha>();
		winnerPanel.spriteT1Change = Sprite("T1Change", bars);
		winnerPanel.spriteT1Change.gameObject.AddComponent<TweenAlpha>();
		// Both victory point bars start 200 wide.
		winnerPanel.spriteT0.width = winnerPanel.spriteT1.width = 200;

		// Missed monsters and capture point marks.
		MonsterBrake(runtimeUI);

		// Finish board: team statistics, gold and experience, and the level line.
		finishBoard = Go("FinishBoard", hudGo);
		board = finishBoard.AddComponent<FinishBoardUI>();
		board.bandana = Sprite("Bandana", finishBoard);
		board.t0Color = Color.red;
		board.t1Color = Color.blue;
		board.timeLabel = Label("Time", finishBoard);
		board.goldLabel = Label("Gold", finishBoard);
		board.expLabel = Label("Exp", finishBoard);
		board.soundSource = finishBoard.AddComponent<AudioSource>();
		board.expirienceSound = new AudioClip();
		board.winnerStatsPos = Go("WinnerPos", finishBoard).transform;
		board.loserStatsPos = Go("LoserPos", finishBoard).transform;
		// The same team stats prefab goes to the board and to this scene's field.
		board.teamStatsPrefab = teamStatsPrefab = Host.Prefab(TeamStatsPrefab());

		var lineGo = Go("UnlockLine", finishBoard);
		lineGo.AddComponent<UISprite>();
		line = lineGo.AddComponent<UnlockLineCtrl>();
		line.expSprite_lock = Sprite("Lock", lineGo);
		line.expSprite_left = Sprite("Left", lineGo);
		line.expSprite_unlock = Sprite("Unlock", lineGo);
		line.scrollView = Go("Scroll", finishBoard).AddComponent<UIScrollView>();
		line.levelCirclePrefab = Host.Prefab(CirclePrefab());
		line.animScalerPrefab = Host.Prefab(Go("AnimScaler"));
		line.animScalerPrefab.AddComponent<TweenScale>();

		exitButton = Go("Exit", finishBoard);
		exitButton.AddComponent<BoxCollider>();
		// NGUI buttons need a collider to get clicks; the click calls hud's OnExitToMenu by name.
		exitButton.AddComponent<UIButton>().onClick.Add(new EventDelegate(hud, "OnExitToMenu"));
		hud.finishBoard = finishBoard;
		// The finish board starts hidden; the HUD holds it as finishBoard.
		finishBoard.SetActive(false);
	}

	/// <summary>
	/// One team's stats block: win and lose backgrounds for each team, and two player rows.
	/// </summary>
	static GameObject TeamStatsPrefab()
	{
		var go = Go("TeamStats");
		var ts = go.AddComponent<TeamStatsUIHandler>();
		ts.winBackt0 = Go("Win0", go);
		ts.winBackt1 = Go("Win1", go);
		ts.loserBackt0 = Go("Lose0", go);
		ts.loserBackt1 = Go("Lose1", go);
		ts.player1Handler = PlayerStats("P1", go);
		ts.player2Handler = PlayerStats("P2", go);
		return go;
	}

	/// <summary>
	/// A player row: labels for the name, kills of players, reinforcements, monsters and towers,
	/// and deaths.
	/// </summary>
	static PlayerStatsUIHandler PlayerStats(string name, GameObject parent)
	{
		var go = Go(name, parent);
		var p = go.AddComponent<PlayerStatsUIHandler>();
		p.name = Label("Name", go);
		p.killsPlayers = Label("KP", go);
		p.killsReinforcemetns = Label("KR", go);
		p.killsMonsters = Label("KM", go);
		p.killsTowers = Label("KT", go);
		p.death = Label("D", go);
		return p;
	}

	/// <summary>
	/// A level circle of the unlock line: blue and red circles, a level label, a button holder and
	/// an unlock effect prefab.
	/// </summary>
	static GameObject CirclePrefab()
	{
		var go = Go("LevelCircle");
		var c = go.AddComponent<UnlockLineLevelCircleCtrl>();
		c.circleBlue = Go("Blue", go);
		c.circleRed = Go("Red", go);
		c.levelText = Label("Level", go);
		c.btnPos = Go("Buttons", go);
		c.unlockFx = Host.Prefab(Go("UnlockFx"));
		return go;
	}

	// The HUD's missed-monster marks of both teams.
	public static void MonsterBrake(GameObject parent)
	{
		// Each team gets its own warnings anchor and missed-monster grid; the warning and
		// missed-monster sprite prefabs are shared by both.
		var brake = Go("MonsterBrake", parent).AddComponent<NGUIMonsterBrakeCtrl>();
		brake.warningsPos_t0 = Go("W0", brake.gameObject).transform;
		brake.warningsPos_t1 = Go("W1", brake.gameObject).transform;
		brake.spritePrefab = Host.Prefab(Go("Warning"));
		brake.spritePrefab.AddComponent<UISprite>();
		brake.missMonsterPrefab = Host.Prefab(Go("Missed"));
		brake.missMonsterPrefab.AddComponent<UISprite>();
		brake.misMonstersGrid_t0 = Go("G0", brake.gameObject).AddComponent<UIGrid>();
		brake.misMonstersGrid_t1 = Go("G1", brake.gameObject).AddComponent<UIGrid>();
	}
}
