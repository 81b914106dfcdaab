/*
 * At start, flips this object's UITexture on both axes for local players on any team other than 0.
 */
using UnityEngine;

public class NGUIFogOfWar : MonoBehaviour
{
    void Start()
    {
        if (Player.localPlayer.teamID != 0)
        {
            UITexture spr = GetComponent<UITexture>();
            spr.flip = UIBasicSprite.Flip.Both;
        }
    }
}
