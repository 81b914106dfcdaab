/*
 * Holds the button prefabs for towers, abilities, reinforcements, weapons, perks, skills, smiles
 * and a few shared UI pieces in one scene instance, and exposes them through static properties
 * that read the This reference set in Awake and OnEnable. Awake sorts the tower, ability,
 * reinforcement, weapon, perk and skill arrays by each button's UIHandler unlockLevel, so those
 * lists come out in unlock order; smiles and additional abilities keep their assigned order.
 * Lookup helpers map a button to its id or type through its handler component and back by linear
 * search, returning null when nothing matches. Static members need an instance to have woken
 * first.
 */
using UnityEngine;

class GameButtonPrefabs : MonoBehaviour
{

    public GameObject[] towers;
    public GameObject[] abilities;
    public GameObject[] aditionalAbilities;
    public GameObject[] reinforcements;
    public GameObject[] weapons;
    public GameObject[] perks;
    public GameObject[] skills;
    public GameObject[] smiles;
    public GameObject description;
    public GameObject star;
    public GameObject selection;

    static GameButtonPrefabs This;

    void Awake()
    {
        This = this;
        Sort(towers);
        Sort(abilities);
        Sort(reinforcements);
        Sort(weapons);
        Sort(perks);
        Sort(skills);
    }

    void OnEnable()
    {
        This = this;
    }

    /// <summary>
    /// In-place bubble sort, ascending by unlockLevel; equal levels keep their order because only a
    /// strictly greater level swaps. E.g. levels 3,1,2 become 1,3,2 then 1,2,3. Every element needs
    /// a UIHandler.
    /// </summary>
    void Sort(GameObject[] array)
    {
        for (int i = 0; i < array.Length - 1; ++i)
        {
            for (int j = 0; j < array.Length - i - 1; j++)
            {
                int lvl = array[j].GetComponent<UIHandler>().unlockLevel;
                int nextLvl = array[j + 1].GetComponent<UIHandler>().unlockLevel;
                if (lvl > nextLvl)
                {
                    GameObject tmp = array[j];
                    array[j] = array[j + 1];
                    array[j + 1] = tmp;
                }
            }
        }
    }

    static public GameObject[] towerButtons { get { return This.towers; } }
    static public GameObject[] abilitiesButtons { get { return This.abilities; } }
    static public GameObject[] reinforcementButtons { get { return This.reinforcements; } }
    static public GameObject[] weaponButtons { get { return This.weapons; } }
    static public GameObject[] perkButtons { get { return This.perks; } }
    static public GameObject[] skillButtons { get { return This.skills; } }
    static public GameObject[] smilesButtons { get { return This.smiles; } }
    static public GameObject Description { get { return This.description; } }
    static public GameObject Star { get { return This.star; } }
    static public GameObject SelectionSprite { get { return This.selection; } }

    static public Tower.Type TowerButtonToType(GameObject btn)
    {
        return btn.GetComponent<TowerUIHandler>().towerType;
    }

    /// <summary>
    /// Returns the first tower button whose type matches, or null.
    /// </summary>
    static public GameObject TowerTypeToButton(Tower.Type type)
    {
        foreach (var b in towerButtons)
        {

            if (b.GetComponent<TowerUIHandler>().towerType == type)
                return b;
        }
        return null;
    }

    static public string AbilityButtonToId(GameObject btn)
    {
        return btn.GetComponent<AbilityUIHandler>().abilityId;
    }

    static public GameObject AbilityIdToButton(string id)
    {
        // Main ability buttons are searched before the additional ones, so a duplicate id returns
        // the main button.
        foreach (var b in abilitiesButtons)
        {
            if (b.GetComponent<AbilityUIHandler>().abilityId == id)
                return b;
        }

        foreach (var b in This.aditionalAbilities)
        {
            if (b.GetComponent<AbilityUIHandler>().abilityId == id)
                return b;
        }
        return null;
    }

    static public string ReinforcementButtonToId(GameObject btn)
    {
        return btn.GetComponent<ReinforcementUIHandler>().id;
    }

    static public GameObject ReinforcementIdToButton(string id)
    {
        foreach (var b in reinforcementButtons)
        {
            if (b.GetComponent<ReinforcementUIHandler>().id == id)
                return b;
        }
        return null;
    }

    static public string WeaponButtonToId(GameObject btn)
    {
        return btn.GetComponent<WeaponUIHandler>().id;
    }

    static public GameObject WeaponIdToButton(string id)
    {
        foreach (var b in weaponButtons)
        {
            if (b.GetComponent<WeaponUIHandler>().id == id)
                return b;
        }
        return null;
    }

    static public string PerkButtonToId(GameObject btn)
    {
        Debug.LogError("RETURN ONLY FIRST ID");
        return btn.GetComponent<PerkUIHandler>().ids[0];
    }

    static public GameObject PerkIdToButton(string id)
    {
        foreach (var b in perkButtons)
        {
            // A perk button may list several ids; buttons with a null list are skipped, and the
            // first button containing the id is returned.
            string[] ids = b.GetComponent<PerkUIHandler>().ids;
            if (ids == null)
                continue;
            foreach (var z in ids)
            {
                if (z == id)
                    return b;
            }
        }
        return null;
    }

    static public GameObject SmileIndexToButton(int index)
    {
        // Out-of-range indices clamp to the nearest end: with 5 smiles, -2 gives index 0 and 9
        // gives index 4.
        return smilesButtons[Mathf.Clamp(index, 0, smilesButtons.Length - 1)];
    }

    static public string SkillButtonToId(GameObject btn)
    {
        return btn.GetComponent<SkillUIHandler>().skillID;
    }

    /// <summary>
    /// Linear search by skill id; null when no skill button matches.
    /// </summary>
    static public GameObject SkillIdToButton(string id)
    {
        foreach (var b in skillButtons)
        {
            if (b.GetComponent<SkillUIHandler>().skillID == id)
                return b;
        }
        return null;
    }
}
