using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

// Builds the parts of the match scene (scene 2) that waves, monsters and capture points need, as the scene and
// the monster prefabs hold them. Several state classes are internal to the game assembly: they are added by name.
public static class WaveScene
{
	// RPCStream packs with BinaryFormatter: Game.csproj turns it on for the game; the test host needs the same switch.
	static WaveScene() { AppContext.SetSwitch("System.Runtime.Serialization.EnableUnsafeBinaryFormatterSerialization", true); }

	public static string SourceFile([CallerFilePath] string path = "") { return path; }

	// The wave file shipped beside the code (src/Waves.xml).
	public static string WavesXml
	{
		get { return File.ReadAllText(Path.Combine(Path.GetDirectoryName(SourceFile()), "..", "..", "src", "Waves.xml")); }
	}

	public static Component Add(GameObject go, string typeName)
	{
		return go.AddComponent(typeof(AIEnemy).Assembly.GetType(typeName, true));
	}

	public static void Set(object target, string field, object value)
	{
		var t = target.GetType();
		System.Reflection.FieldInfo f = null;
		for (; f == null && t != null; t = t.BaseType)
			f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
		f.SetValue(target, value);
	}

	// The match's managers: network sync, AI, waves, health sync, groups, health bars.
	public static GameObject Managers()
	{
		// What the last match's OnDestroy would have done: drop its players and points from the game's static lists.
		Player.allPlayers.RemoveAll(p => p == null);
		global::CapturePoint.allPoints.RemoveAll(p => p == null);
		var go = new GameObject("Managers");
		go.AddComponent<PhotonView>().viewID = 900;
		go.AddComponent<EventsHistory>();
		go.AddComponent<PhotonSynchCtrl>();
		go.AddComponent<HealthSync>();
		var ai = go.AddComponent<AIManager>();
		ai.visibilityLayers = new string[0];
		var wc = go.AddComponent<WaveController>();
		wc.whoFlying = new GameObject[0];
		var groups = go.AddComponent<GroupCtrl>();
		groups.canDamageGroups = new GroupCtrl.GroupContact[0];
		groups.canTargetGroups = new GroupCtrl.GroupContact[0];
		var towers = go.AddComponent<TowersController>();
		towers.SeedPoints = new GameObject[0];
		towers.visibilityLayers = new string[0];
		var stats = go.AddComponent<InGameStatisticCtrl>();
		stats.playerGroups = new System.Collections.Generic.List<GroupCtrl.Group> { GroupCtrl.Group.Player };
		stats.reinforcementGroups = new System.Collections.Generic.List<GroupCtrl.Group> { GroupCtrl.Group.Reinforcement };
		stats.monsterGroups = new System.Collections.Generic.List<GroupCtrl.Group> { GroupCtrl.Group.Monster };
		stats.towerGroups = new System.Collections.Generic.List<GroupCtrl.Group> { GroupCtrl.Group.Tower };
		var camera = new GameObject("Listener");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.AddComponent<AudioListener>();
		camera.AddComponent<PhotonView>();
		var money = camera.AddComponent<MoneyController>();
		money.startSessionMouneyCount = 0;
		money.moneyPerTick = 0;
		var sounds = go.AddComponent<DeathSoundsCtrl>();
		sounds.sounds = new DeathSoundsCtrl.DeathSound[0];
		sounds.maxDistance = 50f;
		var ground = new GameObject("Ground");
		ground.transform.position = new Vector3(0, -1.5f, 0);
		ground.AddComponent<BoxCollider>().size = new Vector3(400, 1, 400);
		new GameObject("HealthBars").AddComponent<NGUIHealthBarsController>();
		return go;
	}

	// The player prefab (what GameManager instantiates at the team's spawn point).
	public static GameObject PlayerPrefab()
	{
		var go = new GameObject("Player");
		go.AddComponent<PhotonView>();
		go.AddComponent<Rigidbody>();
		go.AddComponent<CapsuleCollider>();
		go.AddComponent<NavMeshObstacle>();
		var h = Add(go, "HealthPlayer");
		Set(h, "drawHealth", false);
		Set(h, "myGroup", GroupCtrl.Group.Player);
		var body = new GameObject("body");
		body.transform.parent = go.transform;
		go.AddComponent<PlayerMovementController>().rotationBone = body.transform;
		Add(go, "PlayerBehaviourController");
		go.AddComponent<Player>();
		return Host.Prefab(go);
	}

	// GameManager with the team 0 spawn point: it spawns the local player there.
	public static GameManager Match(Vector3 spawn0)
	{
		var point = new GameObject("Spawn0");
		point.transform.position = spawn0;
		var gm = new GameObject("GameManager").AddComponent<GameManager>();
		gm.teamSpawn1 = new[] { point };
		gm.teamSpawn2 = new[] { point };
		gm.playerPrefab = PlayerPrefab();
		gm.spawnAI = false;
		return gm;
	}

	static AnimationClip Clip(Animation anim, string name)
	{
		var clip = new AnimationClip { name = name, length = 0.5f };
		anim.AddClip(clip, name);
		return clip;
	}

	// The scene's walls: each wall is a static unit of a team with the points monsters stand at to hit it.
	public static Walls Walls(params Walls.WallInfo[] walls)
	{
		var w = new GameObject("Walls").AddComponent<Walls>();
		w.wallsInfo = new System.Collections.Generic.List<Walls.WallInfo>(walls);
		return w;
	}

	public static Walls.WallInfo Wall(int team, Vector3 pos, float health = 100f)
	{
		var wall = new GameObject("Wall");
		wall.transform.position = pos;
		wall.AddComponent<BoxCollider>();
		wall.AddComponent<StaticBehaviourCtrl>();
		var h = wall.AddComponent<Health>();
		h.health = new LevelingFloat(health);
		h.myGroup = GroupCtrl.Group.Wall;
		h.drawHealth = false;
		var stand = new GameObject("WallStand");
		stand.transform.position = pos + new Vector3(-1, 0, 0);
		return new Walls.WallInfo { team = team, wall = wall, movePoints = new[] { stand } };
	}

	public static Waypoint Point(string name, Vector3 pos, params Waypoint[] next)
	{
		var go = new GameObject(name);
		go.transform.position = pos;
		var wp = go.AddComponent<Waypoint>();
		wp.canMoveTo = next;
		return wp;
	}

	// A melee monster prefab with the game's components and AI states (highest priority wins).
	public static GameObject Monster(string name, float speed = 4f, float health = 100f, bool attacks = true)
	{
		var go = new GameObject(name);
		go.AddComponent<Rigidbody>();
		go.AddComponent<CapsuleCollider>();
		go.AddComponent<NavMeshAgent>().speed = speed;
		go.AddComponent<NavMeshObstacle>();
		var h = go.AddComponent<EnemyHealth>();
		h.health = new LevelingFloat(health);
		h.myGroup = GroupCtrl.Group.Monster;
		go.AddComponent<AIEnemy>();
		go.AddComponent<Navigator>();
		var melee = go.AddComponent<MeleeAttack>();
		melee.damage = new LevelingFloat(10);
		melee.attackFrequency = 2f;
		melee.muzzleFlashsPrefabs = new GameObject[0];
		melee.muzzleFalshPoints = new Transform[0];
		var model = new GameObject("model");
		model.transform.parent = go.transform;
		var anim = model.AddComponent<Animation>();
		var ma = model.AddComponent<MeleeAnimation>();
		ma.anim = anim;
		ma.idle = Clip(anim, "idle");
		ma.run = Clip(anim, "run");
		ma.attack = Clip(anim, "attack");
		ma.attackVariants = new MeleeAnimation.AnimVariation[0];
		var move = go.AddComponent<MoveState>();
		move.priority = 0;
		if (!attacks)
			return Host.Prefab(go);
		Set(Add(go, "CapturePointState"), "priority", 1);
		Set(Add(go, "AttackDoorState"), "priority", 2);
		Set(Add(go, "AttackTowerState"), "priority", 3);
		var attack = Add(go, "AttackPlayerState");
		Set(attack, "priority", 4);
		Set(attack, "vetoIfNotVisible", 0f);
		return Host.Prefab(go);
	}

	// One wave behaviour on the given file, with a route per team from the two start points.
	public static WaveBehaviour Waves(string xml, Waypoint team0Start, Waypoint team1Start, params GameObject[] monsters)
	{
		var wb = new GameObject("Waves").AddComponent<WaveBehaviour>();
		wb.infoAsset = new TextAsset(xml);
		wb.routes = new Routes();
		wb.routes.points = new[] {
			new Routes.TeamPoints { teamPoints = new[] { new Routes.Points { startPoints = new[] { team0Start }, enemies = monsters } } },
			new Routes.TeamPoints { teamPoints = new[] { new Routes.Points { startPoints = new[] { team1Start }, enemies = monsters } } },
		};
		return wb;
	}

	// A team's own wave (backup / reinforcement): its monsters are of that team and walk the route from start.
	public static WaveBehaviour TeamWaves(string name, string xml, int team, Waypoint start, params GameObject[] monsters)
	{
		var wb = new GameObject(name).AddComponent<WaveBehaviour>();
		wb.infoAsset = new TextAsset(xml);
		wb.duplicateForTeams = false;
		wb.forTeam = team;
		wb.routes = new Routes();
		wb.routes.points = new[] { new Routes.TeamPoints { teamPoints = new[] { new Routes.Points { startPoints = new[] { start }, enemies = monsters } } } };
		return wb;
	}

	// A capture point with one action holder per team (where the *OnCaptured policies go) and one stand point.
	public static CapturePoint CapturePoint(string name, Vector3 pos)
	{
		var go = new GameObject(name);
		go.transform.position = pos;
		var cp = go.AddComponent<CapturePoint>();
		cp.uniqueName = name;
		cp.playerCaptureSpeed = 10f;
		cp.playerDecaptureSpeed = 10f;
		cp.supportCaptureSpeed = 5f;
		cp.supportDecaptureSpeed = 5f;
		cp.selfDecapturingSpeed = 5f;
		cp.capturingRadius = 4f;
		cp.defenceRadius = 4f;
		var stand = new GameObject(name + "-stand");
		stand.transform.position = pos + new Vector3(1, 0, 0);
		cp.captureStandPoints = new[] { stand.transform };
		cp.colorizingRenders = new Renderer[0];
		cp.teamActions = new[] { new GameObject(name + "-t0"), new GameObject(name + "-t1") };
		return cp;
	}
}
