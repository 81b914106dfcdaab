using UnityEngine;
using Xunit;

// Job 1: the start loads the menu; sign-up / sign-in through UserPanel, PlayFabCtrl, Photon and chat.
public class LoginTests : EngineTest
{
	static void Start(string gameVersion = null)
	{
		MenuScenes.Register();
		Application.LoadLevel(0);
		Host.RunUntil(() => MenuScenes.userPanel != null, 100);
		if (gameVersion != null) PhotonNet.This.photonGameVersion = gameVersion;
		Host.Frame();
	}

	static void Press(GameObject button, string name, string password)
	{
		MenuScenes.userPanel.userName.GetComponent<UIInput>().value = name;
		MenuScenes.userPanel.userPassword.GetComponent<UIInput>().value = password;
		UICamera.Notify(button, "OnClick", null);
	}

	static string Outcome()
	{
		Host.RunUntil(() => MenuScenes.mainPanel.activeSelf || MenuScenes.userPanel.alert.activeSelf, 600);
		return MenuScenes.mainPanel.activeSelf ? "main" : MenuScenes.userPanel.alertLabel.text;
	}

	[Fact]
	public void SignUpReachesTheMainPanelAndTheNextStartSignsInBySavedCredentials()
	{
		Start();
		Press(MenuScenes.signUpButton, "alice", "secret1");

		Assert.Equal("main", Outcome());
		Assert.True(PhotonNetwork.insideLobby && PhotonChatCtrl.IsReady());
		Assert.Equal(500, PlayFabUserInfoCtrl.GetCurrency("GD"));
		Assert.Equal("alice", MatchGamePanel.This.userName.text);

		Host.Reset();
		Host.dataPath = dataFolder;
		Start();
		Assert.Equal("main", Outcome());
		Assert.Equal("alice", PlayFabCtrl.UserName);
	}

	[Fact]
	public void LoginErrorsShowInTheAlert()
	{
		Start();
		Press(MenuScenes.signUpButton, "al", "secret1");
		Assert.Equal("User name is too short", Outcome());

		MenuScenes.userPanel.OnAlertClosed();
		Press(MenuScenes.signInButton, "alice", "secret1");
		Assert.Contains("User not found", Outcome());

		Host.Reset();
		Host.dataPath = dataFolder;
		Start("0.9");
		Press(MenuScenes.signUpButton, "bob", "secret2");
		Assert.Contains("outdated", Outcome());
		Assert.False(PhotonNetwork.connected);
	}
}
