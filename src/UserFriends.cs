/*
 * Sends and receives game invitations over chat. InviteFriend finds a friend's PlayFab id by
 * username in the cached friend list and sends JSON holding the sender's name and a room through
 * PhotonChatCtrl. HandleInviteMessage parses such messages and shows them in the invitation panel,
 * but only when that panel exists and is active.
 */
using UnityEngine;
using System.Collections.Generic;

public class UserFriends
{
    public static void InviteFriend(string friendName, string room)
    {
        string friendId = string.Empty;
        List<PlayFab.ClientModels.FriendInfo> friends = PlayFabFriendsCtrl.friendList;
        
        foreach (var it in friends)
        {
            if (it.Username == friendName)
            {
                friendId = it.FriendPlayFabId;
                break;
            }
        }

        // An empty id means no friend's Username matched the given name exactly.
        if( friendId == string.Empty )
        {
            Debug.LogError("Can't find player friend ID: " + friendName);
            return;
        }
        
        var dict = new Dictionary<string, string>()
        {
            {"inviteFrom",PlayFabCtrl.UserName},
            {"room", room},
        };

        string json = PlayFab.Json.JsonConvert.SerializeObject(dict);
        
        PhotonChatCtrl.SendInvite(friendId, json);
    }

    public static void HandleInviteMessage( string message )
    {
        // десериализируем
        var dict = PlayFab.Json.JsonConvert.DeserializeObject<Dictionary<string,string>>(message);

        // A message that parses to null, or lacks either key, is dropped with a log entry.
        if (dict == null || !dict.ContainsKey("inviteFrom") || !dict.ContainsKey("room") )
        {
            Debug.Log("Can't deserialize invite!");
            return;
        }

        // Invites carrying this player's own name are ignored.
        if (dict["inviteFrom"] == PlayFabCtrl.UserName)
        {
            return;
        }

        HandleInviteImpl(dict["inviteFrom"], dict["room"]);
    }

    static bool HandleInviteImpl(string fromUserId, string room)
    {
        // An invitation that arrives while the panel is missing or inactive is discarded, and
        // HandleInviteMessage ignores the false result.
        if( InvitationsPanel.instance == null || !InvitationsPanel.instance.gameObject.activeSelf )
        {
            return false;
        }

        InvitationsPanel.instance.ShowInvitation(fromUserId, room);

        return true;
    }
}
