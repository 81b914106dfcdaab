/*
 * Keeps a two-team slot layout for the current Photon room and mirrors it onto UI labels, invite
 * buttons and ready indicators. The room owner decides each joiner's team, using the invite lists
 * filled by InvatePlayer or else ChooseTeam, and publishes it as the player's "team" and "seq_id"
 * custom properties. Other clients read that property back in OnPhotonPlayerPropertiesChanged and
 * place the player locally. The static API works through the instance stored in This by Awake.
 * Ready state is a handshake: a client's desired value becomes its confirmed value only after the
 * master echoes it back by RPC.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon;
using PlayFab;
using PlayFab.ClientModels;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class MatchSlotsCtrl : Photon.MonoBehaviour 
{
	public enum Mode
	{
		None  = 0,
		Master = 100,
		Client = 200,
	}
	
	public delegate void OnPlayerPropertiesChanged(PhotonPlayer player);
	/// <summary>
	/// Invoked after every player property change has been applied to the team lists. Listener
	/// exceptions are caught and logged.
	/// </summary>
	public static OnPlayerPropertiesChanged onPlayerPropertiesChanged;
	
	/// <summary>
	/// Position in each list is the slot index. Team 1 uses label, button and indicator slots 0–1,
	/// and team 2 uses 2–3 in the shared arrays.
	/// </summary>
	public List<PhotonPlayer> team1Players = new List<PhotonPlayer>();
	public List<PhotonPlayer> team2Players = new List<PhotonPlayer>();

	/// <summary>
	/// Names the owner invited into a specific team. An entry is consumed when a player with that
	/// name connects, and both lists are cleared when a room is created.
	/// </summary>
	List<string> team1Expected = new List<string>();
	List<string> team2Expected = new List<string>();
	
	/// <summary>
	/// Set in Awake. Several static members dereference it without a null check, so they must not
	/// run before an instance exists.
	/// </summary>
	protected static MatchSlotsCtrl This;
	protected bool _enableAIPlayers;
	
	public UILabel[] team1;
	public UILabel[] team2;

	public InviteButton[] inviteButtons;
	
	public GameObject[] readyIndicators;
	
	/// <summary>
	/// Derived on every read from Photon's master-client flag; None is never returned.
	/// </summary>
	public static Mode mode
	{
		get
		{
			if(PhotonNetwork.isMasterClient)
			{
				return Mode.Master;
			}
			else
				return Mode.Client;
		}
	}

	void Awake()
	{
		This = this;
		PhotonMatchCtrl.onRoomUpdate += OnRoomUpdate;
		PhotonMatchCtrl.onStateChanged += OnMatchStateChanged;
	}

	/// <summary>
	/// Besides unsubscribing, this drops every subscriber of the two static callbacks, including
	/// ones registered by other objects.
	/// </summary>
	void OnDestroy()
	{
		PhotonMatchCtrl.onRoomUpdate -= OnRoomUpdate;
		PhotonMatchCtrl.onStateChanged -= OnMatchStateChanged;

		onPlayerPropertiesChanged = null;
		onChangeReadyToMatch = null;
	}


	public static List<PhotonPlayer> GetTeam1Players()
	{
		return This.team1Players;
	}
	
	public static List<PhotonPlayer> GetTeam2Players()
	{
		return This.team2Players;
	}
	
	public static bool HasEmptySlots()
	{
		// True while either team has fewer than two players. For example, 2 vs 1 returns true and
		// 2 vs 2 returns false.
		return This.team1Players.Count < 2 || This.team2Players.Count < 2;
	}
	
	public static void InvatePlayer(int team, string friendId)
	{
		if(This == null || string.IsNullOrEmpty(friendId))
			return;

		// A name is removed from both lists first, so it sits in at most one. A team value other
		// than 0 or 1 still removes the old invitation but then returns without inviting.
		This.RemoveFromTeamExpecteds(friendId);
		
		if(team == 0)
		{
			This.team1Expected.Add(friendId);
		}
		else if(team == 1)
		{
			This.team2Expected.Add(friendId);
		}
		else
		{
			return;
		}
		
		UserFriends.InviteFriend(friendId, PhotonNetwork.room.name);
	}

	/// <summary>
	/// The getter reads only the local field. The setter works only on the master client: it stores
	/// the value, pushes it as a room property and refreshes the slot labels. On other clients it
	/// does nothing.
	/// </summary>
	public static bool EnableAIPlayers
	{
		get
		{
			return This._enableAIPlayers;
		}

		set
		{
			if(PhotonNetwork.isMasterClient)
			{
				This._enableAIPlayers = value;
				Hashtable props = new Hashtable();
				props[GameManager.AI_ROOM_PROPERTY]  = value;

				PhotonNetwork.room.SetCustomProperties(props);

				UpdatePlayersGraphic();
			}
		}
	}

	/// <summary>
	/// Leaves only the local player, renamed to its PlayFab user name and put into team 0. No team
	/// property is published here.
	/// </summary>
	public static void ResetPlayers()
	{
		This.team1Players.Clear();
		This.team2Players.Clear();
		
		PhotonNetwork.player.name = PlayFabCtrl.UserName;
		
		This.PutToTeam(PhotonNetwork.player, 0);
		
		UpdatePlayersGraphic ();
	}

	/// <summary>
	/// Kicking oneself moves to a new private room instead. For another player, the connection is
	/// closed and the slot is freed locally at once, without waiting for the disconnect callback.
	/// </summary>
	public static void KickPlayer(PhotonPlayer player)
	{
		if(player.isLocal)
		{
			PhotonMatchCtrl.CreatePrivateRoom();
		}
		else
		{
			PhotonNetwork.CloseConnection(player);
			
			This.RemoveFromTeam(player);
			
			UpdatePlayersGraphic ();
		}
	}

	void UpdatePlayers(bool newRoom)
	{
		if(newRoom)
		{
			ResetPlayers();
			UpdatePlayersGraphic();
		}
		else
		{			
			// Teams are rebuilt from scratch: the owner reinserts itself into team 0, then every
			// other player goes through the join logic again, and last a joiner itself.
			team1Players.Clear();
			team2Players.Clear();
			
			if(PhotonMatchCtrl.isMyRoom)
			{
				This.PutToTeam(PhotonNetwork.player, 0);
			}
			
			foreach(PhotonPlayer p in PhotonNetwork.otherPlayers)
			{
				OnPhotonPlayerConnected(p);
			}
			
			if(!PhotonMatchCtrl.isMyRoom)
			{
				// A non-owner also passes itself through the join logic. On that path it only
				// reads its own "team" property.
				OnPhotonPlayerConnected(PhotonNetwork.player);
			}

			UpdatePlayersGraphic();
		}
	}

	/// <summary>
	/// Picks a team for an uninvited joiner from the current counts. For example, 1 vs 0 returns 1
	/// (giving 1 vs 1), 1 vs 1 returns 0 (2 vs 1), and 2 vs 1 returns 1 (2 vs 2). It does not check
	/// capacity, and 2 vs 2 still returns 1.
	/// </summary>
	int ChooseTeam()
	{
		if(team2Players.Count == 0)
		{
			// zero balance
			return 1;
		}
		
		if(team1Players.Count == 1)
		{
			// odd balance
			return 0;
		}
		//even balance
		return 1; // maximum odd balance
	}

	/// <summary>
	/// Reports 1 when no instance exists.
	/// </summary>
	public static int PlayersCount()
	{
		if(This == null)
		{
			return 1;
		}

		return This.team1Players.Count + This.team2Players.Count;
	}

	public delegate void OnChangeReadyToMatch(bool ready);
	public static OnChangeReadyToMatch onChangeReadyToMatch;


	/// <summary>
	/// _desiredReadyToMatch is what the local player asked for, and _readyToMatch is the value
	/// confirmed by the master. They differ while a request waits for the master's echo.
	/// </summary>
	protected static bool _desiredReadyToMatch;
	protected static bool _readyToMatch;

	public static bool desiredreadyToMatch
	{
		get
		{
			return _desiredReadyToMatch;
		}
	}
	
	public static bool readyToMatch
	{
		get
		{
			return _readyToMatch;
		}
		set
		{
			// The "readyToMatch" property is published even when the value is unchanged. The
			// master's property callback uses it to echo the value back.
			if(PhotonNetwork.player != null)
			{
				Hashtable props = new Hashtable();
				props["readyToMatch"]  = value;
				
				PhotonNetwork.player.SetCustomProperties(props);
			}

			_desiredReadyToMatch = value;
			
			if(_readyToMatch == _desiredReadyToMatch) return;

			// The master confirms its own value at once. Other clients wait for
			// RPCYouCanChangeReadyValue.
			if(PhotonNetwork.isMasterClient)
			{
				_readyToMatch = value;
				if(onChangeReadyToMatch != null) 
				{
					onChangeReadyToMatch(value);
				}

				if(This != null)
				{
					This.UpdateReadyIndicators();
				}
			}
		}
	}

	/// <summary>
	/// A player without the property counts as not ready. With no other players this returns true.
	/// </summary>
	public static bool OthersReadyToMatch()
	{
		foreach(PhotonPlayer p in PhotonNetwork.otherPlayers)
		{
			if(!p.customProperties.ContainsKey("readyToMatch") || ! (bool)p.customProperties["readyToMatch"])
			{
				return false;
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Photon passes the player and only the changed keys. The team is read from the player's full
	/// property set, so any property change re-places the player, while the ready echo checks only
	/// the changed keys.
	/// </summary>
	public virtual void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps) 
	{			
		PhotonPlayer player = playerAndUpdatedProps[0] as PhotonPlayer;
		Hashtable      props = playerAndUpdatedProps[1] as Hashtable;

		if(player.isLocal && player.customProperties.ContainsKey("team"))
		{
			int team = (int)player.customProperties["team"];
			PutToTeam(player, team);
			
			// For the local player, the assigned team is also copied into PhotonNet's teamID.
			PhotonNet.This.teamID = team;
		}
		else if(player.customProperties.ContainsKey("team"))
		{
			int team = (int)player.customProperties["team"];
			PutToTeam(player, team);
		}

		if(PhotonNetwork.isMasterClient && props.ContainsKey("readyToMatch"))
		{
			// The echo goes to the player whose ready value changed. That player accepts it only
			// if it still matches its desired value.
			EventsHistory.SendReliableRPC("RPCYouCanChangeReadyValue", photonView, player,  (bool)props["readyToMatch"]);
		}

		UpdatePlayersGraphic();
		
		try
		{
			if(onPlayerPropertiesChanged != null)
			{
				onPlayerPropertiesChanged(player);
			}
		}
		catch(Exception e)
		{
			Debug.LogError("bad boy player: " + e);
		}
	}
		
	/// <summary>
	/// Searches team 1 first, then team 2, and returns the index within whichever list holds the
	/// player, or -1 if neither does. That index is the player's slot.
	/// </summary>
	int GetPlayerId(PhotonPlayer player)
	{
		for(int i = 0; i < team1Players.Count; i++)
		{
			if(team1Players[i] == player) return i;
		}

		for(int i = 0; i < team2Players.Count; i++)
		{
			if(team2Players[i] == player) return i;
		}

		return -1;
	}
	
	/// <summary>
	/// Removing the player from both lists first turns this into a move, so a player never sits in
	/// two slots. Any team other than 0 means team 2.
	/// </summary>
	private void PutToTeam(PhotonPlayer player, int team)
	{
		team1Players.Remove(player);
		team2Players.Remove(player);
		
		if(team == 0)
		{
			team1Players.Add(player);
		}
		else
		{
			team2Players.Add(player);
		}
	}

	/// <summary>
	/// Loops until no copy remains, unlike the single removal in PutToTeam.
	/// </summary>
	private void RemoveFromTeam(PhotonPlayer player)
	{
		while(team1Players.Contains(player))
		{
			team1Players.Remove(player);
		}

		while(team2Players.Contains(player))
		{
			team2Players.Remove(player);
		}
	}

	void RemoveFromTeamExpecteds(string player)
	{
		while(team1Expected.Contains(player))
		{
			team1Expected.Remove(player);
		}
		
		while(team2Expected.Contains(player))
		{
			team2Expected.Remove(player);
		}
	}

	/// <summary>
	/// Photon callback: a new room discards all pending invitations.
	/// </summary>
	private void OnCreatedRoom()
	{
		team1Expected.Clear();
		team2Expected.Clear();

	}

	/// <summary>
	/// The owner decides the team: an invited name takes its invited team, and otherwise ChooseTeam
	/// decides. The result is broadcast as "team" and "seq_id". A non-owner only mirrors a team the
	/// owner already set, and skips it if that team is full locally.
	/// </summary>
	void OnPhotonPlayerConnected(PhotonPlayer player)
	{
		int team = -1;
		
		if(PhotonMatchCtrl.isMyRoom)
		{
			foreach(string pId in team1Expected)
			{
				if(pId == player.name)
				{
					team = 0;
					break;
				}
			}
			
			foreach(string pId in team2Expected)
			{
				if(pId == player.name)
				{
					team = 1;
					break;
				}
			}
			
			RemoveFromTeamExpecteds(player.name);

			// Capacity is checked only for invited players, because with team -1 the expression is
			// false. For example, an invitation to team 0 while team 1 holds two players closes
			// the connection.
			bool fail = team == 0 && team1Players.Count == 2 || team == 1 && team2Players.Count == 2;
			if(fail)
			{
				PhotonNetwork.CloseConnection(player);
				return;
			}
			
			if(team == -1)
			{
				team = ChooseTeam();
			}

			PutToTeam(player, team);

			
			Hashtable props = new Hashtable();
			props["team"] = team;
			// Computed after PutToTeam, so it is the slot just taken. For example, it is 1 when
			// joining a team that already had one player.
			props["seq_id"] = GetPlayerId(player);
			
			player.SetCustomProperties(props);
		}
		else
		{
			if(player.customProperties.ContainsKey("team")) // not from team player will ignoring!
			{
				team = (int)player.customProperties["team"];

				bool fail = team == 0 && team1Players.Count == 2 || team == 1 && team2Players.Count == 2;
				if(!fail)
				{
					PutToTeam(player, team);
				}
			}
		}
		
		UpdatePlayersGraphic();
	}
	
	void OnPhotonPlayerDisconnected(PhotonPlayer player)
	{
		RemoveFromTeam(player);
		UpdatePlayersGraphic();

		// The owner then rebuilds both teams through the join logic. This re-sends "team" and
		// "seq_id" to the remaining players, so slots close up.
		if(PhotonMatchCtrl.isMyRoom)
		{
			this.UpdatePlayers(false);
		}
	}
	
	/// <summary>
	/// Ignored on the master, which confirms its own value in the setter. A stale echo from an
	/// earlier toggle does not match the current desired value, so it leaves the confirmed value
	/// unchanged.
	/// </summary>
	[PunRPC]
	void RPCYouCanChangeReadyValue(object[] data)
	{
		bool state = (bool)data[0];
		
		if(PhotonNetwork.isMasterClient) return;
		
		if(state == _desiredReadyToMatch)
		{
			if(_readyToMatch != _desiredReadyToMatch)
			{
				_readyToMatch = _desiredReadyToMatch;
				if(onChangeReadyToMatch != null) 
				{
					onChangeReadyToMatch(_readyToMatch);
				}

				UpdateReadyIndicators();
			}
		}
		
	}
	
	public static void UpdatePlayersGraphic()
	{
		if(This == null)
		{
			return;
		}

		This.UpdatePlayersGraphicImpl();
	}
	
	/// <summary>
	/// Every label is first reset to the AI name, or to "Random" when alone and "Open" otherwise.
	/// Occupied slots are then overwritten with player names, with the local player's level shown
	/// one-based. With more than two players in a team it stops after the reset, because slot
	/// indices beyond 1 would run into team 2's button and indicator slots.
	/// </summary>
	void UpdatePlayersGraphicImpl()
	{
		foreach(UILabel l in team1)
		{
			if(_enableAIPlayers)
			{
				l.text = ChooseFriendPanel.AI_SLOT_NAME;
			}
			else
			{
				l.text = PlayersCount() <= 1 ? "Random" : "Open";
			}
		}
		
		foreach(UILabel l in team2)
		{
			if(_enableAIPlayers)
			{
				l.text = ChooseFriendPanel.AI_SLOT_NAME;
			}
			else
			{
				l.text = PlayersCount() <= 1 ? "Random" : "Open";
			}
		}

		int pCount = PlayersCount();
		
		if(team1Players.Count > 2 || team2Players.Count > 2)
		{
			// to much player in room!!
			return;
		}
		
		foreach(InviteButton l in inviteButtons)
		{
			// Before slots are filled, every button is put in invite mode. It is visible when this
			// client owns the room or is alone.
			if(pCount <= 1 || PhotonMatchCtrl.isMyRoom)
			{
				l.gameObject.SetActive(true); // main player
			}
			else
			{
				l.gameObject.SetActive(false); // main player
			}

			l.isInvite = true;
		}

		for(int i = 0; i < team1Players.Count; i++)
		{
			team1[i].text = team1Players[i].name;

			if(team1Players[i].isLocal)
			{
				team1[i].text += " lvl:" + (PlayFabUserInfoCtrl.currentLevel + 1).ToString();
			}

			// Occupied slots switch out of invite mode. Their button shows only with more than one
			// player, and only to the owner or on the local player's own slot.
			if(PhotonMatchCtrl.isMyRoom || team1Players[i].isLocal ) // main player
			{
				inviteButtons[i].gameObject.SetActive(pCount > 1);
				inviteButtons[i].isInvite = false;
			}
			else
			{
				inviteButtons[i].gameObject.SetActive(false);
			}
		}
		
		for(int i = 0; i < team2Players.Count; i++)
		{
			team2[i].text = team2Players[i].name;
			if(team2Players[i].isLocal)
			{
				team2[i].text += " lvl:" + (PlayFabUserInfoCtrl.currentLevel + 1).ToString();
			}

			if(PhotonMatchCtrl.isMyRoom || team2Players[i].isLocal ) // main player
			{
				inviteButtons[2 + i].gameObject.SetActive(pCount > 1);
				inviteButtons[2 + i].isInvite = false;
			}
			else
			{
				inviteButtons[2 + i].gameObject.SetActive(false);
			}
		}
		
		UpdateReadyIndicators();
	}
	
	/// <summary>
	/// Hides every indicator, then sets the accept or decline sprite for each occupied slot. After
	/// this pass, an indicator stays visible only when that player's "readyToMatch" is true.
	/// </summary>
	void UpdateReadyIndicators()
	{
		foreach(GameObject go in readyIndicators)
		{
			go.SetActive(false);
		}

		for(int i = 0; i < team1Players.Count; i++)
		{
			readyIndicators[i].SetActive(true);

			if(team1Players[i].customProperties.ContainsKey("readyToMatch") && (bool)team1Players[i].customProperties["readyToMatch"])
			{
				readyIndicators[i].SetActive(true);
				readyIndicators[i].GetComponent<UISprite>().spriteName = "common_accept";
			}
			else
			{
				readyIndicators[i].SetActive(false);
				readyIndicators[i].GetComponent<UISprite>().spriteName = "common_decline";
			}
		}
		
		for(int i = 0; i < team2Players.Count; i++)
		{
			readyIndicators[2 + i].SetActive(true);
			if(team2Players[i].customProperties.ContainsKey("readyToMatch") && (bool)team2Players[i].customProperties["readyToMatch"])
			{
				readyIndicators[2 + i].SetActive(true);
				readyIndicators[2 + i].GetComponent<UISprite>().spriteName = "common_accept";
			}
			else
			{
				readyIndicators[2 + i].SetActive(false);
				readyIndicators[2 + i].GetComponent<UISprite>().spriteName = "common_decline";
			}
		}
	}
	
	void OnRoomUpdate()
	{
		// Outside a room, the teams reset to the local player alone. Inside one, they are rebuilt
		// from the current Photon player list.
		if(!PhotonNetwork.inRoom)
		{
			// room restart

			UpdatePlayers(true);
		}
		else
		{
			UpdatePlayers(false);
		}
	}

	/// <summary>
	/// Invite buttons are marked inactive during the listed matchmaking states and active in any
	/// other state. Null entries are skipped.
	/// </summary>
	void OnMatchStateChanged(PhotonMatchCtrl.State state)
	{
		bool active = true;
		switch(state)
		{
			case PhotonMatchCtrl.State.NoNe:
			case PhotonMatchCtrl.State.CreatingPrivateRoom:
			case PhotonMatchCtrl.State.JoiningRandomRoom:
			case PhotonMatchCtrl.State.CreatingPablicRoom:
			case PhotonMatchCtrl.State.WaitingForPlayers:
			case PhotonMatchCtrl.State.AcceptInvitation:
			case PhotonMatchCtrl.State.WaitForJoiningRandomRoom:
			{
				active = false;
				break;
			}
			default:
			{
				active = true;
				break;
			}
		}

		foreach(InviteButton b in inviteButtons)
		{
			if(b == null) continue;
			b.active = active;
		}
	}

	/// <summary>
	/// Teams are rebuilt for the new owner. A client that becomes master confirms its pending ready
	/// value itself, since RPCYouCanChangeReadyValue is ignored on the master.
	/// </summary>
	void OnMasterClientSwitched(PhotonPlayer newMasterClient)
	{
		this.UpdatePlayers(false);

		if(newMasterClient.isLocal)
		{
			if(_readyToMatch != _desiredReadyToMatch)
			{
				_readyToMatch = _desiredReadyToMatch;
				if(onChangeReadyToMatch != null) 
				{
					onChangeReadyToMatch(_readyToMatch);
				}
				
				UpdateReadyIndicators();
			}
		}
	}
}
