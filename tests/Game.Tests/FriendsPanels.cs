using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Chat;
using PlayFab.Json;
using UnityEngine;
using static MenuScenes;

// The friends, private chat and invitations panels as the menu scene holds them, built on the objects of the start's
// scene 1 (MenuScenes) once the main panel is open; and a friend played by a second chat client of this process.
public static class FriendsPanels
{
	public static FriendsPanel friends;
	public static PrivateChatPanel chat;
	public static InvitationsPanel invitations;
	public static UILabel monitor;
	public static UIInput friendName, message;
	public static GameObject friendsButton, addButton, sendButton;

	// Signs the friend (when given) up through the menu and returns its PlayFab id, then starts again and signs the
	// player up; returns when the player's private room is made.
	public static string SignUp(string player, string friend, string dataFolder)
	{
		string friendId = null;
		if (friend != null)
		{
			Menu.SignUp(friend);
			friendId = PlayFabCtrl.PlayFabId;
			Host.Reset();
			Host.dataPath = dataFolder;
			PlayerPrefs.DeleteAll();
		}
		Menu.SignUp(player);
		Build();
		Host.RunUntil(() => PhotonMatchCtrl.state == PhotonMatchCtrl.State.InPrivateRoom, 200);
		return friendId;
	}

	static void Build()
	{
		Host.Build(() =>
		{
			var main = MatchGamePanel.This;
			var root = main.transform.parent;
			monitor = Make("PlayFabMonitor", root, typeof(UILabel), typeof(NGUIPlayFabMonitor)).GetComponent<UILabel>();
			friendsButton = Button("FriendsButton", main.transform, main, "OnFriends");

			var t = main.friends.transform;
			friends = main.friends.AddComponent<FriendsPanel>();
			friendName = Input("FriendId", t);
			friends.friendId = friendName.label;
			friends.frendsListGrid = Make("Grid", t, typeof(UIGrid)).GetComponent<UIGrid>();
			friends.friendElementPrefab = main.chooseFriend.element;
			friends.aboutChatMessage = Make("AboutChat", t, typeof(UILabel));
			addButton = Button("Add", t, friends, "Add");

			var c = Make("PrivateChat", t);
			c.SetActive(false);
			chat = c.AddComponent<PrivateChatPanel>();
			chat.friendPanel = friends;
			chat.matchPanel = main;
			chat.scrollView = Make("Scroll", c.transform, typeof(UIPanel), typeof(UIScrollView)).GetComponent<UIScrollView>();
			chat.messagesLabel = Label("Messages", chat.scrollView.transform);
			chat.friendName = Label("FriendName", c.transform);
			message = Input("Message", c.transform);
			chat.messageForSend = message.label;
			sendButton = Button("Send", c.transform, chat, "OnSend");
			friends.privateChatPanel = chat;

			var i = Make("Invitations", root);
			invitations = i.AddComponent<InvitationsPanel>();
			invitations.grid = Make("Grid", i.transform, typeof(UIGrid)).GetComponent<UIGrid>();
			invitations.matchGamePanel = main;
			invitations.badge = Badge();
		});
	}

	// The invitation badge (prefab): who invites, accept and decline buttons.
	static GameObject Badge()
	{
		var badge = Host.Prefab(Make("InviteBadge", null));
		var h = badge.AddComponent<InviteHandler>();
		h.fromLabel = Label("From", badge.transform);
		Button("Accept", badge.transform, h, "OnAccept");
		Button("Decline", badge.transform, h, "OnDecline");
		return badge;
	}

	public static FriendUnit Row(string userName)
	{
		foreach (var u in friends.frendsListGrid.GetComponentsInChildren<FriendUnit>())
			if (u.userName == userName) return u;
		return null;
	}
}

// The friend: another player's chat client in this process, signed in under its PlayFab id; Update services it.
public class ChatFriend : MonoBehaviour, IChatClientListener
{
	public ChatClient client;
	public readonly List<string[]> received = new List<string[]>();

	public static ChatFriend Connect(string playFabId)
	{
		var f = new GameObject("ChatFriend").AddComponent<ChatFriend>();
		f.client = new ChatClient(f);
		f.client.Connect(PhotonChatCtrl.ChatId, "1", new ExitGames.Client.Photon.Chat.AuthenticationValues(playFabId));
		Host.RunUntil(() => f.client.State == ChatState.ConnectedToFrontEnd, 10);
		return f;
	}

	// A private message as the game writes it: a JSON array of its type marker and content.
	public void Send(string to, params string[] content)
	{
		client.SendPrivateMessage(to, JsonConvert.SerializeObject(content));
	}

	public void Invite(string to, string from, string room)
	{
		Send(to, "[@type-invite@]", JsonConvert.SerializeObject(new Dictionary<string, string> { { "inviteFrom", from }, { "room", room } }));
	}

	void Update() { client.Service(); }

	public void OnPrivateMessage(string sender, object message, string channelName)
	{
		if (sender != client.AuthValues.UserId) received.Add(JsonConvert.DeserializeObject<string[]>((string)message));
	}

	public void DebugReturn(DebugLevel level, string message) { }
	public void OnDisconnected() { }
	public void OnConnected() { }
	public void OnChatStateChange(ChatState state) { }
	public void OnGetMessages(string channelName, string[] senders, object[] messages) { }
	public void OnSubscribed(string[] channels, bool[] results) { }
	public void OnUnsubscribed(string[] channels) { }
	public void OnStatusUpdate(string user, int status, bool gotMessage, object message) { }
}
