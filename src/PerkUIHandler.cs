/*
 * Holds a perk button's sprite, its ids and a display name.
 */
using UnityEngine;

public class PerkUIHandler : UIHandler
{
    public UISprite sprite;
    public string[] ids;
    public string publicName = "NoNamePerk";
}
