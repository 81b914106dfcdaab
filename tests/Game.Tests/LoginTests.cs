/*
 * Covers login from Menu.Start: Menu.Press submits a name and a password on a button, and
 * Menu.Outcome reports either "main" or the alert's text. Host.Reset with dataPath kept on
 * dataFolder stands for a restart that reuses the saved credentials.
 */
using UnityEngine;
using Xunit;

// The start loads the menu; sign-up / sign-in through UserPanel, PlayFabCtrl, Photon and chat.
public class LoginTests : EngineTest
{
	[Fact]
	public void SignUpReachesTheMainPanelAndTheNextStartSignsInBySavedCredentials()
	{
		Menu.Start();
		Menu.Press(MenuScenes.signUpButton, "alice", "secret1");

		Assert.Equal("main", Menu.Outcome());
		Assert.True(PhotonNetwork.insideLobby && PhotonChatCtrl.IsReady());
		// A new account starts with 500 GD.
		Assert.Equal(500, PlayFabUserInfoCtrl.GetCurrency("GD"));
		Assert.Equal("alice", MatchGamePanel.This.userName.text);

		Host.Reset();
		Host.dataPath = dataFolder;
		Menu.Start();
		Assert.Equal("main", Menu.Outcome());
		Assert.Equal("alice", PlayFabCtrl.UserName);
	}

	[Fact]
	public void LoginErrorsShowInTheAlert()
	{
		Menu.Start();
		Menu.Press(MenuScenes.signUpButton, "al", "secret1");
		Assert.Equal("User name is too short", Menu.Outcome());

		// The alert has to be closed before the next press.
		MenuScenes.userPanel.OnAlertClosed();
		Menu.Press(MenuScenes.signInButton, "alice", "secret1");
		Assert.Contains("User not found", Menu.Outcome());
		AssertLoggedError("User not found");

		Host.Reset();
		Host.dataPath = dataFolder;
		// With this start version, sign-up ends in an outdated alert and no Photon connection is
		// left open.
		Menu.Start("0.9");
		Menu.Press(MenuScenes.signUpButton, "bob", "secret2");
		Assert.Contains("outdated", Menu.Outcome());
		Assert.False(PhotonNetwork.connected);
	}
}
