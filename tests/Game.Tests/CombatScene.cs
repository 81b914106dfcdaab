using System.Collections.Generic;
using UnityEngine;
using static MatchScene;

// Builds the parts of the match scene (scene 2) that guns and abilities run in: the scene's managers, the local
// player made from its prefab by GameManager, and a monster-like target of the other team.
public class CombatScene
{
	public GameObject player, monster, gunPrefab, swordPrefab, spawn;
	public Player localPlayer;
	public Health monsterHealth;
	public const string GunId = "rifle-0001";

	// A melee weapon's prefab: each swing hits every unit in a sector ahead.
	public static GameObject SwordPrefab()
	{
		var melee = MenuScenes.GunPrefab("Sword", typeof(FireCtrlMelee)).GetComponent<FireCtrlMelee>();
		melee.frequency = 2f;
		melee.sectorRadius = new LevelingFloat(2f);
		melee.sectorAngle = new LevelingFloat(90f);
		melee.UnlimitedAmmo = true;
		return melee.gameObject;
	}

	// A crit perk: its affector prefab gives the gun a critical strike (chance 1, x2).
	public static GameObject CritPrefab()
	{
		var crit = Host.Prefab(new GameObject("CritPerk"));
		var af = crit.AddComponent<AffectorCriticalStrikes>();
		af.criticalChance = 1f; af.criticalMult = 2f;
		return crit;
	}

	static GunController.GunSettings Settings(string name, GunController.Type type, GameObject prefab)
	{
		return Gun(name, new GunController.Prototype { type = type, prefab = prefab,
			damageMin = 10, damageMax = 20, clipSizeMin = 3, clipSizeMax = 6, reloadTimeMin = 1, reloadTimeMax = 2 });
	}

	public static GunController.SpecificGun Rifle(params string[] perks)
	{
		return new GunController.SpecificGun { uniqueId = GunId, prototype = "rifle", damage = 10, clipSize = 3, reloadTime = 1, perks = perks };
	}

	public static GunController.SpecificGun Sword()
	{
		return new GunController.SpecificGun { uniqueId = "sword-0001", prototype = "sword", damage = 20, clipSize = 1, reloadTime = 1 };
	}

	// An ability of the player's prefab: wind-up, rage cost, cooldown, and affectors put on units in its circle.
	public static GameObject AbilityPrefab(params Affector[] inCircle)
	{
		var a = Host.Prefab(new GameObject("Stomp"));
		var ab = a.AddComponent<Ability>();
		ab.abilityId = "stomp";
		ab.rageCost = new LevelingFloat(20);
		ab.coolDownTime = new LevelingFloat(5);
		ab.precastTime = new LevelingFloat(0.5f);
		ab.circleRadius = new LevelingFloat(5);
		ab.affectorsInCircle = inCircle;
		return a;
	}

	// An affector prefab of type T lasting seconds.
	public static T AffectorPrefab<T>(float seconds) where T : Affector
	{
		var af = Host.Prefab(new GameObject(typeof(T).Name)).AddComponent<T>();
		af.time = new LevelingFloat(seconds);
		return af;
	}

	public static GameObject PlayerPrefab(GameObject minimapIcon, bool remote = false, GameObject ability = null)
	{
		var p = Host.Prefab(new GameObject("Player"));
		p.tag = "Player";
		p.AddComponent<Rigidbody>();
		var col = p.AddComponent<CapsuleCollider>();
		col.radius = 0.5f; col.height = 2f; col.center = new Vector3(0, 1, 0);
		p.AddComponent<PhotonView>();
		var h = p.AddComponent<HealthPlayer>();
		h.bodyType = GroupCtrl.BodyType.Biological;
		h.myGroup = GroupCtrl.Group.Player;
		var move = p.AddComponent<PlayerMovementController>();
		move.rotationBone = p.transform;
		p.AddComponent<PlayerInputController>();
		p.AddComponent<PlayerBehaviourController>();
		var guns = p.AddComponent<PlayerGunController>();
		guns.gunPosition = Go("GunPos", p, new Vector3(0, 1, 0.3f)).transform;
		guns.gunFirePos = Go("FirePos", p, new Vector3(0, 1, 0.8f)).transform;
		var shower = Go("MinimapIcon", p).AddComponent<MinimapObjectShower>();
		shower.spriteTemplate = minimapIcon;
		shower.type = MinimapObjectShower.minimapObjetType.player;
		var abilities = p.AddComponent<AbilityController>();
		if (ability != null) abilities.abilities = new[] { new AbilityTemplate { abilityPrefab = ability } };
		if (remote) p.AddComponent<NavMeshObstacle>();
		p.AddComponent<AffectorsReceiver>();
		var pl = p.AddComponent<Player>();
		pl.enableAutoFiring = false;
		pl.remotePlayer = remote;
		return p;
	}

	// A monster-like target: collider, Health with its body type and group, a behaviour controller and a receiver.
	public static GameObject Monster(Vector3 pos, GroupCtrl.BodyType body, float health)
	{
		var m = new GameObject("Monster");
		m.transform.position = pos;
		var col = m.AddComponent<BoxCollider>();
		col.size = new Vector3(1, 2, 1); col.center = new Vector3(0, 1, 0);
		var h = m.AddComponent<Health>();
		h.bodyType = body;
		h.myGroup = GroupCtrl.Group.Monster;
		h.health = new LevelingFloat(health);
		h.drawHealth = false;
		h.playDeathSound = false;
		m.AddComponent<StaticBehaviourCtrl>().innerId = 7;
		m.AddComponent<AffectorsReceiver>();
		return m;
	}

	// The loadout (owned and equipped guns) is what the menu left; by default the rifle alone.
	public static CombatScene Build(params GunController.SpecificGun[] loadout) { return Build(null, loadout); }

	public static CombatScene Build(GameObject ability, params GunController.SpecificGun[] loadout)
	{
		if (loadout.Length == 0) loadout = new[] { Rifle() };
		var s = new CombatScene();
		PhotonNetwork.offlineMode = true;
		PlayFabEquipmentCtrl.loaded = true;   // the menu has loaded the loadout
		GameState.OnStartGame();
		s.gunPrefab = GunPrefab();
		s.swordPrefab = SwordPrefab();
		var critPrefab = CritPrefab();
		var icon = Host.Prefab(new GameObject("Icon"));
		icon.AddComponent<UISprite>();
		var playerPrefab = PlayerPrefab(icon, false, ability);
		playerPrefab.GetComponent<Player>().remotePlayerPrefab = PlayerPrefab(icon, true);
		Host.Build(() =>
		{
			var cam = MainCamera();
			var sounds = new GameObject("SoundCollideCtrl").AddComponent<SoundCollideCtrl>();
			sounds.listener = cam.AddComponent<AudioListener>();
			sounds.maxDistance = 100;
			GuiSounds();
			Ground();
			new GameObject("GroupCtrl").AddComponent<GroupCtrl>();
			Viewed<HealthSync>("HealthSync");
			Viewed<WaveController>("WaveController");
			Viewed<TowersController>("TowersController");

			Guns(Settings("rifle", GunController.Type.middle, s.gunPrefab), Settings("sword", GunController.Type.sword, s.swordPrefab));
			Viewed<GunAffectorsController>("GunAffectorsController").gunAffectorsList = new[] { new GunAffectorsController.GunAffectors { name = "crit", chance = 1f, affectorPrefabs = new[] { critPrefab } } };

			Equipment.This = Go("Equipment").AddComponent<Equipment>();

			s.spawn = new GameObject("Spawn0");
			var manager = Viewed<GameManager>("GameManager");
			manager.playerPrefab = playerPrefab;
			manager.teamSpawn1 = new[] { s.spawn };
			manager.teamSpawn2 = new[] { s.spawn };
			manager.spawnAI = false;

			Viewed<InGameStatisticCtrl>("InGameStatisticCtrl");
			var hud = new GameObject("HUD");
			hud.AddComponent<NGUIHealthBarsController>();
			var map = Go("MiniMap", hud).AddComponent<NGUIMiniMapController>();
			map.container = Go("Container", map.gameObject).AddComponent<UIWidget>();
			map.basicMapSprite = Go("Map", map.gameObject).AddComponent<UISprite>();
			map.leftButtomWorldPoint = new Vector2(-50, -50);
			map.RightTopWorldPoint = new Vector2(50, 50);
			MainHud(hud, hud);

			s.monster = Monster(new Vector3(0, 0, 10), GroupCtrl.BodyType.Mechanical, 100);
			// The map's static units of the other team stand in Walls, which sets their team (1).
			var walls = new GameObject("Walls").AddComponent<Walls>();
			walls.wallsInfo.Add(new Walls.WallInfo { team = 1, wall = s.monster });
		});
		// The owned gun and the equipped loadout, as the menu left them.
		var ids = new List<string>();
		foreach (var gun in loadout) { GunController.AddGun(gun); ids.Add(gun.uniqueId); }
		Equipment.Guns = ids.ToArray();
		// What PhotonNet tells every object once all players have loaded and inited the level.
		PhotonNet.SendMsg("WhenAllLoaded");
		PhotonNet.SendMsg("WhenAllInited");
		s.localPlayer = Player.localPlayer;
		s.player = s.localPlayer.gameObject;
		s.monsterHealth = s.monster.GetComponent<Health>();
		return s;
	}

	// Another client's player of the other team, made as the game makes it when that player joins.
	public Player Enemy(Vector3 pos)
	{
		return Player.CreateRemotePlayer(pos, Quaternion.identity, 1, 77, 1, "Enemy").GetComponent<Player>();
	}
}
