using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using Xunit;
using static MatchScene;

public class NetworkSyncTests : EngineTest
{
	// This client in a room of the in-process server (master: it made the room).
	static void EnterRoom()
	{
		PhotonNetwork.ConnectToBestCloudServer("1.0");
		Assert.True(Host.RunUntil(() => PhotonNetwork.insideLobby));
		PhotonNetwork.CreateRoom("match", new RoomOptions { maxPlayers = 4 }, TypedLobby.Default);
		Assert.True(Host.RunUntil(() => PhotonNetwork.inRoom));
	}

	static Hashtable Props(string playFabId, int team, int seq)
	{
		return new Hashtable { { "playFabId", playFabId }, { "team", team }, { "seq_id", seq } };
	}

	// The match scene's network objects: EventsHistory and PhotonSynchCtrl each on a scene PhotonView; the menu's
	// start has cleared the history.
	static PhotonSynchCtrl BuildNet()
	{
		PhotonSynchCtrl synch = null;
		Host.Build(() =>
		{
			Viewed<EventsHistory>("EventsHistory", 1);
			synch = Viewed<PhotonSynchCtrl>("PhotonSynchCtrl", 2);
		});
		PhotonNet.SendMsg("OnFrontedStarted");
		return synch;
	}

	static CapturePoint BuildPoint(string name, CapturePoint.State state)
	{
		CapturePoint point = null;
		Host.Build(() =>
		{
			var go = new GameObject(name);
			point = go.AddComponent<CapturePoint>();
			point.uniqueName = name;
			point.unlockKey = "key";
			point.state = state;
		});
		return point;
	}

	static void Deliver(PhotonHost.Sent sent)
	{
		sent.view.RPC(sent.method, PhotonNetwork.player, sent.parameters);
	}

	static void LogIn(string user)
	{
		PlayFabCtrl.RegisterPlayFabUser(user, "password1", (ok, error) => { });
		Assert.True(Host.RunUntil(() => PlayFabCtrl.isLogged));
	}

	// The match scene's state holders: waves, towers, walls (none of these built here), a capture point, a counter.
	static void BuildMatch(string counterName, out CapturePoint point, out MonsterKiller counter)
	{
		BuildNet();
		point = BuildPoint("centre", CapturePoint.State.Lock);
		MonsterKiller mk = null;
		Host.Build(() =>
		{
			Viewed<WaveController>("WaveController", 3);
			Viewed<TowersController>("TowersController", 4);
			new GameObject("Walls").AddComponent<Walls>();
			mk = Viewed<MonsterKiller>(counterName, 5);
		});
		counter = mk;
	}

	[Fact]
	public void LateJoinerGetsTheMatchState()
	{
		LogIn("host");
		EnterRoom();
		CapturePoint point;
		MonsterKiller counter;
		BuildMatch("counter-" + System.Guid.NewGuid(), out point, out counter);
		point.whosCurrentProgress = 1;
		point.capturedPercent = 40f;
		counter.VictoryPointsLeft = 300;
		Host.RunFrames(2);

		// The joiner's PhotonSynchCtrl asks for the state through its player property; the master sends it.
		var late = PhotonHost.Join("match", "late", Props("pf-late", 1, 0));
		late.SetCustomProperties(new Hashtable { { "needSynchStep1", true } });
		Host.RunSeconds(0.5f);
		var sent = PhotonHost.sent.Single(s => s.method == "ReciveSynchData");
		Assert.Equal(late, sent.target);

		// The joiner's copy of the map as it loaded: the state arrives and replaces it; it reports itself synched.
		point.state = CapturePoint.State.Free;
		point.whosCurrentProgress = -1;
		point.capturedPercent = 0f;
		counter.VictoryPointsLeft = 500;
		Deliver(sent);
		Assert.Equal(CapturePoint.State.Lock, point.state);
		Assert.Equal(1, point.whosCurrentProgress);
		Assert.Equal(40f, point.capturedPercent);
		Assert.Equal(300, counter.VictoryPointsLeft);
		Assert.Equal(false, PhotonNetwork.player.customProperties["needSynchStep1"]);

		// Until the joiner says so, the master sends again; then it stops.
		Host.RunSeconds(2.5f);
		Assert.Equal(2, PhotonHost.sent.Count(s => s.method == "ReciveSynchData"));
		late.SetCustomProperties(new Hashtable { { "needSynchStep1", false } });
		Host.RunSeconds(4f);
		Assert.Equal(2, PhotonHost.sent.Count(s => s.method == "ReciveSynchData"));
	}

	// The towers sent to a joiner include those on a seed point and on a free point; each is built again in its place.
	[Fact]
	public void TowersOnNodesSeedsAndPointsAreSavedAndLoaded()
	{
		var s = TowerScene.Build();
		s.money.curMoneyCount = 1000;
		s.Drag(Vector3.zero);
		s.Drag(s.seed.transform.position);
		TowersController.BuildTower(Tower.Type.Type_Turret, new Vector3(-20, 0, 0));
		var places = TowersController.towers.Select(t => t.towerShell.transform.position).ToList();

		TowersController.Load(TowersController.Save());
		Assert.Equal(places, TowersController.towers.Select(t => t.towerShell.transform.position));
		Assert.Same(TowersController.towers[1], TowersController.seeds[0].taken);
	}

	// A joiner who asks for the state and leaves before it is synched no longer keeps the match paused for everyone.
	[Fact]
	public void JoinerWhoLeavesBeforeSynchingDoesNotHoldThePause()
	{
		LogIn("host");
		EnterRoom();
		CapturePoint point;
		MonsterKiller counter;
		BuildMatch("counter-" + System.Guid.NewGuid(), out point, out counter);
		BuildPause();
		Host.Build(() =>
		{
			Viewed<AIManager>("AIManager", 8).visibilityLayers = new string[0];
			Viewed<HealthSync>("HealthSync", 9);
		});
		var late = PhotonHost.Join("match", "late", Props("pf-late", 1, 0));
		late.SetCustomProperties(new Hashtable { { "needSynchStep1", true } });
		Host.RunSeconds(0.5f);
		Assert.True(PauseCtrl.pause);

		PhotonHost.Leave(late);
		Host.RunSeconds(6f);
		Assert.False(PauseCtrl.pause);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void ReliableStreamCarriesCallsUntilAcknowledgedAndRunsThemOnce()
	{
		EnterRoom();
		BuildNet();
		var point = BuildPoint("bridge", CapturePoint.State.Lock);
		var other = PhotonHost.Join("match", "other", Props("pf-2", 1, 0));
		Host.RunFrames(2);

		point.Unlock("key");
		Host.RunSeconds(0.6f);
		var first = PhotonHost.sent.Single(s => s.method == "CallReliableRPC");
		Assert.Equal(other, first.target);
		Assert.Equal("ReliableRPCPhotonSynchIncome", first.parameters[0]);

		// Not acknowledged: sent again with the same id.
		Host.RunSeconds(1.5f);
		var again = PhotonHost.sent.Where(s => s.method == "CallReliableRPC").ToList();
		Assert.True(again.Count >= 2);
		Assert.Equal(first.parameters[2], again.Last().parameters[2]);

		// The other client still holds the point locked: the bytes unlock it; the copy sent again is not run again.
		point.state = CapturePoint.State.Lock;
		Deliver(first);
		Assert.Equal(CapturePoint.State.Free, point.state);
		point.state = CapturePoint.State.Lock;
		Deliver(again.Last());
		Assert.Equal(CapturePoint.State.Lock, point.state);

		// The acknowledgement (fed back from the other side) stops the resending.
		PhotonHost.sent.Clear();
		Host.RunSeconds(2f);
		Assert.DoesNotContain(PhotonHost.sent, s => s.method == "CallReliableRPC");
	}

	// The full health sync the master sends when a pause ends gives the other side the walls' health as it is.
	[Fact]
	public void FullHealthSyncReachesTheOtherSide()
	{
		EnterRoom();
		PhotonHost.Join("match", "other", null);
		Health wall = null;
		Host.Build(() =>
		{
			Viewed<AIManager>("AIManager", 3).visibilityLayers = new string[0];
			Viewed<TowersController>("TowersController", 4);
			Viewed<HealthSync>("HealthSync", 5);
			var info = WaveScene.Wall(0, Vector3.zero);
			WaveScene.Walls(info);
			wall = info.wall.GetComponent<Health>();
		});
		Host.RunFrames(2);

		wall.SetHealth(40f, false);
		HealthSync.SynchAllHealth();
		var sent = PhotonHost.sent.Single(s => s.method == "RPCSynchAllHealth");
		wall.SetHealth(100f, false);
		Deliver(sent);
		Assert.Equal(40f, wall.CurrHealth());
	}

	[Fact]
	public void HistoryReplaysItsCallsToAPlayerWhoComesLater()
	{
		EnterRoom();
		BuildNet();
		MonsterKiller counter = null;
		GameObject gone = null;
		Host.Build(() =>
		{
			counter = Viewed<MonsterKiller>("counter-" + System.Guid.NewGuid(), 5);
			gone = new GameObject("gone");
			gone.AddComponent<PhotonView>().viewID = 6;
		});
		EventsHistory.RPC("SetMonsterCounter", counter.photonView, 400);
		EventsHistory.RPC("SetMonsterCounter", gone.GetComponent<PhotonView>(), 1);
		Object.Destroy(gone);
		Host.RunFrames(1);
		Assert.Empty(PhotonHost.sent);

		// Loaded later: the calls kept are sent to that player alone (the one of a destroyed view is dropped),
		// and new calls now reach it at once.
		var late = PhotonHost.Join("match", "late", Props("pf-late", 1, 0));
		Host.RunFrames(1);
		EventsHistory.WhenPlayerConnected(late);
		EventsHistory.RPC("SetMonsterCounter", counter.photonView, 350);
		Assert.Equal(new[] { 400, 350 }, PhotonHost.sent.Select(s => (int)s.parameters[0]));
		Assert.All(PhotonHost.sent, s => Assert.Equal(late, s.target));

		counter.VictoryPointsLeft = 500;
		Deliver(PhotonHost.sent[0]);
		Assert.Equal(400, counter.VictoryPointsLeft);
	}

	static PauseCtrl BuildPause()
	{
		PauseCtrl pause = null;
		Host.Build(() => pause = Viewed<PauseCtrl>("PauseCtrl", 7));
		return pause;
	}

	// Four slots of the pause overlay: team 0 first, then team 1.
	static DisconnectionPanel BuildPanel()
	{
		DisconnectionPanel panel = null;
		Host.Build(() =>
		{
			panel = Go("DisconnectionPanel").AddComponent<DisconnectionPanel>();
			panel.activateContent = Go("content", panel.gameObject);
			for (int i = 0; i < 4; i++)
				panel.playersVisualInfos.Add(new DisconnectionPanel.PlayerVisualInfo { nameLabel = Go("name" + i, panel.activateContent).AddComponent<UILabel>() });
		});
		return panel;
	}

	[Fact]
	public void MasterPausesTheMatchWhenAPlayerDropsAndShowsTheSlots()
	{
		LogIn("host");
		EnterRoom();
		PhotonNetwork.player.name = "host";
		PhotonNetwork.player.SetCustomProperties(Props("pf-host", 0, 0));
		var other = PhotonHost.Join("match", "other", Props("pf-other", 1, 0));
		Host.RunFrames(2);
		GameState.OnStartGame();
		PhotonNet.SetMatchPlayers();
		BuildNet();
		BuildPause();
		var panel = BuildPanel();
		Host.RunFrames(1);
		Assert.True(PauseCtrl.pause);
		PhotonNet.SendMsg("WhenAllLoaded");
		PhotonNet.SendMsg("WhenAllInited");
		Host.RunFrames(2);
		Assert.False(PauseCtrl.pause);
		Assert.False(panel.activateContent.activeSelf);

		PhotonHost.Leave(other);
		Host.RunFrames(3);
		Assert.True(PauseCtrl.pause);
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal(true, PhotonNetwork.room.customProperties["pause"]);
		Assert.True(panel.activateContent.activeSelf);
		Assert.Equal("host", panel.playersVisualInfos[0].nameLabel.text);
		Assert.Equal("other", panel.playersVisualInfos[2].nameLabel.text);

		PauseCtrl.SetPause(false);
		Object.Destroy(panel.gameObject);
		Host.RunFrames(1);
	}

	[Fact]
	public void ClientFollowsThePauseInTheRoomProperty()
	{
		BuildPause();
		Host.RunFrames(1);
		PhotonHost.Join("hosted", "master", Props("pf-master", 0, 0));
		PhotonNetwork.ConnectToBestCloudServer("1.0");
		Assert.True(Host.RunUntil(() => PhotonNetwork.insideLobby));
		PhotonNetwork.JoinRoom("hosted");
		Assert.True(Host.RunUntil(() => PhotonNetwork.inRoom));
		Assert.False(PhotonNetwork.isMasterClient);

		// What the master's PauseCtrl writes into the room reaches this client as a property change.
		PhotonNetwork.room.SetCustomProperties(new Hashtable { { "pause", true } });
		Host.RunFrames(2);
		Assert.True(PauseCtrl.pause);
		Assert.Equal(0f, Time.timeScale);
		PhotonNetwork.room.SetCustomProperties(new Hashtable { { "pause", false } });
		Host.RunFrames(2);
		Assert.False(PauseCtrl.pause);
		Assert.Equal(1f, Time.timeScale);
	}
}
