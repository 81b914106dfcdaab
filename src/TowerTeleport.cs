/*
 * Moves the local player to the otherSide object's position on entering the trigger, limited by a
 * cooldown.
 */
using UnityEngine;

public class TowerTeleport : MonoBehaviour
{
    [HideInInspector]
    public GameObject otherSide;

    public float cooldown;

    /// <summary>
    /// Static, so one timestamp is shared by every TowerTeleport, and using any one of them starts
    /// the cooldown for all.
    /// </summary>
    static float lastTeleported = 0;
    void OnTriggerEnter(Collider other)
    {
        // Only the local player's own object is moved.
        if (other.gameObject.GetComponentInChildren<Player>() == Player.localPlayer)
        {
            if (Time.time - lastTeleported >= cooldown)
            {
                other.gameObject.transform.position = otherSide.transform.position;
                lastTeleported = Time.time;
            }
        }
    }
}
