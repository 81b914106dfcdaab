/*
 * Scene-level match setup over Photon. Awake stores the static instance, spawns the local player
 * at a spawn point for its team, and resets waypoints. GetRespawnPosition picks the point from the
 * player's seq_id property. WhenAllInited runs on the master client in game and creates an AI for
 * each slot (two per team) that no player holds. ReinitAI takes ownership of player objects that
 * have no player info and restarts them as AI.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameManager : Photon.MonoBehaviour
{
	private bool _allPlayersLoaded = false;
	/// <summary>
	/// Reads the static instance, so it is only valid after Awake.
	/// </summary>
	public static bool allPlayerLoaded { get { return instance._allPlayersLoaded; }}

	public bool spawnAI = true;

	public List<string> aiNames = new List<string>();
	/// <summary>
	/// Decremented before each AI is created, so the first AI gets id 998.
	/// </summary>
	private int playerIdCounter = 999;

	public const string AI_ROOM_PROPERTY = "AIisEnabled";

    public const int DEFAULT_PLAYER_TEAM    = 0;

    public GameObject[] teamSpawn1;
	public GameObject[] teamSpawn2;
	public GameObject playerPrefab;

	private static GameManager instance;
    
	void Awake()
	{
		instance = this;
		
		int team = 0;
		if (PhotonNet.This != null)
			team = PhotonNet.This.teamID;
		
		Vector3 respawnPoint = GetRespawnPosition(team);
		Instantiate(playerPrefab, respawnPoint, Quaternion.identity);
        Waypoint.Reset();
	}
	
	public static Vector3 GetRespawnPosition(int team)
	{
		int seqId = 0;
		if (PhotonNetwork.player.customProperties.ContainsKey("seq_id"))
			seqId = (int)PhotonNetwork.player.customProperties["seq_id"];

		// Team 0 uses teamSpawn1 and any other team uses teamSpawn2. seq_id wraps by the array
		// length; for example, seq_id 5 with 4 points uses point 1.
		GameObject[] points = team == 0 ? instance.teamSpawn1 : instance.teamSpawn2;

		Vector3 result = points[seqId % points.Length].transform.position;

		return result;
	}

	private void WhenAllLoaded()
	{
		Ability.Clear();
		FountainCtrl.Clear();
        BonusNetSync.Clear();

		_allPlayersLoaded = true;
	}

	private bool CanSpawnAI()
	{
		if (!spawnAI)
			return false;

		if (PhotonNetwork.room == null)
			return true;

		if (PhotonNetwork.room.customProperties.ContainsKey(AI_ROOM_PROPERTY) && (bool)PhotonNetwork.room.customProperties[AI_ROOM_PROPERTY])
			return true;

		return false;
	}

	private void WhenAllInited()
	{
		if (!CanSpawnAI())
			return;

		// only host will spawn AIs, and only if there is no user in these positions
		if (!PhotonNetwork.isMasterClient || GameState.activeState != GameState.State.InGame )
			return;

		// For each team, slot 0 is taken by a player with seq_id 0 and slot 1 by any other seq_id.
		bool a00 = true, a01 = true, a10 = true, a11 = true;
		foreach (PhotonNet.PlayerInfo info in PhotonNet.players)
		{
            if (info.team == 0)
            {
                if (info.seq_id == 0)
                    a00 = false;
                else
                    a01 = false;
            }
            else
            {
                if (info.seq_id == 0)
                    a10 = false;
                else
                    a11 = false;
            }
		}

		if (a00) CreateAIPlayer(0, 0);
		if (a01) CreateAIPlayer(0, 1);
		if (a10) CreateAIPlayer(1, 0);
		if (a11) CreateAIPlayer(1, 1);
	}

	protected string GetAIName()
	{
		if (aiNames.Count <= 0)
			return "AIPlayer";

		// Names are drawn without repeats; once the list runs out, every AI is named AIPlayer.
		int idx = Random.Range(0, aiNames.Count);
		string result = aiNames[idx];
		aiNames.RemoveAt(idx);

		return result;
	}

	private void CreateAIPlayer(int team, int seqId)
	{
		playerIdCounter--;
		int viewId = PhotonNetwork.AllocateViewID();

		// load ai leveling from local player
		LevelingSystem.Load(LevelingSystem.GetPlayerLeveling(Player.localPlayer.playerId), playerIdCounter);

		GameObject[] points = team == 0 ? instance.teamSpawn1 : instance.teamSpawn2;
		// seqId indexes directly without wrapping, so slot 1 needs at least two spawn points for
		// the team.
		var transform = points[seqId].transform;

		var player = Player.CreateRemotePlayer(transform.position, Quaternion.identity, team, viewId, playerIdCounter, GetAIName());
		Player playerCtrl = player.GetComponent<Player>();
		playerCtrl.InitAI();
	}

	public static void ReinitAI()
	{
		foreach (var go in Player.allPlayers)
		{
			var p = go.GetComponent<Player>();
			if (p == null) continue;
			// Objects with player info belong to connected players and are skipped.
			if (PhotonNet.FindPlayerInfo(p.playerId) != null) continue;

			var view = go.GetComponent<PhotonView>();
			view.TransferOwnership(PhotonNetwork.player);
			p.InitAI();
		}
	}
}
