/*
 * Builds the in-game ability buttons from prefabs under placeholder transforms and lets number
 * keys press them. InitImpl rebuilds the button list on every enable and through the static Init.
 * It takes ability ids from the first available source: the selection panel with a non-empty
 * selection, then loaded equipment, then the inspector defaults. The static This is set in Awake,
 * and Init and AbilityIsCooldown reach the instance through it, so Awake must run first.
 * AbilityIsCooldown reads the cooldown from the local player's AbilityController, using the
 * ability id stored on the button.
 */
using AbilityType = System.String;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NGUIAbilityController : MonoBehaviour {
    public List<Transform> abilityPlaceholders;
    public GameObject[] defaultAbilities;

    /// <summary>
    /// Buttons in creation order. The hotkeys and AbilityIsCooldown use an index into this list,
    /// not into abilityPlaceholders.
    /// </summary>
    private List<GameObject> createdButtons = new List<GameObject>();

	protected static NGUIAbilityController This;
    
    /// <summary>
    /// Instantiates the prefab under the placeholder and marks its AbilityUIHandler as in game. It
    /// zeroes the local position so the button sits on the placeholder's origin.
    /// </summary>
    private void CreateButton(Transform parent, GameObject from) {
        GameObject childButton = NGUITools.AddChild(parent.gameObject, from);
        childButton.GetComponent<AbilityUIHandler>().ingame = true;
        childButton.transform.localPosition = Vector3.zero;
        childButton.transform.parent = parent;
        createdButtons.Add(childButton);
    }

    public static bool AbilityIsCooldown(int buttonNumber) {
        // An index past the list end and a destroyed button both count as not cooling down.
        if (This.createdButtons.Count > buttonNumber) {
            if (This.createdButtons[buttonNumber] != null) {
                AbilityController c = Player.localPlayer.GetComponent<AbilityController>();
				Ability ability = c.GetAbility(This.createdButtons[buttonNumber].GetComponent<AbilityUIHandler>().abilityId);
                return ability.curCoolDownTime > 0.0f;
            }
        }
        return false;
    }

    private void Awake() {
		This = this;
    }

	public static void Init() {
		This.InitImpl ();
	}

	protected void InitImpl() {
        // destroy old buttons
        foreach (GameObject button in createdButtons) {
            GameObject.Destroy(button);
        }
        createdButtons.Clear();

		// Init after make selection
        
        if (NGUISelectAbilities.instance != null && NGUISelectAbilities.instance.selectedAbilities.Count > 0) {
            for (int i = 0; i < NGUISelectAbilities.instance.selectedAbilities.Count; ++i) {
                AbilityType ability = NGUISelectAbilities.instance.selectedAbilities[i];
                GameObject button = GameButtonPrefabs.AbilityIdToButton(ability);
                // Ids with no prefab are skipped, so later buttons shift down in createdButtons.
                // For example, if the second of three ids has no prefab, the third button sits in
                // placeholder 2 but at list index 1.
                if (button != null) {
                    CreateButton(abilityPlaceholders[i], button);
                }
            }
        }
		// Init after login
        else if (PlayFabEquipmentCtrl.loaded) {
            // abilityPlaceholders needs at least as many entries as the id list, since i indexes
            // both.
            for (int i = 0; i < Equipment.Abilities.Length; ++i) {
                AbilityType ability = Equipment.Abilities[i];
                GameObject button = GameButtonPrefabs.AbilityIdToButton(ability);
                if (button != null) {
                    CreateButton(abilityPlaceholders[i], button);
                }
            }
        }
		// Init default
        else if (GameState.activeState != GameState.State.Tutorial) {
            for (int i = 0; i < defaultAbilities.Length; ++i) {
                CreateButton(abilityPlaceholders[i], defaultAbilities[i]);
            }
        }
	}

	private void OnEnable () {
		InitImpl ();
    }
    

    // Update is called once per frame
    private void Update () {
        // Keys map in reverse: 3 presses list index 0, 2 presses index 1 and 1 presses index 2. A
        // press and a release are sent in the same frame, and only when the UIButton is enabled.
        if (Input.GetKeyDown(KeyCode.Alpha3)) {
            if (createdButtons.Count > 0 && createdButtons[0] != null && createdButtons[0].GetComponent<UIButton>().isEnabled) {
                createdButtons[0].GetComponent<AbilityUIHandler>().OnPress(true);
                createdButtons[0].GetComponent<AbilityUIHandler>().OnPress(false);
            }
        }
        if (Input.GetKeyDown(KeyCode.Alpha2)) {
            if (createdButtons.Count > 1 && createdButtons[1] != null && createdButtons[1].GetComponent<UIButton>().isEnabled) {
                createdButtons[1].GetComponent<AbilityUIHandler>().OnPress(true);
                createdButtons[1].GetComponent<AbilityUIHandler>().OnPress(false);
            }
        }
        if (Input.GetKeyDown(KeyCode.Alpha1)) {
            if (createdButtons.Count > 2 && createdButtons[2] != null && createdButtons[2].GetComponent<UIButton>().isEnabled) {
                createdButtons[2].GetComponent<AbilityUIHandler>().OnPress(true);
                createdButtons[2].GetComponent<AbilityUIHandler>().OnPress(false);
            }
        }
    }
}
