using System.Linq;
using UnityEngine;
using Xunit;
using static MatchScene;

// The match scene (scene 2) as it holds reinforcements and the teams' bases, offline, local player on team 0:
// WaveScene's managers (waves, AI, money on the main camera), the player with his gun controller, the equipment
// loaded by the menu (one reinforcement), the HUD's equipment slots that NGUIEquipController fills, the
// reinforcement object (one WaveBehaviour per team) and both teams' MonsterKillers with the HUD's missed-monster marks.
public class ReinforcementScene
{
	public const string Id = "Reinf_Knights";
	public MoneyController money;
	public Reinforcement reinf;
	public MonsterKiller[] killers = new MonsterKiller[2];
	public GameObject[] slots;
	public GameObject goblin;
	public Waypoint knightsEnd;

	// Two knights in one group, wave after wave; the wave delay only matters to timed spawns, which are off.
	const string KnightsXml = @"<ROOT>
	<WAVE_POWER_INTERVALS><interval start=""1"" end=""0"" data=""2""/></WAVE_POWER_INTERVALS>
	<WAVE_DELAY_INTERVALS><interval start=""1"" end=""60"" data=""1000""/></WAVE_DELAY_INTERVALS>
	<GROUP_DELAY_INTERVALS><interval start=""1"" end=""0"" data=""0#1""/></GROUP_DELAY_INTERVALS>
	<GROUPS><GROUP power=""2""><MONSTERS><monster name=""Knight""/><monster name=""Knight""/></MONSTERS>
		<INTERVALS><interval start=""1"" end=""0""/></INTERVALS></GROUP></GROUPS>
</ROOT>";

	static Routes Route(Waypoint start, GameObject monster)
	{
		return new Routes { points = new[] { new Routes.TeamPoints { teamPoints = new[] { new Routes.Points { startPoints = new[] { start }, enemies = new[] { monster } } } } } };
	}

	public static ReinforcementScene Build()
	{
		PhotonNetwork.offlineMode = true;
		PlayFabEquipmentCtrl.loaded = true;   // the menu has loaded the equipment
		GameState.OnStartGame();
		var s = new ReinforcementScene();
		var knight = WaveScene.Monster("Knight", attacks: false);
		knight.GetComponent<EnemyHealth>().myGroup = GroupCtrl.Group.Reinforcement;
		s.goblin = WaveScene.Monster("Goblin", attacks: false);
		// The monster prefab's victory points: what a break-through adds to the defending team's points.
		s.goblin.GetComponent<EnemyHealth>().victoryPoints = -10;
		var icon = Host.Prefab(Go("Icon"));
		icon.AddComponent<UISprite>();
		var playerPrefab = CombatScene.PlayerPrefab(icon);
		Host.Build(() =>
		{
			WaveScene.Managers(knight, s.goblin);
			s.money = Camera.main.GetComponent<MoneyController>();
			s.money.startSessionMouneyCount = 120;
			GuiSounds();
			var gm = Go("GameManager").AddComponent<GameManager>();
			gm.teamSpawn1 = gm.teamSpawn2 = new[] { Go("Spawn0", null, new Vector3(-30, 0, 0)) };
			gm.playerPrefab = playerPrefab;
			gm.spawnAI = false;
			RifleGuns();
			Equipment.This = Go("Equipment").AddComponent<Equipment>();
			Equipment.Reinforcement = new[] { Id };
			Equipment.Towers = new Tower.Type[0];
			Equipment.Guns = new string[0];

			// The reinforcement: one wave behaviour per team on the reinforcement object, spawned on demand only.
			var reinfGo = Go("Reinforcement_Knights");
			s.knightsEnd = WaveScene.Point("k0-end", new Vector3(20, 0, 10));
			var starts = new[] { WaveScene.Point("k0-start", new Vector3(-25, 0, 10), s.knightsEnd), WaveScene.Point("k1-start", new Vector3(50, 0, 10)) };
			for (int t = 0; t < 2; t++)
			{
				var wb = reinfGo.AddComponent<WaveBehaviour>();
				wb.infoAsset = new TextAsset(KnightsXml);
				wb.duplicateForTeams = false;
				wb.forTeam = t;
				wb.spawnOnTimer = false;
				wb.routes = Route(starts[t], knight);
			}
			s.reinf = reinfGo.AddComponent<Reinforcement>();
			s.reinf.id = Id;
			s.reinf.moneyCtrl = s.money;
			s.reinf.price = new LevelingInt(50);
			s.reinf.maxGroups = 2;

			Hud(s);

			// The teams' bases: a monster of another team (or of none) that walks in is a missed monster.
			for (int t = 0; t < 2; t++)
			{
				var go = Go("MonsterKiller_T" + t, null, new Vector3(t == 0 ? -40 : 60, 0, -20));
				go.AddComponent<PhotonView>().viewID = 10 + t;
				var box = go.AddComponent<BoxCollider>();
				box.isTrigger = true;
				box.size = new Vector3(6, 4, 6);
				var mk = go.AddComponent<MonsterKiller>();
				mk.team = t;
				mk.VictoryPointsLeft = 50;
				mk.tickTime = 10;
				mk.missMyMonsterSounds = new[] { new AudioClip() };
				mk.missEnemyMonsterSounds = new[] { new AudioClip() };
				s.killers[t] = mk;
			}
		});
		Host.RunFrames(2);
		return s;
	}

	// The HUD: the button prefabs, the equipment slots and the missed-monster marks.
	static void Hud(ReinforcementScene s)
	{
		var selection = Host.Prefab(Go("selection_sprite"));
		selection.AddComponent<UISprite>();
		var button = Host.Prefab(Go(Id));
		button.AddComponent<BoxCollider>();
		button.AddComponent<UIButton>();
		var handler = button.AddComponent<ReinforcementUIHandler>();
		handler.id = Id;
		handler.cost = Go("Cost", button).AddComponent<UILabel>();
		handler.spawnedPoints = new[] { Go("Dot1", button), Go("Dot2", button) };
		foreach (var dot in handler.spawnedPoints) dot.AddComponent<UISprite>();
		var buttons = Go("Buttons").AddComponent<GameButtonPrefabs>();
		buttons.selection = selection;
		buttons.reinforcements = new[] { button };

		var hud = Go("HUD");
		MainHud(hud, hud);
		Go("Weapon", hud).AddComponent<NGUIWeaponController>().gunLabel = Go("Ammo", hud).AddComponent<UILabel>();
		var map = Go("MiniMap", hud).AddComponent<NGUIMiniMapController>();
		map.container = Go("Container", map.gameObject).AddComponent<UIWidget>();
		map.basicMapSprite = Go("Map", map.gameObject).AddComponent<UISprite>();
		map.leftButtomWorldPoint = new Vector2(-100, -100);
		map.RightTopWorldPoint = new Vector2(100, 100);
		var equip = Go("Equipment", hud).AddComponent<NGUIEquipController>();
		s.slots = new[] { Go("Slot0", hud), Go("Slot1", hud), Go("Slot2", hud) };
		equip.equpmentSlots = s.slots.ToArray();
		equip.reinforcements = new[] { s.reinf };
		equip.switchBtn = Go("Switch", hud);
		equip.firstSlot_small = s.slots[0];
		equip.firstSlot_small_back = Go("SmallBack", hud);
		equip.firstSlot_big = Go("Big", hud);
		equip.firstSlot_big_back = Go("BigBack", hud);

		EconomyScene.MonsterBrake(hud);
	}

	// A full NGUI click on the object: press, release, click.
	public static void Click(GameObject go)
	{
		UICamera.Notify(go, "OnPress", true);
		UICamera.Notify(go, "OnPress", false);
		UICamera.Notify(go, "OnClick", null);
	}
}

public class ReinforcementTests : EngineTest
{
	// The HUD's reinforcement button (from the loaded equipment) buys a group: its price leaves the money and
	// two knights of the player's team, his own, walk the reinforcement's route.
	[Fact]
	public void ReinforcementButtonBuysAGroupThatWalksItsRoute()
	{
		var s = ReinforcementScene.Build();
		var button = s.slots[0].GetComponentInChildren<ReinforcementUIHandler>();
		Assert.Same(s.reinf, button.reinf);
		Assert.Equal("50", button.cost.text);
		Assert.Equal(120, s.money.curMoneyCount);

		ReinforcementScene.Click(button.gameObject);
		Host.RunFrames(3);
		Assert.Equal(70, s.money.curMoneyCount);
		Assert.Equal(1, s.reinf.spawned);
		var knights = AIManager.GetAllEnemies();
		Assert.Equal(2, knights.Count);
		var player = Player.localPlayer;
		Assert.All(knights, k => Assert.Equal(player.teamID, k.health.teamId));
		Assert.All(knights, k => Assert.Equal(player.playerId, k.playerId));
		Assert.True(Vector3.Distance(knights[0].transform.position, new Vector3(-25, 0, 10)) < 2f);
		Assert.True(Host.RunUntil(() => Vector3.Distance(knights[0].transform.position, s.knightsEnd.transform.position) < 2f, 600));
		Assert.Equal(Color.green, button.spawnedPoints[0].GetComponent<UISprite>().color);
		Assert.Equal(Color.white, button.spawnedPoints[1].GetComponent<UISprite>().color);
	}

	// At most maxGroups groups live at once: at the limit the button turns off and a press buys nothing; once a
	// group is dead it turns on again, and then a press without the price buys nothing either.
	[Fact]
	public void GroupLimitAndPriceStopThePurchase()
	{
		var s = ReinforcementScene.Build();
		var button = s.slots[0].GetComponentInChildren<ReinforcementUIHandler>();
		var uiButton = button.GetComponent<UIButton>();
		ReinforcementScene.Click(button.gameObject);
		Host.RunFrames(3);
		ReinforcementScene.Click(button.gameObject);
		Host.RunFrames(3);
		Assert.Equal(2, s.reinf.spawned);
		Assert.Equal(20, s.money.curMoneyCount);
		Assert.False(uiButton.isEnabled);

		s.money.AddMoney(100);
		ReinforcementScene.Click(button.gameObject);
		Host.RunFrames(3);
		Assert.Equal(2, s.reinf.spawned);
		Assert.Equal(120, s.money.curMoneyCount);
		Assert.Equal(4, AIManager.GetAllEnemies().Count);

		// The first group dies: one group left, the button comes back.
		foreach (var e in s.reinf.GetComponents<WaveBehaviour>()[0].GetWaves()[0].GetEnemies().ToArray()) e.aiEnemy.health.Kill(null);
		Assert.True(Host.RunUntil(() => s.reinf.spawned == 1, 10));
		Host.RunFrames(1);
		Assert.True(uiButton.isEnabled);

		s.money.RemoveMoney(80);
		ReinforcementScene.Click(button.gameObject);
		Host.RunFrames(3);
		Assert.Equal(1, s.reinf.spawned);
		Assert.Equal(40, s.money.curMoneyCount);
		Assert.Equal(2, AIManager.GetAllEnemies().Count);
	}

	// Wave monsters that reach the end of their route walk into the team's base: each takes its victory
	// points off that team, dies, and is shown as missed; then every tick costs the team a point per missed monster.
	[Fact]
	public void MonstersBreakingThroughCostTheirTeamPoints()
	{
		var s = ReinforcementScene.Build();
		Host.Build(() =>
		{
			var start0 = WaveScene.Point("g0-start", new Vector3(-25, 0, -20), WaveScene.Point("g0-end", new Vector3(-40, 0, -20)));
			var start1 = WaveScene.Point("g1-start", new Vector3(0, 0, -80), WaveScene.Point("g1-end", new Vector3(10, 0, -80)));
			WaveScene.Waves(WaveScene.WavesXml, start0, start1, s.goblin);
		});
		var points = s.killers[0];
		Assert.True(Host.RunUntil(() => points.VictoryPointsLeft == 40, 1000));
		Assert.True(Host.RunUntil(() => points.VictoryPointsLeft == 30, 300));
		Assert.Equal(2, Object.FindObjectOfType<NGUIMonsterBrakeCtrl>().misMonstersGrid_t0.transform.childCount);
		Assert.Equal(2, AIManager.GetAllEnemies().Count);   // the goblins of the second route, far from any base

		// The missed-unit penalty: at the killer's next tick (every 10 s from the start) 2 missed monsters cost 2.
		Assert.True(Host.RunUntil(() => points.VictoryPointsLeft != 30, 1000));
		Assert.Equal(28, points.VictoryPointsLeft);
		Assert.Equal(50, s.killers[1].VictoryPointsLeft);
	}
}
