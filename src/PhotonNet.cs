/*
 * Keeps one persistent Photon helper in This that sets network tuning, wraps room join, create and
 * leave, and coordinates level loading. The master sends RPCLoadLevel to the others, whose handler
 * broadcasts OnAskToLoadLevel; the master then loads after a short delay, and a non-master calling
 * LoadLevel loads directly. After loading, each side rebuilds the players list from custom
 * properties and publishes "loaded". Every player-property change re-runs ValidatePlayers, which
 * broadcasts WhenAllLoaded once and WhenAllInited once; LateUpdate publishes the local "inited"
 * flag after WhenAllLoaded. Clear resets these flags, and equipment changes are published as the
 * "equipment" property.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PhotonNet : Photon.MonoBehaviour {

	public string photonGameVersion = "1.0";
	/// <summary>
	/// Stays -1 until PhotonMatchCtrl copies the "team" player property into it.
	/// </summary>
	public int teamID = -1;

	public static PhotonNet This;

	public static string PhotonGameVersion { get {
			return This.photonGameVersion; }}
	/// <summary>
	/// Compares the dot- or comma-separated numeric parts from left to right. For example, "1.10"
	/// against "1.9" gives 1 = 1, then 10 &gt; 9, so true. Only the local parts are walked, so
	/// "1.0" against "1.0.5" is also true. A non-numeric part, or a shorter minimum, throws; the
	/// exception is logged and string.Compare decides.
	/// </summary>
	public static bool ValidateGameVersion(string minimalVersion)
	{
		string version = PhotonGameVersion;
		try{
			string[] ss = version.Split(new char[]{'.',','});
			string[] so = minimalVersion.Split(new char[]{'.',','});
			for (int i = 0; i < ss.Length; i++) {
				int a = int.Parse(ss[i]);
				int b = int.Parse(so[i]);
				if (a < b) {
					return false;
				}
				else if (a > b) {
					return true;
				}
			}
			return true;
		}
		catch(System.Exception e) {
			Debug.LogError("can't compare versions: " + version + " " + minimalVersion + " " + e);
		}
		return string.Compare(version, minimalVersion) >= 0;
	}

	// interface for bots and players
	public static bool isPlayingSingle { get{
			// True offline, or when nobody else is in the room.
			return PhotonNetwork.offlineMode || PhotonNetwork.otherPlayers.Length == 0;
		}
	}

	/// <summary>
	/// SendMessage reaches every component on a GameObject, so the HashSet limits it to one call
	/// per object. A single parameter is unwrapped; otherwise the whole array goes as one argument.
	/// DontRequireReceiver skips objects without the method.
	/// </summary>
	public static void SendMsg(string methodString, params object[] parameters) {
		HashSet<GameObject> hs = new HashSet<GameObject>();

		foreach (var mb in FindObjectsOfType(typeof(MonoBehaviour))) {
			if (!hs.Contains (((MonoBehaviour)mb).gameObject)) {
				hs.Add(((MonoBehaviour)mb).gameObject);

				if (parameters != null && parameters.Length == 1)  {
					((MonoBehaviour)mb).SendMessage(methodString, parameters[0], SendMessageOptions.DontRequireReceiver);
				}
				else {
					((MonoBehaviour)mb).SendMessage(methodString, parameters, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}

	//---//


	// before most start//
	void Awake() {
		// Duplicates destroy their own GameObject, so only the first instance survives.
		if (This == this) return;
		if (This != null) Destroy (this.gameObject);
		else This = this; 
	}

	void Start() {
		// Survives scene loads, then leaves the start scene for scene 1.
		DontDestroyOnLoad(This.gameObject);

		PhotonNetwork.CrcCheckEnabled = true;
		
		PhotonNetwork.sendRate = 10;
		PhotonNetwork.sendRateOnSerialize = 4;
		PhotonNetwork.MaxResendsBeforeDisconnect = 8;//Def 30
		PhotonNetwork.QuickResends = 2;//Def 3

		// Publishes equipment through OnUpdateEquipment whenever it changes.
		PlayFabEquipmentCtrl.onUpdateEquipment += OnUpdateEquipment;

		Application.LoadLevel (1);       
	}

	/// <summary>
	/// Also publishes loaded and inited as false, so other clients' ValidatePlayers do not count
	/// flags left over from an earlier level.
	/// </summary>
	public static void Clear() {
		This.canValidate = false;
		This.allLoadedCalled = false;
		This.allInitedCalled = false;
		// reset properties on player
		ExitGames.Client.Photon.Hashtable ht = new ExitGames.Client.Photon.Hashtable();
		ht["loaded"] = false;
		ht["inited"] = false;
		
		PhotonNetwork.player.SetCustomProperties(ht);//we need to notify others about our current leve load status
	}

	public static void LoadLevel(int index) {
		if (PhotonNetwork.isMasterClient) {
			// The master loads its own leveling and clears its buffered RPCs before telling the
			// others to load.
			LevelingSystem.Load(LevelingSystem.GetPlayerLeveling(0), Player.AllocatePlayerID());
			PhotonNetwork.RemoveRPCs (PhotonNetwork.player);
			This.photonView.RPC ("RPCLoadLevel", PhotonTargets.Others, index);
			This.StartCoroutine(This.MasterLoadCoroutinue(index));
		} else {
			This.ClientLoadLevel (index);
		}
	}

	/// <summary>
	/// The master loads 0.33 s of real time after the RPC is sent.
	/// </summary>
	IEnumerator MasterLoadCoroutinue(int index) {
		yield return StartCoroutine (CoroutineUtilities.WaitForRealTime (0.33f));
		PhotonNetwork.LoadLevel(index);
		This.StartCoroutine(This.SendSceneWasLoaded());
	}

	IEnumerator SendSceneWasLoaded() {

		yield return StartCoroutine(CoroutineUtilities.WaitForRealTime(0.25f));


		// Turns the message queue back on and rebuilds the players list before announcing
		// "loaded". canValidate stays false until this point.
		PhotonNetwork.isMessageQueueRunning = true;
		SetMatchPlayers();
		
		ExitGames.Client.Photon.Hashtable ht = new ExitGames.Client.Photon.Hashtable();
		ht["loaded"] = true;
		PhotonNetwork.player.SetCustomProperties(ht);//we need to notify others about our current leve load status
		
		canValidate = true;
		ValidatePlayers();
	}

	[PunRPC]
	void RPCLoadLevel(int index) {
		SendMsg ("OnAskToLoadLevel", index);
	}
	void ClientLoadLevel(int index) {

		LevelingSystem.Load (LevelingSystem.GetPlayerLeveling (0), Player.AllocatePlayerID ());
		PhotonNetwork.LoadLevel (index);

		StartCoroutine(SendSceneWasLoaded());
	}

	// detect when level is loaded at all
	void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps) {
		ValidatePlayers ();
	}

	/// <summary>
	/// Example: with three listed players and two loaded, nothing is sent. The third player's
	/// property update runs this again, and WhenAllLoaded is broadcast once. isLoaded only turns
	/// true here, while isInited is copied on every run. A player not found in the room keeps the
	/// flags it had. An empty list counts as all loaded and all inited.
	/// </summary>
	void ValidatePlayers() {
		if (!canValidate) return;

		bool levelIsLoadedForAll = true;
		bool levelIsInitedForAll = true;
		
		foreach (var p in players) {
			// received current level loading status
			PhotonPlayer pdata = PhotonPlayer.Find(p.photonPlayerID);
			if (pdata != null) {
				bool isPlayerLoadedLevel = pdata.customProperties.ContainsKey ("loaded") && (bool)pdata.customProperties ["loaded"];
				bool isPlayerInitedLevel = pdata.customProperties.ContainsKey ("inited") && (bool)pdata.customProperties ["inited"];

				if (!p.isLoaded && isPlayerLoadedLevel) {
					p.isLoaded = isPlayerLoadedLevel;
					if (!pdata.isLocal) {
						// The first time a remote player is seen loaded, EventsHistory is
						// notified.
						EventsHistory.WhenPlayerConnected(pdata);
					}
				}
				p.isInited = isPlayerInitedLevel;
			}

			if (!p.isLoaded) levelIsLoadedForAll = false;
			if (!p.isInited) levelIsInitedForAll = false;
		}

        if (levelIsLoadedForAll && !allLoadedCalled) {
            SendMsg("WhenAllLoaded");
            // LateUpdate then publishes "inited". That property change re-enters this method and
            // can trigger WhenAllInited.
            markLocalAsInited = true;

            allLoadedCalled = true;
        }
        if (levelIsInitedForAll && !allInitedCalled)
        {
            SendMsg("WhenAllInited");

            allInitedCalled = true;
        }
    }
	
	bool canValidate = false;//triggered when self loaded
    bool allLoadedCalled;
    bool allInitedCalled;

	bool markLocalAsInited;
	void LateUpdate() {
		if (markLocalAsInited) {
			ExitGames.Client.Photon.Hashtable ht = new ExitGames.Client.Photon.Hashtable();
			ht["inited"] = true;
			PhotonNetwork.player.SetCustomProperties(ht);
			markLocalAsInited = false;
		}
	}

	void OnPhotonPlayerDisconnected(PhotonPlayer player) {
		Debug.Log ("OnPhotonPlayerDisconnected");
		// Connection changes update the list only after SetMatchPlayers has filled it.
		if (_matchPlayers.Count > 0)
			PlayerInfoUpdate_Disconnected (player);	
	}
	void OnPhotonPlayerConnected(PhotonPlayer player) {

		Debug.Log ("OnPhotonPlayerConnected");

		if (_matchPlayers.Count > 0)
			PlayerInfoUpdate_Connected (player);
	}

	static List<PlayerInfo> _matchPlayers = new List<PlayerInfo>();
	public static List<PlayerInfo> players {
		get {
			return _matchPlayers;
		}
	}

	/// <summary>
	/// Linear search that returns the first match, or null.
	/// </summary>
	public static PlayerInfo FindPlayerInfo(string playFabId) {
		foreach (var pi in _matchPlayers){
			if (pi.playFabId == playFabId) return pi;
		}
		return null;
	}

	public static PlayerInfo FindPlayerInfo(int playerId) {
		foreach (var pi in _matchPlayers){
			if (pi.playerID == playerId) return pi;
		}
		return null;
	}

	/// <summary>
	/// Each entry starts with playerID and photonPlayerID both set to the Photon ID. A player
	/// missing "playFabId", "team" or "seq_id" is logged and left out. Only the master writes the
	/// TEAM and SEQID room keys.
	/// </summary>
	public static void SetMatchPlayers () {
		_matchPlayers.Clear();
		
		ExitGames.Client.Photon.Hashtable ht = new ExitGames.Client.Photon.Hashtable();
		foreach (var p in PhotonNetwork.playerList) {
			PlayerInfo info = new PlayerInfo();
			info.name = p.name;
			info.playerID = p.ID;
			info.photonPlayerID = p.ID;
			
			ExitGames.Client.Photon.Hashtable h = p.customProperties;
			
			if (!h.ContainsKey("playFabId") || !h.ContainsKey("team") || !h.ContainsKey("seq_id")) {
				Debug.LogError("Missing Player properties: " + h["playFabId"] + " : " + h["team"] + " : " +h["seq_id"]);
			}
			else {
				info.playFabId = h["playFabId"] as string;
				info.team = (int)h["team"];
				info.seq_id = (int)h["seq_id"];

				if (PhotonNetwork.isMasterClient) {
					ht["TEAM"+info.playFabId] = info.team;
					ht["SEQID"+info.playFabId] = info.seq_id;
				}
				
				_matchPlayers.Add(info);
			}
		}

		if (PhotonNetwork.isMasterClient) {
			PhotonNetwork.room.SetCustomProperties(ht);
		}
    }

    void PlayerInfoUpdate_Disconnected(PhotonPlayer player) {
		Debug.Log ("Player Disconected: " + player);
		// Finds the player by the "playFabId" property and clears its flags, so ValidatePlayers
		// waits for it again.
		string playFabId = player.customProperties ["playFabId"] as string;
		var info = FindPlayerInfo (playFabId);
		if (info == null) {
			Debug.LogError("Cant find Disconnected player info : " + playFabId + " : " + player);
			return;
		}
		info.isOnline = false;
		info.isLoaded = false;
		info.isInited = false;
	}

	void PlayerInfoUpdate_Connected(PhotonPlayer player) {
		Debug.Log ("Player Connected: " + player);
		string playFabId = player.customProperties ["playFabId"] as string;
		var info = FindPlayerInfo (playFabId);
		if (info == null) {
			Debug.LogError("Cant find Connected player info : " + playFabId + " : " + player);
			return;
		}
		info.isOnline = true;
		// Only photonPlayerID follows the new Photon ID, so ValidatePlayers can find the returning
		// player while playerID keeps its first value.
		info.photonPlayerID = player.ID;
	}

	//-//

	public static void JoinRandomRoom() {
		// Leaves any current room before the random join request.
		if (PhotonNetwork.room != null) {
			PhotonNetwork.LeaveRoom();
		}
		PhotonNetwork.JoinRandomRoom ();
	}

	static Coroutine joinRoomCorotinue;
	/// <summary>
	/// Only one join retry coroutine runs at a time. It retries every second of real time until
	/// PhotonNetwork.JoinRoom returns true, and LeaveRoom stops it.
	/// </summary>
	public static void JoinRoom(string name) {
		if (joinRoomCorotinue != null) This.StopCoroutine (joinRoomCorotinue);
		joinRoomCorotinue = This.StartCoroutine(This.JoinRoomCoroutine(name));
	}
	IEnumerator JoinRoomCoroutine(string name) {
		while (!PhotonNetwork.JoinRoom (name)) {
			yield return StartCoroutine (CoroutineUtilities.WaitForRealTime (1f));
		}
	}

	public static void CreateRoom(string name, int maxPlayers, bool visible) {
		
		RoomOptions roomOpt = new RoomOptions();
		roomOpt.isVisible = visible;
		roomOpt.maxPlayers = (byte)maxPlayers;
		roomOpt.isOpen = true;
		
		// The room is always open, with visibility set by the caller, in the default lobby; a
		// failure is only logged.
		if (!PhotonNetwork.CreateRoom (name, roomOpt, TypedLobby.Default)) {
			Debug.LogError ("CANT CREATE ROOM");
		}
	}

	/// <summary>
	/// После вызова этого метода НАДО ЖДАТЬ ВЫЗОВА OnLeftRoom()
	/// </summary>
	public static bool LeaveRoom() {

		// Cancels any pending join retry. It returns true only when no room is held.
		if (joinRoomCorotinue != null) This.StopCoroutine (joinRoomCorotinue);

		if (PhotonNetwork.room == null) {
			return true;
		}

		Debug.Log("...... rom leaving!");
		PhotonNetwork.LeaveRoom ();
		return false;
	}
	

	/// //// Only Master calls it
	[PunRPC]
	void LoadPlayerLeveling(int playerId, Dictionary<string, object> dict) {
		// Leveling data addressed to the local player's ID is logged and not loaded.
		if (playerId == Player.localPlayer.playerId) {
			Debug.Log("WHAT? Any want load leveling for local player!!! load id: "+playerId + " my id: "+Player.localPlayer.playerId);
		}
		else {
			LevelingSystem.Load(dict, playerId);
		}
	}

	/// //// Only Master calls it
	[PunRPC]
	void CreatePlayer(Vector3 pos, Quaternion rot, int teamIndex, int viewId, int playerId, string name) {
		Player.CreateRemotePlayer(pos, rot, teamIndex, viewId, playerId, name);
	}

	/// <summary>
	/// Example: three gun guids with one unknown give gunsCount 2 with keys gun0 and gun1. Towers
	/// are stored as strings.
	/// </summary>
	void OnUpdateEquipment() {
		Dictionary<string, object> playerEquipment = new Dictionary<string, object> ();

		var towers = new string[Equipment.Towers.Length];
		for (int i = 0; i < Equipment.Towers.Length; i++) towers[i] = Equipment.Towers[i].ToString();
		playerEquipment ["towers"] = towers;

		var gunArray = new List<Dictionary<string,string>>();
		int actualSlots = 0;
		if (Equipment.Guns != null) {
			foreach (string guid in Equipment.Guns) {
				GunController.SpecificGun g = GunController.GetGun(guid);
				if (g == null) continue;
				gunArray.Add (GunController.SaveGun(g));
				actualSlots ++;
			}
		}
		
		playerEquipment ["gunsCount"] = actualSlots;
		for (int i=0;i<actualSlots;i++) {
			playerEquipment ["gun"+i] = gunArray[i];
		}

		playerEquipment ["abilities"] = Equipment.Abilities;
		playerEquipment ["reinforcement"] = Equipment.Reinforcement;
		playerEquipment ["talents"] = Equipment.Talents;

		var ht = new ExitGames.Client.Photon.Hashtable ();
		ht ["equipment"] = playerEquipment;
		PhotonNetwork.player.SetCustomProperties (ht);
	}

	/// <summary>
	/// Returns null when no "equipment" property exists or it is not a string-to-object dictionary.
	/// </summary>
	public static Dictionary<string, object> GetEqupment(PhotonPlayer player) {

		if (player.customProperties.ContainsKey ("equipment")) {
			return player.customProperties ["equipment"] as Dictionary<string, object>;
		}

		return null;
	}

	/// <summary>
	/// isOnline starts true. playerID stays fixed, while photonPlayerID follows reconnections.
	/// </summary>
	public class PlayerInfo {
		public string name;
		public int playerID;
		public int photonPlayerID;
		public string playFabId;
		public int team;
		public int seq_id;
		public bool isLoaded;
		public bool isInited;
		public bool isOnline = true;
	}
}
