/*
 * Fills a row of HUD equipment slots with weapon, reinforcement and tower buttons, and switches
 * guns when a weapon button is clicked. GetNextSlot hands out slots in order through the shared
 * currentEmptySlot cursor. InitAll therefore builds weapons first, then reinforcements, then
 * towers, each taking the next free slot. Equipment comes from PlayFabEquipmentCtrl once loaded
 * and outside the tutorial, and otherwise from inspector defaults and the tower selection panel.
 * UpdateWeapons reorders the existing weapon buttons so the selected gun sits in the first gun
 * slot, while InitWeapons rebuilds them.
 */
using UnityEngine;
using System.Collections.Generic;

public class NGUIEquipController : MonoBehaviour {

    /// <summary>
    /// Set in Awake. NGUIBuildTowers reaches this instance through it.
    /// </summary>
    public static NGUIEquipController This;

    public NGUISelectTowers selectTowersPanel;

    public GameObject switchBtn;
    public GameObject firstSlot_small;
    public GameObject firstSlot_small_back;
    public GameObject firstSlot_big;
    public GameObject firstSlot_big_back;
    public bool buildOnlyOnTap;

    /// <summary>
    /// Slot parents in the order they are filled; SetSmallFirstSlot replaces entry 0 with the small
    /// first slot.
    /// </summary>
    public GameObject[] equpmentSlots;
    public Reinforcement[] reinforcements;
    public string[] defaultReinforcement;

    private List<GameObject> reinforcementButtons = new List<GameObject>();
    private List<GameObject> towerButtons = new List<GameObject>();
    private List<GameObject> weaponButtons = new List<GameObject>();
    /// <summary>
    /// Index of the next slot that GetNextSlot will hand out.
    /// </summary>
    private int currentEmptySlot;
    /// <summary>
    /// First slot used for gun buttons; InitAll sets it to 0.
    /// </summary>
    private int gunStartSlot;

    private void Awake() {
        This = this;
    }

    public List<Tower.Type> GetSelectedTowers() {
        // Loaded equipment outside the tutorial yields a new list copied from Equipment.Towers.
        // Otherwise the result is the panel's selectedTowers, or null when there is no panel.
        if (PlayFabEquipmentCtrl.loaded && GameState.activeState!=GameState.State.Tutorial) {
            return new List<Tower.Type>(Equipment.Towers);
        }

        if (selectTowersPanel != null)
            return selectTowersPanel.selectedTowers;
        else
            return null;
    }

    private Reinforcement FindReinforcement(string id) {
        // Linear search that skips null entries and returns the first reinforcement with a
        // matching id; an unknown id gives null.
        foreach(Reinforcement reinforcement in reinforcements) {
			if (reinforcement == null)
				continue;
            if (reinforcement.id == id) {
                return reinforcement;
            }
        }
        return null;
    }

    private void Start() {
        InitAll();
    }

    public void InitAll() {
        // Resetting the cursor and clearing every list before rebuilding keeps the slot order the
        // same across repeated calls.
        currentEmptySlot = 0;
        ClaerAll();
		gunStartSlot = 0;
        InitWeaponsImpl(); // Should be first

        InitReinforcements();
        InitTowers();
    }

    private void InitReinforcements() {
        // Defaults are used whenever equipment is not loaded or the tutorial is active.
        if (!PlayFabEquipmentCtrl.loaded || GameState.activeState == GameState.State.Tutorial) {
            for(int i = 0; i < defaultReinforcement.Length; ++i) {
                AddReinforcementButton(GameButtonPrefabs.ReinforcementIdToButton(defaultReinforcement[i]), FindReinforcement(defaultReinforcement[i]));
            }
        }
        else if (PlayFabEquipmentCtrl.loaded) {
            for (int i = 0; i < Equipment.Reinforcement.Length; ++i) {
                GameObject button = GameButtonPrefabs.ReinforcementIdToButton(Equipment.Reinforcement[i]);
                AddReinforcementButton(button, FindReinforcement(Equipment.Reinforcement[i]));
            }
        }
    }

    private void InitTowers() {
        // With buildOnlyOnTap set, no tower buttons are added to the slots.
        if (!buildOnlyOnTap) {
            List<Tower.Type> towers = GetSelectedTowers();
            if (towers!=null) {
                foreach (Tower.Type type in towers) {
                    AddTowerButton(type);
                }
            }
        }
    }

	public static void UpdateWeapons() {
		if (This == null)
			return;
		This.UpdateWeaponsImpl ();
	}

	private void UpdateWeaponsImpl() {
		// Does nothing until weapon buttons exist, and also returns early while the selected gun
		// index is negative.
		if (weaponButtons.Count <= 0)
			return;

		int currentTransformSlot = gunStartSlot;
        List<PlayerGunController.Gun> guns = Player.localPlayer.gunController.guns;
        int selectedGun = Player.localPlayer.gunController.SelectedGun;
        if (selectedGun < 0)
            return;
        if (guns != null) {
            for (int index = 0; index < guns.Count; ++index) {
                if (currentTransformSlot >= equpmentSlots.Length)
                    break;
                // Rotates the gun list so the selected gun comes first: with 3 guns and selected
                // gun 1, the order is 1, 2, 0.
                int gunIndex = (index + selectedGun) % guns.Count;
                GunController.SpecificGun specificGun = guns[gunIndex].gunSpecification;
                GameObject gunButton = GetGunButton(specificGun);
                // A gun without a button is skipped without using a slot, and the loop stops when
                // slots run out.
                if (gunButton == null)
                    continue;
                gunButton.transform.parent = equpmentSlots[currentTransformSlot].transform;
                gunButton.transform.localPosition = Vector3.zero;
                gunButton.transform.localScale = Vector3.one;
                ++currentTransformSlot;
            }
            // The switch button is shown only when there is more than one gun.
            if (guns.Count > 1) {
                switchBtn.SetActive(true);
            }
            else {
                switchBtn.SetActive(false);
            }
        }
	}

	public static void InitWeapons() {
		if (This == null)
			return;
		// Clears only the weapon buttons and rebuilds them from gunStartSlot; reinforcement and
		// tower buttons stay in place.
		This.ClearWeapons ();
		This.currentEmptySlot = 0;
		This.InitWeaponsImpl ();
	}

	private void InitWeaponsImpl() {
		currentEmptySlot = gunStartSlot;

		List<PlayerGunController.Gun> guns = Player.localPlayer.gunController.guns;
        int selectedGun = Player.localPlayer.gunController.SelectedGun;
        if (selectedGun < 0)
            return;
        // If player init event, first time came from server as a default gun.
        if (guns != null && guns.Count == 1 && guns[0].gunSpecification.prototype == GunController.DefaultGunName && GameState.activeState != GameState.State.Tutorial) {
            switchBtn.SetActive(false);
            SetSmallFirstSlot();
            NGUIWeaponController.HideAmmoLabel();
            return;
        }

        if (guns != null) {
            for (int index = 0; index < guns.Count; ++index) {
                // Uses the same rotation as UpdateWeaponsImpl, so buttons are created with the
                // selected gun first.
                int gunIndex = (index + selectedGun) % guns.Count;
                GunController.SpecificGun specificGun = guns[gunIndex].gunSpecification;
                if (specificGun == null)
                    continue;
                GameObject button = GameButtonPrefabs.WeaponIdToButton(specificGun.prototype);
                GameObject gunButton = AddWeaponButton(button);
                gunButton.GetComponent<WeaponUIHandler>().InitSpecific(specificGun);
                // Each weapon button's click goes to OnClick below.
                gunButton.GetComponent<WeaponUIHandler>().onClick += OnClick;
            }
            if (guns.Count > 1) {
                switchBtn.SetActive(true);
            }
            else if (GameState.activeState != GameState.State.Tutorial) {
                switchBtn.SetActive(false);
            }
        }
	}

    private void SetSmallFirstSlot() {
        firstSlot_big.SetActive(false);
        firstSlot_big_back.SetActive(false);
        firstSlot_small.SetActive(true);
        firstSlot_small_back.SetActive(true);
        // Replaces slot 0 in the array itself, so later fills and later InitAll calls use the
        // small slot.
        equpmentSlots[0] = firstSlot_small;
    }

    private void ClaerAll() {
        foreach (GameObject obj in reinforcementButtons)
            Destroy(obj);
        reinforcementButtons.Clear();

        foreach (GameObject obj in towerButtons)
            Destroy(obj);
        towerButtons.Clear();

        ClearWeapons();
    }

	private void ClearWeapons() {
		foreach (GameObject obj in weaponButtons)
			Destroy(obj);
		weaponButtons.Clear();
	}

    private void AddReinforcementButton(GameObject btn, Reinforcement reinf) {
        // Instantiates the prefab under the next free slot and gives it the Reinforcement found by
        // id, which may be null.
        GameObject slot = NGUITools.AddChild(GetNextSlot(), btn);
        slot.GetComponent<ReinforcementUIHandler>().reinf = reinf;
        slot.layer = gameObject.layer;
        slot.transform.localPosition = Vector3.zero;
        reinforcementButtons.Add(slot);
    }

    private void AddTowerButton(Tower.Type type) {
        GameObject prefab = GameButtonPrefabs.TowerTypeToButton(type);
        if (prefab == null) {
            return;
        }
        GameObject slot = NGUITools.AddChild(GetNextSlot(), prefab);
        slot.layer = gameObject.layer;
        if (slot == null) {
            return;
        }
        Transform tr = slot.transform;
        tr.localPosition = Vector3.zero;
        towerButtons.Add(slot);
    }

	private GameObject AddWeaponButton(GameObject btn) {
        // Returns the new instance so the caller can attach the gun specification and the click
        // handler.
        GameObject slot = NGUITools.AddChild(GetNextSlot(), btn);
        slot.layer = gameObject.layer;
        slot.transform.localPosition = Vector3.zero;
        weaponButtons.Add(slot);
        return slot;
    }

    private GameObject GetGunButton(GunController.SpecificGun specificGun) {
        // Finds the button whose WeaponUIHandler holds this exact specification, or returns null.
        foreach (GameObject gunButton in weaponButtons) {
            if (gunButton.GetComponent<WeaponUIHandler>().specificGun == specificGun) {
                return gunButton;
            }
        }
        return null;
    }

    private GameObject GetNextSlot() {
        // When slots run out, logs an error and returns null without advancing the cursor.
        if (currentEmptySlot >= equpmentSlots.Length) {
            Debug.LogError("Can't find Free slot!");
            return null;
        }
        GameObject ret = equpmentSlots[currentEmptySlot];
        ++currentEmptySlot;
        return ret;
    }

    public void OnClick(GameObject buttonObj) {
        GunController.SpecificGun sGun = buttonObj.GetComponent<WeaponUIHandler>().specificGun;
        // Clicking the current gun's button cycles to the next gun. Any other button selects the
        // gun whose specification matches it.
        if (sGun == Player.localPlayer.gunController.GetGun().gunSpecification) {
            Player.localPlayer.gunController.ChooseNextGun();
        }
        else {
            for (int i = 0; i < Player.localPlayer.gunController.guns.Count; ++i) {
                if (Player.localPlayer.gunController.guns[i].gunSpecification == sGun) {
                    Player.localPlayer.gunController.ChooseGun(i);
                    return;
                }
            }
        }
    }
}
