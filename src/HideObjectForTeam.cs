/*
 * Deactivates this object once at start if the local player's team equals forTeam, then removes
 * the component.
 */
using UnityEngine;

public class HideObjectForTeam : MonoBehaviour
{
    public int forTeam;


    void Start()
    {
        if (Player.localPlayer.teamID == forTeam)
        {
            gameObject.SetActive(false);
        }
        Destroy(this);
    }
}
