using System.Collections.Generic;
using UnityEngine;
using static MatchScene;

// The towers' part of the match scene (scene 2) as the scene holds it, for the tower tests: the main camera looking
// down with MoneyController, the terrain (layer 8), TowersController with one tower layer (10x10, nodes of 2 units)
// and one seed point, TowersFactory with turret prefabs of two ranks and a bomb built of the game's components, TowersStore, the
// drag button (TowerUIHandler), NGUIManipulateTower with its three button prefabs, TouchCtrl, and the managers that
// damage needs.
// The local player (id 1, team 0) stands aside inactive: the tests look at towers, not at the hero.
public class TowerScene
{
	public Camera camera;
	public MoneyController money;
	public TowersController towers;
	public TowersFactory factory;
	public TowerUIHandler dragButton;
	public NGUIManipulateTower manipulate;
	public GameObject seed;
	public Player player;

	public const int TurretPrice = 30, TurretUpgradePrice = 50, BombPrice = 20, StartMoney = 100;

	// A tower prefab as the towers share it: TowerHealth first (its Awake adds the UnitBase that Turel's Awake looks
	// up), the Tower and its controller.
	public static GameObject TowerPrefab(Tower.Type type, int price, float buildingTime)
	{
		var go = Host.Prefab(new GameObject(type.ToString()));
		go.layer = LayerMask.NameToLayer("Tower");
		var health = go.AddComponent<TowerHealth>();
		health.drawHealth = false;
		health.playDeathSound = false;
		health.health = new LevelingFloat(100);
		var tower = go.AddComponent<Tower>();
		tower.towerType = type;
		tower.price = new LevelingInt(price);
		tower.buildingTime = new LevelingFloat(buildingTime);
		tower.towerRotationType = Turel.RotationType.RotType_None;
		tower.radius = 10;
		go.AddComponent<TowerBehaviourCtrl>();
		return go;
	}

	// A turret prefab: a tower with its body, one attack point, and the gun (FireCtrl as towers use it) on a child.
	public static GameObject TurretPrefab(int price, float damage)
	{
		var go = TowerPrefab(Tower.Type.Type_Turret, price, 1);
		var tower = go.GetComponent<Tower>();
		var body = go.AddComponent<SphereCollider>();
		body.center = Vector3.up;
		tower.attackPoints = new[] { Go("attackPoint", go, new Vector3(1.5f, 0, 0)).transform };
		var gun = Go("gun", go, Vector3.up);
		var fire = gun.AddComponent<FireCtrl>();
		fire.forTower = true;
		fire.spawnPoint = gun.transform;
		fire.damage = new LevelingFloat(damage);
		fire.frequency = 2;
		fire.UnlimitedAmmo = true;
		fire.bulletSoundType = SoundCollideCtrl.BulletSoundType.None;
		return go;
	}

	// A bomb tower prefab: no gun; TowerBomb arms when an enemy enters its trigger and hits around it on exploding.
	public static GameObject BombPrefab(int price)
	{
		var go = Host.Prefab(new GameObject("bomb"));
		go.layer = LayerMask.NameToLayer("Tower");
		var health = go.AddComponent<TowerHealth>();
		health.drawHealth = false;
		health.playDeathSound = false;
		var tower = go.AddComponent<Tower>();
		tower.towerType = Tower.Type.Type_Bomb;
		tower.price = new LevelingInt(price);
		tower.buildingTime = new LevelingFloat(0.5f);
		tower.towerRotationType = Turel.RotationType.RotType_None;
		go.AddComponent<TowerBehaviourCtrl>();
		var bomb = go.AddComponent<TowerBomb>();
		bomb.maxDamage = new LevelingFloat(50);
		bomb.minDamage = new LevelingFloat(10);
		bomb.explosionDelay = new LevelingFloat(0.5f);
		bomb.distance = 3;
		var trigger = go.AddComponent<SphereCollider>();
		trigger.isTrigger = true;
		trigger.radius = 2;
		return go;
	}

	static GameObject Button(string name, GameObject parent = null)
	{
		var go = Go(name, parent);
		go.AddComponent<UIButton>();
		Go("Label", go).AddComponent<UILabel>();
		Go("selection_sprite", go);
		return go;
	}

	public static TowerScene Build()
	{
		var s = new TowerScene();
		PhotonNetwork.offlineMode = true;
		Host.Build(() =>
		{
			new GameObject("GameState").AddComponent<GameState>().state = GameState.State.InGame;

			var managers = new GameObject("GameManager");
			managers.AddComponent<PhotonView>().viewID = 900;
			managers.AddComponent<EventsHistory>();
			managers.AddComponent<HealthSync>();
			managers.AddComponent<AIManager>();
			managers.AddComponent<WaveController>();
			managers.AddComponent<GroupCtrl>();
			new GameObject("HealthBars").AddComponent<NGUIHealthBarsController>();

			var cam = MainCamera(901);
			cam.transform.position = new Vector3(0, 20, 0);
			cam.transform.rotation = Quaternion.Euler(90, 0, 0);
			s.camera = cam.GetComponent<Camera>();
			s.money = cam.GetComponent<MoneyController>();
			s.money.startSessionMouneyCount = StartMoney;
			s.money.moneyTickDelay = 1000;

			var layer = new GameObject("TowerLayer");
			layer.transform.localScale = new Vector3(10, 0.2f, 10);
			layer.AddComponent<BoxCollider>();
			layer.AddComponent<MeshRenderer>();
			// The terrain under everything, on layer 8 where a drag off the tower layers looks for the ground.
			Ground().layer = 8;
			s.seed = Go("SeedPoint", null, new Vector3(20, 0, 0));
			s.seed.AddComponent<SphereCollider>();
			s.seed.AddComponent<TowerSeedPoint>();

			s.towers = Viewed<TowersController>("TowersController", 902);
			var tc = s.towers.gameObject;
			s.towers.towerLayers = new List<TowersController.TowerLayer> {
				new TowersController.TowerLayer { layerMesh = layer, teamId = 0, permission = TowersController.LayerPermission.teammates } };
			s.towers.cellSize = new Vector2(2f / 0.393701f, 2f / 0.393701f);
			s.towers.snapDistance = 2;
			s.towers.SeedPoints = new[] { s.seed };
			s.towers.visibilityLayers = new[] { "Default" };

			var ghost = Host.Prefab(new GameObject("turret_ghost"));
			ghost.AddComponent<MeshRenderer>();
			s.factory = tc.AddComponent<TowersFactory>();
			s.factory.towerPrefabs = new[] { new TowersFactory.TowerPrefab {
				upgrades = new List<GameObject> { TurretPrefab(TurretPrice, 10), TurretPrefab(TurretUpgradePrice, 20) }, ghost = ghost },
				new TowersFactory.TowerPrefab { upgrades = new List<GameObject> { BombPrefab(BombPrice) }, ghost = ghost } };
			var store = tc.AddComponent<TowersStore>();
			store.moneyCtrl = s.money;

			var ui = new GameObject("UI Root");
			var root = ui.AddComponent<UIRoot>();
			s.dragButton = Button("TowerButton", ui).AddComponent<TowerUIHandler>();
			s.dragButton.towerType = Tower.Type.Type_Turret;
			s.manipulate = Go("Manipulate", ui).AddComponent<NGUIManipulateTower>();
			s.manipulate.root = root;
			s.manipulate.anchor = s.manipulate.transform;
			s.manipulate.sellTowerPrefab = Host.Prefab(Button("Sell"));
			s.manipulate.cancelTowerPrefab = Host.Prefab(Button("Cancel"));
			s.manipulate.upgradeTowerPrefab = Host.Prefab(Button("Upgrade"));
			new GameObject("TouchCtrl").AddComponent<TouchCtrl>();

			var hero = new GameObject("Player");
			hero.SetActive(false);
			s.player = hero.AddComponent<Player>();
			s.player.playerId = 1;
			s.player.teamID = 0;
			Player.localPlayer = s.player;
		});
		Host.RunFrames(2);
		return s;
	}

	public Vector3 Screen(Vector3 world) { return camera.WorldToScreenPoint(world); }

	// Drags the tower button to a point of the ground and lets go there.
	public void Drag(Vector3 to)
	{
		Input.mousePosition = Screen(to);
		UICamera.Notify(dragButton.gameObject, "OnPress", true);
		UICamera.Notify(dragButton.gameObject, "OnDrag", new Vector2(5, 5));
		Host.Frame();
		UICamera.Notify(dragButton.gameObject, "OnPress", false);
		UICamera.Notify(dragButton.gameObject, "OnHover", false);
		Host.Frame();
	}

	// A tap on the game layer (TouchCtrl reads the mouse) at a point of the world.
	public void Tap(Vector3 at)
	{
		Input.mousePosition = Screen(at);
		Input.SetMouseButton(0, true);
		Host.Frame();
		Input.SetMouseButton(0, false);
		Host.Frame();
	}

	// The full NGUI click on a button the manipulate panel made (found by its prefab's name).
	public bool Click(string button)
	{
		var go = GameObject.Find(button + "(Clone)");
		if (go == null) return false;
		UICamera.Notify(go, "OnPress", true);
		UICamera.Notify(go, "OnPress", false);
		UICamera.Notify(go, "OnClick", null);
		UICamera.Notify(go, "OnHover", false);
		Host.Frame();
		return true;
	}

	// A monster of team 1 on a wave, as the waves hold it (AIEnemy with its health and body; no AI states), on a layer of
// its own: the turret's sight is stopped by the level (Default), not by monsters.
	public GameObject Monster(Vector3 at, Wave wave)
	{
		GameObject go = null;
		Host.Build(() =>
		{
			go = new GameObject("monster");
			go.layer = 9;
			go.transform.position = at;
			go.AddComponent<Rigidbody>();
			go.AddComponent<CapsuleCollider>().center = Vector3.up;
			go.AddComponent<NavMeshAgent>();
			go.AddComponent<NavMeshObstacle>();
			// The health first: its Awake adds the UnitBase that AIEnemy's OnEnable looks up.
			var h = go.AddComponent<EnemyHealth>();
			h.drawHealth = false;
			h.playDeathSound = false;
			h.health = new LevelingFloat(100);
			var ai = go.AddComponent<AIEnemy>();
			wave.GetEnemies().Add(new Wave.Enemy { go = go, aiEnemy = ai });
		});
		UnitBase.Find(go).InitOther(1);
		return go;
	}
}
