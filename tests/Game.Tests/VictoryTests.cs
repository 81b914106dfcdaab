using System.Linq;
using UnityEngine;
using Xunit;

// Victory points -> FinishGameCtrl -> PlayFab finishGame, winner panel, finish board, level line, analytics, menu.
public class VictoryTests : EngineTest
{
	[Fact]
	public void CapturePointDrainsEnemyPointsAndTheWonMatchIsPaidShownAndLeft()
	{
		var s = EconomyScene.Start("victor");
		s.LoadMatch();
		Host.Build(() =>
		{
			var cp = MatchScene.Go("CapturePoint").AddComponent<VictoryPointsOnCaptured>();
			cp.team = 1;
			cp.victoryPoints = -10;
			cp.tickTime = 1;
		});

		Assert.True(Host.RunUntil(() => GameState.activeState == GameState.State.FinisBoard, 400));
		Assert.Equal(0, s.killers[1].VictoryPointsLeft);
		Assert.Equal(50, s.killers[0].VictoryPointsLeft);
		Assert.True(s.player.win);
		// PlayFab finishGame credits the win's gold and experience (start: GD 500, EX 0); 150 points make level 1.
		Assert.True(Host.RunUntil(() => PlayFabUserInfoCtrl.GetCurrency("EX") == 150, 10));
		Assert.Equal(700, PlayFabUserInfoCtrl.GetCurrency("GD"));
		Assert.Equal(1, PlayFabUserInfoCtrl.currentLevel);
		var events = GameAnalyticsSDK.GameAnalytics.events.ToDictionary(e => e.eventName, e => e.value);
		Assert.Equal(200f, events["Session:LobbyGold"]);
		Assert.Equal(150f, events["Session:Expirience"]);
		Assert.True(events.ContainsKey("Session:State:Finished"));

		// The winner panel shows team 1's bar at its floor.
		Assert.Equal(0.1f, s.winnerPanel.spriteT1.fillAmount, 3);

		// The finish board comes after its delay, pauses the game, fills the statistics and counts gold and experience up.
		Assert.True(Host.RunUntil(() => s.finishBoard.activeSelf, 100));
		Assert.False(s.runtimeUI.activeSelf);
		Host.RunFrames(60);
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal("200", s.board.goldLabel.text);
		Assert.Equal("150", s.board.expLabel.text);
		var winners = s.board.winnerStatsPos.GetComponentInChildren<TeamStatsUIHandler>();
		Assert.True(winners.winBackt0.activeSelf);
		Assert.Equal(s.player.name, winners.player1Handler.name.text);
		Assert.False(winners.player2Handler.gameObject.activeSelf);
		Assert.True(s.board.loserStatsPos.GetComponentInChildren<TeamStatsUIHandler>().loserBackt1.activeSelf);

		// The level line: four levels, level 1 unlocked by this match with its reinforcement button.
		var circles = s.line.GetComponentsInChildren<UnlockLineLevelCircleCtrl>();
		Assert.Equal(4, circles.Length);
		Assert.Equal(new[] { true, true, false, false }, circles.Select(c => c.unlock).ToArray());
		Assert.NotNull(circles[1].btnPos.GetComponentInChildren<ReinforcementUIHandler>());

		// Exit: back to the menu scene, out of the room, the last room forgotten.
		UICamera.Notify(s.exitButton, "OnClick", null);
		Assert.True(Host.RunUntil(() => Application.loadedLevel == 1, 20));
		Host.RunFrames(2);
		Assert.Null(PhotonNetwork.room);
		Assert.Equal(GameState.State.InMenu, GameState.activeState);
	}

	// The team whose points run out loses; the last drop leaves none, not fewer. A loss pays the lost gold and
	// points plus half a point per victory point the local team lost (start: GD 500, EX 0): 40 + 50 / 2.
	[Fact]
	public void RunningOutOfPointsLosesTheMatch()
	{
		var s = EconomyScene.Start("loser");
		s.LoadMatch();
		Host.Build(() =>
		{
			var cp = MatchScene.Go("CapturePoint").AddComponent<VictoryPointsOnCaptured>();
			cp.team = 0;
			cp.victoryPoints = -12;
			cp.tickTime = 1;
		});

		Assert.True(Host.RunUntil(() => GameState.activeState == GameState.State.FinisBoard, 400));
		Assert.Equal(0, s.killers[0].VictoryPointsLeft);
		Assert.False(s.player.win);
		Assert.True(Host.RunUntil(() => PlayFabUserInfoCtrl.GetCurrency("EX") > 0, 10));
		Assert.Equal(550, PlayFabUserInfoCtrl.GetCurrency("GD"));
		Assert.Equal(65, PlayFabUserInfoCtrl.GetCurrency("EX"));
	}
}
