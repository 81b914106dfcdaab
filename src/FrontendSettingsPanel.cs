/*
 * Settings screen opened over the match panel. While enabled it sets the match panel's stayInRoom
 * flag, and clearing it again on disable. Back returns to that panel; log-out does the same and
 * then calls the panel's OnSignOut.
 */
using UnityEngine;

public class FrontendSettingsPanel : MonoBehaviour {

    [HideInInspector]
    public GameObject backPanel;

	void OnEnable()
    {
        if (backPanel != null)
        {
            backPanel.GetComponent<MatchGamePanel>().stayInRoom = true;
        }
    }

    void OnDisable()
    {
        if (backPanel != null)
        {
            backPanel.GetComponent<MatchGamePanel>().stayInRoom = false;
        }
    }

    public void OnBack()
    {
        backPanel.SetActive(true);
        this.gameObject.SetActive(false);
    }

    public void OnLogOut()
    {
        OnBack();

        backPanel.GetComponent<MatchGamePanel>().OnSignOut();
    }
}
