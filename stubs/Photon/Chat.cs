// Stand-in for Photon Chat's client (chat cloud not rebuilt): ChatClients of this process share one in-process chat server; Service() delivers.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

namespace ExitGames.Client.Photon.Chat
{
	public enum ChatState { Uninitialized, ConnectingToNameServer, ConnectedToNameServer, ConnectedToFrontEnd, Disconnecting, Disconnected }

	public static class ChatUserStatus
	{
		public const int Offline = 0, Invisible = 1, Online = 2, Away = 3, DND = 4, LFG = 5, Playing = 6;
	}

	public enum CustomAuthenticationType : byte { Custom = 0, None = byte.MaxValue }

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

		internal bool HasParam(string key)
		{
			return AuthGetParameters.Split('&').Any(p => p.StartsWith(Uri.EscapeDataString(key) + "=") && p.Length > key.Length + 1);
		}
	}

	public interface IChatClientListener
	{
		void DebugReturn(DebugLevel level, string message);
		void OnDisconnected();
		void OnConnected();
		void OnChatStateChange(ChatState state);
		void OnGetMessages(string channelName, string[] senders, object[] messages);
		void OnPrivateMessage(string sender, object message, string channelName);
		void OnSubscribed(string[] channels, bool[] results);
		void OnUnsubscribed(string[] channels);
		void OnStatusUpdate(string user, int status, bool gotMessage, object message);
	}

	public class ChatClient
	{
		internal static void ClearServer() { ChatServer.Clear(); }
		readonly IChatClientListener listener;
		readonly Queue<Action> incoming = new Queue<Action>();
		internal readonly HashSet<string> friends = new HashSet<string>();
		internal string userId;
		internal int status = ChatUserStatus.Offline;

		public ChatClient(IChatClientListener listener) { this.listener = listener; }

		public AuthenticationValues AuthValues { get; set; }
		public ChatState State { get; private set; }

		public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
		{
			if (authValues != null) AuthValues = authValues;
			State = ChatState.ConnectingToNameServer;
			string failure = ChatServer.Connect(this);
			if (failure != null)
			{
				Send(() => listener.DebugReturn(DebugLevel.ERROR, failure));
				SendState(ChatState.Disconnected);
				Send(() => listener.OnDisconnected());
				return true;
			}
			SendState(ChatState.ConnectedToFrontEnd);
			Send(() => listener.OnConnected());
			return true;
		}

		public void Disconnect()
		{
			if (userId == null) return;
			State = ChatState.Disconnecting;
			ChatServer.Disconnect(this);
			SendState(ChatState.Disconnected);
			Send(() => listener.OnDisconnected());
		}

		// Delivers what the server sent since the last call.
		public void Service()
		{
			while (incoming.Count > 0) incoming.Dequeue()();
		}

		public bool Subscribe(string[] channels)
		{
			if (!Ready()) return false;
			ChatServer.Subscribe(this, channels);
			Send(() => listener.OnSubscribed(channels, channels.Select(c => true).ToArray()));
			return true;
		}

		public bool SendPrivateMessage(string target, object message)
		{
			if (!Ready()) return false;
			ChatServer.PrivateMessage(this, target, message);
			return true;
		}

		public bool AddFriends(string[] friends)
		{
			if (!Ready()) return false;
			ChatServer.AddFriends(this, friends);
			return true;
		}

		public bool SetOnlineStatus(int status)
		{
			if (!Ready()) return false;
			ChatServer.SetStatus(this, status);
			return true;
		}

		bool Ready() { return userId != null && State != ChatState.Disconnecting; }

		internal void Send(Action a) { incoming.Enqueue(a); }
		void SendState(ChatState s) { Send(() => { State = s; listener.OnChatStateChange(s); }); }
		internal void SendPrivate(string sender, object message, string channel) { Send(() => listener.OnPrivateMessage(sender, message, channel)); }
		internal void SendStatus(string user, int s) { Send(() => listener.OnStatusUpdate(user, s, false, null)); }
	}

	// The one in-process chat server: users by their auth UserId, channel members, friend status.
	static class ChatServer
	{
		static Dictionary<string, ChatClient> users = new Dictionary<string, ChatClient>();
		static Dictionary<string, HashSet<ChatClient>> channels = new Dictionary<string, HashSet<ChatClient>>();
		internal static void Clear() { users.Clear(); channels.Clear(); }

		internal static string Connect(ChatClient c)
		{
			var auth = c.AuthValues;
			if (auth == null || string.IsNullOrEmpty(auth.UserId)) return "Chat: no user id to authenticate";
			// Custom authentication here only needs a "token" parameter with a non-empty value;
			// the Photon Chat service instead passes the parameters to the application's
			// configured authentication provider, which decides.
			if (auth.AuthType == CustomAuthenticationType.Custom && !auth.HasParam("token")) return "Chat: custom authentication failed: no token";
			if (c.userId != null) Disconnect(c);
			c.userId = auth.UserId;
			users[c.userId] = c;
			return null;
		}

		internal static void Disconnect(ChatClient c)
		{
			foreach (var members in channels.Values) members.Remove(c);
			if (users.ContainsKey(c.userId) && users[c.userId] == c) users.Remove(c.userId);
			SetStatus(c, ChatUserStatus.Offline);
			c.friends.Clear();
			c.userId = null;
		}

		internal static void Subscribe(ChatClient c, string[] names)
		{
			foreach (var n in names)
			{
				if (!channels.ContainsKey(n)) channels[n] = new HashSet<ChatClient>();
				channels[n].Add(c);
			}
		}

		// The sender gets its message back too, as Photon Chat does.
		internal static void PrivateMessage(ChatClient from, string target, object message)
		{
			string channel = from.userId + ":" + target;
			from.SendPrivate(from.userId, message, channel);
			ChatClient to;
			if (target != from.userId && users.TryGetValue(target, out to)) to.SendPrivate(from.userId, message, channel);
		}

		// Friends already online are told to the adder at once.
		internal static void AddFriends(ChatClient c, string[] names)
		{
			foreach (var n in names)
			{
				c.friends.Add(n);
				ChatClient f;
				if (users.TryGetValue(n, out f) && f.status != ChatUserStatus.Offline && f.status != ChatUserStatus.Invisible) c.SendStatus(n, f.status);
			}
		}

		internal static void SetStatus(ChatClient c, int status)
		{
			c.status = status;
			int shown = status == ChatUserStatus.Invisible ? ChatUserStatus.Offline : status;
			foreach (var other in users.Values.ToArray())
				if (other != c && other.friends.Contains(c.userId)) other.SendStatus(c.userId, shown);
		}
	}
}
