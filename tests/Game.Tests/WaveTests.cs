using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class WaveTests : EngineTest
{
	// The shipped wave file spawns on time along the routes; a monster walks its route, goes for the
	// player near it and hits him; a monster the player kills leaves its wave.
	[Fact]
	public void WaveSpawnsOnTimeWalksTheRouteAttacksThePlayerAndLosesKilledMonsters()
	{
		Host.Build(() =>
		{
			var goblin = WaveScene.Monster("Goblin");
			WaveScene.Managers(goblin);
			WaveScene.Match(new Vector3(26, 0, 0));
			var end0 = WaveScene.Point("t0-end", new Vector3(20, 0, 0));
			var start0 = WaveScene.Point("t0-start", new Vector3(0, 0, 0), WaveScene.Point("t0-mid", new Vector3(5, 0, 0), end0));
			var start1 = WaveScene.Point("t1-start", new Vector3(0, 0, 60), WaveScene.Point("t1-end", new Vector3(20, 0, 60)));
			WaveScene.Walls();
			WaveScene.Waves(WaveScene.WavesXml, start0, start1, goblin);
		});
		var player = Player.localPlayer;
		var playerHealth = player.unit.health;

		// The first wave comes at 10 s: wave 1 has power N + 1 = 2, two one-goblin groups 2 s apart, per team.
		Host.RunUntil(() => TimeCtrl.time >= 9.9f);
		Assert.Empty(AIManager.GetAllEnemies());
		Assert.True(Host.RunUntil(() => AIManager.GetAllEnemies().Count == 2, 20));
		Assert.Equal(10f, TimeCtrl.time, 0);
		Assert.True(Host.RunUntil(() => AIManager.GetAllEnemies().Count == 4, 60));
		Assert.Equal(12f, TimeCtrl.time, 0);
		var waves = WaveController.GetWaves();
		Assert.Equal(2, waves.Count);
		Assert.All(waves, w => Assert.Equal(2, w.GetEnemies().Count));

		// Team 0's monsters start at their start point and walk the route; near the player they attack him.
		var first = waves[0].GetEnemies()[1].aiEnemy;
		Assert.True(Vector3.Distance(first.transform.position, new Vector3(0, 0, 0)) < 2f);
		Assert.True(Host.RunUntil(() => first.GetCurentState() is MoveState && first.transform.position.x > 5f, 200));
		Assert.True(Host.RunUntil(() => first.GetCurentState().GetType().Name == "AttackPlayerState", 200));
		Assert.True(Host.RunUntil(() => Vector3.Distance(first.transform.position, player.transform.position) < 1.5f, 100));
		Assert.True(Host.RunUntil(() => playerHealth.CurrHealth() < 100f, 40));
		// Team 1's monsters are far from the player: they keep walking to the end of their route.
		var far = waves[1].GetEnemies()[0].aiEnemy;
		Assert.IsType<MoveState>(far.GetCurentState());

		// The player kills it: it leaves its wave, the AI manager and the scene.
		var go = first.gameObject;
		first.unit.Damage(1000f, player.unit);
		Assert.True(first.health.IsDead());
		Host.RunFrames(2);
		Assert.Null(waves[0].FindEnemy(go));
		Assert.DoesNotContain(first, AIManager.GetAllEnemies());
		Assert.True(go == null);

		// The shipped delays reach past any match: two hours in, the waves still come.
		int count = AIManager.GetAllEnemies().Count;
		Time.timeSinceLevelLoad = 7200f;
		Assert.True(Host.RunUntil(() => AIManager.GetAllEnemies().Count > count, 60));
	}

	// A unit whose only attack clips are variants (no base attack clip) swings, and the swing ends (it is not frozen).
	[Fact]
	public void UnitWithOnlyAttackVariantsSwingsAndStops()
	{
		MeleeAnimation ma = null;
		Host.Build(() =>
		{
			var model = new GameObject("model");
			model.transform.parent = new GameObject("Unit").transform;
			var anim = model.AddComponent<Animation>();
			foreach (var name in new[] { "idle", "run", "swing" })
				anim.AddClip(new AnimationClip { name = name, length = 0.5f }, name);
			ma = model.AddComponent<MeleeAnimation>();
			ma.anim = anim;
			ma.idle = anim.GetClip("idle");
			ma.run = anim.GetClip("run");
			ma.attackVariants = new[] { new MeleeAnimation.AnimVariation { clip = anim.GetClip("swing") } };
		});
		Host.RunFrames(2);
		ma.Attack();
		Assert.True(ma.SameAttackIsPlaying());
		Host.RunSeconds(1f);
		Assert.False(ma.SameAttackIsPlaying());
	}
}

public class MonsterTargetTests : EngineTest
{
	// A wave monster leaves its route for a wall of a team within reach, breaks it (the wall goes), walks on, and at
	// the end of the route goes to the stand point of a capture point that is not held.
	[Fact]
	public void MonsterBreaksAWallOnItsWayThenGoesToACapturePoint()
	{
		Walls.WallInfo wall = null;
		CapturePoint point = null;
		Host.Build(() =>
		{
			var goblin = WaveScene.Monster("Goblin");
			WaveScene.Managers(goblin);
			WaveScene.Match(new Vector3(0, 0, 60));
			wall = WaveScene.Wall(0, new Vector3(10, 0, 5), 30f);
			WaveScene.Walls(wall);
			point = WaveScene.CapturePoint("Mill", new Vector3(22, 0, 0));
			var start0 = WaveScene.Point("t0-start", Vector3.zero, WaveScene.Point("t0-end", new Vector3(20, 0, 0)));
			var start1 = WaveScene.Point("t1-start", new Vector3(0, 0, 200), WaveScene.Point("t1-end", new Vector3(20, 0, 200)));
			WaveScene.Waves(WaveScene.WavesXml, start0, start1, goblin);
		});
		Host.Frame();
		Assert.True(Host.RunUntil(() => AIManager.GetAllEnemies().Count > 0, 300));
		var goblinAI = AIManager.GetAllEnemies()[0];
		var wallHealth = wall.wall.GetComponent<Health>();

		Assert.True(Host.RunUntil(() => goblinAI.GetCurentState() != null && goblinAI.GetCurentState().GetType().Name == "AttackDoorState", 100));
		Assert.True(Host.RunUntil(() => wallHealth.IsDead(), 200));
		var wallObject = wall.wall;
		Host.RunFrames(2);
		Assert.True(wallObject == null);
		Assert.DoesNotContain(wallObject, Walls.walls);

		Assert.True(Host.RunUntil(() => goblinAI.GetCurentState() != null && goblinAI.GetCurentState().GetType().Name == "CapturePointState", 200));
		Assert.True(Host.RunUntil(() => Vector3.Distance(goblinAI.transform.position, point.captureStandPoints[0].position) < 3.1f, 100));
	}

	// A monster still breaks a wall whose list of stand points has empty slots.
	[Fact]
	public void MonsterBreaksAWallWithEmptyStandPointSlots()
	{
		Walls.WallInfo wall = null;
		Host.Build(() =>
		{
			var goblin = WaveScene.Monster("Goblin");
			WaveScene.Managers(goblin);
			WaveScene.Match(new Vector3(0, 0, 60));
			wall = WaveScene.Wall(0, new Vector3(10, 0, 5), 30f);
			wall.movePoints = new[] { wall.movePoints[0], null, null, null, null, null, null, null };
			WaveScene.Walls(wall);
			var start0 = WaveScene.Point("t0-start", Vector3.zero, WaveScene.Point("t0-end", new Vector3(20, 0, 0)));
			var start1 = WaveScene.Point("t1-start", new Vector3(0, 0, 200), WaveScene.Point("t1-end", new Vector3(20, 0, 200)));
			WaveScene.Waves(WaveScene.WavesXml, start0, start1, goblin);
		});
		Host.Frame();
		Assert.True(Host.RunUntil(() => AIManager.GetAllEnemies().Count > 0, 300));
		var goblinAI = AIManager.GetAllEnemies()[0];
		Assert.True(Host.RunUntil(() => goblinAI.GetCurentState() != null && goblinAI.GetCurentState().GetType().Name == "AttackDoorState", 100));
		Assert.True(Host.RunUntil(() => wall.wall.GetComponent<Health>().IsDead(), 200));
	}
}

public class WavesInfoTests : EngineTest
{
	const string Xml = @"<ROOT>
	<WAVE_POWER_INTERVALS>
		<interval start=""1"" end=""2"" data=""N * 5""/>
		<interval start=""2"" end=""0"" data=""15""/>
	</WAVE_POWER_INTERVALS>
	<WAVE_DELAY_INTERVALS>
		<interval start=""1"" end=""1"" data=""10""/>
		<interval start=""2"" end=""3"" data=""20 + 5""/>
	</WAVE_DELAY_INTERVALS>
	<GROUP_DELAY_INTERVALS>
		<interval start=""1"" end=""0"" data=""1#2 3#1""/>
	</GROUP_DELAY_INTERVALS>
	<GROUPS>
		<GROUP power=""4""><MONSTERS><monster name=""A""/></MONSTERS><INTERVALS><interval start=""1"" end=""0""/></INTERVALS></GROUP>
		<GROUP power=""7"" healthMultiply=""1.5"" monsterSpawnDelay=""0.5""><MONSTERS><monster name=""B""/><monster name=""B""/></MONSTERS><INTERVALS><interval start=""1"" end=""0""/></INTERVALS></GROUP>
		<GROUP power=""1""><MONSTERS><monster name=""C""/></MONSTERS><INTERVALS><interval start=""3"" end=""0""/></INTERVALS></GROUP>
	</GROUPS>
</ROOT>";

	static WavesInfo Load(string xml)
	{
		var info = new WavesInfo();
		info.Load(new TextAsset(xml));
		return info;
	}

	// Wave numbers in the file are 1-based with end 0 open; the first interval that covers a wave wins; wave delays
	// add up until the first wave that no delay interval covers.
	[Fact]
	public void IntervalsAreOneBasedAndOpenAndDelaysRunUpToTheFirstGap()
	{
		var info = Load(Xml);
		Assert.Equal(new[] { 0, 1 }, info.powerIntervals.Select(i => i.start));
		Assert.Equal(new[] { 1, -1 }, info.powerIntervals.Select(i => i.end));
		Assert.Equal("N * 5", info.PickInverval(info.powerIntervals, 1).expr);
		Assert.Equal("15", info.PickInverval(info.powerIntervals, 500).expr);
		Assert.Null(info.PickInverval(info.groups[2].intervals, 1));

		Assert.Equal(new[] { 10f, 35f, 60f }, info.delays);
		Assert.Equal(35f, info.GetDelayTo(1));
		Assert.ThrowsAny<System.ArgumentException>(() => info.GetDelayTo(3));

		var b = info.groups[1];
		Assert.Equal(new[] { "B", "B" }, b.enemies);
		Assert.Equal(1.5f, b.healthMultiply);
		Assert.Equal(0.5f, b.delay);
		Assert.Equal(0f, info.groups[0].delay);

		// "1#2 3#1": groups 0-1 wait 1 s, group 2 waits 1 + 3, then the terms start again and keep adding.
		Assert.Equal(new[] { 1f, 1f, 4f, 5f, 5f, 8f }, Enumerable.Range(0, 6).Select(g => info.GetGroupDelay(g, 0)));

		// The shipped file loads and its first wave comes at 10 s.
		var shipped = Load(WaveScene.WavesXml);
		Assert.Equal(10f, shipped.GetDelayTo(0));
		Assert.Equal(40f, shipped.GetDelayTo(1));
	}

	// A wave takes random groups available in it while their power fits the wave's power (N is the 1-based wave);
	// it stops when none fits. Group delays follow the pick order.
	[Theory]
	[InlineData(1, "A A", "1 1")]         // power 10: 4 + 4, then nothing fits the 2 left
	[InlineData(2, "A A A C C C", "1 1 4 5 5 8")] // power 15: C joins from wave 3
	public void WaveTakesGroupsWhilePowerFits(int wave, string monsters, string delays)
	{
		var info = Load(Xml);
		var random = new PredefinedRandom { values = Enumerable.Repeat(0, 100).ToArray() };
		var spawning = new SpawningWave();
		spawning.StartSpawning(random, info, wave);

		// Saved form of the groups still to spawn: [start, (next, count, names.., delay, monstersDelay, hm, dm)..].
		var data = (object[])spawning.Save()["WIData"];
		var names = new System.Collections.Generic.List<string>();
		var groupDelays = new System.Collections.Generic.List<float>();
		for (int j = 1; j < data.Length; j = (int)data[j])
		{
			int count = (int)data[j + 1];
			names.AddRange(Enumerable.Range(0, count).Select(k => (string)data[j + 2 + k]));
			groupDelays.Add((float)data[j + 2 + count]);
		}
		Assert.Equal(monsters, string.Join(" ", names));
		Assert.Equal(delays, string.Join(" ", groupDelays));
	}

	// A file whose last wave delay is open-ended (end="0") loads, also under a German locale, and gives delays past
	// its last listed wave.
	[Fact]
	public async Task OpenEndedWaveDelaysLoadAndGoOnPastTheFile()
	{
		var culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			var load = Task.Run(() => Load(Xml.Replace(@"end=""3"" data=""20 + 5""", @"end=""0"" data=""20 + 5""")));
			Assert.Same(load, await Task.WhenAny(load, Task.Delay(5000)));
			var info = await load;
			Assert.Equal(85f, info.GetDelayTo(3));
			Assert.Equal(1.5f, info.groups[1].healthMultiply);
			Assert.Equal(0.5f, info.groups[1].delay);
		}
		finally { CultureInfo.CurrentCulture = culture; }
	}
}
