/*
 * Drives the friends flow through in-process PlayFab, Photon and chat services. Each test signs
 * alice up, with bob too when a second name is given, and presses menu controls through
 * MenuPanels. A ChatFriend client plays the other side by setting its status, sending messages or
 * sending invitations. Results are polled with Host.RunUntil, which returns whether its condition
 * came true within the given limit, so Assert.True around it fails a test that runs out of time.
 * Chat payloads arrive as string arrays of type tag, body and sender name.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon.Chat;
using PlayFab.Json;
using UnityEngine;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;

// Friends by PlayFab, private chat and room invitations over Photon Chat, from the main panel.
public class FriendsTests : EngineTest
{
	[Fact]
	public void AddAFriendChatAndInviteBothWays()
	{
		// SignUp returns bob's id, but alice is the signed-in user afterwards, so
		// PlayFabCtrl.PlayFabId read next is her id: the address bob's client sends to.
		string bobId = FriendsPanels.SignUp("alice", "bob", dataFolder);
		string aliceId = PlayFabCtrl.PlayFabId;
		// A second chat client under bob's id; its received list records every payload sent to
		// him, in order.
		var bob = ChatFriend.Connect(bobId);

		// Friends: add bob by name; the row shows him online.
		MenuPanels.Press(FriendsPanels.friendsButton);
		FriendsPanels.friendName.value = "bob";
		MenuPanels.Press(FriendsPanels.addButton);
		// The status is set only after the add, and the wait below accepts only green, so the row
		// has to pick up a status that changes after it was created.
		bob.client.SetOnlineStatus(ChatUserStatus.Online);
		// The null check comes first so GetComponent is never called on a row that does not exist
		// yet.
		Assert.True(Host.RunUntil(() => FriendsPanels.Row("bob") != null && FriendsPanels.Row("bob").GetComponent<UILabel>().color == Color.green, 50));

		// Private chat: alice writes to bob; bob's answer shows in the open chat.
		MenuPanels.Press(FriendsPanels.Row("bob").gameObject);
		Assert.True(FriendsPanels.chat.gameObject.activeInHierarchy);
		Assert.Equal("bob", FriendsPanels.chat.friendName.text);
		FriendsPanels.message.value = "hi bob";
		MenuPanels.Press(FriendsPanels.sendButton);
		Assert.True(Host.RunUntil(() => bob.received.Count == 1, 10));
		// The sender field holds alice's user name, not her PlayFab id.
		Assert.Equal(new[] { "[@type-message@]", "hi bob", "alice" }, bob.received[0]);
		// Bob addresses alice by id, while the name "bob" is what the chat label prints in
		// brackets.
		bob.Send(aliceId, "[@type-message@]", "hello alice", "bob");
		Assert.True(Host.RunUntil(() => FriendsPanels.chat.messagesLabel.text.Contains("[bob]: hello alice"), 10));
		// Checked after bob's reply has shown, so the open chat must keep alice's own line
		// alongside the incoming one.
		Assert.Contains("[alice]: hi bob", FriendsPanels.chat.messagesLabel.text);

		// Invite out: slot Invite1 -> choose bob; bob gets alice's room.
		string room = PhotonNetwork.room.name;
		// The slot handler is called directly with the Invite1 object; it opens chooseFriend,
		// whose grid lists one FriendUnit per friend.
		MatchGamePanel.This.OnInviteFriendT1(GameObject.Find("Invite1"));
		var rows = MatchGamePanel.This.chooseFriend.grid.GetComponentsInChildren<FriendUnit>();
		// Array.Find returns null when no row is named bob, and .gameObject would then throw
		// instead of failing an assertion.
		MenuPanels.Press(System.Array.Find(rows, r => r.userName == "bob").gameObject);
		Assert.True(Host.RunUntil(() => bob.received.Count == 2, 10));
		Assert.Equal("[@type-invite@]", bob.received[1][0]);
		// The invitation body is JSON of string pairs: inviteFrom carries the sender's user name
		// and room carries the room alice was in when she invited.
		var invite = JsonConvert.DeserializeObject<Dictionary<string, string>>(bob.received[1][1]);
		Assert.Equal("alice", invite["inviteFrom"]);
		Assert.Equal(room, invite["room"]);

		// Invite in: bob's room; the badge's accept enters it.
		PhotonHost.Join("bobs-room", "bob", null);
		// Bob invites alice to the room he joined just before, so accepting has a real room to
		// enter; the middle argument is the sender name shown on the badge.
		bob.Invite(aliceId, "bob", "bobs-room");
		Assert.True(Host.RunUntil(() => FriendsPanels.invitations.grid.transform.childCount == 1, 10));
		var badge = FriendsPanels.invitations.grid.transform.GetChild(0);
		Assert.Equal("bob", badge.GetComponent<InviteHandler>().fromLabel.text);
		MenuPanels.Press(badge.Find("Accept").gameObject);
		Assert.True(Host.RunUntil(() => PhotonNetwork.inRoom && PhotonNetwork.room.name == "bobs-room", 300));
		// Two players: bob, joined through PhotonHost, and alice.
		Assert.Equal(2, PhotonNetwork.playerList.Length);
	}

	[Fact]
	public void AnUnknownNameIsAnErrorOnTheMonitorAndAddsNoRow()
	{
		// A null second name signs up alice only, so no user named carol exists.
		FriendsPanels.SignUp("alice", null, dataFolder);
		MenuPanels.Press(FriendsPanels.friendsButton);
		FriendsPanels.friendName.value = "carol";
		MenuPanels.Press(FriendsPanels.addButton);

		Assert.True(Host.RunUntil(() => FriendsPanels.monitor.text.Contains("User not found: carol"), 10));
		AssertLoggedError("User not found: carol");
		// A few frames more so that a late add would have time to show in the list or the grid
		// before they are checked as empty.
		Host.RunFrames(3);
		Assert.Empty(PlayFabFriendsCtrl.friendList);
		Assert.Equal(0, FriendsPanels.friends.frendsListGrid.transform.childCount);
	}

	[Fact]
	public void StatusColoursTheFriendRow()
	{
		string bobId = FriendsPanels.SignUp("alice", "bob", dataFolder);
		AddBob();
		var bob = ChatFriend.Connect(bobId);
		// With bob connected but no status set yet, his row is gray.
		Assert.Equal(Color.gray, FriendsPanels.Row("bob").GetComponent<UILabel>().color);

		bob.client.SetOnlineStatus(ChatUserStatus.Online);
		Assert.True(Host.RunUntil(() => FriendsPanels.Row("bob").GetComponent<UILabel>().color == Color.green, 5));
		Assert.False(FriendsPanels.Row("bob").battleIcon.activeSelf);

		// Playing is the only status checked here that turns the row yellow and shows the battle
		// icon.
		bob.client.SetOnlineStatus(ChatUserStatus.Playing);
		Assert.True(Host.RunUntil(() => FriendsPanels.Row("bob").GetComponent<UILabel>().color == Color.yellow, 5));
		Assert.True(FriendsPanels.Row("bob").battleIcon.activeSelf);

		// A disconnect brings the row back to gray with no battle icon, as it was before any
		// status was set.
		bob.client.Disconnect();
		Assert.True(Host.RunUntil(() => FriendsPanels.Row("bob").GetComponent<UILabel>().color == Color.gray, 5));
		Assert.False(FriendsPanels.Row("bob").battleIcon.activeSelf);
	}

	[Fact]
	public void UnreadMessagesMarkTheRowsAndCountOnTheMainPanelUntilTheChatOpens()
	{
		string bobId = FriendsPanels.SignUp("alice", "bob", dataFolder);
		string aliceId = PlayFabCtrl.PlayFabId;
		AddBob();
		var unread = MatchGamePanel.This.unreadedMessageCount;
		Assert.False(unread.gameObject.activeSelf);

		ChatFriend.Connect(bobId).Send(aliceId, "[@type-message@]", "hi", "bob");
		// Any id can connect, so dave writes without being a PlayFab user or a friend.
		ChatFriend.Connect("dave-id").Send(aliceId, "[@type-message@]", "who are you", "dave");
		// A message from a stranger creates a row for him, which is what this wait looks for.
		Assert.True(Host.RunUntil(() => FriendsPanels.Row("dave") != null, 5));
		Assert.True(FriendsPanels.Row("bob").messageIcon.activeSelf);
		// The stranger's row gets the message icon and an add button; the friend's row (next line)
		// has no add button.
		Assert.True(FriendsPanels.Row("dave").messageIcon.activeSelf && FriendsPanels.Row("dave").addToFriendBtn.activeSelf);
		Assert.False(FriendsPanels.Row("bob").addToFriendBtn.activeSelf);
		Assert.True(unread.gameObject.activeSelf);
		// Two unread: one from bob and one from dave.
		Assert.Equal("2", unread.text);

		// Opening bob's chat shows his message, clears his row's icon and lowers the count from 2
		// to 1; dave's message stays unread.
		MenuPanels.Press(FriendsPanels.Row("bob").gameObject);
		Assert.Contains("[bob]: hi", FriendsPanels.chat.messagesLabel.text);
		Assert.False(FriendsPanels.Row("bob").messageIcon.activeSelf);
		Assert.Equal("1", unread.text);
	}

	[Fact]
	public void AnInviteShowsOncePerRoomAndNotFromOneself()
	{
		FriendsPanels.SignUp("alice", null, dataFolder);
		string aliceId = PlayFabCtrl.PlayFabId;
		var bob = ChatFriend.Connect("bob-id");
		var badges = FriendsPanels.invitations.grid.transform;

		// The sender name "alice" equals the user's own name, so this invite shows no badge.
		bob.Invite(aliceId, "alice", "room-a");
		bob.Invite(aliceId, "bob", "room-b");
		bob.Invite(aliceId, "bob", "room-b");
		// A third invite to room-b from a different sender still adds no badge: duplicates are
		// judged by room, not by sender.
		bob.Invite(aliceId, "carol", "room-b");
		Host.RunFrames(5);
		Assert.Equal(1, badges.childCount);
		// The one badge belongs to room-b.
		Assert.Equal("room-b", badges.GetChild(0).GetComponent<InviteHandler>().joinRoom);

		// A new room gives a second badge.
		bob.Invite(aliceId, "carol", "room-c");
		Assert.True(Host.RunUntil(() => badges.childCount == 2, 5));
		// Declining the first badge, bob's room-b, removes it; Host.Frame lets the grid apply the
		// removal before carol's badge is read at index 0.
		MenuPanels.Press(badges.GetChild(0).Find("Decline").gameObject);
		Host.Frame();
		Assert.Equal("carol", badges.GetChild(0).GetComponent<InviteHandler>().fromLabel.text);
	}

	// A stranger who wrote and is then added shows as one friend row, not also as a stranger with an add button.
	[Fact]
	public void AnAddedSenderShowsOnce()
	{
		string bobId = FriendsPanels.SignUp("alice", "bob", dataFolder);
		string aliceId = PlayFabCtrl.PlayFabId;
		MenuPanels.Press(FriendsPanels.friendsButton);
		ChatFriend.Connect(bobId).Send(aliceId, "[@type-message@]", "hi", "bob");
		Assert.True(Host.RunUntil(() => FriendsPanels.Row("bob") != null, 10));

		// Adding bob from his stranger row turns him into a friend.
		FriendsPanels.Row("bob").AddToFriend();
		Assert.True(Host.RunUntil(() => PlayFabFriendsCtrl.friendList.Count == 1, 20));
		// Extra frames let the grid rebuild after the add, so a leftover stranger row would have
		// time to appear before the count.
		Host.RunFrames(10);
		var rows = FriendsPanels.friends.frendsListGrid.GetComponentsInChildren<FriendUnit>();
		// Exactly one row named bob must remain.
		Assert.Single(rows, r => r.userName == "bob");
	}

	// A client in a friend's room keeps its slot when the lobby is rebuilt on a master switch, without crowding out others.
	[Fact]
	public void AJoinerKeepsItsSlotWhenTheMasterSwitches()
	{
		string bobId = FriendsPanels.SignUp("alice", "bob", dataFolder);
		string aliceId = PlayFabCtrl.PlayFabId;
		var bob = ChatFriend.Connect(bobId);
		// Team 0 is reported by GetTeam1Players and team 1 by GetTeam2Players; bob and dora take
		// team 0, carl team 1.
		var bobPlayer = PhotonHost.Join("bobs-room", "bob", new Hashtable { { "team", 0 } });
		var carl = PhotonHost.Join("bobs-room", "carl", new Hashtable { { "team", 1 } });
		var dora = PhotonHost.Join("bobs-room", "dora", new Hashtable { { "team", 0 } });
		bob.Invite(aliceId, "bob", "bobs-room");
		Assert.True(Host.RunUntil(() => FriendsPanels.invitations.grid.transform.childCount == 1, 10));
		MenuPanels.Press(FriendsPanels.invitations.grid.transform.GetChild(0).Find("Accept").gameObject);
		Assert.True(Host.RunUntil(() => PhotonNetwork.inRoom && PhotonNetwork.room.name == "bobs-room", 300));
		Host.RunFrames(3);
		// Alice has no team yet, so only bob and dora are in the first team.
		Assert.Equal(new[] { bobPlayer, dora }, MatchSlotsCtrl.GetTeam1Players());

		// Alice takes team 1 with seq_id 1 before bob, the master, leaves.
		PhotonNetwork.player.SetCustomProperties(new Hashtable { { "team", 1 }, { "seq_id", 1 } });
		Host.RunFrames(3);
		PhotonHost.Leave(bobPlayer);
		Host.RunFrames(3);
		// The stand-in server hands the master to carl but sends no OnMasterClientSwitched; the lobby gets it as PUN sends it.
		Object.FindObjectOfType<MatchSlotsCtrl>().SendMessage("OnMasterClientSwitched", carl);
		// After the lobby rebuilds for carl as master, alice is still in the second team.
		Assert.Contains(PhotonNetwork.player, MatchSlotsCtrl.GetTeam2Players());
	}

	// Opens the friends panel and adds bob by name; returns when his row shows.
	static void AddBob()
	{
		MenuPanels.Press(FriendsPanels.friendsButton);
		FriendsPanels.friendName.value = "bob";
		MenuPanels.Press(FriendsPanels.addButton);
		// The result of the wait is not checked here; a caller that reads bob's row right after
		// fails there if the row never showed.
		Host.RunUntil(() => FriendsPanels.Row("bob") != null, 20);
	}
}
