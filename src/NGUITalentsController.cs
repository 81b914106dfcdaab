/*
 * Shows the local player's active talents as a vertical column of NGUI icons under
 * activeTalentsAnchor. Every frame Update walks TalentsManager.activeTalents and keeps one
 * CurrentTalent slot per non-null talent, in order. It replaces a slot's icon when the talent type
 * there changes, updates the cooldown display, and places icons seletedBtnOffset apart. Slots past
 * the last talent have their icons destroyed. The slot array is sized from maxTalents in Start.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Links a talent type to the button prefab that is cloned when that talent becomes active.
/// </summary>
[System.Serializable]
public class TalentInfo
{
    public string caption;

    public Talent.TalentType type;

    public GameObject button;

    [HideInInspector]
    public bool selected = false;
}

public class NGUITalentsController : MonoBehaviour
{
    public List<TalentInfo> talentsButtonsTemplates;

    public Transform activeTalentsAnchor;

    /// <summary>
    /// One slot per possible talent; a type of T_Number marks a slot with no talent.
    /// </summary>
    private CurrentTalent[] activeTalents;

    public float selectedScale = 1;

    public float seletedBtnOffset = 130f;

    private void Start()
    {
        // Sized once, so Update relies on the number of non-null active talents never exceeding
        // this length.
        activeTalents = new CurrentTalent[Player.localPlayer.GetComponent<TalentsManager>().maxTalents];
        for (int i = 0; i < activeTalents.Length; i++)
        {
            activeTalents[i] = new CurrentTalent();
        }
    }

    private TalentInfo FindInfo( Talent.TalentType type )
    {
        foreach (var item in talentsButtonsTemplates)
        {
            if (item.type == type)
                return item;
        }
        return null;
    }

    private void Update()
    {
        var lastPosition = Vector3.zero;

        int counter = 0;

        // counter advances only for non-null entries, so null entries in the list leave no gaps in
        // the column.
        foreach (var item in Player.localPlayer.GetComponent<TalentsManager>().activeTalents)
        {
            if (item == null)
                continue;
            //check is icon alive
            if (activeTalents[counter].type != item.type)
            {
                //need create other
                if (activeTalents[counter].icon != null)
                    NGUITools.Destroy( activeTalents[counter].icon );
                // FindInfo returns null when no template has this type, so every active talent
                // type needs an entry in talentsButtonsTemplates.
                var iconGO = NGUITools.AddChild( activeTalentsAnchor.gameObject, FindInfo( item.type ).button );

                activeTalents[counter].icon = iconGO;
                activeTalents[counter].type = item.type;

                activeTalents[counter].handler = iconGO.GetComponent<TalentUIHandler>();

                // The handler receives the level minus one, so level 1 is shown as 0.
                activeTalents[counter].handler.SetLevel( Player.localPlayer.GetComponent<TalentsManager>().GetTalentLevel( item.type ) - 1 );

                iconGO.layer = gameObject.layer;
            }

            // A negative lifeTime means infinite, so no cooldown is shown. Otherwise the ratio of
            // remaining to total time is shown, e.g. 3 of 10 seconds gives 0.3.
            if (item.lifeTime >= 0)
            {
                activeTalents[counter].handler.SetCoolDownPercent( item.currentTime / item.lifeTime );
            }

            activeTalents[counter].icon.transform.localPosition = lastPosition;
            activeTalents[counter].icon.transform.localScale = new Vector3( selectedScale, selectedScale, selectedScale );
            // Each following icon sits seletedBtnOffset higher, giving y values of 0, 130 and 260
            // with the default.
            lastPosition.y += seletedBtnOffset;
            counter++;
        }

        // Clears slots left over after the last active talent and resets their type, so a talent
        // that later lands there gets its icon recreated.
        for (; counter < Player.localPlayer.GetComponent<TalentsManager>().maxTalents; counter++)
        {
            if (activeTalents[counter].icon != null)
            {
                NGUITools.Destroy( activeTalents[counter].icon );
                activeTalents[counter].icon = null;
                activeTalents[counter].type = Talent.TalentType.T_Number;
            }
        }

    }


    public class CurrentTalent
    {
        public CurrentTalent()
        {
            type = Talent.TalentType.T_Number;
        }

        public GameObject icon;

        public Talent.TalentType type;

        public TalentUIHandler handler;
    }

}
