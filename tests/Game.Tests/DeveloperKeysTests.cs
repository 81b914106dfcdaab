using System.Linq;
using UnityEngine;
using Xunit;

public class DeveloperKeysTests : EngineTest
{
	static void Press(KeyCode key)
	{
		Input.PressKey(key);
		Host.RunFrames(1);
		Input.ReleaseKey(key);
		Host.RunFrames(2);
	}

	[Fact]
	public void XFetchesTheCloudScriptUrlAndVCraftsAGun()
	{
		PlayFabCtrl.RegisterPlayFabUser("developer", "password1", (ok, error) => { });
		Assert.True(Host.RunUntil(() => PlayFabCtrl.isLogged));
		Host.Build(() => new GameObject("TEESTSCRIPT").AddComponent<TEESTSCRIPT>());

		Press(KeyCode.X);
		Assert.Contains("URL is set", Host.log);

		Press(KeyCode.V);
		int at = Host.log.IndexOf("Got log entries:");
		Assert.True(at >= 0, string.Join("\n", Host.log));
		Assert.StartsWith("craftItem", Host.log[at + 1]);
		Assert.Contains("\"status\":\"OK\"", Host.log[at + 1]);
	}
}
