// Stand-in host side of the in-process Photon server (not PUN): other clients, which run no code in this process.
// The start or a test lets one enter a room, and reads what this client sent to the other clients.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

public static class PhotonHost
{
	// One RPC that left this client for others: target null when sent by PhotonTargets.
	public class Sent
	{
		public PhotonView view;
		public string method;
		public PhotonTargets targets;
		public PhotonPlayer target;
		public object[] parameters;
	}

	public static readonly List<Sent> sent = new List<Sent>();

	static PhotonHost() { Host.resetting += () => sent.Clear(); }

	// The wire copies what it carries: later changes to the sender's arrays do not reach it.
	internal static void Record(PhotonView view, string method, PhotonTargets targets, PhotonPlayer target, object[] parameters)
	{
		if (PhotonNetwork.offlineMode) return;
		sent.Add(new Sent { view = view, method = method, targets = targets, target = target, parameters = (object[])Copy(parameters ?? new object[0]) });
	}

	static object Copy(object o)
	{
		if (o is byte[]) return ((byte[])o).Clone();
		if (o is object[]) return ((object[])o).Select(Copy).ToArray();
		return o;
	}

	// Another client enters the named room on the server (making it, as master, when there is none) with these
	// player properties; when this client is in that room it hears OnPhotonPlayerConnected next frame.
	public static PhotonPlayer Join(string roomName, string playerName, Hashtable properties)
	{
		var room = PhotonServer.Find(roomName) ?? PhotonServer.Create(roomName, null);
		var p = new PhotonPlayer(false, 0, playerName);
		if (properties != null) Props.Merge(p.customProperties, properties);
		PhotonServer.Enter(room, p);
		if (PhotonNetwork.room == room) PhotonNetwork.Answer(() => PhotonNetwork.Callback("OnPhotonPlayerConnected", p));
		return p;
	}

	// That client leaves its room; this client, when in that room, hears OnPhotonPlayerDisconnected next frame.
	public static void Leave(PhotonPlayer p)
	{
		var room = PhotonNetwork.room;
		if (room == null || !room.players.Contains(p)) return;
		PhotonServer.Leave(room, p);
		PhotonNetwork.Answer(() => PhotonNetwork.Callback("OnPhotonPlayerDisconnected", p));
	}
}
