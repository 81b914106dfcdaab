using System;
using System.Reflection;
using UnityEngine;

// The tutorial's scenes as they hold it: the menu (scene 1, the start's MenuScenes) with the tutorial selection and
// auto-load panels; part 1 (scene 3: the match scene's core, MatchScene, in the Tutorial state) with the tutorial
// UI, the events, the system and three steps; part 2 (scene 4) with the schematic slideshow whose arrow leaves.
// Part 1's steps: "Walk" (teacher text, an objective) until the player is in the "Flag" trigger; "Press"
// (a description, "Next" shown by the trigger) until "Next" is clicked and 1 s passed; "Done" shows "Finish"
// (NGUITutorialCtrl.LoadPart2).
public static class TutorialScene
{
	public static TutorialSystemCtrl system;
	public static TutorialStep walk, press, done;
	public static GameObject flag, next, finish, objectives, arrow, schematicPart;
	public static UILabel teacher;

	static Action Private(Type type, string name)
	{
		return (Action)Delegate.CreateDelegate(typeof(Action), type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static));
	}

	// Registers the scenes and signs a new user up as Menu.SignUp does; the main panel is open when it returns.
	public static void SignUp(string name)
	{
		MenuScenes.Register();
		var menu = Private(typeof(MenuScenes), "MenuScene");
		var match = Private(typeof(MatchScene), "Build");
		Host.RegisterScene(1, () => { menu(); MenuPanels(); });
		Host.RegisterScene(3, () => { match(); Part1(); });
		Host.RegisterScene(4, Part2, "TutorialPart2");
		Application.LoadLevel(0);
		Host.RunUntil(() => MenuScenes.userPanel != null, 100);
		Host.Frame();
		Menu.Press(MenuScenes.signUpButton, name, "secret1");
		if (Menu.Outcome() != "main") throw new Exception("sign-up failed: " + MenuScenes.userPanel.alertLabel.text);
	}

	static GameObject Make(string name, Transform parent, params Type[] components)
	{
		return MenuScenes.Make(name, parent, components);
	}

	static void MenuPanels()
	{
		var selection = Make("TutorialSelection", null).AddComponent<TutorialSelectionPanel>();
		var auto = Make("TutorialAutoLoad", null, typeof(UIPanel)).AddComponent<TutorialAutoLoadPanel>();
		auto.tutorSelectionPanel = selection;
		auto.back = Make("Back", auto.transform);
	}

	public static T Action<T>(TutorialStep step) where T : TutorialAction
	{
		var action = Make(typeof(T).Name, step.transform).AddComponent<T>();
		step.startActions.Add(action);
		return action;
	}

	// The tutorial's events, its system and count steps, the first one current.
	public static TutorialStep[] Steps(int count)
	{
		var tutorial = Make("Tutorial", null, typeof(TutorialEventsCtrl));
		var steps = new TutorialStep[count];
		for (int i = 0; i < count; i++)
		{
			steps[i] = Make("Step" + i, tutorial.transform).AddComponent<TutorialStep>();
			steps[i].transitions = new TutorialStep.TutorialStepTransition[0];
		}
		system = tutorial.AddComponent<TutorialSystemCtrl>();
		system.currentStep = steps[0];
		return steps;
	}

	// A transition to target after delay seconds once every named event has its value ("name" true, "!name" false);
	// names of TutorialEventsCtrl.TutorialGlobalEvents go to the transition's global events.
	public static void Go(TutorialStep from, TutorialStep target, float delay, params string[] events)
	{
		var global = Array.FindAll(events, e => e.StartsWith("GlobalEvent_"));
		var t = new TutorialStep.TutorialStepTransition { targetStep = target, timeDelay = delay };
		t.globalEvents = Array.ConvertAll(global, e => new TutorialStep.TransitionGlobalEvent { globalEvents = Enum.Parse<TutorialEventsCtrl.TutorialGlobalEvents>(e), requiredValue = true });
		events = Array.FindAll(events, e => !e.StartsWith("GlobalEvent_"));
		t.events = Array.ConvertAll(events, e => new TutorialStep.TransitionEvent { eventName = e.TrimStart('!'), requiredValue = !e.StartsWith("!") });
		Array.Resize(ref from.transitions, from.transitions.Length + 1);
		from.transitions[from.transitions.Length - 1] = t;
	}

	// The tutorial's UI and machinery; the steps' events and actions as the scene sets them.
	static void Part1()
	{
		GameObject.Find("GameState").GetComponent<GameState>().state = GameState.State.Tutorial;
		// Fields the match scene's core leaves unset: the player prefab's tag (triggers look for it), the
		// commentator channel (muted in the tutorial).
		GameObject.Find("GameManager").GetComponent<GameManager>().playerPrefab.tag = "Player";
		GameObject.Find("GuiSounds").GetComponent<GuiSoundsController>().chanelSpeechComment = Make("Comment", null, typeof(AudioSource)).AddComponent<SoundsChannel>();
		var ui = Make("TutorialUI", null, typeof(UIRoot));
		Make("Abilities", ui.transform).AddComponent<NGUIAbilityController>().defaultAbilities = new GameObject[0];
		var ctrl = ui.AddComponent<NGUITutorialCtrl>();
		ctrl.part2SceneName = "TutorialPart2";
		ctrl.teacherSoundChanel = ui.AddComponent<AudioSource>();
		ctrl.teacher = Make("Teacher", ui.transform).AddComponent<UITeacherHandler>();
		teacher = ctrl.teacher.label = MenuScenes.Label("Text", ctrl.teacher.transform);
		ctrl.objectivesGrid = Make("Objectives", ui.transform, typeof(UIGrid)).GetComponent<UIGrid>();
		objectives = ctrl.objectivesGrid.gameObject;
		var objective = Host.Prefab(Make("Objective", null)).AddComponent<UIObjectiveHandler>();
		objective.label = MenuScenes.Label("Text", objective.transform);
		objective.noCompleteSprite = Make("Open", objective.transform, typeof(UISprite)).GetComponent<UISprite>();
		objective.completeSprite = Make("Done", objective.transform, typeof(UISprite)).GetComponent<UISprite>();
		ctrl.objetivePrefab = objective.gameObject;
		var description = Host.Prefab(Make("Description", null)).AddComponent<UITutorialDescription>();
		description.label = MenuScenes.Label("Text", description.transform);
		description.backSprite = Make("Back", description.transform, typeof(UISprite)).GetComponent<UISprite>();
		ctrl.tutorialDescriptionPrefab = description.gameObject;
		ctrl.tutorialDescriptionsRoot = Make("Descriptions", ui.transform);
		ctrl.arrowPrefab = Host.Prefab(Make("Arrow", null));
		next = Make("Next", ui.transform, typeof(UIButton), typeof(BoxCollider));
		next.AddComponent<UITutorialButton>().onClickEvent = "NextPressed";
		next.SetActive(false);
		finish = MenuScenes.Button("Finish", ui.transform, ctrl, "LoadPart2");
		finish.SetActive(false);

		var steps = Steps(3);
		walk = steps[0]; press = steps[1]; done = steps[2];
		Go(walk, press, 0, "AtFlag");
		Go(press, done, 1, "NextPressed");
		var say = Action<TutorialAction_Teacher>(walk);
		say.text = "Walk to the flag";
		var goal = Action<TutorialAction_Objectives>(walk);
		goal.removeObjectives = new TutorialAction_Objectives.ObjectiveToDestroy[0];
		goal.createObjectives = new[] { new TutorialAction_Objectives.Objective { uniqueName = "flag", text = "Reach the flag", trueEvents = { "AtFlag" } } };
		var describe = Action<TutorialAction_TutorialDescriptions>(press);
		describe.create = new[] { new TutorialAction_TutorialDescriptions.CreateDescription { name = "NextTip", text = "Press Next", worldPos = new Vector3(0, 0, 10) } };
		Action<TutorialAction_GameObjects>(done).objects = new[] { new TutorialAction_GameObjects.GameObjectActions { targetGameObject = finish, activate = true } };

		flag = Make("Flag", null, typeof(BoxCollider));
		flag.transform.position = new Vector3(0, 1, 0);
		flag.GetComponent<BoxCollider>().isTrigger = true;
		flag.GetComponent<BoxCollider>().size = new Vector3(4, 4, 4);
		var trigger = flag.AddComponent<TutorialTriger>();
		trigger.eventName = "AtFlag";
		var show = Make("ShowNext", flag.transform).AddComponent<TutorialAction_GameObjects>();
		show.objects = new[] { new TutorialAction_GameObjects.GameObjectActions { targetGameObject = next, activate = true } };
		trigger.actionsOnEnter = new TutorialAction[] { show };
	}

	// Part 1's fight as the scene holds it: the match's managers, the local player (team 0) off the middle capture
	// point, a tutorial wave of one team-1 "Guard" that its step spawns (event "Enemies": some wave of it is left),
	// and the steps "Fight" (spawns the wave) -> once spawned "Clear" -> once killed "Capture" -> once the middle
	// point is captured by team 0 (a global event) "Done".
	public static TutorialStep[] Fight()
	{
		var guard = WaveScene.Monster("Guard", attacks: false);
		WaveScene.Managers(guard);
		WaveScene.Walls();
		WaveScene.Match(new Vector3(0, 0, -20)).playerPrefab.AddComponent<PlayerInputController>();
		new GameObject("GameState").AddComponent<GameState>().state = GameState.State.Tutorial;
		var hud = new GameObject("HUD");
		MatchScene.MainHud(hud, hud);
		Make("Abilities", hud.transform).AddComponent<NGUIAbilityController>().defaultAbilities = new GameObject[0];
		WaveScene.CapturePoint("Capture_Point-Middle", new Vector3(0, 0, 20));
		var wave = new GameObject("TutorialWave").AddComponent<TutorialWaveBehaviour>();
		wave.infoAsset = new TextAsset(CapturePointTests.GuardXml);
		wave.duplicateForTeams = wave.spawnOnTimer = false;
		wave.forTeam = 1;
		wave.hasSomeEnemyEvent = "Enemies";
		var start = WaveScene.Point("wave-start", new Vector3(0, 0, 40), WaveScene.Point("wave-end", new Vector3(0, 0, 30)));
		wave.routes.points = new[] { new Routes.TeamPoints { teamPoints = new[] { new Routes.Points { startPoints = new[] { start }, enemies = new[] { guard } } } } };

		var steps = Steps(4);
		var spawn = Action<TutorialAction_WaveCtrl>(steps[0]);
		spawn.activateBechaviuors = new string[0];
		spawn.suspendWaves = new TutorialAction_WaveCtrl.SuspendEnemiesAction[0];
		spawn.killWaves = new TutorialAction_WaveCtrl.KillAllWaveAction[0];
		spawn.setHealth = new TutorialAction_WaveCtrl.SetEnemiesHealth[0];
		spawn.spawnWave = new[] { new TutorialAction_WaveCtrl.SpawnWaveAction { waveBechaviourName = "TutorialWave" } };
		Go(steps[0], steps[1], 0, "Enemies");
		Go(steps[1], steps[2], 0, "!Enemies");
		Go(steps[2], steps[3], 0, "GlobalEvent_CPMiddleIsCaptured_T0");
		return steps;
	}

	// The schematic slideshow: one part; once its animation has played the arrow shows and leads back to the menu.
	static void Part2()
	{
		var view = Make("Schematic", null, typeof(UIPanel), typeof(UIScrollView));
		view.AddComponent<ScrollViewCtrl>().edges = new[] { 0 };
		var schematic = view.AddComponent<TutorialSchematicCtrl>();
		schematicPart = Make("Part0", view.transform, typeof(Animator), typeof(TutorialSchematicPart));
		schematic.parts.Add(schematicPart.GetComponent<Animator>());
		schematic.indexSprites = new[] { Make("Index0", view.transform, typeof(UISprite)) };
		schematic.arrowRight = arrow = MenuScenes.Button("ArrowRight", view.transform, schematic, "OnArrow");
	}
}
