/*
 * One invitation badge. Init stores the room and the owning panel and shows the sender. Accepting
 * enters the room through PhotonMatchCtrl, and both accept and decline then ask the panel to
 * destroy the badge, so Init must run before either button is used.
 */
using UnityEngine;

public class InviteHandler : MonoBehaviour
{
    public MatchGamePanel matchPanel;
    [HideInInspector]
    public string joinRoom;
    public UILabel fromLabel;

    private InvitationsPanel parent;

    public void Init(string from, string room, InvitationsPanel panel)
    {
        joinRoom = room;
        parent = panel;
        fromLabel.text = from;
    }

    public void OnAccept()
    {
        PhotonMatchCtrl.EnterToRoom(joinRoom);
        parent.OnDissmis(gameObject);
    }

    public void OnDecline()
    {
        parent.OnDissmis(gameObject);
    }
}
