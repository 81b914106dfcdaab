// Stand-in for PUN classic's PhotonPlayer, Room, RoomOptions and TypedLobby (Photon's cloud is not rebuilt): players and rooms with custom properties.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

public class PhotonPlayer
{
	public readonly bool isLocal;
	public string name;
	public Hashtable customProperties = new Hashtable();
	int id;

	internal PhotonPlayer(bool isLocal, int id, string name) { this.isLocal = isLocal; this.id = id; this.name = name; }

	public int ID { get { return id; } internal set { id = value; } }

	// Sets the values here at once; in a room the server tells the room (OnPhotonPlayerPropertiesChanged).
	public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
	{
		if (propertiesToSet == null) return;
		var changed = Props.Merge(customProperties, propertiesToSet);
		if (PhotonNetwork.room == null) return;
		PhotonNetwork.Answer(() => PhotonNetwork.Callback("OnPhotonPlayerPropertiesChanged", new object[] { this, changed }));
	}

	public static PhotonPlayer Find(int ID) { return PhotonNetwork.playerList.FirstOrDefault(p => p.ID == ID); }

	public override string ToString() { return "#" + ID + " '" + name + "'"; }
}

public class Room
{
	public readonly string name;
	public Hashtable customProperties = new Hashtable();
	public bool visible, open;
	internal int maxPlayers;
	internal List<PhotonPlayer> players = new List<PhotonPlayer>();
	internal int masterClientId, nextActorId = 1;

	internal Room(string name, RoomOptions options)
	{
		this.name = name;
		options = options ?? new RoomOptions();
		visible = options.isVisible; open = options.isOpen; maxPlayers = options.maxPlayers;
	}

	internal bool full { get { return maxPlayers > 0 && players.Count >= maxPlayers; } }

	// Sets the values here at once; the server tells the room (OnPhotonCustomRoomPropertiesChanged).
	public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
	{
		if (propertiesToSet == null) return;
		var changed = Props.Merge(customProperties, propertiesToSet);
		PhotonNetwork.Answer(() => PhotonNetwork.Callback("OnPhotonCustomRoomPropertiesChanged", changed));
	}

	public override string ToString() { return "Room '" + name + "' " + players.Count + "/" + maxPlayers; }
}

public class RoomOptions
{
	public bool isVisible = true, isOpen = true;
	public byte maxPlayers;
}

public class TypedLobby
{
	public string name = "";
	public LobbyType type = LobbyType.Default;
	public static readonly TypedLobby Default = new TypedLobby();
}

static class Props
{
	// Custom properties have string keys; a null value removes the key. Returns what was set, as the server relays it.
	internal static Hashtable Merge(Hashtable target, Hashtable set)
	{
		var changed = new Hashtable();
		foreach (var pair in set)
		{
			if (!(pair.Key is string)) continue;
			changed[pair.Key] = pair.Value;
			if (pair.Value == null) target.Remove(pair.Key); else target[pair.Key] = pair.Value;
		}
		return changed;
	}
}
