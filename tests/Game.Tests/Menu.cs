using UnityEngine;
using static MenuScenes;

// Drives the start's menu as a player does: loads scene 0, types into the login panel, presses its buttons.
public static class Menu
{
	public static void Start(string gameVersion = null)
	{
		Register();
		Application.LoadLevel(0);
		Host.RunUntil(() => userPanel != null, 100);
		if (gameVersion != null) PhotonNet.This.photonGameVersion = gameVersion;
		Host.Frame();
	}

	public static void Press(GameObject button, string name, string password)
	{
		userPanel.userName.GetComponent<UIInput>().value = name;
		userPanel.userPassword.GetComponent<UIInput>().value = password;
		UICamera.Notify(button, "OnClick", null);
	}

	// "main" once the main panel shows, else the alert's text.
	public static string Outcome()
	{
		Host.RunUntil(() => mainPanel.activeSelf || userPanel.alert.activeSelf, 600);
		return mainPanel.activeSelf ? "main" : userPanel.alertLabel.text;
	}

	// Starts the menu and signs a new user up; the main panel is open when it returns.
	public static void SignUp(string name, string password = "secret1")
	{
		Start();
		Press(signUpButton, name, password);
		if (Outcome() != "main") throw new System.Exception("sign-up failed: " + userPanel.alertLabel.text);
	}
}
