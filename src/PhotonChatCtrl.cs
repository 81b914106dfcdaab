/*
 * Runs a Photon Chat client for friend messages, invitations and presence, authenticated with the
 * PlayFab id and the Photon custom token. Each outgoing private message is a JSON string array
 * whose first element tags its type: an invite carries a payload for UserFriends, and a message
 * carries the text and the sender's user name. Incoming messages are stored per sender in static
 * tables and announced through static callbacks. Friend presence goes into a status table. The
 * client is created in Start and pumped every frame by Update; after a disconnect it reconnects
 * after one real-time second unless the application is quitting.
 */
using FriendOnlineStatus = FriendStatus.State;
using System;
using System.Collections;
using System.Collections.Generic;
using PlayFab;
using ExitGames.Client.Photon.Chat;
using ExitGames.Client.Photon;
using UnityEngine;

using PlayFab.ClientModels;
using PlayFab.Json;
using Hashtable = System.Collections.Hashtable;

public class PhotonChatCtrl : UnityEngine.MonoBehaviour, IChatClientListener
{
	public const string ChatId = "YOUR_PHOTON_CHAT_APP_ID";
	
	protected static PhotonChatCtrl This;
	
	protected const string MESSAGE_TYPE_INVITE = "[@type-invite@]";
	protected const string MESSAGE_TYPE_MESSAGE = "[@type-message@]";

	private static ChatClient chatClient;

	public delegate void OnChange();
	public static OnChange onChange;
	
	public delegate void OnNewMessage(string fromPlayFabId, string fromUserName, string message);
	public static OnNewMessage onNewMessage;

	/// <summary>
	/// Maps a friend's id to a List&lt;string&gt; of "[name]: text" lines holding both sides of the
	/// conversation.
	/// </summary>
	protected static Hashtable friendMessages = new Hashtable();
	/// <summary>
	/// Maps a sender id to its user name; an entry is added when a message arrives from a sender
	/// not yet listed.
	/// </summary>
	public static Hashtable unreadedMessagesFrom = new Hashtable();

	/// <summary>
	/// Maps a user id to the last status int reported by chat or inferred from an incoming message.
	/// </summary>
	protected static Hashtable friendsStatus = new Hashtable();

	/// <summary>
	/// Listener exceptions are logged so they don't escape into the chat callbacks that call this.
	/// </summary>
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

	//----------------------------------------------------------


	public static ChatState state
	{
		get
		{
			if(chatClient == null) return ChatState.Uninitialized;

			return chatClient.State;
		}
	}

	/// <summary>
	/// Only the front-end connected state counts as ready. Without a client the state is
	/// Uninitialized.
	/// </summary>
	public static bool IsReady()
	{
		return state == ChatState.ConnectedToFrontEnd;
	}

	void Start()
	{
		This = this;
		chatClient = new ChatClient(this);
		
		GameState.onStateChanged += OnGameStateChanged;
	}

	/// <summary>
	/// Returns early when already at the name server, when not logged in to PlayFab, or when there
	/// is no Photon token. Otherwise it authenticates with the PlayFab id as both user id and
	/// "username" parameter.
	/// </summary>
	public static void Connect()
	{
		if(chatClient != null && chatClient.State == ChatState.ConnectedToNameServer)
		{
			return;
		}

		if(!PlayFabCtrl.isLogged) return;

		if(string.IsNullOrEmpty(PlayFabCtrl.PhotonCustomAuthenticationToken)) return;

		var customAuth = new ExitGames.Client.Photon.Chat.AuthenticationValues(PlayFabCtrl.PlayFabId);
		customAuth.AuthType = ExitGames.Client.Photon.Chat.CustomAuthenticationType.Custom;
		customAuth.AddAuthParameter("username", PlayFabCtrl.PlayFabId);
		customAuth.AddAuthParameter("token", PlayFabCtrl.PhotonCustomAuthenticationToken);
		chatClient.AuthValues = customAuth;
			
		chatClient.Connect(ChatId, PhotonNet.PhotonGameVersion, customAuth);
	}

	/// <summary>
	/// The history tables are replaced, not cleared. Lists already returned by GetMessages keep
	/// their old lines.
	/// </summary>
	public static void LogOut()
	{
		if(chatClient != null)
		{
			chatClient.Disconnect();
		}

		friendMessages = new Hashtable();
		unreadedMessagesFrom = new Hashtable();
	}

	void OnDestroy()
	{
		if(chatClient != null)
		{
			chatClient.Disconnect();
		}
	}
	
	void Update()
	{
		if (chatClient != null)
		{
			chatClient.Service(); // make sure to call this regularly! it limits effort internally, so calling often is ok!
		}
	}
	
	IEnumerator ReconnectCoroutinue()
	{
		yield return StartCoroutine(CoroutineUtilities.WaitForRealTime(1f));
		Connect();
	}
    
	/// <summary>
	/// The payload is [type, text, sender user name]. The text is also stored under the recipient's
	/// key, so the history holds both sides.
	/// </summary>
	public static void SendMessage(string toUser, string message)
	{
		if (chatClient == null)
		{
			return;
		}

		if (message == null)
		{
			return;
		}
		
		string[] content = new string[3] { MESSAGE_TYPE_MESSAGE, message, PlayFabCtrl.UserName };
		string data = JsonConvert.SerializeObject(content);
		
		chatClient.SendPrivateMessage(toUser, data);
		This.SaveMessage(toUser, PlayFabCtrl.UserName, message, true);
	}

	/// <summary>
	/// The payload is [type, data]. Invites are not stored in the history.
	/// </summary>
	public static void SendInvite(string toUser, string data)
	{
		if (chatClient == null)
		{
			return;
		}
		
		if (data == null)
		{
			return;
		}
		
		string[] content = new string[2] { MESSAGE_TYPE_INVITE, data };
		string message = JsonConvert.SerializeObject(content);

		chatClient.SendPrivateMessage(toUser, message);
	}

    public void OnPrivateMessage(string sender, object message, string channelName)
	{
		// Messages whose sender matches the local user name or PlayFab id are dropped.
		if(sender == PlayFabCtrl.UserName || sender == PlayFabCtrl.PlayFabId)
		{
			return;
		}

		try
		{
			// Bad JSON, or an array with too few elements, throws and is logged by the catch
			// below. An unknown type tag is ignored but still updates presence.
			string[] content = JsonConvert.DeserializeObject<string[]>(message as string);
			switch(content[0])
			{
				case MESSAGE_TYPE_INVITE:
				{
					UserFriends.HandleInviteMessage(content[1]);
					break;
				}
				
				case MESSAGE_TYPE_MESSAGE:
				{
					SaveMessage(sender, content[2], content[1]);
					if(!unreadedMessagesFrom.ContainsKey(sender))
					{
						// Keeps the first user name recorded for a sender until that entry is
						// removed.
						unreadedMessagesFrom[sender] = content[2]; // user name
					}
					
					if(onNewMessage != null)
					{
						onNewMessage(sender, content[2], content[1]);
					}
					break;
				}
				
			}
			
			// Receiving a message shows the sender is connected, so a friend recorded as offline
			// is marked online.
			if(GetFriendStatus(sender) == (int)FriendOnlineStatus.Offline) // offline first time
			{
				NewUserStatus(sender, (int)FriendOnlineStatus.Online);
			}
		}
		catch(System.Exception e)
		{
			Debug.LogError("invalid message!: " + sender + " " + message + " " + e);
		}

	}

	public static List<string> GetMessages(string friendPlayFabId)
	{
		if(friendMessages.ContainsKey(friendPlayFabId))
		{
			return friendMessages[friendPlayFabId] as List<string>;
		}
		else
		{
			return new List<string>();
		}
	}

	/// <summary>
	/// Creates the friend's list on the first message and appends a "[name]: text" line.
	/// </summary>
	public void SaveMessage(string senderPlayFabId, string senderUserName, string message, bool itMyMessage = false)
	{
		List<string> list;
		if(friendMessages.ContainsKey(senderPlayFabId))
		{
			list = friendMessages[senderPlayFabId] as List<string>;
		}
		else
		{
			list = new List<string>();
			friendMessages[senderPlayFabId] = list;
		}

		string myName = "[" + senderUserName + "]: ";
		list.Add(myName + message);
	}

	public static void AddFriend(string friendName)
	{
		AddFriend(new string[1]{friendName});
	}

	/// <summary>
	/// While the client is not yet connected to the front end, the request is handed to a coroutine
	/// that polls every second. With no instance, the request is dropped.
	/// </summary>
	public static void AddFriend(string[] friends)
	{
		if(friends == null) return;

		if(chatClient == null || chatClient.State != ChatState.ConnectedToFrontEnd)
		{
			// add later
			if(This != null)
			{
				This.StartCoroutine(This.AddFriendCoroutine(friends));
			}
			return;
		}

		chatClient.AddFriends(friends);
	}
	
	/// <summary>
	/// Once connected, it calls AddFriend again, which now takes the direct path.
	/// </summary>
	IEnumerator AddFriendCoroutine(string[] friends)
	{
		while(chatClient == null || chatClient.State != ChatState.ConnectedToFrontEnd)
		{
			yield return new WaitForSeconds(1f);
		}
		
		AddFriend(friends);
		
	}

    public void DebugReturn(DebugLevel level, string message)
    {
		PlayFabCtrl.AddDebugMessage("PHOTON CHAT DEBUG: " + message);
    }

    /// <summary>
    /// No reconnect is attempted while the application is quitting.
    /// </summary>
    public void OnDisconnected()
	{
		if(GameState.aplicatiIsonQuit)
		{
			// close
			return;
		}

		Debug.Log(PlayFabCtrl.AddDebugMessage("Photon chat disconected! auto reconnect."));
		StartCoroutine(ReconnectCoroutinue());

		ProcessChange();
    }

    /// <summary>
    /// Subscribes to a fixed channel and publishes the online status for the current game state.
    /// </summary>
    public void OnConnected()
	{

        PlayFabCtrl.AddDebugMessage("Photon chat connected");
        ProcessChange();

		chatClient.Subscribe(new string[]{"channelA"});

		OnGameStateChanged(GameState.activeState);
    }

    public void OnChatStateChange(ChatState state)
    {
    }

    public void OnGetMessages(string channelName, string[] senders, object[] messages)
    {
    }

    public void OnSubscribed(string[] channels, bool[] results)
    {
    }

    public void OnUnsubscribed(string[] channels)
    {
    }

    public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
    {
		NewUserStatus(user, status);
    }

	/// <summary>
	/// Every status change notifies onFriendsChange subscribers.
	/// </summary>
	void NewUserStatus(string user, int status)
	{
		friendsStatus[user] = status;
		if(onFriendsChange != null)
		{
			onFriendsChange();
		}
	}
	
	/// <summary>
	/// Users with no recorded status report 0.
	/// </summary>
	public static int GetFriendStatus(string playFabId)
	{
		if(friendsStatus.ContainsKey(playFabId))
		{
			return (int)friendsStatus[playFabId];
		}

		return 0;
	}

	public static OnChange onFriendsChange;

	/// <summary>
	/// The menu maps to Online and every other game state to Playing.
	/// </summary>
	void OnGameStateChanged(GameState.State state)
	{
		if(state == GameState.State.InMenu)
		{
			chatClient.SetOnlineStatus(ChatUserStatus.Online);
		}
		else
		{
			chatClient.SetOnlineStatus(ChatUserStatus.Playing);
		}
	}
}
