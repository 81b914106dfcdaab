/*
 * Decides whether an object belongs to the local player: AI units compare their playerId, and
 * anything else falls back to comparing its Health team with the local team.
 */
using UnityEngine;

class ObjectIdentifier
{
    public static bool IsOwnedByLocalPlayer(GameObject go, Health health = null)
    {
        AIEnemy enemy = AIEnemy.FindAIEnemy(go);
        if (enemy != null)
        {
            return enemy.playerId == Player.localPlayer.playerId;
        }
        else
        {
            if (health == null)
                health = Health.FindHealth(go);
            if (health != null)
            {
                return health.teamId == Player.localPlayer.teamID;
            }
        }
        return false;
    }
}
