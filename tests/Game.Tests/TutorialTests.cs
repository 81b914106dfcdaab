using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// A new user's private room starts tutorial part 1 (scene 3); its steps run their actions and move on by
// the events of triggers and buttons; finishing saves part 1 to PlayFab, the schematic's arrow returns to the menu,
// whose private room then starts part 3 (the menu tutorial).
public class TutorialTests : EngineTest
{

	[Fact]
	public void NewUserPlaysPart1FromThePrivateRoomThenPart3StartsInTheMenu()
	{
		TutorialScene.SignUp("tutee");
		Assert.False(TutorialSelectionPanel.part1Completed);
		Assert.True(Host.RunUntil(() => Application.loadedLevel == 3, 400));
		Host.RunSeconds(1);
		Assert.Equal(GameState.State.Tutorial, GameState.activeState);
		Assert.Equal(TutorialScene.walk, TutorialScene.system.currentStep);
		Assert.Equal("Walk to the flag", TutorialScene.teacher.text);
		var objective = TutorialScene.objectives.GetComponentInChildren<UIObjectiveHandler>();
		Assert.Equal("Reach the flag", objective.label.text);
		Assert.False(objective.completeSprite.gameObject.activeSelf);

		// The player walks into the flag's trigger: the objective is met, "Next" shows, the next step starts.
		Player.localPlayer.transform.position = TutorialScene.flag.transform.position;
		Host.RunFrames(3);
		Assert.True(objective.completeSprite.gameObject.activeSelf);
		Assert.True(TutorialScene.next.activeSelf);
		Assert.Equal(TutorialScene.press, TutorialScene.system.currentStep);
		Assert.Equal("Press Next", GameObject.Find("NextTip").GetComponent<UITutorialDescription>().label.text);

		UICamera.Notify(TutorialScene.next, "OnClick", null);
		Assert.True(Host.RunUntil(() => TutorialScene.system.currentStep == TutorialScene.done, 40));
		Assert.True(TutorialScene.finish.activeSelf);

		// Finish: part 1 is saved, part 2's schematic plays; its arrow shows once played and leads to the menu.
		UICamera.Notify(TutorialScene.finish, "OnClick", null);
		Assert.True(Host.RunUntil(() => Application.loadedLevel == 4, 40));
		Assert.True(TutorialSelectionPanel.part1Completed && TutorialAutoLoadPanel.needLoadPart3);
		Host.Frame();
		Assert.False(TutorialScene.arrow.activeSelf);
		TutorialScene.schematicPart.GetComponent<TutorialSchematicPart>().OnPlayed();
		Assert.True(TutorialScene.arrow.activeSelf);
		UICamera.Notify(TutorialScene.arrow, "OnClick", null);
		Assert.True(Host.RunUntil(() => Application.loadedLevel == 1, 40));

		// Back in the menu's private room, part 3 (the menu tutorial) starts.
		Assert.True(Host.RunUntil(() => GameState.activeState == GameState.State.Tutorial_Menu, 400));
		Assert.False(TutorialAutoLoadPanel.needLoadPart3);
		Assert.Equal(PhotonMatchCtrl.State.InPrivateRoom, PhotonMatchCtrl.state);
		Dictionary<string, PlayFab.ClientModels.UserDataRecord> data = null;
		PlayFabUserInfoCtrl.LoadPrivateData(new List<string> { TutorialSelectionPanel.TUTORIAL_1_PLAYFAB_KEY }, (ok, d) => data = d);
		Assert.True(Host.RunUntil(() => data != null, 10));
		Assert.Equal("true", data[TutorialSelectionPanel.TUTORIAL_1_PLAYFAB_KEY].Value);
	}

	// In the match, a step that spawns a tutorial wave moves on once the wave is out (its TutorialWaveBehaviour's
	// event), the next once its monster is killed, the next once TutorialEventsCtrl finds the middle point captured
	// by team 0.
	[Fact]
	public void TutorialWaveEventsAndACapturedPointMoveTheStepsOn()
	{
		TutorialStep[] steps = null;
		Host.Build(() => steps = TutorialScene.Fight());
		Assert.True(Host.RunUntil(() => TutorialScene.system.currentStep == steps[1], 20));
		Assert.True(Host.RunUntil(() => AIManager.GetAllEnemies().Count == 1, 20));
		var guard = AIManager.GetAllEnemies()[0];
		Assert.Equal(1, guard.unit.teamId);
		Host.RunFrames(10);
		Assert.Equal(steps[1], TutorialScene.system.currentStep);

		guard.unit.Damage(1000f, Player.localPlayer.unit);
		Assert.True(Host.RunUntil(() => TutorialScene.system.currentStep == steps[2], 10));
		Assert.False(TutorialEventsCtrl.GetEvent("Enemies"));
		Host.RunSeconds(2);
		Assert.Equal(steps[2], TutorialScene.system.currentStep);

		Player.localPlayer.transform.position = new Vector3(0, 0, 20);
		Assert.True(Host.RunUntil(() => TutorialScene.system.currentStep == steps[3], 300));
		Assert.True(CapturePoint.allPoints.Find(p => p.uniqueName == "Capture_Point-Middle").IsCapturedByTeam(0));
	}

	// A step moves on once its delay has passed since it started, its required event ("A": a tutorial button's
	// click) is set and its forbidden one ("B": on while a panel with UITutorialEvent is shown) is not.
	[Theory]
	[InlineData(true, false, 1.2f, true)]
	[InlineData(true, false, 0.8f, false)]
	[InlineData(true, true, 1.2f, false)]
	public void StepMovesOnAfterItsDelayWithRequiredEventsSetAndForbiddenOnesNot(bool click, bool panelShown, float seconds, bool moves)
	{
		TutorialStep[] steps = null;
		GameObject button = null;
		Host.Build(() =>
		{
			new GameObject("GameState").AddComponent<GameState>().state = GameState.State.Tutorial_Menu;
			steps = TutorialScene.Steps(2);
			TutorialScene.Go(steps[0], steps[1], 1, "A", "!B");
			button = new GameObject("Button", typeof(UIButton));
			button.AddComponent<UITutorialButton>().onClickEvent = "A";
			var panel = new GameObject("Panel");
			panel.AddComponent<UITutorialEvent>().eventName = "B";
			panel.SetActive(panelShown);
		});
		Host.Frame();
		if (click) UICamera.Notify(button, "OnClick", null);
		Host.RunSeconds(seconds - Host.frameTime);
		Assert.Equal(moves ? steps[1] : steps[0], TutorialScene.system.currentStep);
	}

	// Steps hold outside the tutorial states; in one, the first due transition wins, the new step's start actions
	// run as it starts, and one step changes per frame.
	[Fact]
	public void StepsHoldOutsideTheTutorialAndChangeOncePerFrameByTheFirstDueTransition()
	{
		TutorialStep[] steps = null;
		Host.Build(() =>
		{
			new GameObject("GameState").AddComponent<GameState>().state = GameState.State.InMenu;
			steps = TutorialScene.Steps(4);
			TutorialScene.Go(steps[0], steps[3], 5);
			TutorialScene.Go(steps[0], steps[1], 0);
			TutorialScene.Go(steps[0], steps[3], 0);
			TutorialScene.Action<TutorialAction_TutorialEvents>(steps[1]).setEvents = new[] { new TutorialAction_TutorialEvents.EventAction { eventName = "Ready", value = true } };
			TutorialScene.Go(steps[1], steps[2], 0, "Ready");
		});
		Host.RunFrames(3);
		Assert.Equal(steps[0], TutorialScene.system.currentStep);

		GameState.OnTutorFrontend();
		Host.Frame();
		Assert.Equal(steps[1], TutorialScene.system.currentStep);
		Assert.True(TutorialEventsCtrl.GetEvent("Ready"));
		Host.Frame();
		Assert.Equal(steps[2], TutorialScene.system.currentStep);
	}
}
