/*
 * Lets the player pick towers, abilities, weapons, reinforcement and talents in a SelectEquipment
 * control. The picks are stored in the static Equipment class. On enable the stored picks are
 * loaded into the control; on back they are read out, leveling is recomputed and everything is
 * saved. A warning object shows while no weapon is picked.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CharacterEquipmentPanel : MonoBehaviour {
	public SelectEquipment equip;
	public UIPanel equipmentListPanel;
	public GameObject noWeaponWarning;
	
	[HideInInspector]
	public GameObject backPanel;
	
	public List<GameObject> aditionalEquipmentElements = new List<GameObject>();
	
	public void ScrollTo(int index) {
		equip.ScrollToIndex(index);
	}
	
	/// <summary>
	/// The list panel, the extra elements, equipmentMode and showCrosses switch together. Enabling
	/// also hides the no-weapon warning, which ClickBack shows again if needed.
	/// </summary>
	public void EnableEquipmentList(bool value) {
		if(value) {
			equip.equipmentMode = true;
			equip.showCrosses = true;
			equipmentListPanel.gameObject.SetActive(true);
			foreach(var ae in aditionalEquipmentElements) ae.SetActive(true);
			noWeaponWarning.SetActive(false);
		} else {
			equipmentListPanel.gameObject.SetActive(false);
			foreach(var ae in aditionalEquipmentElements) ae.SetActive(false);
			equip.equipmentMode = false;
			equip.showCrosses = false;
		}
	}
	
	/// <summary>
	/// Every category is read back before UpdateLeveling and Save, so both see the new picks.
	/// </summary>
	public void ClickBack() {
		EnableEquipmentList(false);
		backPanel.GetComponent<MatchGamePanel>().matchLayer.SetActive(true);
		Equipment.Towers = equip.GetSelectedTowers();
		Equipment.Abilities = equip.GetSelectedAbilities();
		Equipment.Guns = equip.GetSelectedWeapons();
		Equipment.Reinforcement = equip.GetSelectedReinforcement();
		Equipment.Talents = equip.GetSelectedTalents();
		LevelingSystem.UpdateLeveling();
		Equipment.Save();
		equip.ResetScaleAnchors();
		UpdWeaponWarning();
	}
	
	public void OnClicToArmory() {
		ClickBack();
		backPanel.GetComponent<MatchGamePanel>().OnArmory();
	}
	
	/// <summary>
	/// A null or empty weapon selection shows the warning.
	/// </summary>
	private void UpdWeaponWarning() {
		if(equip.GetSelectedWeapons() == null || equip.GetSelectedWeapons().Length <= 0) {
			noWeaponWarning.SetActive(true);
		} else {
			noWeaponWarning.SetActive(false);
		}
	}
	
	/// <summary>
	/// equipmentMode is on only while the stored picks are applied. An exception in any setter is
	/// logged and skips the setters after it.
	/// </summary>
	private void OnEnable() {
		equip.equipmentMode = true;
		try {
			equip.SetSelectedAbilities(Equipment.Abilities);
			equip.SetSelectedReinforcement(Equipment.Reinforcement);			
			equip.SetSelectedTowers(Equipment.Towers);
			equip.SetSelectedWeapons(Equipment.Guns);
			equip.SetSelectedTalents(Equipment.Talents);
		}catch(Exception ex) {
			Debug.LogError(ex.Message + " // " + ex);
		}
		equip.equipmentMode = false;
		UpdWeaponWarning();
	}
	
	private void OnDisable() {
	}
}
