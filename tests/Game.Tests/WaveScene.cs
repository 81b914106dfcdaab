using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using static MatchScene;

// Builds the parts of the match scene (scene 2) that waves, monsters and capture points need, as the scene and
// the monster prefabs hold them.
public static class WaveScene
{
	public static string SourceFile([CallerFilePath] string path = "") { return path; }

	// The wave file shipped beside the code (src/Waves.xml).
	public static string WavesXml
	{
		get { return File.ReadAllText(Path.Combine(Path.GetDirectoryName(SourceFile()), "..", "..", "src", "Waves.xml")); }
	}

	// The match's managers: network sync, AI, waves (of the given monster prefabs), health sync, groups, health bars.
	public static GameObject Managers(params GameObject[] enemies)
	{
		var go = Go("Managers");
		go.AddComponent<PhotonView>().viewID = 900;
		go.AddComponent<EventsHistory>();
		go.AddComponent<PhotonSynchCtrl>();
		go.AddComponent<HealthSync>();
		go.AddComponent<AIManager>();
		go.AddComponent<WaveController>().enemies = enemies;
		go.AddComponent<GroupCtrl>();
		go.AddComponent<TowersController>();
		var stats = go.AddComponent<InGameStatisticCtrl>();
		stats.playerGroups = new System.Collections.Generic.List<GroupCtrl.Group> { GroupCtrl.Group.Player };
		stats.reinforcementGroups = new System.Collections.Generic.List<GroupCtrl.Group> { GroupCtrl.Group.Reinforcement };
		stats.monsterGroups = new System.Collections.Generic.List<GroupCtrl.Group> { GroupCtrl.Group.Monster };
		stats.towerGroups = new System.Collections.Generic.List<GroupCtrl.Group> { GroupCtrl.Group.Tower };
		// Named as DeathSoundsCtrl looks its listener up.
		var camera = MainCamera();
		camera.name = "Listener";
		camera.AddComponent<AudioListener>();
		var money = camera.GetComponent<MoneyController>();
		money.startSessionMouneyCount = 0;
		money.moneyPerTick = 0;
		var sounds = go.AddComponent<DeathSoundsCtrl>();
		sounds.maxDistance = 50f;
		// Units stand with their transforms at y = 0 (capsules of height 2 centred on them).
		Ground(-1);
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
		var h = go.AddComponent<HealthPlayer>();
		h.drawHealth = false;
		h.myGroup = GroupCtrl.Group.Player;
		go.AddComponent<PlayerMovementController>().rotationBone = Go("body", go).transform;
		go.AddComponent<PlayerBehaviourController>();
		go.AddComponent<Player>();
		return Host.Prefab(go);
	}

	// GameManager with the team 0 spawn point: it spawns the local player there.
	public static GameManager Match(Vector3 spawn0)
	{
		var point = Go("Spawn0", null, spawn0);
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
		var wall = Go("Wall", null, pos);
		wall.AddComponent<BoxCollider>();
		wall.AddComponent<StaticBehaviourCtrl>();
		var h = wall.AddComponent<Health>();
		h.health = new LevelingFloat(health);
		h.myGroup = GroupCtrl.Group.Wall;
		h.drawHealth = false;
		return new Walls.WallInfo { team = team, wall = wall, movePoints = new[] { Go("WallStand", null, pos + new Vector3(-1, 0, 0)) } };
	}

	public static Waypoint Point(string name, Vector3 pos, params Waypoint[] next)
	{
		var wp = Go(name, null, pos).AddComponent<Waypoint>();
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
		var model = Go("model", go);
		var anim = model.AddComponent<Animation>();
		var ma = model.AddComponent<MeleeAnimation>();
		ma.anim = anim;
		ma.idle = Clip(anim, "idle");
		ma.run = Clip(anim, "run");
		ma.attack = Clip(anim, "attack");
		var move = go.AddComponent<MoveState>();
		move.priority = 0;
		if (!attacks)
			return Host.Prefab(go);
		go.AddComponent<CapturePointState>().priority = 1;
		go.AddComponent<AttackDoorState>().priority = 2;
		go.AddComponent<AttackTowerState>().priority = 3;
		var attack = go.AddComponent<AttackPlayerState>();
		attack.priority = 4;
		attack.vetoIfNotVisible = 0f;
		return Host.Prefab(go);
	}

	// One wave behaviour on the given file, with a route per team from the two start points.
	public static WaveBehaviour Waves(string xml, Waypoint team0Start, Waypoint team1Start, params GameObject[] monsters)
	{
		var wb = new GameObject("Waves").AddComponent<WaveBehaviour>();
		wb.infoAsset = new TextAsset(xml);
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
		wb.routes.points = new[] { new Routes.TeamPoints { teamPoints = new[] { new Routes.Points { startPoints = new[] { start }, enemies = monsters } } } };
		return wb;
	}

	// A capture point with one action holder per team (where the *OnCaptured policies go) and one stand point.
	public static CapturePoint CapturePoint(string name, Vector3 pos)
	{
		var cp = Go(name, null, pos).AddComponent<CapturePoint>();
		cp.uniqueName = name;
		cp.playerCaptureSpeed = 10f;
		cp.playerDecaptureSpeed = 10f;
		cp.supportCaptureSpeed = 5f;
		cp.supportDecaptureSpeed = 5f;
		cp.selfDecapturingSpeed = 5f;
		cp.capturingRadius = 4f;
		cp.defenceRadius = 4f;
		cp.captureStandPoints = new[] { Go(name + "-stand", null, pos + new Vector3(1, 0, 0)).transform };
		cp.teamActions = new[] { new GameObject(name + "-t0"), new GameObject(name + "-t1") };
		return cp;
	}
}
