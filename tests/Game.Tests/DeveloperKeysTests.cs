/*
 * Drives TEESTSCRIPT's developer keys through the host's simulated input: each test builds what
 * the key needs, presses it with Press, then checks the game's log or the player list.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static MatchScene;

public class DeveloperKeysTests : EngineTest
{
	/// <summary>
	/// Holds the key for one frame, then releases it and runs two more frames, so the press and the
	/// release each fall in a frame of their own before the test asserts.
	/// </summary>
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
		// The V result is the line right after "Got log entries:"; when that line is missing, the
		// failure message prints the whole log.
		int at = Host.log.IndexOf("Got log entries:");
		Assert.True(at >= 0, string.Join("\n", Host.log));
		Assert.StartsWith("craftItem", Host.log[at + 1]);
		Assert.Contains("\"status\":\"OK\"", Host.log[at + 1]);
	}

	// Keypad 9 makes an AI player of TEESTSCRIPT's team at its position, from the local player's
	// remote player prefab with the AI prefab under it.
	[Fact]
	public void Keypad9SpawnsAnAIPlayer()
	{
		var s = AIScene.Build();
		TEESTSCRIPT dev = null;
		Host.Build(() => { dev = Go("TEESTSCRIPT", null, new Vector3(10, 0, 3)).AddComponent<TEESTSCRIPT>(); dev.team = 1; });
		Host.RunFrames(2);
		int before = Player.allPlayers.Count;
		Press(KeyCode.Keypad9);
		Assert.Equal(before + 1, Player.allPlayers.Count);
		var ai = Player.allPlayers.Last().GetComponent<Player>();
		Assert.Equal(999, ai.playerId);
		Assert.Equal(1, ai.teamID);
		Assert.NotNull(ai.GetComponentInChildren<PlayerAI>());
		Assert.Contains(ai, AIScene.AIPlayers());
		Host.RunFrames(30);
		Assert.True(Vector3.Distance(new Vector3(10, 0, 3), ai.transform.position) > 0.5f);   // the AI moves it
	}
}
