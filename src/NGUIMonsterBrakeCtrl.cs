/*
 * Shows two kinds of monster markers, one set for the local team's side and one for the other
 * side. ShowMonsterImp adds a short-lived warning sprite to that side's row, stepping sideways by
 * widget width, and adds a marker to that side's grid. CPIndicatorImpl adds or removes tracked
 * markers on the same grids. Update fades, removes and re-packs both warning rows on scaled time
 * and eases each sprite toward its slot. The static entry points go through the instance stored in
 * Awake.
 */
using UnityEngine;
using System.Collections.Generic;

public class NGUIMonsterBrakeCtrl : MonoBehaviour
{
    protected static NGUIMonsterBrakeCtrl This;
    public Transform warningsPos_t0;
    public Transform warningsPos_t1;
    public GameObject spritePrefab;
    public UIGrid misMonstersGrid_t0;
    public UIGrid misMonstersGrid_t1;
    public GameObject missMonsterPrefab;

    public Color myColor;
    public Color enemyColor;


    public float showTime = 2f;
    public float fadeTime = 0.5f;
    public int maxMessagesCount = 3;


    protected List<WarningSprite> activeSprites_t0 = new List<WarningSprite>();
    protected List<WarningSprite> activeSprites_t1 = new List<WarningSprite>();

    protected List<GameObject> cpIndicators_t0 = new List<GameObject>();
    protected List<GameObject> cpIndicators_t1 = new List<GameObject>();

    public static void ShowMonster(int team)
    {
        This.ShowMonsterImp(team);
    }

    protected void ShowMonsterImp(int team)
    {
        // The _t0 fields hold the local team's side and the _t1 fields the other side, whatever
        // the local team id is.
        var list = team == Player.localPlayer.teamID ? activeSprites_t0 : activeSprites_t1;

        if (list.Count >= maxMessagesCount)
        {
            // Same trimming as the message stack: with a limit of 3 and 4 sprites showing, i runs
            // over 0 and 1, and those two fade out over 0.175 s.
            for (int i = 0; i <= list.Count - maxMessagesCount; i++)
            {
                list[i].endTime = Time.time;
                list[i].fadeTime = 0.175f;
            }
        }

        WarningSprite newMessage = new WarningSprite();
        newMessage.obj = NGUITools.AddChild((team == Player.localPlayer.teamID ? warningsPos_t0 : warningsPos_t1).gameObject, spritePrefab);
        newMessage.widget = newMessage.obj.GetComponentInChildren<UIWidget>();
        // Scaled Time.time, so the countdown stops while the time scale is zero.
        newMessage.endTime = Time.time + showTime;
        newMessage.targetPos = FindPosTargetPos(team);
        newMessage.obj.transform.localPosition = FindPos(team);
        newMessage.fadeTime = fadeTime;
        list.Add(newMessage);

        var grig = team == Player.localPlayer.teamID ? misMonstersGrid_t0 : misMonstersGrid_t1;


        // This marker is kept in no list here, so the warning's fade leaves it in the grid.
        GameObject newMonstrObject = NGUITools.AddChild(grig.gameObject, missMonsterPrefab);

        newMonstrObject.name = team == Player.localPlayer.teamID ? "111" : "000";

        grig.AddChild(newMonstrObject.transform);
        grig.Reposition();

        // The local team's markers get enemyColor and the other team's get myColor, and only the
        // other team's are mirrored.
        newMonstrObject.GetComponent<UISprite>().color = Player.localPlayer.teamID == team ? enemyColor : myColor; 

        if (team != Player.localPlayer.teamID)
        {
            newMonstrObject.GetComponent<UISprite>().flip = UIBasicSprite.Flip.Horizontally;
        }

        newMonstrObject.transform.localScale = Vector3.one * 0.75f;
    }

    public static void CPIndicator(bool value, int team)
    {
        This.CPIndicatorImpl(value, team);
    }

    public void CPIndicatorImpl(bool value, int team)
    {
        // The same side-based grid choice as in ShowMonsterImp. Only the markers added here are
        // tracked, so that they can be removed later.
        var grig = team == Player.localPlayer.teamID ? misMonstersGrid_t0 : misMonstersGrid_t1;

        if (value)
        {
            GameObject newIndicatorObject = NGUITools.AddChild(grig.gameObject, missMonsterPrefab);
            newIndicatorObject.name = team == Player.localPlayer.teamID ? "000" : "111";
            grig.AddChild(newIndicatorObject.transform);

            newIndicatorObject.GetComponent<UISprite>().color = Player.localPlayer.teamID == team ? enemyColor : myColor;

            if (team == Player.localPlayer.teamID)
            {
                cpIndicators_t0.Add(newIndicatorObject);
            }
            else
            {
                cpIndicators_t1.Add(newIndicatorObject);
                newIndicatorObject.GetComponent<UISprite>().flip = UIBasicSprite.Flip.Horizontally;
            }
        }
        else
        {
            // Removes the oldest tracked marker for that side, and with none tracked only
            // repositions. Destroy takes effect only at the end of the frame, so the object is
            // first detached and removed from the grid before Reposition runs.
            if (team == Player.localPlayer.teamID)
            {
                if (cpIndicators_t0.Count > 0)
                {
                    cpIndicators_t0[0].transform.parent = null;
                    grig.RemoveChild(cpIndicators_t0[0].transform);
                    Destroy(cpIndicators_t0[0]);
                    cpIndicators_t0.RemoveAt(0);
                }
            }
            else
            {
                if (cpIndicators_t1.Count > 0)
                {
                    cpIndicators_t1[0].transform.parent = null;
                    grig.RemoveChild(cpIndicators_t1[0].transform);
                    Destroy(cpIndicators_t1[0]);
                    cpIndicators_t1.RemoveAt(0);
                }
            }
        }
        grig.Reposition();
    }

    protected Vector3 FindPosTargetPos(int team)
    {
        var list = team == Player.localPlayer.teamID ? activeSprites_t0 : activeSprites_t1;
        // For the local side xMult is -1, so subtracting width × -1 moves right. With 50-wide
        // sprites the targets run 0, 50, 100 on the local side and 0, -50, -100 on the other.
        var xMult = team == Player.localPlayer.teamID ? -1 : +1;

        if (list.Count <= 0)
            return Vector3.zero;
        return list[list.Count - 1].targetPos - new Vector3(list[list.Count - 1].widget.width*xMult, 0f);

    }

    protected Vector3 FindPos(int team)
    {
        var list = team == Player.localPlayer.teamID ? activeSprites_t0 : activeSprites_t1;
        var xMult = team == Player.localPlayer.teamID ? -1 : +1;

        if (list.Count <= 0)
            return Vector3.zero;
        // Places the new sprite next to the last sprite's current position rather than its target,
        // so it eases in from where the row is now.
        return list[list.Count - 1].obj.transform.localPosition - new Vector3(list[list.Count - 1].widget.width*xMult, 0f);
    }

    void Awake()
    {
        This = this;
    }

    void Update()
    {
        UpdateSpriteList(activeSprites_t0);
        UpdateSpriteList(activeSprites_t1);
    }

    private void UpdateSpriteList(List<WarningSprite> currentList)
    {

        // Picks the same direction as FindPosTargetPos by checking which list was passed in.
        var xMult = currentList == activeSprites_t0 ? -1 : 1;
        for (int i = 0; i < currentList.Count; i++)
        {
            float timeToFade = Time.time - currentList[i].endTime;
            if (timeToFade < 0)
                continue;
            // With fadeTime 0.5, a sprite 0.1 s past its end shows alpha 0.8.
            if (timeToFade <= currentList[i].fadeTime)
            {
                currentList[i].widget.alpha = 1f - timeToFade / currentList[i].fadeTime;
            }
            else
            {
                // After removal, i-- keeps the loop on the shifted next item, and the row is
                // rebuilt from zero outward in this side's direction.
                Destroy(currentList[i].obj);
                currentList.RemoveAt(i);
                i--;
                for (int j = 0; j < currentList.Count; j++)
                {
                    if (j > 0)
                        currentList[j].targetPos = currentList[j - 1].targetPos - new Vector3(currentList[j - 1].widget.width * xMult, 0f);
                    else
                        currentList[j].targetPos = Vector3.zero;
                }
            }
        }

        foreach (var activeMessage in currentList)
        {
            if (activeMessage.targetPos != activeMessage.obj.transform.localPosition)
            {
                // Eases each sprite over about 0.2 s, capped at 60 units per second.
                activeMessage.obj.transform.localPosition = Vector3.SmoothDamp(activeMessage.obj.transform.localPosition,
                                                                     activeMessage.targetPos, ref activeMessage.curentVelocity, 0.2f, 60f);
            }
        }
    }

    /// <summary>
    /// Per-sprite state. As a class it can be changed through the list and the foreach variable,
    /// and curentVelocity can be passed by ref.
    /// </summary>
    protected class WarningSprite
    {
        public GameObject obj;
        public UIWidget widget;
        public float endTime;
        public Vector3 targetPos;
        public Vector3 curentVelocity = Vector3.zero;
        public float fadeTime = 0.1f;
    }
}
