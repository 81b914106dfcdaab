/*
 * Switches this object's UISprite between two named sprites: t0Sprite for team 0 and t1Sprite for
 * any other team.
 */
using UnityEngine;

public class MiniMapTeamObject : MonoBehaviour
{
    public string t0Sprite;
    public string t1Sprite;

    private UISprite sprite;
    private int _team = -2;

    void Awake()
    {
        sprite = GetComponent<UISprite>();
    }

    public void SetTeam(int team)
    {
        if (_team == team)
            return;

        sprite.spriteName = team == 0 ? t0Sprite : t1Sprite;
    }
}
