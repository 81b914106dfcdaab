/*
 * Sets up towers for a tutorial step: equips a tower selection, rebuilds tower layers, places
 * towers, tunes named turrets and toggles tower selling. StartAction runs these in a fixed order.
 * Clearing layers comes before adding them, so one step can replace all layers in a single pass.
 * Every setting is applied to static TowersController, NGUISelectTowers and NGUIManipulateTower
 * state rather than kept here.
 */
using UnityEngine;
using System;

public class TutorialAction_Towers : TutorialAction
{
	[Serializable]
	public class AddTowerLayerAction
	{
		public GameObject layerMesh;
		public int teamId = 0;
		public TowersController.LayerPermission permission = TowersController.LayerPermission.HIDDEN;
		public bool visible = false;
	}
	
	[Serializable]
	public struct BuildTowerAction
	{
		public Tower.Type type;
		public Transform pos;
		public int team;
	}
	
	[Serializable]
	public struct ModifyTuret
	{
		public string turetObjName;
		
		public bool setRadius;
		public float radius;
		
		public bool setDamage;
		public float damage;
	}
	
	public bool equipTowers = false;
	public Tower.Type[] towersToEquip;
	
	public bool  clearAllTowerLayers = false;
	public AddTowerLayerAction[] addTowerLayers;
	
	public BuildTowerAction[] buildTowers;
	
	public ModifyTuret[] modifyTurets;
	
	/// <summary>
	/// Selling changes only when setCanSellTowers is on; otherwise the current global state stays
	/// as it is.
	/// </summary>
	public bool setCanSellTowers;
	public bool canSellTowers;
	
	
	public override void StartAction ()
	{
		if(equipTowers)
		{
			SelectTowers();
		}
				
		if(clearAllTowerLayers)
		{
			TowersController.ClearTowerLayers();
		}
		
		foreach(AddTowerLayerAction action in addTowerLayers)
		{
			AddTowerLayer(action);
		}
		
		foreach(BuildTowerAction action in buildTowers)
		{
			BuildTower(action);
		}
		
		foreach(ModifyTuret action in modifyTurets)
		{
			ModifyTuretImpl(action);
		}
		
		if(setCanSellTowers)
		{
			NGUIManipulateTower.enabledManipulating = canSellTowers;
		}
		
	}//end start action
	
	private void ModifyTuretImpl(ModifyTuret action)
	{
		// An empty name skips the entry silently. A missing object or component logs an error and
		// leaves the turret unchanged.
		if(string.IsNullOrEmpty(action.turetObjName))
		{
			return;
		}
		
		GameObject go = GameObject.Find(action.turetObjName);
		if(go == null)
		{
			Debug.LogError("can't find object: " + action.turetObjName);
			return;
		}
		
		Turel turet = go.GetComponent<Turel>();
		if(turet == null)
		{
			Debug.LogError("can't find Turel script: " + action.turetObjName);
			return;
		}
		
		FireCtrlBase fire = go.GetComponent<FireCtrlBase>();
		if(fire == null)
		{
			Debug.LogError("can't find FireCtrlBase script: " + action.turetObjName);
			return;
		}
		
		if(action.setRadius)
		{
			// Both range fields get the same value.
			turet.radius = action.radius;
			turet.radiusPlayer = action.radius;
		}
		
		if(action.setDamage)
		{
			fire.damage.baseValue = action.damage;
		}
		
	}//end modify action
	
	
	private void BuildTower(BuildTowerAction action)
	{
		// The owner id is the local player's id when the tower's team matches the local player's
		// team, and 999 otherwise. For example, team 1 with local team 1 uses the local id, while
		// team 2 uses 999.
		TowersController.BuiltTower builtTower = TowersController.TutorialBuildTower(action.type, action.pos.position, action.team, action.team == Player.localPlayer.teamID ? Player.localPlayer.playerId : 999);
		
		builtTower.towerHealth.SetHealth(builtTower.towerHealth.health, false);
		
	}
	
	private void SelectTowers()
	{
		// The selection list is cleared first, so the equipped towers are exactly towersToEquip.
		NGUISelectTowers.instance.selectedTowers.Clear();
		
		foreach(Tower.Type tower in towersToEquip)
		{
			NGUISelectTowers.instance.selectedTowers.Add(tower);
		}
		
		NGUIEquipController.This.InitAll();
	}
	
	private void AddTowerLayer(AddTowerLayerAction action)
	{
		TowersController.AddNewTowerLayer(action.layerMesh, action.teamId, action.permission, action.visible);
	}
	
}//end class
