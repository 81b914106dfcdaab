/*
 * Keeps a process-wide cache of the signed-in player's PlayFab friends and lets callers look names
 * up in it. Adding a friend calls PlayFab and, on success, refreshes the cache. Each refresh
 * replaces the whole list and then registers every friend's PlayFab id with Photon chat. All state
 * is static and is filled only by the asynchronous callbacks.
 */
using PlayFab;
using PlayFab.ClientModels;
using System.Collections.Generic;

public class PlayFabFriendsCtrl
{
    /// <summary>
    /// The whole list is swapped out on every successful refresh; it is never edited in place.
    /// </summary>
    private static List<FriendInfo> _friendList = new List<FriendInfo>();
    public static List<FriendInfo> friendList { get { return _friendList; } }
    /// <summary>
    /// Linear search by PlayFab id. It returns "***" when the id is not in the cached list.
    /// </summary>
    public static string PlayFabIdToUserName(string playFabId)
    {
        foreach (var info in _friendList)
        {
            if (info.FriendPlayFabId == playFabId)
                return info.Username;
        }
        return "***";
    }

    public static bool ContainsFriend(string playFabId)
    {
        foreach (var info in _friendList)
        {
            if (info.FriendPlayFabId == playFabId)
                return true;
        }
        return false;
    }

    public static void AddFriend(string userName, PlayFabCtrl.CallBack callBack)
    {
        // An empty name or the player's own name returns without calling the callback at all. A
        // null name is not caught here.
        if (userName == string.Empty || userName == PlayFabCtrl.UserName)
            return;
        var request = new AddFriendRequest { FriendUsername = userName };
        PlayFabClientAPI.AddFriend(request,
            (AddFriendResult result) =>
            {
                callBack(true);
                // The callback runs before the refresh completes, so the new friend may not yet be
                // in the cached list when the callback runs.
                UpdateFriendList();
            },
            (error) =>
            {
                PlayFabCtrl.onError(error);
                callBack(false);
            }
        );
    }

    public static void UpdateFriendList(PlayFabCtrl.CallBack callBack = null)
    {
        var request = new GetFriendsListRequest();
        PlayFabClientAPI.GetFriendsList(request,
            (GetFriendsListResult result) =>
            {
                // The callback is invoked before the ids are passed to Photon chat.
                _friendList = result.Friends;
                if (callBack != null)
                    callBack(true);

                // Chat registration is skipped when there are no friends.
                if (_friendList.Count > 0)
                {
                    string[] array = new string[_friendList.Count];
                    for (int i = 0; i < _friendList.Count; ++i)
                    {
                        array[i] = _friendList[i].FriendPlayFabId;
                    }
                    PhotonChatCtrl.AddFriend(array);
                }
            },
            (error) =>
            {
                PlayFabCtrl.onError(error);
                if (callBack != null)
                    callBack(false);
            }
        );
    }
}
