/*
 * Shows a pick list with an AI slot first and then one entry per friend in
 * PlayFabFriendsCtrl.friendList, and passes the chosen entry's label text to a callback given to
 * Show. Show rebuilds the grid from scratch and stores the callback. OnChoose and OnCancel then
 * call it, with the label text or an empty string, and hide the panel. The friends-change event
 * subscribed in Awake re-runs Show with the stored callback while the panel is active.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ChooseFriendPanel : MonoBehaviour
{
    public const string AI_SLOT_NAME = "<< AI Player >>";

    public UIGrid grid;
    public GameObject element;

    private Action<string> callback;

    public MatchGamePanel matchPanel;
    public GameObject addFriendsTip;

    public void Show(Action<string> func)
    {
        List<Transform> list = grid.GetChildList();
        foreach (Transform item in list)
        {
            GameObject.Destroy(item.gameObject);
        }
        // Destroy only takes effect at the end of the frame, so the old children are detached here
        // to keep them out of the grid while new entries are added and repositioned.
        grid.transform.DetachChildren();

        AddAI();

        foreach (var fr in PlayFabFriendsCtrl.friendList)
        {
            GameObject go = NGUITools.AddChild(grid.gameObject, element);
            go.GetComponent<FriendUnit>().SetFriendInfo(fr, false);
            go.GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnChoose"));
            go.AddComponent<UIDragScrollView>();
        }
        grid.Reposition();

        callback = func;
        gameObject.SetActive(true);

        addFriendsTip.SetActive(PlayFabFriendsCtrl.friendList.Count == 0);
    }

    void AddAI()
    {
        GameObject go = NGUITools.AddChild(grid.gameObject, element);
        go.GetComponent<UILabel>().text = AI_SLOT_NAME;
        // The AI entry turns red only when AI players are enabled; otherwise it keeps the prefab's
        // label color.
        if (MatchSlotsCtrl.EnableAIPlayers)
            go.GetComponent<UILabel>().color = Color.red;
        go.name = "_" + AI_SLOT_NAME;
        go.GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnChoose"));
        go.AddComponent<UIDragScrollView>();
    }

    public void OnCancel()
    {
        // An empty string tells the caller the pick was cancelled. Show must have run first,
        // because the callback is invoked without a null check.
        callback(string.Empty);
        gameObject.SetActive(false);
    }

    public void OnFriends()
    {
        OnCancel();
        matchPanel.OnFriends();
    }

    void OnChoose()
    {
        // The clicked entry is found by comparing the collider under the last UI click with each
        // grid child. The matching child's label text, a friend name or AI_SLOT_NAME, is what the
        // callback receives.
        GameObject enterBtn = UICamera.lastHit.collider.gameObject;
        List<Transform> list = grid.GetChildList();
        foreach (Transform item in list)
        {
            if (item.gameObject == enterBtn)
            {
                callback(item.GetComponent<UILabel>().text);
                gameObject.SetActive(false);
            }
        }
    }

    void Awake()
    {
        PhotonChatCtrl.onFriendsChange += OnFriendsChange;
    }

    void OnDestroy()
    {
        PhotonChatCtrl.onFriendsChange -= OnFriendsChange;
    }

    void OnFriendsChange()
    {
        // While hidden nothing is rebuilt; the next Show call picks up the current friend list.
        if (!gameObject.activeInHierarchy)
            return;

        if(callback != null)
            Show(callback);
    }
}
