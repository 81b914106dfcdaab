using System.Linq;
using UnityEngine;
using Xunit;

public class CapturePointTests : EngineTest
{
	// One guard a wave, on demand (ForceSpawn): the team's backup units.
	public const string GuardXml = @"<ROOT>
	<WAVE_POWER_INTERVALS><interval start=""1"" end=""0"" data=""1""/></WAVE_POWER_INTERVALS>
	<WAVE_DELAY_INTERVALS><interval start=""1"" end=""10"" data=""1000""/></WAVE_DELAY_INTERVALS>
	<GROUP_DELAY_INTERVALS><interval start=""1"" end=""0"" data=""0#1""/></GROUP_DELAY_INTERVALS>
	<GROUPS><GROUP power=""1""><MONSTERS><monster name=""Guard""/></MONSTERS><INTERVALS><interval start=""1"" end=""0""/></INTERVALS></GROUP></GROUPS>
</ROOT>";

	CapturePoint point;
	GameObject guardPrefab;
	WaveBehaviour guards;
	Player player;

	// The match with the local player (team 0) on a capture point at the origin, and team 1's guards coming to it.
	void Build(System.Action more = null)
	{
		Host.Build(() =>
		{
			var guard = guardPrefab = WaveScene.Monster("Guard", attacks: false);
			WaveScene.Managers(guard);
			WaveScene.Walls();
			WaveScene.Match(Vector3.zero);
			point = WaveScene.CapturePoint("Mill", Vector3.zero);
			guards = WaveScene.TeamWaves("Guards", GuardXml, 1, WaveScene.Point("guard-start", new Vector3(0, 0, 1)), guard);
			guards.spawnOnTimer = false;
			if (more != null)
				more();
		});
		Host.Frame();
		player = Player.localPlayer;
	}

	void PlayerLeaves() { player.transform.position = new Vector3(30, 0, 30); }

	// A closed seed that the point's team policies open while the point is captured.
	TowerSeedPoint Seed()
	{
		var seed = new GameObject("Seed").AddComponent<TowerSeedPoint>();
		seed.enabled = false;
		foreach (var holder in point.teamActions)
			holder.AddComponent<ActivateSeedsOnCaptured>().seeds = new[] { seed };
		return seed;
	}

	// The player standing on the point captures it for team 0 and its team-0 policy runs (seeds open to team
	// 0); an allied unit of team 1 alone on it takes it down (lost: the seeds close) and captures it for team 1.
	[Fact]
	public void PlayerCapturesThePointAndAnotherTeamsUnitTakesIt()
	{
		TowerSeedPoint seed = null;
		Build(() => seed = Seed());

		Assert.True(Host.RunUntil(() => point.IsFullyCaptured(), 220));
		Assert.Equal(0, point.CapturedByTeam());
		Assert.InRange(TimeCtrl.time, 9.9f, 10.3f); // 10 % a second
		Assert.True(seed.enabled);
		Assert.Equal(0, seed.teamId);

		PlayerLeaves();
		guards.ForceSpawn();
		Assert.True(Host.RunUntil(() => !point.IsCaptured(), 500));
		Assert.Equal(1, point.CapturedByTeam());
		Assert.False(seed.enabled);
		Assert.Equal(-2, seed.teamId);
		Assert.True(Host.RunUntil(() => point.IsFullyCaptured(), 500));
		Assert.Equal(1, point.CapturedByTeam());
		Assert.True(seed.enabled);
		Assert.Equal(1, seed.teamId);
	}

	// Progress: capture speed while one team stands in the radius; a point held by both teams freezes; an empty point
	// loses unfinished progress and is free again at 0.
	[Fact]
	public void ContestedPointFreezesAndAnEmptyOneFallsBack()
	{
		Build();
		Host.RunSeconds(2f);
		Assert.InRange(point.capturedPercent, 19f, 21f);
		Assert.True(point.IsCapturing());

		guards.ForceSpawn();
		Host.RunFrames(2);
		float frozen = point.capturedPercent;
		Host.RunSeconds(2f);
		Assert.Equal(-1, point.whoShouldCapture);
		Assert.Equal(frozen, point.capturedPercent);
		Assert.Equal(0, point.CapturedByTeam());

		// The guard dies: nobody is left and the unfinished progress falls back at 5 % a second (self-decapture).
		var guard = AIManager.GetAllEnemies().Single();
		PlayerLeaves();
		guard.unit.Damage(1000f, player.unit);
		Host.RunSeconds(2f);
		Assert.InRange(point.capturedPercent, frozen - 11f, frozen - 9f);
		Assert.True(Host.RunUntil(() => point.capturedPercent == 0f, 200));
		Assert.Equal(-1, point.CapturedByTeam());
		Assert.Equal(CapturePoint.State.Free, point.state);
	}

	// The policies on the team's action holder follow the point: captured by team 0 the teleport carries team 0,
	// the gold mine pays team 0, the vision joins team 0's sight and team 0's backup wave starts; lost, all stop.
	[Fact]
	public void PoliciesFollowCaptureAndLoss()
	{
		const string backupXml = @"<ROOT>
	<WAVE_POWER_INTERVALS><interval start=""1"" end=""0"" data=""1""/></WAVE_POWER_INTERVALS>
	<WAVE_DELAY_INTERVALS><interval start=""1"" end=""1"" data=""1""/><interval start=""2"" end=""10"" data=""1000""/></WAVE_DELAY_INTERVALS>
	<GROUP_DELAY_INTERVALS><interval start=""1"" end=""0"" data=""0#1""/></GROUP_DELAY_INTERVALS>
	<GROUPS><GROUP power=""1""><MONSTERS><monster name=""Guard""/></MONSTERS><INTERVALS><interval start=""1"" end=""0""/></INTERVALS></GROUP></GROUPS>
</ROOT>";
		Teleport teleport = null;
		GoldMine mine = null;
		FogOfWarCircleVision vision = null;
		WaveBehaviour backup = null;
		Build(() =>
		{
			var holder = point.teamActions[0];
			var tp = new GameObject("Teleport");
			tp.transform.position = new Vector3(-20, 0, 0);
			tp.AddComponent<SphereCollider>().isTrigger = true;
			teleport = tp.AddComponent<Teleport>();
			teleport.destination = new GameObject("TeleportExit").transform;
			teleport.destination.position = new Vector3(-20, 0, 40);
			holder.AddComponent<ActivateTeleportOnCaptured>().teleports = new[] { teleport };

			mine = new GameObject("GoldMine").AddComponent<GoldMine>();
			mine.goaldPerTick = 5;
			mine.tickFrequency = 1f;
			holder.AddComponent<ActiveGoldMineOnCaptured>().goldMines = new[] { mine };

			vision = new GameObject("Vision").AddComponent<FogOfWarCircleVision>();
			holder.AddComponent<ActivateVisionOnCaptured>().visionObjects = new[] { vision.gameObject };

			backup = WaveScene.TeamWaves("Backup", backupXml, 0, WaveScene.Point("backup-start", new Vector3(30, 0, -30)), guardPrefab);
			backup.restartOnSuspend = true;
			holder.AddComponent<BackupOnCaptured>().behaviours = new[] { backup };
		});
		var money = MoneyController.instance;

		// Before: closed teleport, idle mine, vision outside team 0's sight, no backup.
		Host.RunSeconds(3f);
		Assert.DoesNotContain(vision, FogOfWarCircleVision.Circles);
		Assert.Equal(0, money.curMoneyCount);
		Assert.Empty(AIManager.GetAllEnemies());

		Assert.True(Host.RunUntil(() => point.IsFullyCaptured(), 200));
		Assert.Contains(vision, FogOfWarCircleVision.Circles);
		Host.RunSeconds(2.1f);
		Assert.Equal(10, money.curMoneyCount);
		var backupUnit = AIManager.GetAllEnemies().Single();
		Assert.Equal(0, backupUnit.teamId);
		player.transform.position = teleport.transform.position;
		Host.RunFrames(2);
		Assert.True(Vector3.Distance(new Vector3(-20, 0, 40), player.transform.position) < 0.1f);

		guards.ForceSpawn();
		Assert.True(Host.RunUntil(() => !point.IsCaptured(), 500));
		int paid = money.curMoneyCount;
		int units = AIManager.GetAllEnemies().Count;
		Host.RunSeconds(3f);
		Assert.Equal(paid, money.curMoneyCount);
		Assert.DoesNotContain(vision, FogOfWarCircleVision.Circles);
		Assert.Equal(units, AIManager.GetAllEnemies().Count);
		player.transform.position = new Vector3(30, 0, 30);
		Host.RunFrames(2);
		player.transform.position = teleport.transform.position;
		Host.RunFrames(2);
		Assert.True(Vector3.Distance(teleport.transform.position, player.transform.position) < 0.1f);
	}

	// A bridge that opens while team 0 holds the point closes again (its collider blocks the way) once the point is lost.
	[Fact]
	public void BridgeClosesAgainWhenThePointIsLost()
	{
		BoxCollider gate = null;
		Build(() =>
		{
			var go = new GameObject("Bridge");
			gate = go.AddComponent<BoxCollider>();
			var bridge = go.AddComponent<Bridge>();
			bridge.hideWhenOpened = false;
			bridge.fxsForActivation = new Bridge.BridgeParticle[0];
			bridge.dependsOn = new[] { new Bridge.DependentPoint { point = point, isCaptured = true, team = 0 } };
		});

		Assert.True(Host.RunUntil(() => point.IsFullyCaptured(), 220));
		Host.RunFrames(2);
		Assert.False(gate.enabled);
		PlayerLeaves();
		guards.ForceSpawn();
		Assert.True(Host.RunUntil(() => !point.IsCaptured(), 500));
		Host.RunFrames(2);
		Assert.True(gate.enabled);
	}

	// Team 0 holds the point; a guard takes it part way down and dies: the progress falls back to 0 and the point is
	// lost (free again, its seeds closed), not left held at 0 %.
	[Fact]
	public void PointTakenPartWayDownFallsBackAndIsLost()
	{
		TowerSeedPoint seed = null;
		Build(() => seed = Seed());
		Assert.True(Host.RunUntil(() => point.IsFullyCaptured(), 220));
		Assert.True(seed.enabled);

		PlayerLeaves();
		guards.ForceSpawn();
		Assert.True(Host.RunUntil(() => point.capturedPercent < 60f, 500));
		AIManager.GetAllEnemies().Single().unit.Damage(1000f, player.unit);
		Assert.True(Host.RunUntil(() => point.capturedPercent == 0f, 400));
		Host.RunFrames(2);
		Assert.Equal(CapturePoint.State.Free, point.state);
		Assert.False(seed.enabled);
	}

	// A guard that sees a point fully held by the other team walks onto it and takes it back for its team.
	[Fact]
	public void MonsterRetakesAPointHeldByTheOtherTeam()
	{
		Build(() =>
		{
			var capture = guardPrefab.AddComponent<CapturePointState>();
			capture.priority = 1;
			capture.AgroDistance = 10f;
			guards.routes.points[0].teamPoints[0].startPoints[0].transform.position = new Vector3(0, 0, 8);
		});
		Assert.True(Host.RunUntil(() => point.IsFullyCaptured(), 220));
		Assert.Equal(0, point.CapturedByTeam());

		player.transform.position = new Vector3(60, 0, 60);
		guards.ForceSpawn();
		Assert.True(Host.RunUntil(() => !point.IsCaptured(), 600));
		Assert.Equal(1, point.CapturedByTeam());
	}
}
