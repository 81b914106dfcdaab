using System.Linq;
using UnityEngine;
using Xunit;
using static MatchScene;

// The trap, gum, teleport and rocket towers at work, and a tower built by a tap on the game layer.
public class SpecialTowerTests : EngineTest
{
	static float Health(GameObject m) { return UnitBase.Find(m).health.CurrHealth(); }

	static void Trigger(GameObject go, float radius)
	{
		var c = go.AddComponent<SphereCollider>();
		c.isTrigger = true;
		c.radius = radius;
	}

	// The gun of a tower that fires projectiles (FireCtrlProjectile), on a child one unit up.
	static void Gun(GameObject tower, GameObject projectile, float damage, float frequency)
	{
		var gun = Go("gun", tower, Vector3.up);
		var fire = gun.AddComponent<FireCtrlProjectile>();
		fire.spawnPoint = gun.transform;
		fire.projectilePrefab = projectile;
		fire.damage = new LevelingFloat(damage);
		fire.frequency = frequency;
		fire.UnlimitedAmmo = true;
		fire.bulletSoundType = SoundCollideCtrl.BulletSoundType.None;
	}

	// Trap: hits every enemy within 3 units when an enemy stands on it, 30 a hit, twice, a hit a second.
	static GameObject TrapPrefab()
	{
		var go = TowerScene.TowerPrefab(Tower.Type.Type_Trap, 10, 0.1f);
		go.AddComponent<MeshRenderer>();
		var trap = go.AddComponent<TowerTrap>();
		trap.maxDamage = new LevelingFloat(30);
		trap.distance = 3;
		trap.coolDawn = new LevelingFloat(1);
		trap.countOfHit = new LevelingFloat(2);
		Trigger(go, 1);
		return go;
	}

	// Gum: a sticky pad (40 at its centre down to 10 at 4 units, a hit a second) and a gun that fires gum.
	static GameObject GumPrefab()
	{
		var go = TowerScene.TowerPrefab(Tower.Type.Type_Gum, 10, 0.1f);
		var gum = go.AddComponent<TowerGum>();
		gum.maxDamage = 40;
		gum.minDamage = 10;
		gum.distance = 4;
		gum.coolDawn = 1;
		Trigger(go, 1);
		var projectile = Host.Prefab(new GameObject("gum"));
		projectile.AddComponent<GumProjectile>();
		Gun(go, projectile, 5, 1);
		return go;
	}

	static GameObject TeleportPrefab()
	{
		var go = TowerScene.TowerPrefab(Tower.Type.Type_Teleport, 10, 0.1f);
		go.AddComponent<TowerTeleport>().cooldown = 2;
		Trigger(go, 1);
		return go;
	}

	// Rocket: fires a rocket every 2 s that flies its spline in 1 s and hits 25 within 2.5 units of where it lands.
	static GameObject RocketPrefab()
	{
		var go = TowerScene.TowerPrefab(Tower.Type.Type_Rocket, 10, 0.1f);
		go.AddComponent<SphereCollider>().center = Vector3.up;
		var rocket = Host.Prefab(new GameObject("rocket"));
		var projectile = rocket.AddComponent<TowerRocketProjectile>();
		projectile.damageRadius = 2.5f;
		projectile.bulletSoundType = SoundCollideCtrl.BulletSoundType.None;
		rocket.AddComponent<SplineController>();
		Gun(go, rocket, 25, 0.5f);
		return go;
	}

	// The local player's body, active with its capsule; his own scripts stay still (Player and gun controller
	// disabled): the tests look at towers, not at the hero.
	static void Hero(TowerScene s, Vector3 at)
	{
		var go = s.player.gameObject;
		go.transform.position = at;
		go.AddComponent<Rigidbody>().useGravity = false;
		go.AddComponent<CapsuleCollider>();
		go.AddComponent<PlayerGunController>().enabled = false;
		s.player.enabled = false;
		go.SetActive(true);
	}

	// Each tower is bought from the TowersFactory prefabs and built by TowersController (as the hero's ability does),
	// then does its own work on the monsters of a wave (the teleport on the local player).
	[Fact]
	public void TrapGumTeleportAndRocketTowersDoTheirWork()
	{
		var s = TowerScene.Build();
		s.money.curMoneyCount = 1000;
		// The match scene's Walls: a rocket's blast walks the walls too.
		Host.Build(() => new GameObject("Walls").AddComponent<Walls>());
		var ghost = s.factory.towerPrefabs[0].ghost;
		// The teleport pad has a second rank.
		s.factory.towerPrefabs = s.factory.towerPrefabs.Concat(new[] { new[] { TrapPrefab() }, new[] { GumPrefab() },
			new[] { TeleportPrefab(), TeleportPrefab() }, new[] { RocketPrefab() } }
			.Select(p => new TowersFactory.TowerPrefab { upgrades = p.ToList(), ghost = ghost })).ToArray();
		Tower Build(Tower.Type type, Vector3 at) { return TowersController.BuildTower(type, at).tower; }
		var trap = Build(Tower.Type.Type_Trap, new Vector3(-30, 0, -30));
		Build(Tower.Type.Type_Gum, new Vector3(30, 0, -30));
		Build(Tower.Type.Type_Rocket, new Vector3(30, 0, 30));
		// The two pads are dragged from the tower button onto two nodes; the game joins them.
		s.dragButton.towerType = Tower.Type.Type_Teleport;
		s.Drag(new Vector3(-4, 0, 4));
		s.Drag(new Vector3(4, 0, 4));
		Assert.Equal(1000 - 5 * 10, s.money.GetCurMoneyCount());

		var wave = new Wave();
		WaveController.AddWave(wave);
		var onTrap = s.Monster(new Vector3(-30, 0, -29.5f), wave);
		var nearTrap = s.Monster(new Vector3(-28, 0, -30), wave);
		var pastTrap = s.Monster(new Vector3(-26, 0, -30), wave);
		var onGum = s.Monster(new Vector3(30, 0, -29.5f), wave);
		var nearGum = s.Monster(new Vector3(28, 0, -30), wave);
		var pastGum = s.Monster(new Vector3(25.5f, 0, -30), wave);
		var target = s.Monster(new Vector3(30, 0, 36), wave);
		var nearTarget = s.Monster(new Vector3(31.5f, 0, 36), wave);
		var pastTarget = s.Monster(new Vector3(30, 0, 40), wave);

		// One hit each: the trap on every enemy within its distance, the gum less with distance; the gum's shot is spent.
		Host.RunSeconds(0.5f);
		Assert.Equal(70, Health(onTrap));
		Assert.Equal(70, Health(nearTrap));
		Assert.Equal(100, Health(pastTrap));
		Assert.Equal(100 - 36.25f, Health(onGum), 2);
		Assert.Equal(100 - 25f, Health(nearGum), 2);
		Assert.Equal(100, Health(pastGum));
		Assert.Contains("Mamafaka Alert!", Host.log);
		Assert.Empty(Object.FindObjectsOfType<GumProjectile>());

		// The trap's second and last hit, and it dies; the first rocket is on its arc (the spline's midpoint).
		Host.RunSeconds(1);
		Assert.Equal(40, Health(onTrap));
		Assert.DoesNotContain(TowersController.towers, t => t.tower == trap);
		var flying = Object.FindObjectOfType<TowerRocketProjectile>();
		Assert.True(flying.transform.position.y > 1.1f);
		Assert.NotNull(GameObject.Find("2"));
		Assert.Equal(100, Health(target));
		// It lands on the target and hits what stands within damageRadius; rocket and spline are gone.
		Host.RunSeconds(1);
		Assert.True(flying == null);
		Assert.Null(GameObject.Find("2"));
		Assert.Equal(75, Health(target));
		Assert.Equal(75, Health(nearTarget));
		Assert.Equal(100, Health(pastTarget));

		// Pad A is upgraded to its second rank; the local player steps on it and comes out on B; B sends him back
		// only after the shared cooldown. A monster on a pad stays.
		var padA = TowersController.towers.Single(t => t.tower.towerType == Tower.Type.Type_Teleport && t.towerShell.transform.position.x < 0);
		TowersController.UpgradeTower(padA);
		Host.RunSeconds(0.5f);
		Assert.Equal(1, padA.tower.upgradeRank);
		Hero(s, new Vector3(-4, 1, 4));
		Host.RunFrames(3);
		Assert.Equal(4, s.player.transform.position.x, 2);
		Host.RunSeconds(1);
		Assert.Equal(4, s.player.transform.position.x, 2);
		var monster = s.Monster(new Vector3(4, 0, 4.8f), wave);
		s.player.transform.position = new Vector3(0, 1, 50);
		Host.RunSeconds(1.1f);
		s.player.transform.position = new Vector3(4, 1, 3.3f);
		Host.RunFrames(3);
		Assert.Equal(-4, s.player.transform.position.x, 2);
		Assert.Equal(4, monster.transform.position.x, 2);
	}

	// A tower button of the HUD's GameButtonPrefabs: TowerUIHandler on a UIButton with its price label.
	static GameObject TowerButton(Tower.Type type)
	{
		var go = Host.Prefab(new GameObject(type.ToString() + "Button"));
		go.AddComponent<UIButton>();
		go.AddComponent<TowerUIHandler>().towerType = type;
		Go("Label", go).AddComponent<UILabel>();
		Go("selection_sprite", go);
		return go;
	}

	// A tap on a free node of the tower layer (TouchCtrl -> NGUIBuildTowers) opens the ring of the loadout's tower
	// buttons there; a click on one builds that tower on the node. A press while the camera moves opens nothing.
	[Fact]
	public void ATapOnAFreeNodeBuildsTheChosenTower()
	{
		var s = TowerScene.Build();
		// The loadout the menu left (kept across loads): turret and bomb.
		PlayFabEquipmentCtrl.loaded = true;
		Host.Build(() => new GameObject("Equipment").AddComponent<Equipment>());
		Host.RunFrames(1);
		Equipment.Towers = new[] { Tower.Type.Type_Turret, Tower.Type.Type_Bomb };
		Equipment.Reinforcement = new string[0];
		NGUIBuildTowers build = null;
		Host.Build(() =>
		{
			Hero(s, Vector3.zero);
			CameraRig(s.camera.gameObject);
			var ui = s.manipulate.root.gameObject;
			var hudCamera = Go("Camera", ui);
			hudCamera.AddComponent<Camera>();
			hudCamera.AddComponent<UICamera>();
			var buttons = Go("GameButtonPrefabs").AddComponent<GameButtonPrefabs>();
			buttons.towers = new[] { TowerButton(Tower.Type.Type_Turret), TowerButton(Tower.Type.Type_Bomb) };
			Go("Equipment", ui).AddComponent<NGUIEquipController>().buildOnlyOnTap = true;
			build = Go("BuildTowers", ui).AddComponent<NGUIBuildTowers>();
			build.root = s.manipulate.root;
			build.anchor = build.transform;
			build.towerPreview = Host.Prefab(new GameObject("preview"));
		});
		// The player looks at the field in the tactic view (the camera leaves him).
		TouchCtrl.StartTacticCamera();
		Host.RunFrames(2);

		var node = new Vector3(2, 0.1f, 2);
		s.Tap(node);
		Host.Frame();
		Assert.True(NGUIBuildTowers.IsShown());
		var ring = build.GetComponentsInChildren<TowerUIHandler>();
		Assert.Equal(new[] { Tower.Type.Type_Turret, Tower.Type.Type_Bomb }, ring.Select(b => b.towerType));
		Assert.NotNull(GameObject.Find("preview(Clone)"));
		var turret = ring[0].gameObject;
		UICamera.Notify(turret, "OnPress", true);
		UICamera.Notify(turret, "OnPress", false);
		UICamera.Notify(turret, "OnClick", null);
		UICamera.Notify(turret, "OnHover", false);
		Host.Frame();

		var built = TowersController.towers.Single();
		Assert.Equal(Tower.Type.Type_Turret, built.tower.towerType);
		Assert.True(Vector3.Distance(node, built.towerShell.transform.position) < 0.01f);
		Assert.Same(built, built.towerNode.taken);
		Assert.Equal(TowerScene.StartMoney - TowerScene.TurretPrice, s.money.GetCurMoneyCount());
		Assert.False(NGUIBuildTowers.IsShown());
		Assert.Empty(build.GetComponentsInChildren<TowerUIHandler>());
		Assert.Null(GameObject.Find("preview(Clone)"));

		Input.mousePosition = s.Screen(-node);
		Input.SetMouseButton(0, true);
		Host.Frame();
		CameraManager.MoveCameraTo(new Vector3(0, 20, 5));
		Input.SetMouseButton(0, false);
		Host.RunFrames(2);
		Assert.False(NGUIBuildTowers.IsShown());
	}
}
