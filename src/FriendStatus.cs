/// <summary>
/// A friend's state as the friends list shows it; the values are Photon Chat's status numbers
/// (Battle is Photon's Playing), as the list compares them with what the chat reports.
/// </summary>
public class FriendStatus {
	public enum State {
		Offline = 0,
		Invisible = 1,
		Online = 2,
		Away = 3,
		DND = 4,
		LFG = 5,
		Battle = 6,
	}
}
