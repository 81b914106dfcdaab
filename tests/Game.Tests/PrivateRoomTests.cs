/*
 * Both tests drive the menu through NGUI notifications and frame-capped waits, and both start from
 * the private room that sign-up reaches. One fills a slot with the AI entry and starts the match;
 * the other goes into matchmaking and then aborts it.
 */
using UnityEngine;
using Xunit;

// The main panel keeps a private room with 2x2 slots; AI players on; start loads the match (scene 2).
public class PrivateRoomTests : EngineTest
{
	[Fact]
	public void PrivateRoomWithAIPlayersStartsTheMatch()
	{
		int loaded = -1;
		// The hook records the loaded level when scene 2 loads, so the last wait can check it.
		Host.RegisterScene(2, () => loaded = Application.loadedLevel);
		Menu.SignUp("alice");
		Host.RunUntil(() => PhotonMatchCtrl.state == PhotonMatchCtrl.State.InPrivateRoom, 200);

		Assert.True(PhotonNetwork.inRoom && PhotonMatchCtrl.isMyRoom);
		Assert.Equal("alice", MatchSlotsCtrl.GetTeam1Players()[0].name);
		Assert.True(MatchGamePanel.This.matchButton.activeSelf);

		// The team 1 invite opens the friend chooser, whose first grid entry is the AI; clicking
		// it sets AIisEnabled and shows the start button.
		MatchGamePanel.This.OnInviteFriendT1(GameObject.Find("Invite1"));
		var ai = MatchGamePanel.This.chooseFriend.grid.transform.GetChild(0).gameObject;
		UICamera.Notify(ai, "OnClick", null);
		Host.Frame();

		Assert.True((bool)PhotonNetwork.room.customProperties["AIisEnabled"]);
		Assert.True(MatchGamePanel.This.startButton.activeSelf);

		UICamera.Notify(MatchGamePanel.This.startButton, "OnClick", null);
		Assert.True(Host.RunUntil(() => loaded == 2, 200));
		Assert.Equal(GameState.State.InGame, GameState.activeState);
	}

	[Fact]
	public void MatchmakingAloneCreatesAPublicRoomAndAbortReturnsToAPrivateOne()
	{
		Menu.SignUp("alice");
		Host.RunUntil(() => PhotonMatchCtrl.state == PhotonMatchCtrl.State.InPrivateRoom, 200);

		UICamera.Notify(MatchGamePanel.This.matchButton, "OnClick", null);
		Assert.True(Host.RunUntil(() => PhotonMatchCtrl.state == PhotonMatchCtrl.State.WaitingForPlayers, 400));
		// Matchmaking makes the room visible, and the abort returns to a hidden one.
		Assert.True(PhotonNetwork.room.visible && PhotonMatchCtrl.isMatchMode);

		UICamera.Notify(MatchGamePanel.This.abortMatchButton, "OnClick", null);
		Assert.True(Host.RunUntil(() => PhotonMatchCtrl.state == PhotonMatchCtrl.State.InPrivateRoom, 400));
		Assert.False(PhotonNetwork.room.visible);
	}
}
