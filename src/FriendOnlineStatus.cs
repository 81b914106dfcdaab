/// <summary>
/// Online status of a chat user; the values are Photon Chat's status numbers.
/// </summary>
public enum FriendOnlineStatus {
	Offline = 0,
	Invisible = 1,
	Online = 2,
	Away = 3,
	DND = 4,
	LFG = 5,
	Playing = 6,
}
