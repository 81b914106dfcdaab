/*
 * Keeps the game's Photon connection alive and restores the in-game room after a drop. Connect
 * stores the token and starts a best-region connection with PlayFab custom authentication. Every
 * callback is ignored while isActive is false, which Disconnect sets so that a deliberate
 * disconnect causes no reconnect. On a disconnect or failed connect it retries after one real-time
 * second and pauses a running game. On reaching the master or the lobby it rejoins or recreates
 * the room recorded in OnJoinedRoom.
 */
using System;
using System.Collections;
using PlayFab;
using ExitGames.Client.Photon;
using UnityEngine;

using Hashtable = ExitGames.Client.Photon.Hashtable;

public class PhotonConnectionCtrl : Photon.MonoBehaviour
{
	protected static PhotonConnectionCtrl This;
	/// <summary>
	/// Gates every Photon callback below. Connect sets it and Disconnect clears it.
	/// </summary>
	protected static bool isActive = false;
	public static string authenticationToken;
	
	public delegate void OnChange();
	public static OnChange onChange = null;
	
	string _lastRoom;

	protected static void ProcessChange()
	{
		if(onChange != null)
		{
			try
			{
				onChange.Invoke();
			}
			catch(System.Exception e)
			{
				Debug.LogError(e);
			}
		}
	}

	public static void Connect(string PhotonCustomAuthenticationToken)
	{
		isActive = true;
		authenticationToken = PhotonCustomAuthenticationToken;

		PlayFabCtrl.AddDebugMessage("try to connect Photon with token");

		PhotonNetwork.autoJoinLobby = true;
		PhotonHandler.BestRegionCodeInPreferences = CloudRegionCode.eu; // take the European region as first preference
		PhotonNetwork.AuthValues = new AuthenticationValues(PlayFabCtrl.PlayFabId);
		PhotonNetwork.AuthValues.AuthType = CustomAuthenticationType.Custom;
		PhotonNetwork.AuthValues.AddAuthParameter("username", PlayFabCtrl.PlayFabId);
		PhotonNetwork.AuthValues.AddAuthParameter("token", PhotonCustomAuthenticationToken);
		
		var isConnectToBestMaster = PhotonNetwork.ConnectToBestCloudServer(PhotonNet.PhotonGameVersion);
	}
	
	/// <summary>
	/// isActive is cleared before disconnecting, so the resulting disconnect callback returns
	/// early. Pending reconnect or rejoin coroutines are stopped.
	/// </summary>
	public static void Disconnect()
	{
		isActive = false;

		if(This != null)
		{
			This.StopAllCoroutines();
		}

		PhotonNetwork.Disconnect();
	}
	
	public static bool InLobby()
	{
		return  PhotonNetwork.connectionState == ConnectionState.Connected && PhotonNetwork.insideLobby;
	}

	void Awake()
	{
		This = this;
	}

	void OnDisconnectedFromPhoton()
	{
		if(!isActive) return;
		PlayFabCtrl.AddDebugMessage("PhotonConnectionCtrl: photon ON DISCONECTED");

		// Older coroutines are stopped so that only one reconnect is pending.
		this.StopAllCoroutines();

		StartCoroutine(ReconnectCoroutinue());
		if(GameState.activeState == GameState.State.InGame)
		{
			PauseCtrl.SetPause(true);
		}

		ProcessChange();
	}
	
	void OnFailedToConnectToPhoton(DisconnectCause cause)
	{
		if(!isActive) return;
		PlayFabCtrl.AddDebugMessage("PhotonConnectionCtrl: photon ON FAILED CONNECT: " + cause.ToString());

		OnDisconnectedFromPhoton();
	}
	
	IEnumerator ReconnectCoroutinue()
	{
		yield return StartCoroutine(CoroutineUtilities.WaitForRealTime(1f));
		Debug.Log("ReconnectCoroutinue");
		// Reconnects with PlayFabCtrl's current token, not the stored authenticationToken.
		Connect(PlayFabCtrl.PhotonCustomAuthenticationToken);
	}
	
	IEnumerator JoinRoomCoroutinue()
	{
		yield return StartCoroutine(CoroutineUtilities.WaitForRealTime(1f));
		Debug.Log("JoinRoomCoroutinue");
		CreateRoomIfNeed();
	}

	public void OnConnectedToMaster()
	{
		if(!isActive) return;
		PlayFabCtrl.AddDebugMessage("Photon: OnConnectedToMaster()");
	
		// can be called from battle too to reconnect
		
		OnJoinedLobby();
	}
	
	/// <summary>
	/// The "playFabId" property is set each time, so it is present again after a reconnect.
	/// </summary>
	public void OnJoinedLobby()
	{
		if(!isActive) return;
		PlayFabCtrl.AddDebugMessage("Photon: OnJoinedLobby()");
		PhotonNetwork.autoCleanUpPlayerObjects = false;

		CreateRoomIfNeed();

		Hashtable props = new Hashtable();
		props["playFabId"] = PlayFabCtrl.PlayFabId;
		PhotonNetwork.player.SetCustomProperties(props);

		ProcessChange();
	}

	/// <summary>
	/// Acts only during a game. If a room still exists it unpauses. Otherwise, if a room name was
	/// remembered, it rejoins the room when PhotonNet lists more than one player and recreates it
	/// when not. Without a name it does nothing.
	/// </summary>
	void CreateRoomIfNeed()
	{
		if(GameState.activeState == GameState.State.InGame)
		{
			if(PhotonNetwork.room != null)
			{
				PauseCtrl.SetPause(false);
			}
			else
			{
				Debug.Log("JOINING TO ROOM: " + _lastRoom);
				if(!string.IsNullOrEmpty(_lastRoom))
				{
					if(PhotonNet.players.Count > 1)
					{
						PhotonNet.JoinRoom(_lastRoom);
					}
					else
					{
						PhotonNet.CreateRoom(_lastRoom, 1, false);
					}
				}
			}
		}
	}
	
	void OnPhotonCreateRoomFailed(object[] codeAndMsg) 
	{
		if(!isActive) return;

		Debug.Log("CREATE - FAILED!! " + (string)codeAndMsg[1]);
		// During a game, a failed create or join retries after one second, so attempts repeat
		// until one succeeds.
		if(GameState.activeState == GameState.State.InGame)
		{
			StartCoroutine(JoinRoomCoroutinue());
		}
	}
	
	public void OnPhotonJoinRoomFailed(object[] codeAndMsg)
	{
		if(!isActive) return;
		Debug.Log("JOIN - FAILED!! " + (string)codeAndMsg[1]);
		
		if(GameState.activeState == GameState.State.InGame)
		{
			StartCoroutine(JoinRoomCoroutinue());
		}
	}
	
	void OnJoinedRoom()
	{
		if(!isActive) return;
		Debug.Log("OnJoinedRoom: " + PhotonNetwork.room.name);
		// Remembered so that CreateRoomIfNeed can get back into this room after a drop.
		_lastRoom = PhotonNetwork.room.name;
	}

}
