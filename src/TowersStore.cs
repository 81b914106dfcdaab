/*
 * Prices, buys, upgrades, sells and refunds towers for the local player, taking prefabs from
 * TowersFactory and the balance from a MoneyController. A bought tower or ghost is wrapped in a
 * new "tower_shell" parent that copies the child's tag. Upgrading and ghost replacement swap that
 * shell's first child in place and keep the shell's position. The static methods reach the
 * instance stored in Start, so they must not run before it. Prices are LevelingInt values, given
 * the local player's id before being cast to int where affordability or display is computed.
 */
using System;
using UnityEngine;

public class TowersStore: MonoBehaviour
{
	/// <summary>
	/// Per-type cap: CanBuyTower refuses once TowersController counts this many towers of the type.
	/// </summary>
	public int towerMaxCount = 3;
	public MoneyController moneyCtrl;
	static TowersStore This;
	
	void Start()
	{
		This = this;		
	}
	
	static public int GetTowerPrice(Tower.Type type, int upgrade)
	{
		Tower towerComp = TowersFactory.GetTowerInfo(type, upgrade);
		if (towerComp == null)
			return -1;
		
		LevelingInt price = towerComp.price;
		// The player id is set before the cast so the price resolves for the local player.
		price.playerId = Player.localPlayer.playerId;
		
		return (int)price;
	}
	
	static public bool CanBuyTower(Tower.Type type, int upgrade)
	{
		Tower towerComp = TowersFactory.GetTowerInfo(type, upgrade);
		if (towerComp == null)
			return false;
		
		// Ограничение количества башен
		if (TowersController.GetCountByType(type) >= This.towerMaxCount)
			return false;		
		
		LevelingInt price = towerComp.price;
		price.playerId = Player.localPlayer.playerId;
		
		// Ограничение количества денег
		return (This.moneyCtrl.GetCurMoneyCount() >= (int)price);
	}
	
	static public bool CanBuyUpgrade(GameObject towerObj)
	{
		Tower towerComp = towerObj.GetComponentInChildren<Tower>();
		// Past the last rank GetTowerInfo returns null, so this yields false.
		int upgradeRank = towerComp.upgradeRank + 1;
		return CanBuyTower(towerComp.towerType, upgradeRank);
	}
	
	/// <summary>
	/// Returns the next rank's price, or -1 when the tower is already at its last rank; this price
	/// is cast without setting a player id.
	/// </summary>
	static public int HasUpgrade(GameObject towerObj)
	{
		Tower towerComp = towerObj.GetComponentInChildren<Tower>();
		
		Tower nextTowerComp = TowersFactory.GetTowerInfo(towerComp.towerType, towerComp.upgradeRank + 1);
		if (nextTowerComp == null)
			return -1;

		return (int)nextTowerComp.price;
	}
		
	static public GameObject BuyTowerAsGhost(Tower.Type type)
	{
		// Only affordability and the count cap are checked here; no money is taken until
		// ReplaceGhostWithTower buys the real tower.
		if ( !CanBuyTower(type,0) ) 
			return null;

		GameObject ghost = TowersFactory.CreateGhost(type);

		GameObject shell = new GameObject("tower_shell");
		shell.tag = ghost.tag;
		shell.AddComponent<TowerGhostComp>().type = type;
		// The ghost becomes the shell's first child, which ReplaceGhostWithTower later destroys.
		ghost.transform.parent = shell.transform;
		
		return shell;
	}
	
	static public GameObject BuyTower(Tower.Type type, bool free)
	{
		if ( !free && !CanBuyTower(type,0) ) 
			return null;
		
		GameObject towerObj = TowersFactory.CreateTower(type, 0);
		if ( towerObj != null ) {
			// Charges the price read from the spawned tower's own Tower component.
			if ( !free )
				This.moneyCtrl.RemoveMoney( (int)towerObj.GetComponent<Tower>().price );
			
			GameObject shell = new GameObject("tower_shell");
			towerObj.transform.parent = shell.transform;
			shell.tag = towerObj.tag;
			
			return shell;
		}
		return null;
	}
	
	static public bool ReplaceGhostWithTower(GameObject ghost)
	{
		Vector3 pos = ghost.transform.position;
		// The new tower spawns at the origin; with the shell at the origin too, parenting gives
		// the child a zero local offset, and moving the shell back afterwards carries the tower to
		// the ghost's spot. On failure the shell is simply moved back.
		ghost.transform.position = Vector3.zero;

		Tower.Type type = ghost.GetComponent<TowerGhostComp>().type;
		GameObject towerObj = TowersStore.BuyTower(type, false);
		if ( towerObj == null ) {
			ghost.transform.position = pos;
			return false;
		}
		
		// Удаляем призрак
		GameObject child = ghost.transform.GetChild(0).gameObject;
		Destroy(child);
		
		towerObj.transform.parent = ghost.transform;
		// Without TowersGhostComp the shell is now a regular tower shell.
		Destroy(ghost.GetComponent<TowerGhostComp>());
		
		ghost.transform.position = pos;
		return true;
	}
	
	static public GameObject BuyUpgrade(GameObject towerObj, bool free)
	{
		Vector3 pos = towerObj.transform.position;
		// Same origin trick as ReplaceGhostWithTower, so the new rank lands exactly where the old
		// one stood.
		towerObj.transform.position = Vector3.zero;
					
		Tower towerComp = towerObj.GetComponentInChildren<Tower>();

		int upgradeRank = towerComp.upgradeRank + 1;
		if ( !free && !CanBuyTower(towerComp.towerType, upgradeRank) )  {
			towerObj.transform.position = pos;
			return null;
		}
		
		GameObject upgraded = TowersFactory.CreateTower(towerComp.towerType, towerComp.upgradeRank+1);
		if ( upgraded != null ) {
			if ( !free )
				This.moneyCtrl.RemoveMoney( (int)upgraded.GetComponent<Tower>().price );

			GameObject child = towerObj.transform.GetChild(0).gameObject;
			// The shell's first child is assumed to be the current rank's tower; Destroy takes
			// effect at the end of the frame.
			Destroy(child);
			
			upgraded.transform.parent = towerObj.transform;
			towerObj.transform.position = pos;

			return upgraded;
		}
		towerObj.transform.position = pos;
		// upgraded is null here, so callers get null when the next rank has no prefab.
		return upgraded;
	}
	
	static public void SellTower(GameObject towerObj)
	{
		Tower towerComp = towerObj.GetComponentInChildren<Tower>();
		// payback is a percentage with integer division; a price of 200 and payback 75 returns
		// 150, and 199 with 75 returns 149.
		This.moneyCtrl.AddMoney(((int)towerComp.price * towerComp.payback)/100);
	}
	
	static public void CancelTower(GameObject towerObj)
	{
		Tower towerComp = towerObj.GetComponentInChildren<Tower>();
		This.moneyCtrl.AddMoney((int)towerComp.price);
	}
}
