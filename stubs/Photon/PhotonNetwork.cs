// Stand-in for PUN classic's PhotonNetwork (Photon's cloud is not rebuilt): one client of an in-process server; answers next frame, callbacks by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class PhotonNetwork
{
	public const int MAX_VIEW_IDS = 1000;

	// Settings the game sets; the in-process link has no packets for them to shape.
	public static bool autoJoinLobby = true;
	public static bool autoCleanUpPlayerObjects = true;
	public static int sendRate = 20, sendRateOnSerialize = 10;
	public static int MaxResendsBeforeDisconnect, QuickResends;
	public static bool CrcCheckEnabled;
	public static AuthenticationValues AuthValues;
	public static ServerSettings PhotonServerSettings = new ServerSettings();

	static readonly PhotonPlayer localPlayer = new PhotonPlayer(true, -1, "");
	static bool offline, busy, queueRunning = true;
	static int session;
	static List<Action> held = new List<Action>();

	// A fresh server and client for each run of the host (Host.Reset).
	static PhotonNetwork()
	{
		Host.resetting += () =>
		{
			offline = busy = false; queueRunning = true; session++; held.Clear(); allocated.Clear();
			room = null; connectionState = ConnectionState.Disconnected; insideLobby = false;
			localPlayer.ID = -1; localPlayer.customProperties.Clear();
			PhotonServer.Clear(); PhotonView.views.Clear(); ExitGames.Client.Photon.Chat.ChatClient.ClearServer();
		};
	}

	public static PhotonPlayer player { get { return localPlayer; } }
	public static Room room { get; private set; }
	public static ConnectionState connectionState { get; private set; }
	public static bool insideLobby { get; private set; }
	public static bool connected { get { return offline || connectionState == ConnectionState.Connected; } }
	public static bool inRoom { get { return room != null; } }
	public static bool isMasterClient { get { return offline || room != null && room.masterClientId == localPlayer.ID; } }
	public static PhotonPlayer[] playerList { get { return room != null ? room.players.OrderBy(p => p.ID).ToArray() : new[] { localPlayer }; } }
	public static PhotonPlayer[] otherPlayers { get { return playerList.Where(p => !p.isLocal).ToArray(); } }
	public static double time { get { return Time.realtimeSinceStartup; } }
	// The round trip to the in-process server: an answer comes one frame later.
	public static int GetPing() { return Mathf.RoundToInt(Host.frameTime * 1000f); }

	// Offline: connected at once, rooms are local (not on the server) and this client is master.
	public static bool offlineMode
	{
		get { return offline; }
		set
		{
			if (value == offline) return;
			if (room != null && !offline) PhotonServer.Leave(room, localPlayer);
			offline = value; session++; held.Clear(); busy = false;
			room = null; localPlayer.ID = -1; insideLobby = false;
			connectionState = value ? ConnectionState.Connected : ConnectionState.Disconnected;
			if (value) Answer(() => Callback("OnConnectedToMaster"));
		}
	}

	// While false, the server's answers wait (LoadLevel pauses it; the game turns it on when the level is in).
	public static bool isMessageQueueRunning
	{
		get { return queueRunning; }
		set
		{
			queueRunning = value;
			if (!value || held.Count == 0) return;
			var waiting = held.ToArray();
			held.Clear();
			foreach (var a in waiting) Answer(a);
		}
	}

	public static void LoadLevel(int levelNumber)
	{
		isMessageQueueRunning = false;
		Application.LoadLevel(levelNumber);
	}

	// ---- connection ----
	public static bool ConnectToBestCloudServer(string gameVersion)
	{
		if (offline || connectionState != ConnectionState.Disconnected)
		{
			Debug.LogWarning("PhotonNetwork: connect called while " + (offline ? "offline" : connectionState.ToString()));
			return false;
		}
		connectionState = ConnectionState.Connecting;
		Answer(() =>
		{
			connectionState = ConnectionState.Connected;
			Callback("OnConnectedToPhoton");
			string failure = PhotonServer.Authenticate(AuthValues);
			if (failure != null)
			{
				connectionState = ConnectionState.Disconnected;
				Callback("OnCustomAuthenticationFailed", failure);
				Callback("OnDisconnectedFromPhoton");
				return;
			}
			Answer(OnMaster);
		});
		return true;
	}

	// On the master server: into the lobby when autoJoinLobby (PUN then calls OnJoinedLobby, not OnConnectedToMaster).
	static void OnMaster()
	{
		if (autoJoinLobby) { insideLobby = true; Callback("OnJoinedLobby"); }
		else Callback("OnConnectedToMaster");
	}

	public static void Disconnect()
	{
		if (offline) { offlineMode = false; Answer(() => Callback("OnDisconnectedFromPhoton")); return; }
		if (connectionState == ConnectionState.Disconnected) return;
		connectionState = ConnectionState.Disconnecting;
		session++; held.Clear(); busy = false;
		Answer(() =>
		{
			bool wasInRoom = room != null;
			if (wasInRoom) { PhotonServer.Leave(room, localPlayer); room = null; localPlayer.ID = -1; }
			insideLobby = false;
			connectionState = ConnectionState.Disconnected;
			if (wasInRoom) Callback("OnLeftRoom");
			Callback("OnDisconnectedFromPhoton");
		});
	}

	// ---- rooms ----
	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		if (!ReadyForRoom("CreateRoom")) return false;
		string name = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
		Answer(() =>
		{
			busy = false;
			var r = offline ? new Room(name, roomOptions) : PhotonServer.Create(name, roomOptions);
			if (r == null) { Callback("OnPhotonCreateRoomFailed", Error(32766, "A game with the specified id already exist.")); return; }
			Enter(r);
			Callback("OnCreatedRoom");
			Callback("OnJoinedRoom");
		});
		return true;
	}

	public static bool JoinRoom(string roomName)
	{
		if (!ReadyForRoom("JoinRoom")) return false;
		Answer(() =>
		{
			busy = false;
			var r = offline ? new Room(roomName, null) : PhotonServer.Find(roomName);
			object[] error = r == null ? Error(32758, "Game does not exist") : !r.open ? Error(32764, "Game closed") : r.full ? Error(32765, "Game full") : null;
			if (error != null) { Callback("OnPhotonJoinRoomFailed", error); return; }
			Enter(r);
			Callback("OnJoinedRoom");
		});
		return true;
	}

	public static bool JoinRandomRoom()
	{
		if (!ReadyForRoom("JoinRandomRoom")) return false;
		Answer(() =>
		{
			busy = false;
			var r = offline ? new Room("offline room", null) : PhotonServer.FindRandom();
			if (r == null) { Callback("OnPhotonRandomJoinFailed", Error(32760, "No match found")); return; }
			Enter(r);
			Callback("OnJoinedRoom");
		});
		return true;
	}

	public static bool LeaveRoom()
	{
		if (room == null || busy || connectionState == ConnectionState.Disconnecting) { Debug.LogWarning("PhotonNetwork.LeaveRoom: " + (busy ? "busy" : room == null ? "not in a room" : "disconnecting")); return false; }
		busy = true;
		Answer(() =>
		{
			busy = false;
			if (!offline) PhotonServer.Leave(room, localPlayer);
			room = null; localPlayer.ID = -1;
			Callback("OnLeftRoom");
			if (!offline) Answer(OnMaster);
		});
		return true;
	}

	// Only the master client may; that player's client is dropped and the room is told.
	public static bool CloseConnection(PhotonPlayer kickPlayer)
	{
		if (!isMasterClient || kickPlayer == null || kickPlayer.isLocal)
		{
			Debug.LogWarning("PhotonNetwork.CloseConnection: only the master client closes another player's connection");
			return false;
		}
		Answer(() => { if (room != null && room.players.Remove(kickPlayer)) Callback("OnPhotonPlayerDisconnected", kickPlayer); });
		return true;
	}

	// Buffered RPCs are kept for players who join later; none can join in this process, so none are kept.
	public static void RemoveRPCs(PhotonPlayer targetPlayer) { }

	// A new view id in this player's range (the scene's when not in a room), not handed out before.
	static HashSet<int> allocated = new HashSet<int>();
	public static int AllocateViewID()
	{
		int owner = Math.Max(localPlayer.ID, 0);
		for (int sub = 1; sub < MAX_VIEW_IDS; sub++)
		{
			int id = owner * MAX_VIEW_IDS + sub;
			if (allocated.Contains(id) || PhotonView.Find(id) != null) continue;
			allocated.Add(id);
			return id;
		}
		throw new Exception("AllocateViewID: all " + (MAX_VIEW_IDS - 1) + " view ids of player " + owner + " are in use");
	}

	static bool ReadyForRoom(string what)
	{
		if (!busy && room == null && (offline || connectionState == ConnectionState.Connected)) { busy = true; return true; }
		Debug.LogWarning("PhotonNetwork." + what + ": not ready (" + (room != null ? "in a room" : busy ? "busy" : connectionState.ToString()) + ")");
		return false;
	}

	static void Enter(Room r)
	{
		if (offline) { localPlayer.ID = 1; r.players.Add(localPlayer); r.masterClientId = 1; }
		else PhotonServer.Enter(r, localPlayer);
		room = r;
		insideLobby = false;
	}

	static object[] Error(short code, string message) { return new object[] { code, message }; }

	internal static bool CanSend(string rpc)
	{
		if (offline || room != null) return true;
		Debug.LogWarning("RPC " + rpc + " not sent: not in a room");
		return false;
	}

	// ---- delivery ----
	// A server answer: runs at the start of the next frame; waits while the message queue is paused;
	// dropped when the connection it belongs to has ended.
	internal static void Answer(Action action)
	{
		int s = session;
		Host.Post(() =>
		{
			if (s != session) return;
			if (queueRunning) action(); else held.Add(action);
		});
	}

	// Calls the named method on every active script, with the argument when the method takes one.
	internal static void Callback(string method) { Callback(method, null); }
	internal static void Callback(string method, object arg)
	{
		foreach (UnityEngine.MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType(typeof(UnityEngine.MonoBehaviour)))
		{
			if (mb == null) continue;
			var m = FindCallback(mb.GetType(), method);
			if (m == null) continue;
			Invoke(mb, m, m.GetParameters().Length == 0 ? null : new[] { arg });
		}
	}

	static Dictionary<string, MethodInfo> callbacks = new Dictionary<string, MethodInfo>();
	static MethodInfo FindCallback(Type type, string name)
	{
		string key = type.FullName + ":" + name;
		MethodInfo found;
		if (callbacks.TryGetValue(key, out found)) return found;
		for (var t = type; t != null && found == null; t = t.BaseType)
			found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
				.FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
		return callbacks[key] = found;
	}

	internal static void Invoke(UnityEngine.MonoBehaviour mb, MethodInfo m, object[] args)
	{
		try
		{
			var r = m.Invoke(mb, args);
			if (r is IEnumerator) mb.StartCoroutine((IEnumerator)r);
		}
		catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
	}
}

// The one in-process game server: rooms by name, players numbered per room from 1, the first in is master.
static class PhotonServer
{
	static Dictionary<string, Room> rooms = new Dictionary<string, Room>();
	internal static void Clear() { rooms.Clear(); }

	// Custom authentication: the auth service would check the token the client got from its login.
	internal static string Authenticate(AuthenticationValues auth)
	{
		if (auth == null || auth.AuthType != CustomAuthenticationType.Custom) return null;
		if (string.IsNullOrEmpty(auth.Param("token"))) return "Custom authentication failed: no token";
		return null;
	}

	internal static Room Create(string name, RoomOptions options)
	{
		if (rooms.ContainsKey(name)) return null;
		return rooms[name] = new Room(name, options);
	}

	internal static Room Find(string name) { Room r; return name != null && rooms.TryGetValue(name, out r) ? r : null; }
	internal static Room FindRandom() { return rooms.Values.FirstOrDefault(r => r.open && r.visible && !r.full); }

	internal static void Enter(Room r, PhotonPlayer p)
	{
		p.ID = r.nextActorId++;
		r.players.Add(p);
		if (r.masterClientId == 0) r.masterClientId = p.ID;
	}

	// An empty room closes; when the master leaves, the lowest remaining id takes over.
	internal static void Leave(Room r, PhotonPlayer p)
	{
		r.players.Remove(p);
		if (r.players.Count == 0) rooms.Remove(r.name);
		else if (r.masterClientId == p.ID) r.masterClientId = r.players.Min(x => x.ID);
	}
}

public class AuthenticationValues
{
	public CustomAuthenticationType AuthType = CustomAuthenticationType.None;
	public string UserId;
	public string AuthGetParameters = "";

	public AuthenticationValues() { }
	public AuthenticationValues(string userId) { UserId = userId; }

	public void AddAuthParameter(string key, string value)
	{
		AuthGetParameters += (AuthGetParameters.Length > 0 ? "&" : "") + Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(value ?? "");
	}

	internal string Param(string key)
	{
		foreach (var pair in AuthGetParameters.Split('&'))
		{
			int eq = pair.IndexOf('=');
			if (eq > 0 && Uri.UnescapeDataString(pair.Substring(0, eq)) == key) return Uri.UnescapeDataString(pair.Substring(eq + 1));
		}
		return null;
	}
}

// No disconnect cause arises in one process; the type is what the callbacks take.
public enum DisconnectCause { }

public class ServerSettings
{
	public string AppID = "in-process-photon-app";
}

public class PhotonHandler : UnityEngine.MonoBehaviour
{
	public static CloudRegionCode BestRegionCodeInPreferences = CloudRegionCode.none;
}

// Photon's network statistics window: here it only keeps whether it is shown.
public class PhotonStatsGui : UnityEngine.MonoBehaviour
{
	public bool statsWindowOn = true;
}
