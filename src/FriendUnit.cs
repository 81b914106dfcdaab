/*
 * Displays one player row: the label shows the user name and is colored by the friend's status
 * from PhotonChatCtrl, and the battle, unread-message and add-friend icons are toggled to match.
 * Rows set up with notMyFriend skip the status lookup and show the add button. A click on that
 * button goes through AddToFriend to onAddClick, so the owning panel can send the request.
 */
using UnityEngine;
using PlayFab.ClientModels;

public class FriendUnit : MonoBehaviour
{
    public Color onlineColor;
    public Color battleColor;
    public GameObject battleIcon;
    public GameObject messageIcon;
    public GameObject addToFriendBtn;
    public string playFabId;
    public string userName;
    protected bool _notMyFriend;

    public OnClick onAddClick;
    private int _lastState;

	void Awake ()
    {
        // Every icon starts hidden, so a freshly instantiated row shows none until SetFriendInfo
        // runs.
        battleIcon.SetActive(false);
        messageIcon.SetActive(false);
        addToFriendBtn.SetActive(false);
	}

    public void SetFriendInfo(FriendInfo fr, bool notMyFriend = false)
    {
        SetFriendInfo(fr.FriendPlayFabId, fr.Username, notMyFriend);
    }

    public void SetFriendInfo(string playFabId, string userName, bool notMyFriend = false)
    {
        this.playFabId = playFabId;
        this.userName = userName;
        _notMyFriend = notMyFriend;

        if (_notMyFriend)
            addToFriendBtn.SetActive(true);

        GetComponent<UILabel>().text = userName;
        SetFriendState(playFabId);

        // The name gets a leading underscore when the looked-up state is nonzero. For notMyFriend
        // rows _lastState is not refreshed, so it keeps its previous value, which is 0 on a new
        // row.
        name = (_lastState != 0 ? "_" : string.Empty) + userName;
    }

    public void AddToFriend()
    {
        if (onAddClick != null)
            onAddClick(this);
    }

    protected void SetFriendState(string friendPlayFabId)
    {
        battleIcon.SetActive(false);

        if (_notMyFriend)
        {
            GetComponent<UILabel>().color = Color.white;
        }
        else
        {
            // The status arrives as an int and is compared with FriendStatus.State values; any
            // state other than Online or Battle is shown gray.
            _lastState = PhotonChatCtrl.GetFriendStatus(friendPlayFabId);

            switch(_lastState)
            {
                case (int)FriendStatus.State.Online:
                    GetComponent<UILabel>().color = onlineColor;
                    break;

                case (int)FriendStatus.State.Battle:
                    GetComponent<UILabel>().color = battleColor;
                    battleIcon.SetActive(true);
                    break;

                default:
                    GetComponent<UILabel>().color = Color.gray;
                    break;
            }
        }

        // The message icon shows whenever unreadedMessagesFrom has a key for this id, whether or
        // not the player is a friend.
        messageIcon.SetActive(PhotonChatCtrl.unreadedMessagesFrom.ContainsKey(friendPlayFabId));
    }

    public delegate void OnClick(FriendUnit friend);
}
