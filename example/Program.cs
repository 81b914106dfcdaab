// The start: does the host's part of a Unity player (the engine is not rebuilt). It registers what scenes 0 and 1
// hold, loads scene 0 and runs the frame loop; the user name and password from the command line go into the login
// panel (the word "new" presses sign-up instead of sign-in). It ends when the main panel or the alert shows.
// Usage: dotnet run --project example -- [new] [name password]
using System;
using UnityEngine;

static class Program
{
	static int Main(string[] args)
	{
		MenuScenes.Register();
		Application.LoadLevel(0);
		Host.RunUntil(() => MenuScenes.userPanel != null, 100);
		Host.Frame();
		var words = Array.FindAll(args, a => a != "new");
		if (words.Length >= 2)
		{
			MenuScenes.userPanel.userName.GetComponent<UIInput>().value = words[0];
			MenuScenes.userPanel.userPassword.GetComponent<UIInput>().value = words[1];
			UICamera.Notify(words.Length < args.Length ? MenuScenes.signUpButton : MenuScenes.signInButton, "OnClick", null);
		}
		bool ended = Host.RunUntil(() => MenuScenes.mainPanel.activeSelf || MenuScenes.userPanel.alert.activeSelf, 600);
		if (MenuScenes.mainPanel.activeSelf)
		{
			Console.WriteLine("Main panel: signed in as " + PlayFabCtrl.UserName);
			return 0;
		}
		Console.WriteLine(ended ? "Alert: " + MenuScenes.userPanel.alertLabel.text : "Nothing happened: the login panel waits.");
		return 1;
	}
}
