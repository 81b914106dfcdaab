/*
 * Keeps pending room invitations as badges in a grid, with at most one badge per room. The last
 * instance to run Start is exposed through a static property. Each badge's InviteHandler calls
 * OnDissmis to remove itself after an accept or a decline.
 */
using UnityEngine;

public class InvitationsPanel : MonoBehaviour
{
    public UIGrid grid;
    public GameObject badge;
    public MatchGamePanel matchGamePanel;

    private static InvitationsPanel _instance;

    public static InvitationsPanel instance
    {
        get { return _instance; }
    }

    void Start()
    {
        // The static instance stays null until Start has run.
        _instance = this;
    }

    public void ShowInvitation(string from, string room)
    {
        // A second invitation to a room that already has a badge is ignored, whoever sent it.
        if (HasInviteToRoom(room))
            return;

        GameObject accept = NGUITools.AddChild(grid.gameObject, badge);

        accept.GetComponent<InviteHandler>().Init(from, room, this);
        accept.GetComponent<InviteHandler>().matchPanel = matchGamePanel;

        grid.Reposition();
    }

    public bool HasInviteToRoom(string room)
    {
        InviteHandler[] handlers = grid.GetComponentsInChildren<InviteHandler>();
        if (handlers == null || handlers.Length <= 0)
            return false;

        foreach (var item in handlers)
        {
            if (item.joinRoom == room)
                return true;
        }

        return false;
    }

    public void OnDissmis(GameObject badge)
    {
        GameObject.Destroy(badge);
        grid.Reposition();
    }
}
