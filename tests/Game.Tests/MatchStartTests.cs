using System.Linq;
using UnityEngine;
using Xunit;

// Scene 2 loads from a Photon room, every player is loaded and inited, GameManager spawns the local
// player at its team spawn and bots in the empty slots; TimeCtrl counts the match time.
public class MatchStartTests : EngineTest
{
	static Vector3 Flat(Vector3 v) { return new Vector3(v.x, 0, v.z); }


	[Fact]
	public void MatchStartsWithLocalPlayerAtItsSpawnAndBotsInEmptySlots()
	{
		MatchScene.Boot();
		MatchScene.JoinRoom(1, 1, true);
		PhotonNet.LoadLevel(2);
		Assert.True(Host.RunUntil(() => Equals(PhotonNetwork.player.customProperties["inited"], true)));
		Host.RunFrames(2);

		Assert.True((bool)PhotonNetwork.player.customProperties["loaded"]);
		Assert.True((bool)PhotonNetwork.player.customProperties["inited"]);
		Assert.True(GameManager.allPlayerLoaded);

		var local = Player.localPlayer;
		Assert.Equal(1, local.teamID);
		Assert.Equal(1, local.unit.teamId);
		Assert.False(local.disabled);
		Assert.Equal(Flat(MatchScene.team1Spawns[1]), Flat(local.transform.position));

		// Slots (team, seq_id) 0/0, 0/1 and 1/0 are empty: a bot with PlayerAI at each one's spawn point.
		var bots = Player.remotePlayers.Select(go => go.GetComponent<Player>()).ToArray();
		Assert.Equal(3, bots.Length);
		Assert.All(bots, b => Assert.NotNull(b.GetComponentInChildren<PlayerAI>()));
		Assert.Equal(new[] { 0, 0, 1 }, bots.Select(b => b.teamID).ToArray());
		Assert.Equal(4, Player.allPlayers.Count);
		Assert.Equal(Flat(MatchScene.team1Spawns[0]), Flat(bots[2].transform.position));

		float start = TimeCtrl.time;
		Host.RunSeconds(2);
		Assert.InRange(TimeCtrl.time - start, 1.9f, 2.1f);
		Assert.True(TimeCtrl.time < Time.time);
	}

	// Team 0 takes teamSpawn1, any other team teamSpawn2; seq_id picks the point and wraps. Without AIisEnabled no bot comes.
	[Fact]
	public void SpawnPointFollowsTeamAndSeqIdAndNoBotsWithoutAI()
	{
		MatchScene.Start(0, 1, false);

		Assert.Equal(0, Player.localPlayer.teamID);
		Assert.Equal(Flat(MatchScene.team0Spawns[1]), Flat(Player.localPlayer.transform.position));
		Assert.Empty(Player.remotePlayers);
		Assert.Single(Player.allPlayers);

		Assert.Equal(MatchScene.team1Spawns[1], GameManager.GetRespawnPosition(1));
		var props = new ExitGames.Client.Photon.Hashtable();
		props["seq_id"] = 2;
		PhotonNetwork.player.SetCustomProperties(props);
		Assert.Equal(MatchScene.team0Spawns[0], GameManager.GetRespawnPosition(0));
	}
}
