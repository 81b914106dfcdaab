/*
 * Holds a global pause flag that freezes the game through Time.timeScale. Requests from SetPause,
 * the RPC, room properties or joining a room are queued in needPause and applied in LateUpdate.
 * The master client publishes the state as the "pause" room property, which the other clients
 * follow. Multiplayer games start paused until WhenAllLoaded unpauses them on the master.
 */
using ExitGames.Client.Photon;
using UnityEngine;

public class PauseCtrl : Photon.MonoBehaviour
{	
	private static bool _pause = false;
	
	private static PauseCtrl This = null;

	public static bool pause { get{ return _pause;} }

	public delegate void OnPause(bool pauseValue);
	public static OnPause onPause;

	public static void SetPause(bool value)
	{		
		// Does nothing until an instance has run Awake.
		if(This == null)
			return;

		This.needPause = true;
		This.needPauseValue = value;
	}

	protected static void SetPauseImpl(bool value, bool sendRPC = true)
	{
		// Requests for the current value return early, so no property write or onPause event is
		// repeated.
		if(value == _pause)
			return;
		
		Debug.Log("PAUSE CHANGE: " + value);
		
		_pause = value;
		
		if(value)
		{
			Time.timeScale = 0;
		}
		else
		{
			Time.timeScale = 1.0f;

			if(Player.localPlayer != null)
				Player.localPlayer.PlayerFireSynch(true);
		}

		if(sendRPC && This != null && This.photonView != null)
		{
			SetMyPauseToRoom();
		}

		if(onPause != null)
			onPause(value);
	}
	
	void Awake()
	{
		This = this;
	}

	// Use this for initialization
	void Start ()
	{
		SetPauseImpl(!PhotonNet.isPlayingSingle, false);
	}

	void OnDestroy()
	{
		// Unpausing on destroy puts Time.timeScale back to 1.
		SetPauseImpl(false, false);
	}

	void WhenAllLoaded()
	{
		if(PhotonNetwork.isMasterClient)
			SetPauseImpl(false, true);
	}
	
	void WhenAllInited()
	{
		
	}

	private bool needPause = false;
	private bool needPauseValue = false;

	void LateUpdate()
	{
		if(needPause)
		{
			needPause = false;
			SetPauseImpl(needPauseValue, true);
		}
		else
		{
			// The P key toggles the pause only in frames with no queued request.
			if(Input.GetKeyDown(KeyCode.P))
				SetPauseImpl(!PauseCtrl.pause, true);
		}
	}

	[PunRPC]
	void RPCSetPause(bool value)
	{
		needPause = true;
		needPauseValue = value;
	}

	private static void SetMyPauseToRoom()
	{
		if (PhotonNetwork.room != null)
		{
			Hashtable info = new Hashtable();

			info["pause"] = pause;

			// Only the master client writes the property; other clients build the table but send
			// nothing.
			if(PhotonNetwork.isMasterClient)
				PhotonNetwork.room.SetCustomProperties(info, null, false);
		}
	}

	void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged)
	{
		if(PhotonNetwork.isMasterClient)
			return;
		
		if (propertiesThatChanged != null && propertiesThatChanged.ContainsKey("pause"))
		{
			needPause = true;
			needPauseValue = (bool)propertiesThatChanged["pause"];			
		}
	}

	void OnJoinedRoom()
	{
		if(PhotonNetwork.isMasterClient)
			return;

		if (PhotonNetwork.room.customProperties != null && PhotonNetwork.room.customProperties.ContainsKey("pause"))
		{
			needPause = true;
			needPauseValue = (bool)PhotonNetwork.room.customProperties["pause"];
		}
	}

	void OnMasterClientSwitched(PhotonPlayer newMasterClient)
	{
		// если стали мастер клиентом - корректируем флаг паузы
		if(newMasterClient == PhotonNetwork.player)
		{
			// A client that becomes master republishes its own pause state to the room.
			SetMyPauseToRoom();
		}
	}
}
