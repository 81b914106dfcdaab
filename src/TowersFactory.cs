/*
 * Looks up tower prefab entries by tower type and spawns either a tower at a given upgrade rank or
 * that type's placement ghost. A type matches an entry through the Tower component on the entry's
 * first upgrade prefab. Every static method goes through the instance stored in OnEnable, so an
 * enabled factory must exist in the scene before any call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TowersFactory: MonoBehaviour
{
	[Serializable]
	public class TowerPrefab
	{
		public List<GameObject> upgrades;
		public GameObject ghost;
	}

	public TowerPrefab[] towerPrefabs;

	static private TowersFactory This = null;
	
	void OnEnable()
	{
		This = this;
	}

	static private TowerPrefab FindPrefab(Tower.Type type)
	{
		foreach ( TowerPrefab p in This.towerPrefabs ) {
			if (p.upgrades.Count == 0)
				continue;
			// Entries with an empty upgrade list were skipped above; the first matching entry in
			// array order wins.
			if (p.upgrades[0].GetComponent<Tower>().towerType == type)
				return p;
		}
		return null;
	}
	
	static public Tower GetTowerInfo(Tower.Type type, int upgrade)
	{
		TowerPrefab prefab = FindPrefab(type);
		if (prefab == null)
			return null;
		if ( upgrade < prefab.upgrades.Count ) {
			Tower comp = prefab.upgrades[upgrade].GetComponent<Tower>();
			return comp;
		}
		return null;
	}
	
	static public GameObject CreateTower(Tower.Type type, int upgrade)
	{
		TowerPrefab prefab = FindPrefab(type);
		if (prefab == null)
			return null;
		if (upgrade >= prefab.upgrades.Count)
			return null;
		GameObject go = Spawner.Spawn(prefab.upgrades[upgrade], Vector3.zero, Quaternion.identity);
		// Records the rank on the spawned tower so the store can look up rank + 1 for the next
		// upgrade.
		go.GetComponentInChildren<Tower>().upgradeRank = upgrade;
		return go;
	}
	
	static public GameObject CreateGhost(Tower.Type type)
	{
		TowerPrefab prefab = FindPrefab(type);		if (prefab == null)			return null;				GameObject go = Spawner.Spawn(prefab.ghost, Vector3.zero, Quaternion.identity);
		return go;
	}
}
