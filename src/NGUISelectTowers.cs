/*
 * Tower picker for before a match, built like NGUISelectAbilities: one button per prefab in
 * GameButtonPrefabs.towerButtons, with selection limited to canSelect and placeholder sprites
 * filling the empty slots. Awake deactivates the panel, so Start runs only when it is activated
 * later. Start skips everything when equipment is already loaded. OnOk collects the chosen tower
 * types, shows activateWhenReady and then calls NGUIEquipController.This.InitAll.
 */
using UnityEngine;
using System.Collections.Generic;

public class NGUISelectTowers : MonoBehaviour {
	protected static NGUISelectTowers This;
	
	public GameObject 	activateWhenReady;
	public GameObject 	dummyTower;
	public Transform 	towersAnchor;
	public Transform		selectedTowersAnchor;
	
	
	public 	int				canSelect = 4;
	
	public 	Vector2			buttonSize = new Vector2(130, 130);

	
	public class TowerInfo {
		public GameObject 	towerButton;
		public bool 		selected;
	}
	
	List<TowerInfo>				towerButtons = new List<TowerInfo>();
	List<GameObject>				dummySprites = new List<GameObject>();
	
	[HideInInspector]
	public	List<Tower.Type>		selectedTowers = new List<Tower.Type>();
	
	
	public static NGUISelectTowers instance {
		get {
			return This;
		}	
	}
	
	
	void Awake() {
		This = this;
		// Hidden at once, so its setup waits until something activates it.
		gameObject.SetActive(false);
	}
	
	// Use this for initialization
	void Start() {
		if (PlayFabEquipmentCtrl.loaded) {
			activateWhenReady.SetActive(true);
			gameObject.SetActive(false);
			return;
		}
		
		
		foreach (GameObject obj in GameButtonPrefabs.towerButtons) {
			AddTowerButton(obj);
		}
	
		for (int i = 0; i < canSelect; i++) {
			AddSprite();
		}
		
		Repos();
	}
	
	void OnEnable() {
		// Before Start the lists are empty and Repos would index missing placeholders, so layout
		// waits until they exist.
		if (dummySprites.Count != 0) {
			Repos();
		}
	}
	
	public void Repos() {
		int notChosenCount = 0;
		for (int i = 0; i < towerButtons.Count; i++) {
			if (!towerButtons[i].selected) {
				notChosenCount++;
			}
		}
		// Centres the unselected row: 5 buttons of 130 start at -325 and the last lands at +195.
		Vector3 towersBottomLeft = new Vector3(-((float) notChosenCount) / 2 * buttonSize.x, 0, 0);
		for (int i = 0; i < towerButtons.Count; i++) {
			if (towerButtons[i].selected)
				continue;
			
			towerButtons[i].towerButton.transform.localPosition = this.towersAnchor.localPosition + towersBottomLeft;
			towersBottomLeft += new Vector3(buttonSize.x, 0, 0);
		}
		
		// The selected row is centred on canSelect slots, whatever the number picked.
		towersBottomLeft = new Vector3(-((float) canSelect) / 2 * buttonSize.x, 0, 0);
		int selectedCnt = 0;
		for (int i = 0; i < towerButtons.Count; i++) {
			if (!towerButtons[i].selected)
				continue;
			
			towerButtons[i].towerButton.transform.localPosition = this.selectedTowersAnchor.localPosition + towersBottomLeft;
			towersBottomLeft += new Vector3(buttonSize.x, 0, 0);
			dummySprites[selectedCnt].SetActive(false);
			selectedCnt++;
				
		}
		
		for (int i = selectedCnt; i < canSelect; i++) {
			dummySprites[i].SetActive(true);
			dummySprites[i].transform.localPosition = this.selectedTowersAnchor.localPosition + towersBottomLeft;
			towersBottomLeft += new Vector3(buttonSize.x, 0, 0);
		}
	}
	
	public GameObject AddSprite() {
		GameObject newCh = NGUITools.AddChild(gameObject, dummyTower);
		
		dummySprites.Add(newCh);
		
		return newCh;
	}
	
	void OnClick(GameObject btn) {
		int selectedCnt = 0;
		int idx = -1;
		for (int i = 0; i < towerButtons.Count; i++) {
			if (towerButtons[i].selected) {
				selectedCnt++;
			}
			
			if (btn == towerButtons[i].towerButton) {
				idx = i;
			}
		}
		
		// At the limit, only deselecting is allowed.
		if (selectedCnt == canSelect && towerButtons[idx].selected == false)
			return;
		
		towerButtons[idx].selected = !towerButtons[idx].selected;
		
		Repos();
	}
	
	public void OnOk() {
		for (int i = 0; i < towerButtons.Count; i++) {
			if (towerButtons[i].selected) {
				Tower.Type towerType = towerButtons[i].towerButton.GetComponent<TowerUIHandler>().towerType;
				// Tower types are collected in button order.
				selectedTowers.Add(towerType);
			}
		}
		
		activateWhenReady.SetActive(true);
		gameObject.SetActive(false);
		
		// InitAll runs after selectedTowers is filled and the panel is swapped.
		NGUIEquipController.This.InitAll();
	}
	

	public void AddTowerButton(GameObject button) {
		TowerInfo newState = new TowerInfo();
		
		newState.towerButton = NGUITools.AddChild(gameObject, button);
		newState.towerButton.layer = gameObject.layer;
		
		newState.towerButton.GetComponent<TowerUIHandler>().onClick += OnClick;
		newState.selected = false;
		
		towerButtons.Add(newState);
	}
}
