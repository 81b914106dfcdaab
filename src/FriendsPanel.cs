/*
 * Lists the player's friends plus non-friends who have unread messages, and opens a private chat
 * with whichever row is clicked. Non-friend senders are kept in nonFriendsWithMessages. That table
 * is seeded in Awake from PhotonChatCtrl's unread messages, extended by OnNewMessage and reset on
 * logout. OnFriendsChange removes senders who have since become friends and rebuilds the grid.
 * Adding a friend, by typed name or from a non-friend row, goes through PlayFabFriendsCtrl; its
 * callback refreshes the friend list, which leads back to OnFriendsChange. The PlayerPrefs key
 * "ChatDescription" keeps a one-time hint visible until the first chat is opened.
 */
using UnityEngine;
using System.Collections;
using PlayFab.ClientModels;
using System.Collections.Generic;

public class FriendsPanel : MonoBehaviour
{
    public UILabel friendId;
    public UIGrid frendsListGrid;
    public GameObject friendElementPrefab;
    public PrivateChatPanel privateChatPanel;
    public GameObject aboutChatMessage;

    /// <summary>
    /// Maps a sender's PlayFab id to a user name, only for senders not in the friend list.
    /// </summary>
    protected Hashtable nonFriendsWithMessages = new Hashtable();

    void Awake()
    {
        PhotonChatCtrl.onFriendsChange += OnFriendsChange;
        PhotonChatCtrl.onNewMessage += OnNewMessage;
        PlayFabCtrl.onLogOut += OnLogOut;

        // Senders who are already friends are skipped, since their rows come from the friend list.
        foreach (DictionaryEntry entry in PhotonChatCtrl.unreadedMessagesFrom)
        {
            if(!PlayFabFriendsCtrl.ContainsFriend(entry.Key as string))
            {
                nonFriendsWithMessages[entry.Key as string] = entry.Value as string;
            }
        }

        aboutChatMessage.SetActive(false);
    }

    void OnDestroy()
    {
        PhotonChatCtrl.onFriendsChange -= OnFriendsChange;
        PhotonChatCtrl.onNewMessage -= OnNewMessage;
        PlayFabCtrl.onLogOut -= OnLogOut;
    }

    void OnEnable()
    {
        // Every time the panel is shown, pruning and the grid rebuild run again.
        OnFriendsChange();
    }

    void OnDisable()
    {
        
    }

    void OnLogOut()
    {
        nonFriendsWithMessages = new Hashtable();
    }

    public void OnCancel()
    {
        gameObject.SetActive(false);
    }

    public void Add()
    {
        PlayFabFriendsCtrl.AddFriend(friendId.text, AddFriendCallBack);
    }

    void AddFriendCallBack(bool result)
    {
        // The list is refreshed whether or not the add succeeded; only success is logged.
        if (result) Debug.Log("Friend add success!");

        UpdateFriendList();
    }

    public void UpdateFriendList()
    {
        PlayFabFriendsCtrl.UpdateFriendList(UpdateFriendListCallBack);
    }

    void UpdateFriendListCallBack(bool result)
    {
        // On a failed update the grid keeps its current rows.
        if (!result)
            return;

        Debug.Log("friends updated!");
        OnFriendsChange();
    }

    void ShowFriends()
    {
        var list = frendsListGrid.GetChildList();
        foreach (Transform item in list)
        {
            GameObject.Destroy(item.gameObject);
        }
        // The rows waiting for destruction are detached so the grid neither counts nor positions
        // them this frame.
        frendsListGrid.transform.DetachChildren();

        bool anyAddedFriend = false;
        foreach (var fr in PlayFabFriendsCtrl.friendList)
        {
            GameObject go = NGUITools.AddChild(frendsListGrid.gameObject, friendElementPrefab);
            go.GetComponent<FriendUnit>().SetFriendInfo(fr, false);
            go.GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnChoose"));
            go.AddComponent<UIDragScrollView>();

            anyAddedFriend = true;
        }

        // Non-friend rows come after the friend rows, and their add button is wired to
        // OnAddFriend.
        foreach (DictionaryEntry entry in nonFriendsWithMessages)
        {
            GameObject go = NGUITools.AddChild(frendsListGrid.gameObject, friendElementPrefab);
            go.GetComponent<FriendUnit>().SetFriendInfo(entry.Key as string, entry.Value as string, true);
            go.GetComponent<FriendUnit>().onAddClick += OnAddFriend;
            go.GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnChoose"));
            go.AddComponent<UIDragScrollView>();

            anyAddedFriend = true;
        }

        frendsListGrid.Reposition();

        // The hint appears only when at least one row was built and no chat has been opened on
        // this device.
        if (anyAddedFriend && !PlayerPrefs.HasKey("ChatDescription"))
        {
            aboutChatMessage.SetActive(true);
        }
    }

    void OnAddFriend(FriendUnit friend)
    {
        // The request is sent by user name, the same way Add sends the typed text.
        PlayFabFriendsCtrl.AddFriend(friend.userName, AddFriendCallBack);
    }

    public void OnFriendsChange()
    {
        // While hidden nothing is pruned or rebuilt; OnEnable does both when the panel is shown
        // again.
        if (!gameObject.activeInHierarchy)
            return;

        // Senders who are now friends are dropped so they are not listed twice.
        foreach (var fr in PlayFabFriendsCtrl.friendList)
        {
            if(nonFriendsWithMessages.ContainsKey(fr.FriendPlayFabId))
            {
                nonFriendsWithMessages.Remove(fr.FriendPlayFabId);
            }
        }
        ShowFriends();
    }

    void OnChoose()
    {
        GameObject enterBtn = UICamera.lastHit.collider.gameObject;
        List<Transform> list = frendsListGrid.GetChildList();
        foreach (Transform item in list)
        {
            if (item.gameObject == enterBtn)
            {
                // GetComponentInChildren also matches a FriendUnit on the row object itself.
                privateChatPanel.SetFriend(item.GetComponentInChildren<FriendUnit>().playFabId, item.GetComponentInChildren<FriendUnit>().userName);
                privateChatPanel.gameObject.SetActive(true);

                // Opening any chat stores the flag, so the hint is never shown again.
                if(!PlayerPrefs.HasKey("ChatDescription"))
                {
                    PlayerPrefs.SetInt("ChatDescription", 1);
                    PlayerPrefs.Save();
                }
                aboutChatMessage.SetActive(false);

                return; 
            }
        }
    }

    void OnNewMessage(string fromPlayFabId, string fromUserName, string message)
    {
        if(!PlayFabFriendsCtrl.ContainsFriend(fromPlayFabId))
        {
            // Keying by id means repeated messages from one sender keep a single row, with the
            // latest user name.
            nonFriendsWithMessages[fromPlayFabId] = fromUserName;
        }
        OnFriendsChange();
    }
}
