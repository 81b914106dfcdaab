using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static MatchScene;

public class MonsterTowerTests : EngineTest
{
	static string StateName(AIEnemy ai) { var s = ai.GetCurentState(); return s == null ? null : s.GetType().Name; }

	// The wave scene with the towers' shop beside TowersController: TowersFactory with a turret (tagged as the
	// scene tags towers; its gun turns, not the attack points), TowersStore paying from the camera's money. The
	// local player (team 0) stands at the given point.
	static TowersController Build(System.Func<GameObject> makeMonster, Vector3 playerAt, System.Action<GameObject, TowersController> more)
	{
		TowersController towers = null;
		Host.Build(() =>
		{
			var monster = makeMonster();
			var managers = WaveScene.Managers(monster);
			towers = managers.GetComponent<TowersController>();
			var money = GameObject.Find("Listener").GetComponent<MoneyController>();
			money.startSessionMouneyCount = 100;
			var turret = TowerScene.TurretPrefab(30, 10);
			turret.tag = "Tower";
			turret.GetComponent<Tower>().rotaryPart = turret.transform.Find("gun");
			managers.AddComponent<TowersFactory>().towerPrefabs = new[] { new TowersFactory.TowerPrefab {
				upgrades = new List<GameObject> { turret }, ghost = Host.Prefab(new GameObject("ghost")) } };
			managers.AddComponent<TowersStore>().moneyCtrl = money;
			WaveScene.Match(playerAt);
			WaveScene.Walls();
			more(monster, towers);
		});
		Host.Frame();
		return towers;
	}

	// A tower built on a wave monster's way: the monster takes the tower's attack point, stands there and
	// hits the tower until it dies and is removed, then walks on along its route.
	[Fact]
	public void WaveMonsterBreaksATowerOnItsWayAndWalksOn()
	{
		Build(() => WaveScene.Monster("Goblin", health: 1000f), new Vector3(0, 0, 100), (goblinPrefab, towers) =>
		{
			var start0 = WaveScene.Point("t0-start", Vector3.zero, WaveScene.Point("t0-end", new Vector3(40, 0, 0)));
			var start1 = WaveScene.Point("t1-start", new Vector3(0, 0, 200), WaveScene.Point("t1-end", new Vector3(40, 0, 200)));
			WaveScene.Waves(WaveScene.WavesXml, start0, start1, goblinPrefab);
		});
		var built = TowersController.BuildTower(Tower.Type.Type_Turret, new Vector3(20, 0, 3));
		Assert.NotNull(built);
		var tower = built.tower;
		AIEnemy goblin = null;
		Assert.True(Host.RunUntil(() => (goblin = AIManager.GetAllEnemies().FirstOrDefault(e => e.transform.position.z < 100)) != null, 300));

		Assert.True(Host.RunUntil(() => StateName(goblin) == "AttackTowerState", 200));
		Assert.Same(goblin.gameObject, tower.attackPointsCoverage[0]);
		var stand = tower.attackPoints[0].position;
		Assert.True(Host.RunUntil(() => Vector3.Distance(goblin.transform.position, stand) < 1.3f, 100));
		Assert.True(Host.RunUntil(() => built.towerHealth.CurrHealth() < 100f, 40));

		// The player comes near: the monster leaves the tower for him and frees its point; he goes, it comes back.
		var player = Player.localPlayer;
		player.transform.position = goblin.transform.position + new Vector3(0, 0, -3);
		Assert.True(Host.RunUntil(() => StateName(goblin) == "AttackPlayerState", 40));
		Assert.Null(tower.attackPointsCoverage[0]);
		player.transform.position = new Vector3(0, 0, 100);
		Assert.True(Host.RunUntil(() => StateName(goblin) == "AttackTowerState", 100));
		Assert.Same(goblin.gameObject, tower.attackPointsCoverage[0]);

		Assert.True(Host.RunUntil(() => built.towerHealth.IsDead(), 300));
		var shell = built.towerShell;
		Host.RunFrames(2);
		Assert.DoesNotContain(built, TowersController.towers);
		Assert.True(shell == null);

		Assert.True(Host.RunUntil(() => StateName(goblin) == "MoveState" && goblin.transform.position.x > 30f, 200));
	}

	// A scene turret of a team (a static unit), closed at the start as the point's turrets stand, with its gun.
	static Turel SceneTurret(int team, Vector3 at)
	{
		var go = Go("Turret" + team, null, at);
		go.AddComponent<PhotonView>().viewID = 910 + team;
		var health = go.AddComponent<Health>();
		health.health = new LevelingFloat(100);
		health.myGroup = GroupCtrl.Group.Tower;
		health.drawHealth = false;
		go.AddComponent<StaticBehaviourCtrl>().innerId = 100 + team;
		go.AddComponent<SphereCollider>().center = Vector3.up;
		var turel = go.AddComponent<Turel>();
		turel.teamId = team;
		turel.DeactivateOnStart = true;
		turel.towerRotationType = Turel.RotationType.RotType_None;
		var gun = Go("gun", go, Vector3.up);
		var fire = gun.AddComponent<FireCtrl>();
		fire.forTower = true;
		fire.spawnPoint = gun.transform;
		fire.damage = new LevelingFloat(10);
		fire.frequency = 2;
		fire.UnlimitedAmmo = true;
		fire.bulletSoundType = SoundCollideCtrl.BulletSoundType.None;
		return turel;
	}

	// A point's turret and tower-layer policies. Team 0 captures: its turret opens and shoots team 1's
	// unit, the listed layer goes to team 0 for teammates to build on. Team 0 loses it: its turret closes, the layer
	// goes back (team 1, nobody builds). Team 1 captures: team 1's turret opens.
	[Fact]
	public void PointTurretsAndTowerLayersFollowCaptureAndLoss()
	{
		CapturePoint point = null;
		WaveBehaviour guards = null;
		Turel turret0 = null, turret1 = null;
		var layer = new TowersController.TowerLayer { teamId = 1, permission = TowersController.LayerPermission.nobody };
		Build(() => WaveScene.Monster("Guard", health: 1000f, attacks: false), Vector3.zero, (guard, towers) =>
		{
			point = WaveScene.CapturePoint("Mill", Vector3.zero);
			guards = WaveScene.TeamWaves("Guards", CapturePointTests.GuardXml, 1, WaveScene.Point("guard-start", new Vector3(0, 0, 30), WaveScene.Point("guard-end", new Vector3(0, 0, 1))), guard);
			guards.spawnOnTimer = false;
			turret0 = SceneTurret(0, new Vector3(5, 0, 0));
			turret1 = SceneTurret(1, new Vector3(-5, 0, 0));
			layer.layerMesh = Go("TowerLayer", null, new Vector3(40, 0, -20));
			layer.layerMesh.transform.localScale = new Vector3(10, 0.2f, 10);
			layer.layerMesh.AddComponent<BoxCollider>();
			layer.layerMesh.AddComponent<MeshRenderer>();
			var towerLayers = layer.layerMesh;
			towers.towerLayers.Add(layer);
			towers.cellSize = new Vector2(2f / 0.393701f, 2f / 0.393701f);
			foreach (var holder in point.teamActions)
			{
				holder.AddComponent<ActivateTurelOnCaptured>().turels = new[] { turret0, turret1 };
				var layers = holder.AddComponent<ActivateTowerLayersOnCaptured>();
				layers.TowerLayers = new[] { towerLayers };
				layers.teamWhenCaptured = 0;
				layers.permissionWhenCaptured = TowersController.LayerPermission.teammates;
				layers.teamWhenLost = 1;
				layers.permissionWhenLost = TowersController.LayerPermission.nobody;
			}
		});
		System.Func<Vector3, TowersController.BuiltTower> build = at => TowersController.AIBuiltTower(Tower.Type.Type_Turret, at, 5, 0);
		Assert.True(turret0.isStoped && turret1.isStoped);
		Assert.Null(build(new Vector3(40, 0, -20)));

		Assert.True(Host.RunUntil(() => point.IsFullyCaptured(), 220));
		Assert.False(turret0.isStoped);
		Assert.True(turret1.isStoped);
		Assert.Equal(0, layer.teamId);
		Assert.Equal(new Color(0, 1, 0, 0), layer.layerMesh.GetComponent<MeshRenderer>().material.color);
		Assert.NotNull(build(new Vector3(40, 0, -20)));

		Player.localPlayer.transform.position = new Vector3(30, 0, 60);
		guards.ForceSpawn();
		Host.RunFrames(2);
		var guardHealth = AIManager.GetAllEnemies().Single().health;
		Assert.True(Host.RunUntil(() => guardHealth.transform.position.z < 12f, 200));
		Assert.Equal(1000f, guardHealth.CurrHealth());
		Assert.True(Host.RunUntil(() => guardHealth.CurrHealth() < 1000f, 40));
		Assert.True(Host.RunUntil(() => !point.IsCaptured(), 800));
		Assert.True(turret0.isStoped && turret1.isStoped);
		Assert.Equal(1, layer.teamId);
		Assert.Equal(TowersController.LayerPermission.nobody, layer.permission);
		Assert.Null(build(new Vector3(44, 0, -20)));
		float left = guardHealth.CurrHealth();

		Assert.True(Host.RunUntil(() => point.IsFullyCaptured(), 500));
		Assert.Equal(1, point.CapturedByTeam());
		Assert.False(turret1.isStoped);
		Assert.True(turret0.isStoped);
		Assert.Equal(left, guardHealth.CurrHealth());
	}
}
