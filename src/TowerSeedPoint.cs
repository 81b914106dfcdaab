/*
 * Build spot usable by any team when teamId is -1, otherwise only by the local player's team.
 */
using UnityEngine;

public class TowerSeedPoint : MonoBehaviour
{
    public int teamId = -1;
    public bool CanBeUsed()
    {
        return teamId == -1 || teamId == Player.localPlayer.teamID;
    }
}
