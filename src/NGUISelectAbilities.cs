/*
 * Before a match, lets the player pick up to canSelect abilities from one button per prefab in
 * GameButtonPrefabs.abilitiesButtons. Clicks toggle selection; Repos lays out unselected buttons
 * in rows and selected ones in a row at selectedAbilitiesAnchor, with placeholder sprites filling
 * the empty slots. OnOk collects the chosen ability ids, calls NGUIAbilityController.Init and
 * swaps this panel for activateWhenReady. When equipment is already loaded, Start skips the panel
 * entirely.
 */
using UnityEngine;
using System.Collections.Generic;

public class NGUISelectAbilities : MonoBehaviour {
	protected static NGUISelectAbilities This;
	
	public GameObject 	activateWhenReady;
	public GameObject 	dummyAbility;
	public Transform 	abilitiesAnchor;
	public Transform		selectedAbilitiesAnchor;
	
	
	/// <summary>
	/// Both the selection limit and the number of placeholders made in Start; Repos indexes
	/// dummySprites up to this value, so the two must match.
	/// </summary>
	public 	int				canSelect = 4;
	
	public 	Vector2			buttonSize = new Vector2(130, 130);

	
	public class AbilityInfo {
		public GameObject 	button;
		public bool 		selected;
	}
	
	protected List<AbilityInfo>	abilityButtons = new List<AbilityInfo>();
	List<GameObject>				dummySprites = new List<GameObject>();
	
	[HideInInspector]
	public	List<string>		selectedAbilities = new List<string>();
	
	
	public static NGUISelectAbilities instance {
		get {
			return This;
		}	
	}
	
	
	void Awake() {
		This = this;
	}
	
	// Use this for initialization
	void Start() {
		if (PlayFabEquipmentCtrl.loaded) {
			activateWhenReady.SetActive(true);
			gameObject.SetActive(false);
			return;
		}
		
		
		foreach (GameObject obj in GameButtonPrefabs.abilitiesButtons) {
			AddAbilityButton(obj);
		}
	
		for (int i = 0; i < canSelect; i++) {
			AddSprite();
		}
		
		Repos();
	}
			
	public void Repos() {
		int notChosenCount = 0;
		for (int i = 0; i < abilityButtons.Count; i++) {
			if (!abilityButtons[i].selected) {
				notChosenCount++;
			}
		}
		
		// Rows start six button widths left of the anchor. The wrap test uses the index among all
		// buttons, so with nothing selected the first row holds indices 0–12 and later rows hold
		// 12.
		Vector3 towersBottomLeft = new Vector3(-6 * buttonSize.x, 0, 0);
		float	curY = 0;
		for (int i = 0; i < abilityButtons.Count; i++) {
			if (abilityButtons[i].selected)
				continue;
			
			abilityButtons[i].button.transform.localPosition = this.abilitiesAnchor.localPosition + towersBottomLeft + new Vector3(0, curY);
			towersBottomLeft += new Vector3(buttonSize.x, 0, 0);

			if (i > 0 && i % 12 == 0) {
				curY += buttonSize.y;
				towersBottomLeft	= new Vector3(-6 * buttonSize.x, 0, 0);
			}
		}
		
		// The selected row is centred: 4 slots of 130 start at -260.
		towersBottomLeft = new Vector3(-((float) canSelect) / 2 * buttonSize.x, 0, 0);
		int selectedCnt = 0;
		for (int i = 0; i < abilityButtons.Count; i++) {
			if (!abilityButtons[i].selected)
				continue;
			
			abilityButtons[i].button.transform.localPosition = this.selectedAbilitiesAnchor.localPosition + towersBottomLeft;
			towersBottomLeft += new Vector3(buttonSize.x, 0, 0);
			// Each selected button hides one placeholder, and the rest fill the slots after the
			// selected buttons.
			dummySprites[selectedCnt].SetActive(false);
			selectedCnt++;
		}
		
		for (int i = selectedCnt; i < canSelect; i++) {
			dummySprites[i].SetActive(true);
			dummySprites[i].transform.localPosition = this.selectedAbilitiesAnchor.localPosition + towersBottomLeft;
			towersBottomLeft += new Vector3(buttonSize.x, 0, 0);
		}
	}
	
	public GameObject AddSprite() {
		GameObject newCh = NGUITools.AddChild(gameObject, dummyAbility);
		
		dummySprites.Add(newCh);
		
		return newCh;
	}
	
	void OnClick(GameObject btn) {
		int selectedCnt = 0;
		int idx = -1;
		for (int i = 0; i < abilityButtons.Count; i++) {
			if (abilityButtons[i].selected) {
				selectedCnt++;
			}
			
			if (btn == abilityButtons[i].button) {
				idx = i;
			}
		}
		
		if (selectedCnt == canSelect && abilityButtons[idx].selected == false)
			return;
		
		abilityButtons[idx].selected = !abilityButtons[idx].selected;
		
		Repos();
	}
	
	public void OnOk() {
		
		for (int i = 0; i < abilityButtons.Count; i++) {
			if (abilityButtons[i].selected) {
				// Ids are collected in button order, not in the order they were clicked.
				string prefStr = abilityButtons[i].button.GetComponent<AbilityUIHandler>().abilityId;
				selectedAbilities.Add(prefStr);
			}
		}
		
		NGUIAbilityController.Init();
		
		activateWhenReady.SetActive(true);
		gameObject.SetActive(false);
	}
	
	public void AddAbilityButton(GameObject button) {
		AbilityInfo newState = new AbilityInfo();
		
		newState.button = NGUITools.AddChild(gameObject, button);
		newState.button.layer = gameObject.layer;
		
		// Clicks reach OnClick through the handler, which identifies the button by its GameObject.
		newState.button.GetComponent<AbilityUIHandler>().onClick += OnClick;
		newState.selected = false;
		
		abilityButtons.Add(newState);
	}
	
}
