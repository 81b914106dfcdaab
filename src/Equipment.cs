/*
 * Holds the player's current towers, abilities, guns, reinforcements and talents behind static
 * properties on one instance, which Start assigns. Load gets saved data from PlayFabEquipmentCtrl.
 * It fills talents first, from the save or the inspector defaults, then runs
 * LevelingSystem.UpdateLeveling against them. It then parses or defaults towers, guns and
 * reinforcements as a group, and abilities on their own. Save turns the tower enums into names and
 * writes all five lists back. Every static accessor goes through This, so none of them work before
 * Start has run.
 */
using UnityEngine;

public class Equipment : MonoBehaviour
{
    public static Equipment This;

    public Tower.Type[] defaultTowers;
    public string[] defaultAbilities;
    public string[] defaultGuns;
    public string[] defaultReinforcement;
	public string[] defaultTalents;

    Tower.Type[] towers;
    string[] abilities;
    string[] guns;
    string[] reinforcement;
	string[] talents;

	public static Tower.Type[] Towers{
		get{return This.towers;}
		set{This.towers=value;}
	}
	public static string[] Abilities{
		get{return This.abilities;}
		set{This.abilities=value;}
	}
	public static string[] Guns{
		get{return This.guns;}
		set{This.guns=value;}
	}
	public static string[] Reinforcement{
		get{return This.reinforcement;}
		set{This.reinforcement=value;}
	}
	public static string[] Talents{
		get{return This.talents;}
		set{This.talents=value;}
	}

	void Start(){
        // The static properties, Load and Save all dereference this field.
        This = this;
	}

    public delegate void CallBack(bool result);

    public static void Load(CallBack callBack)
    {
        PlayFabEquipmentCtrl.LoadCallBack playFabEquipmentCtrl_onLoadInventory = delegate(bool result, string[] towers, string[] abilities, string[] guns, string[] reinforcement, string[] talents)
        {
            // something goes wrong
			if( !result )
            {
                Debug.LogError("Can't load equipment!");
                callBack(false);
                return;
            }

			// Talents are settled before UpdateLeveling because that method reads
			// Equipment.Talents to decide which skills get level 1.
			if (talents.Length == 0) {
				This.InitialTalentPick ();
			} else {
				This.talents = talents;
			}

			LevelingSystem.UpdateLeveling();

            // you haven't save, use initial
			if ( towers.Length == 0 && guns.Length == 0 && reinforcement.Length == 0 )
            {
				// These three lists go back to defaults together, and only when all three saved
				// lists are empty. If any one was saved, the others are kept as saved, even when
				// empty.
				This.InitialTowerPick();
                This.InitialGunPick();
                This.InitialReinforcementPick();
            }
            else
            {
                This.towers = new Tower.Type[towers.Length];
                for (int i = 0; i < towers.Length; ++i)
                {
                    // A name that Enum.Parse rejects stays Type_Unknown and is only logged, so the
                    // array keeps the same length and order as the saved strings.
                    This.towers[i] = Tower.Type.Type_Unknown;
                    try
                    {
                        Tower.Type t = (Tower.Type)System.Enum.Parse(typeof(Tower.Type), towers[i]);
                        This.towers[i] = t;
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError(e.Message);
                    }
                }

                This.guns = guns;
                This.reinforcement = reinforcement;
            }

            // load
            if ( abilities.Length == 0 )
            {
                This.InitialAbilityPick();
            }
            else
            {
                This.abilities = abilities;
            }

            callBack(true);
        };

        PlayFabEquipmentCtrl.Load(playFabEquipmentCtrl_onLoadInventory);
    }

    public static void Save()
    {
        // Towers are stored as enum names, which is what Enum.Parse reads back on load.
        string[] towers = new string[This.towers.Length];
        for (int i = 0; i < This.towers.Length; ++i)
        {
            towers[i] = This.towers[i].ToString();
        }

        PlayFabEquipmentCtrl.CallBack saveCallback = delegate(bool result)
        {
            if (!result)
            {
                Debug.LogError("Can't save Equip!");
            }
        };

		PlayFabEquipmentCtrl.Save( towers, This.abilities, This.guns, This.reinforcement,This.talents, saveCallback );
    }

    public void InitialTowerPick()
    {
        // Copying into a new array means later edits to the live lists leave the inspector
        // defaults untouched.
        towers = new Tower.Type[defaultTowers.Length];
        for (int i = 0; i < defaultTowers.Length; ++i)
        {
            towers[i] = defaultTowers[i];
        }
    }

    void InitialAbilityPick()
    {
        abilities = new string[defaultAbilities.Length];
        for (int i = 0; i < defaultAbilities.Length; ++i)
        {
            abilities[i] = defaultAbilities[i];
        }
    }

	void InitialTalentPick()
	{
		talents = new string[defaultTalents.Length];
		for (int i = 0; i < defaultTalents.Length; ++i)
		{
			talents[i] = defaultTalents[i];
		}
	}

    void InitialGunPick()
    {
        guns = new string[defaultGuns.Length];
        for (int i = 0; i < defaultGuns.Length; ++i )
        {
            guns[i] = defaultGuns[i];
        }
    }

    void InitialReinforcementPick()
    {
        reinforcement = new string[defaultReinforcement.Length];
        for (int i = 0; i < defaultReinforcement.Length; ++i)
        {
            reinforcement[i] = defaultReinforcement[i];
        }
    }
}
