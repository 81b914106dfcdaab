/*
 * Drives matchmaking on top of Photon rooms with a static State machine in _state, using the first
 * instance, kept in This, to run coroutines for the static methods. Public calls reset the shared
 * flags, set a State, and ask PhotonNet to leave, join or create a room. When a room must be left
 * first, the Photon callbacks OnLeftRoom and OnJoinedRoom read the State to choose the next step.
 * Update watches WaitingForPlayers: it restarts matching after a timeout with nobody else present,
 * or starts the game once MatchSlotsCtrl reports no empty slots. Static methods read This.debug
 * first, so they expect Awake to have set This.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PhotonMatchCtrl : Photon.MonoBehaviour {

	public const int MAX_PLAYERS = 4;
	/// <summary>
	/// Seconds a hosted room waits alone before searching again. Awake overwrites it with 10 plus a
	/// random whole number from 0 to 4, for example 13.
	/// </summary>
	public static float WAIT_FOR_PLAYER_TIMEOUT = 10;

	/// <summary>
	/// OnLeftRoom and OnJoinedRoom branch on these values to decide what follows an asynchronous
	/// room change.
	/// </summary>
	public enum State {
		NoNe,
		CreatingPrivateRoom,
		InPrivateRoom,
		JoiningRandomRoom,
		CreatingPablicRoom,
		WaitingForPlayers,
		InForeignRoom,
		AcceptInvitation,
		WaitForJoiningRandomRoom
	}
	public delegate void OnStateChanged(State newState);
	/// <summary>
	/// Fired by SetState only when the state really changes. OnDestroy clears it.
	/// </summary>
	public static OnStateChanged onStateChanged;

	public delegate void OnRoomUpdate();
	public static OnRoomUpdate onRoomUpdate;


	/// <summary>
	/// Time.time when waiting for players began, and -1 when unset. It is restarted on join, on a
	/// player disconnect and on a master switch.
	/// </summary>
	private float waitingForPlayerStartedAt = -1;
	

	public static bool isMyRoom { get {
			return _isMyRoom;
	}}
	private static bool _isMyRoom;

	//-///

	private static PhotonMatchCtrl This;	
	/// <summary>
	/// Room name kept while the current room is being left. JoinRoomCoroutine joins it after
	/// OnLeftRoom.
	/// </summary>
	private string pendingRoom;

	private static bool _isMatchMode;
	public static bool isMatchMode { get {
			return _isMatchMode;
	}}

	private static State _state = State.NoNe;
	public static State state { get {
			return _state;
	}}
	private static void SetState(State newState) {
		if (newState == _state) return;

		_state = newState;

		if (onStateChanged != null) onStateChanged(newState);
	}

	/// <summary>
	/// True once the game is starting or the local player sits in a foreign room. While it is set,
	/// Update skips the start step and LeaveFromRoom does not leave.
	/// </summary>
	private bool launchGame;
	public static bool LaunchGame { get {
			return This.launchGame;
	}}

	//-///

	public bool debug;

	//-///

	public static void MatchGame() {
		if (This.debug) {
			PlayFabCtrl.AddDebugMessage ("<call> MatchGame() " + state);
		}

		Reset();

		_isMatchMode = true;
		SetState(State.CreatingPablicRoom);

		// The random 0.5 to 2 second delay runs before the room check in MatchGameCoroutine.
		This.StartCoroutine (This.MatchGameCoroutine (Random.Range (0.5f, 2f)));
	}
	IEnumerator MatchGameCoroutine(float delay) {

		yield return new WaitForSeconds (delay);

		if (!_isMyRoom) yield return null;

		// If others are already here, the room is made visible and hosting continues. Otherwise
		// the client leaves to search. LeaveRoom returning true means it is already out, so the
		// join starts now. If it returns false, WaitForJoiningRandomRoom lets OnLeftRoom start
		// JoinRandomRoomCoroutine.
		if (PhotonNetwork.otherPlayers.Length > 0) {
			MatchGamePanel.SetConnectingStatus ("Waiting for players");

			PhotonNetwork.room.visible = true;
			SetState (State.WaitingForPlayers);
		}
		else {

			MatchGamePanel.SetConnectingStatus ("Searching game");

			if (PhotonNet.LeaveRoom()) {
				SetState(State.JoiningRandomRoom);
				PhotonNet.JoinRandomRoom ();
			} else {
				SetState(State.WaitForJoiningRandomRoom);
			}

		}
	}

	/// <summary>
	/// Used when a random join fails. It creates a visible room without leaving first, and
	/// OnJoinedRoom treats CreatingPablicRoom as an own room.
	/// </summary>
	protected static void CreatePublicRoom()  {
		if (This.debug) {
			PlayFabCtrl.AddDebugMessage ("<call> CreatePublicRoom() " + state);
		}

		Reset();

		_isMatchMode = true;
		SetState(State.CreatingPablicRoom);
		This.CreateRoom (true);
	}

	public static void CreatePrivateRoom() {
		if (This.debug) {
			PlayFabCtrl.AddDebugMessage ("<call> CreatePrivateRoom() " + state);
		}

		Reset();

		SetState(State.CreatingPrivateRoom);

		// while a room is being left, OnLeftRoom starts the creation
		bool noRoom = PhotonNet.LeaveRoom();
		// With no room but outside the lobby, the coroutine polls every frame. When still in a
		// room, nothing starts here.
		if (noRoom && PhotonNetwork.insideLobby) {
			This.CreateRoom (false);
		} else if (noRoom) {
			This.StartCoroutine(This.CreatePrivateRoomCoroutine());
		}

	}
	IEnumerator CreatePrivateRoomCoroutine() {
		// PhotonNet.LeaveRoom also issues a leave if a room is still held. The loop exits only
		// when the client is out of any room and inside the lobby.
		while (!PhotonNet.LeaveRoom () || !PhotonNetwork.insideLobby) {
			yield return null;
		}
		// Reasserted before creating, because OnJoinedRoom reads CreatingPrivateRoom to mark the
		// room as own.
		SetState(State.CreatingPrivateRoom);
		CreateRoom (false);
	}

	/// <summary>
	/// Returns true only when already out of any room. Returns false while a leave is pending, or
	/// when launchGame keeps the room.
	/// </summary>
	public static bool LeaveFromRoom() {

		if (This.debug) {
			PlayFabCtrl.AddDebugMessage ("<call> LeaveFromRoom() " + state);
		}

		if (This != null) {
			This.StopAllCoroutines ();

			if (!This.launchGame) return PhotonNet.LeaveRoom ();
		}
		return false;
	}

	public static void Activate() {
		if (This.debug) {
			PlayFabCtrl.AddDebugMessage ("<call> Activate() " + state);
		}

		// Only moves out of NoNe. No room is created here; CreatePrivateRoom or OnLeftRoom does
		// that.
		if (state == State.NoNe) {
			_isMyRoom = false;
			SetState(State.CreatingPrivateRoom);
		}
	}
	/// <summary>
	/// OnDestroy passes false so the room is not left.
	/// </summary>
	public static void Deactivate(bool leaveRoom = true) {
		if (This.debug) {
			PlayFabCtrl.AddDebugMessage ("<call> Deactivate() " + state);
		}

		if (leaveRoom) LeaveFromRoom();
		Reset ();
		SetState (State.NoNe);
	}
	public static void Reset() {
		if (This.debug) {
			PlayFabCtrl.AddDebugMessage ("<call> Reset() " + state);
		}

		// The static flags clear even without an instance. The instance fields and the running
		// coroutines clear only when This exists.
		_isMyRoom = false;
		_isMatchMode = false;

		if (This == null) return;

		This.pendingRoom = string.Empty;
		This.waitingForPlayerStartedAt = -1;
		This.launchGame = false;
		This.StopAllCoroutines();
	}

	void Awake() {
		// The first instance stays in This; later ones do not replace it.
		if (This == null) This = this;
		WAIT_FOR_PLAYER_TIMEOUT = 10 + Random.Range (0, 5);
	}

	void OnDestroy() {
		onStateChanged = null;
		onRoomUpdate = null;
		Deactivate(false);
	}

	void Update() {

		// Only acts while GameState is default, Tutorial_Menu or LoadingScene.
		if (GameState.activeState != default(GameState.State) && GameState.activeState != GameState.State.Tutorial_Menu && GameState.activeState != GameState.State.LoadingScene)
			return;

		if (state == State.WaitingForPlayers) {
			// Example: with waiting started at 100 s and a timeout of 12, at 112.1 s with nobody
			// else in the room, MatchGame restarts the search.
			if (Time.time > waitingForPlayerStartedAt + WAIT_FOR_PLAYER_TIMEOUT && PhotonNetwork.otherPlayers.Length == 0) {
				MatchGame();
			}
			else if (!launchGame && !MatchSlotsCtrl.HasEmptySlots()) {
				MatchGamePanel.SetConnectingStatus ("Starting Game");
				
				LoadingScreenCtrl.StartLoading();

				// The "team" property for an own room is written in OnJoinedRoom. The room is
				// hidden but left open.
				PhotonNet.This.teamID = (int)PhotonNetwork.player.customProperties["team"];
				launchGame = true;

				PhotonNetwork.room.visible = false;
				PhotonNetwork.room.open = true;
                
                Debug.Log("load local leveling: "+PhotonNetwork.player.ID);
			}
		}
	}

	/// <summary>
	/// Starts the game with whoever is present. It is ignored outside a room, or in a room someone
	/// else hosts.
	/// </summary>
	public static void StartSingle() {
		if (This.debug) {
			PlayFabCtrl.AddDebugMessage ("<call> StartSingle() " + state);
		}

		if (PhotonNetwork.room == null) return;
		if (state == State.InForeignRoom) return;

		This.StopAllCoroutines ();

		LoadingScreenCtrl.StartLoading();

		PhotonNet.This.teamID = (int)PhotonNetwork.player.customProperties["team"];
		This.launchGame = true;

		PhotonNetwork.room.visible = false;
		PhotonNetwork.room.open = true;
	}

	void CreateRoom(bool visible) {
		if (This.debug) {
			PlayFabCtrl.AddDebugMessage ("<call> CreateRoom() " + state + " visiblr: " + visible);
		}

		// A null name lets the Photon server assign the room name.
		PhotonNet.CreateRoom (null, MAX_PLAYERS, visible);
	}

	public static void EnterToRoom(string room) {

		if (This.debug) {
			PlayFabCtrl.AddDebugMessage ("<call> EnterToRoom() " + state + " room: " +room);
		}

		This.EnterToRoomImpl (room);
	}
	void EnterToRoomImpl(string room) {
		// Ignores a second invitation while one is in progress.
		if (state == State.AcceptInvitation) return;
		
		Reset ();

		MatchSlotsCtrl.readyToMatch = false;

		SetState(State.AcceptInvitation);

		// When out of any room, it joins now. Otherwise OnLeftRoom starts JoinRoomCoroutine for
		// pendingRoom.
		if (PhotonNet.LeaveRoom ()) {
			PhotonNet.JoinRoom (room);
		}
		else {
			pendingRoom = room;
		}
	}

	void OnConnectionFail() {
		if (This.debug) {
			PlayFabCtrl.AddDebugMessage ("<call> OnConnectionFail() " + state);
		}

		PlayFabCtrl.AddDebugMessage ("MathcGamePanel: CONNECT FAIL");
	}

	void OnPhotonCreateRoomFailed() {
		if (This.debug) {
			PlayFabCtrl.AddDebugMessage ("<call> OnPhotonCreateRoomFailed() " + state);
		}

		PlayFabCtrl.AddDebugMessage ("MathcGamePanel: OnPhotonCreateRoomFailed");
		// A failed creation falls back to a fresh MatchGame.
		MatchGame ();
	}

	void OnPhotonRandomJoinFailed() {

		if (This.debug) {
			PlayFabCtrl.AddDebugMessage ("<call> OnPhotonRandomJoinFailed() " + state);
		}

		// Acted on only while a random join is expected. It then hosts a public room.
		if (state != State.JoiningRandomRoom) {
			Debug.LogError ("WAH WAH!");
			return;
		}

		CreatePublicRoom ();
		MatchGamePanel.SetConnectingStatus ("Waiting for players");
	}

	void OnPhotonJoinRoomFailed() {
		Debug.LogWarning (PlayFabCtrl.AddDebugMessage ("MathcGamePanel: OnPhotonJoinRoomFailed"));
		
		// The fallback depends on the attempt: a random search hosts publicly, and an invitation
		// or no room creates a private room.
		if (state == State.JoiningRandomRoom) {
			CreatePublicRoom ();
		}
		else if (state == State.AcceptInvitation) {
			CreatePrivateRoom ();
		}
		else if (PhotonNetwork.inRoom) {
			Debug.LogError ("do something? in this");
		}
		else {
			Debug.Log ("create private");
			CreatePrivateRoom ();
			MatchSlotsCtrl.ResetPlayers ();
		}
	}

	IEnumerator JoinRoomCoroutine() {
		// Waits one second of scaled game time before joining pendingRoom.
		yield return new WaitForSeconds (1f);
		if (state != State.AcceptInvitation) {
			Debug.LogError("JoinRoomCoroutine but state: " + state);
		}

		PhotonNet.JoinRoom (pendingRoom);
	}
	IEnumerator JoinRandomRoomCoroutine() {
		
		// Polls each frame, as CreatePrivateRoomCoroutine does, until out of any room and inside
		// the lobby.
		while (!PhotonNet.LeaveRoom () || !PhotonNetwork.insideLobby) {
			yield return null;
		}

		SetState(State.JoiningRandomRoom);
		PhotonNet.JoinRandomRoom ();
	}

	void OnLeftRoom() {
		if (This.debug) {
			PlayFabCtrl.AddDebugMessage ("<call> OnLeftRoom() " + state);
		}

		// NoNe returns early, so onRoomUpdate is not fired.
		if (state == State.NoNe) {
			return;
		}

		if (state == State.AcceptInvitation) {
			StartCoroutine (JoinRoomCoroutine ());
		}
		else if (state == State.WaitForJoiningRandomRoom ) {
			StartCoroutine (JoinRandomRoomCoroutine ());
		}
		else if ( state == State.CreatingPrivateRoom || state == State.InPrivateRoom) {
			StartCoroutine (CreatePrivateRoomCoroutine ());
		}
		else if (state == State.InForeignRoom) {
			//NEED to be reseted to create own private room
			Deactivate();
			// Deactivate drops to NoNe, so Activate's check passes and sets CreatingPrivateRoom.
			// CreatePrivateRoom then resets and creates the room.
			Activate();
			CreatePrivateRoom();
			MatchSlotsCtrl.ResetPlayers ();
		}

		// A listener exception is logged so the rest of the Photon callback is not cut short.
		try {
			if (onRoomUpdate != null) onRoomUpdate ();
		} catch(System.Exception e) {
			Debug.LogError(e);
		}
	}

	/// <summary>
	/// Reached on clients through PhotonNet.RPCLoadLevel's SendMsg broadcast.
	/// </summary>
	void OnAskToLoadLevel(int index) {
		SetState (State.InForeignRoom);
		LoadingScreenCtrl.StartLoading();
	}

	IEnumerator LoadLevelCorotinue() {
		Debug.Log ("wait to load level");
		// Waits 0.25 s of real time before starting the loading screen.
		yield return StartCoroutine (CoroutineUtilities.WaitForRealTime (0.25f));
		Debug.Log ("loading level");
		LoadingScreenCtrl.StartLoading();
	}

	void OnJoinedRoom() {
		EnterToRoomImpl ();
	}
	void EnterToRoomImpl() {

		// A room flagged "isIngame" means a game is already running. The team and seq_id values
		// are restored from the TEAM and SEQID room keys, which the master writes in
		// PhotonNet.SetMatchPlayers; a missing key gives 0.
		bool isInGame = (PhotonNetwork.room.customProperties.ContainsKey ("isIngame") &&
			(bool)PhotonNetwork.room.customProperties ["isIngame"])
			;

		if (isInGame) {

			GameState.OnStartGame();

			This.launchGame = true;
			ExitGames.Client.Photon.Hashtable player = new ExitGames.Client.Photon.Hashtable ();
			if (PhotonNetwork.room.customProperties.ContainsKey ("TEAM"+PlayFabCtrl.PlayFabId)) {
				player["team"] = (int)PhotonNetwork.room.customProperties ["TEAM"+PlayFabCtrl.PlayFabId];	
			}
			else {
				player["team"] = 0;
			}

			if (PhotonNetwork.room.customProperties.ContainsKey ("SEQID"+PlayFabCtrl.PlayFabId)) {
				player["seq_id"] = (int)PhotonNetwork.room.customProperties ["SEQID"+PlayFabCtrl.PlayFabId];
			}
			else {
				player["seq_id"] = 0;
			}
			PhotonNetwork.player.SetCustomProperties (player);

			PhotonSynchCtrl.needSynchWhenAllInited = true;
			StartCoroutine(LoadLevelCorotinue());
		}
		else {

			// The room is own only if this client was creating it. A private room keeps
			// CreatingPrivateRoom until the step below.
			_isMyRoom = state == State.CreatingPablicRoom ||
					state == State.CreatingPrivateRoom;
			
			if (state != State.CreatingPrivateRoom) {
				if (_isMyRoom) {
					SetState(State.WaitingForPlayers);
				}
				else {
					MatchGamePanel.SetConnectingStatus("Waiting for start.");
					SetState(State.InForeignRoom);
					// In a foreign room, launchGame blocks the start step in Update, and this
					// client waits for the host.
					launchGame = true;
				}
			}

			if (_isMyRoom) {
				// Own rooms start with team and seq_id set to 0, which Update and StartSingle read
				// back.
				ExitGames.Client.Photon.Hashtable player = new ExitGames.Client.Photon.Hashtable ();
				player["team"] = 0;
				player["seq_id"] = 0;
				PhotonNetwork.player.SetCustomProperties (player);

				if (state == State.CreatingPrivateRoom && MatchGamePanel.This != null) {
					MatchGamePanel.This.equipment.SetActive(true);
					MatchGamePanel.This.matchLayer.SetActive(true);
				}
			}

			waitingForPlayerStartedAt = Time.time;

			if (state == State.CreatingPrivateRoom) {
				SetState(State.InPrivateRoom);
			}

			try {
				if (onRoomUpdate != null) onRoomUpdate ();
			} catch(System.Exception e) {
				Debug.LogError(e);
			}
		}
	}

	void OnPhotonPlayerDisconnected(PhotonPlayer player) {
		if (This.debug) {
			PlayFabCtrl.AddDebugMessage ("<call> OnPhotonPlayerDisconnected() " + state);
		}

		// A departure restarts the wait timer, so Update's timeout counts from here.
		waitingForPlayerStartedAt = Time.time;

		if (PhotonNetwork.isMasterClient)
			OnMasterClientSwitched(PhotonNetwork.player);
	}

	void OnMasterClientSwitched(PhotonPlayer newMasterClient) {
		if (This.debug) {
			PlayFabCtrl.AddDebugMessage ("<call> OnMasterClientSwitched() " + state);
		}

		// When alone outside match mode, a new private room is made. When this client is the new
		// master in match mode, CreatingPablicRoom makes EnterToRoomImpl treat the room as own.
		if (PhotonNetwork.otherPlayers.Length <= 0 && !PhotonMatchCtrl.isMatchMode) {
			CreatePrivateRoom();
		}
		else if (newMasterClient == PhotonNetwork.player && isMatchMode) {
			_isMyRoom = true;
			launchGame = false;
			SetState(State.CreatingPablicRoom);
			EnterToRoomImpl ();
			waitingForPlayerStartedAt = Time.time;
            Debug.Log("SWITCHED MASTER");
		}
	}
}
