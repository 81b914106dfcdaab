using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// Builds the parts of the match scene (scene 2) that guns and abilities run in: the scene's managers, the local
// player made from its prefab by GameManager, and a monster-like target of the other team.
public class CombatScene
{
	public GameObject player, monster, gunPrefab, swordPrefab, spawn;
	public Player localPlayer;
	public Health monsterHealth;
	public const string GunId = "rifle-0001";

	// Unity's serializer never leaves an inspector array, list or serializable class null: fill them as it would.
	public static T Inspector<T>(T obj, int depth = 0) where T : class
	{
		for (var t = obj.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true))) continue;
				var ft = f.FieldType;
				var v = f.GetValue(obj);
				if (v == null)
				{
					if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(ft);
					else if (ft.IsClass && ft.IsDefined(typeof(SerializableAttribute), false) && !typeof(UnityEngine.Object).IsAssignableFrom(ft) && ft != typeof(string)
						&& !typeof(Delegate).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null && depth < 4)
						v = Inspector(Activator.CreateInstance(ft), depth + 1);
					else continue;
					f.SetValue(obj, v);
				}
			}
		return obj;
	}

	public static T Add<T>(GameObject go) where T : Component { return Inspector(go.AddComponent<T>()); }
	// For the game's internal classes (HealthPlayer, PlayerBehaviourController).
	public static Component Add(GameObject go, string type) { return Inspector(go.AddComponent(typeof(Player).Assembly.GetType(type))); }

	public static GameObject Child(GameObject parent, string name, Vector3 localPos)
	{
		var go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.transform.localPosition = localPos;
		return go;
	}

	// The gun's prefab: a FireCtrl whose shots leave from spawnPoint.
	public static GameObject GunPrefab(float frequency = 10f)
	{
		GameObject gun = null;
		Host.Build(() => { gun = new GameObject("Rifle"); Host.Prefab(gun);
		var fire = Add<FireCtrl>(gun);
		fire.spawnPoint = Child(gun, "spawn", new Vector3(0, 0, 0.5f)).transform;
		fire.frequency = frequency;
		fire.shootingDistance = 30f;
		fire.horizontalSpreading = 0f;
		fire.verticalSpreading = 0f;
		fire.bulletMaxOffset = 0f;
		fire.bodyTypeMultipliers = new[] { new FireCtrlBase.DamageMultiplierForBodyType { bodyType = GroupCtrl.BodyType.Mechanical, multiplier = 1.5f } };
		});
		return gun;
	}

	// A melee weapon's prefab: each swing hits every unit in a sector ahead.
	public static GameObject SwordPrefab()
	{
		GameObject sword = null;
		Host.Build(() =>
		{
			sword = new GameObject("Sword"); Host.Prefab(sword);
			var melee = Add<FireCtrlMelee>(sword);
			melee.spawnPoint = Child(sword, "spawn", Vector3.zero).transform;
			melee.frequency = 2f;
			melee.sectorRadius = new LevelingFloat(2f);
			melee.sectorAngle = new LevelingFloat(90f);
			melee.UnlimitedAmmo = true;
		});
		return sword;
	}

	// A crit perk: its affector prefab gives the gun a critical strike (chance 1, x2).
	public static GameObject CritPrefab()
	{
		GameObject crit = null;
		Host.Build(() =>
		{
			crit = new GameObject("CritPerk"); Host.Prefab(crit);
			var af = Add<AffectorCriticalStrikes>(crit);
			af.criticalChance = 1f; af.criticalMult = 2f;
		});
		return crit;
	}

	static GunController.GunSettings Settings(string name, GunController.Type type, GameObject prefab)
	{
		var settings = Inspector(new GunController.GunSettings());
		settings.name = name;
		settings.unlocked = true;
		settings.defaultPrototype.type = type;
		settings.defaultPrototype.prefab = prefab;
		settings.defaultPrototype.damageMin = 10; settings.defaultPrototype.damageMax = 20;
		settings.defaultPrototype.clipSizeMin = 3; settings.defaultPrototype.clipSizeMax = 6;
		settings.defaultPrototype.reloadTimeMin = 1; settings.defaultPrototype.reloadTimeMax = 2;
		return settings;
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
		GameObject a = null;
		Host.Build(() =>
		{
			a = new GameObject("Stomp"); Host.Prefab(a);
			var ab = Add<Ability>(a);
			ab.abilityId = "stomp";
			ab.rageCost = new LevelingFloat(20);
			ab.coolDownTime = new LevelingFloat(5);
			ab.precastTime = new LevelingFloat(0.5f);
			ab.circleRadius = new LevelingFloat(5);
			ab.affectorsInCircle = inCircle;
		});
		return a;
	}

	// An affector prefab of type T lasting seconds.
	public static T AffectorPrefab<T>(float seconds) where T : Affector
	{
		T af = null;
		Host.Build(() =>
		{
			var go = new GameObject(typeof(T).Name); Host.Prefab(go);
			af = Add<T>(go);
			af.time = new LevelingFloat(seconds);
		});
		return af;
	}

	public static GameObject PlayerPrefab(GameObject minimapIcon, bool remote = false, GameObject ability = null)
	{
		GameObject p = null;
		Host.Build(() => { p = new GameObject("Player"); Host.Prefab(p);
		p.tag = "Player";
		Add<Rigidbody>(p);
		var col = p.AddComponent<CapsuleCollider>();
		col.radius = 0.5f; col.height = 2f; col.center = new Vector3(0, 1, 0);
		Add<PhotonView>(p);
		var h = (Health)Add(p, "HealthPlayer");
		h.bodyType = GroupCtrl.BodyType.Biological;
		h.myGroup = GroupCtrl.Group.Player;
		var move = Add<PlayerMovementController>(p);
		move.rotationBone = p.transform;
		Add<PlayerInputController>(p);
		Add(p, "PlayerBehaviourController");
		var guns = Add<PlayerGunController>(p);
		guns.gunPosition = Child(p, "GunPos", new Vector3(0, 1, 0.3f)).transform;
		guns.gunFirePos = Child(p, "FirePos", new Vector3(0, 1, 0.8f)).transform;
		var shower = Add<MinimapObjectShower>(Child(p, "MinimapIcon", Vector3.zero));
		shower.spriteTemplate = minimapIcon;
		shower.type = MinimapObjectShower.minimapObjetType.player;
		var abilities = Add<AbilityController>(p);
		if (ability != null) abilities.abilities = new[] { Inspector(new AbilityTemplate { abilityPrefab = ability }) };
		if (remote) p.AddComponent<NavMeshObstacle>();
		Add<AffectorsReceiver>(p);
		var pl = Add<Player>(p);
		pl.autoAimingGroups = new Player.AutoAimingGroup[0];
		pl.enableAutoFiring = false;
		pl.remotePlayer = remote;
		});
		return p;
	}

	// A monster-like target: collider, Health with its body type and group, a behaviour controller and a receiver.
	public static GameObject Monster(Vector3 pos, GroupCtrl.BodyType body, float health)
	{
		var m = new GameObject("Monster");
		m.transform.position = pos;
		var col = m.AddComponent<BoxCollider>();
		col.size = new Vector3(1, 2, 1); col.center = new Vector3(0, 1, 0);
		var h = Add<Health>(m);
		h.bodyType = body;
		h.myGroup = GroupCtrl.Group.Monster;
		h.health = new LevelingFloat(health);
		h.drawHealth = false;
		h.playDeathSound = false;
		Add<StaticBehaviourCtrl>(m).innerId = 7;
		Add<AffectorsReceiver>(m);
		return m;
	}

	// The loadout (owned and equipped guns) is what the menu left; by default the rifle alone.
	public static CombatScene Build(params GunController.SpecificGun[] loadout) { return Build(null, loadout); }

	public static CombatScene Build(GameObject ability, params GunController.SpecificGun[] loadout)
	{
		if (loadout.Length == 0) loadout = new[] { Rifle() };
		var s = new CombatScene();
		PhotonNetwork.offlineMode = true;
		Player.allPlayers.Clear();
		Player.remotePlayers.Clear();
		PlayFabEquipmentCtrl.loaded = true;   // the menu has loaded the loadout (job 4)
		GameState.OnStartGame();
		s.gunPrefab = GunPrefab();
		s.swordPrefab = SwordPrefab();
		var critPrefab = CritPrefab();
		MinimapObjectShower.allMapObjects.Clear();
		GameObject icon = null;
		Host.Build(() => { icon = new GameObject("Icon"); Host.Prefab(icon); Add<UISprite>(icon); });
		var playerPrefab = PlayerPrefab(icon, false, ability);
		playerPrefab.GetComponent<Player>().remotePlayerPrefab = PlayerPrefab(icon, true);
		Host.Build(() =>
		{
			var cam = new GameObject("Main Camera");
			cam.tag = "MainCamera";
			cam.AddComponent<Camera>();
			cam.AddComponent<PhotonView>();
			Add<MoneyController>(cam);
			var sounds = Add<SoundCollideCtrl>(new GameObject("SoundCollideCtrl"));
			sounds.listener = cam.AddComponent<AudioListener>();
			sounds.maxDistance = 100;
			var gui = Add<GuiSoundsController>(new GameObject("GuiSounds"));
			var channel = Child(gui.gameObject, "Channel", Vector3.zero);
			channel.AddComponent<AudioSource>();
			gui.channel = gui.chanelSpeechComment = gui.chanelSpeechPlayer = gui.chanelSpeechOther = Add<SoundsChannel>(channel);
			cam.transform.position = new Vector3(0, 20, -10);
			cam.transform.LookAt(Vector3.zero);

			var ground = new GameObject("Ground");
			ground.AddComponent<BoxCollider>().size = new Vector3(200, 1, 200);
			ground.transform.position = new Vector3(0, -0.5f, 0);
			Add<GroupCtrl>(new GameObject("GroupCtrl"));
			var hs = new GameObject("HealthSync"); Add<PhotonView>(hs); Add<HealthSync>(hs);
			var wc = new GameObject("WaveController"); Add<PhotonView>(wc); Add<WaveController>(wc);
			var tc = new GameObject("TowersController"); Add<PhotonView>(tc); Add<TowersController>(tc);

			var gc = Add<GunController>(new GameObject("GunController"));
			gc.guns = new[] { Settings("rifle", GunController.Type.middle, s.gunPrefab), Settings("sword", GunController.Type.sword, s.swordPrefab) };
			gc.defaultGun = "rifle";
			var perks = new GameObject("GunAffectorsController"); Add<PhotonView>(perks);
			Add<GunAffectorsController>(perks).gunAffectorsList = new[] { new GunAffectorsController.GunAffectors { name = "crit", chance = 1f, affectorPrefabs = new[] { critPrefab } } };

			var eq = Add<Equipment>(new GameObject("Equipment"));
			Equipment.This = eq;

			s.spawn = new GameObject("Spawn0");
			var gm = new GameObject("GameManager"); Add<PhotonView>(gm);
			var manager = Add<GameManager>(gm);
			manager.playerPrefab = playerPrefab;
			manager.teamSpawn1 = new[] { s.spawn };
			manager.teamSpawn2 = new[] { s.spawn };
			manager.spawnAI = false;

			var stats = new GameObject("InGameStatisticCtrl"); Add<PhotonView>(stats); Add<InGameStatisticCtrl>(stats);
			var hud = new GameObject("HUD");
			Add<NGUIHealthBarsController>(hud);
			var map = Add<NGUIMiniMapController>(Child(hud, "MiniMap", Vector3.zero));
			map.container = Add<UIWidget>(Child(map.gameObject, "Container", Vector3.zero));
			map.basicMapSprite = Add<UISprite>(Child(map.gameObject, "Map", Vector3.zero));
			map.leftButtomWorldPoint = new Vector2(-50, -50);
			map.RightTopWorldPoint = new Vector2(50, 50);
			var main = Add<NGUIMainHUD>(hud);
			main.allowStartWithoutAvatar = true;
			main.movementJoystick = Add<NGUIJoystick>(Child(hud, "MoveStick", Vector3.zero));
			main.firingJoystick = Add<NGUIJoystick>(Child(hud, "FireStick", Vector3.zero));
			main.fade = Child(hud, "Fade", Vector3.zero);
			Add<UILabel>(Child(hud, "Label_Coins", Vector3.zero));

			s.monster = Monster(new Vector3(0, 0, 10), GroupCtrl.BodyType.Mechanical, 100);
			// The map's static units of the other team stand in Walls, which sets their team (1).
			var walls = Add<Walls>(new GameObject("Walls"));
			walls.wallsInfo.Add(Inspector(new Walls.WallInfo { team = 1, wall = s.monster }));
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

	public static string Errors()
	{
		var list = new List<string>();
		foreach (var l in Host.log) if (l.StartsWith("Error: ") || l.StartsWith("Exception: ")) list.Add(l);
		return string.Join("\n", list);
	}
}
