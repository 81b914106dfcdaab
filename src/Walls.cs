/*
 * Keeps the scene's walls, each with a team and ordered stand points, in static lists and removes
 * walls whose Health reports death. Awake publishes the inspector list as allWallsInfo and builds
 * walls from it, so the static lookups and Save/Load need an instance that has run Awake; a later
 * instance replaces both lists. Save records each wall's StaticBehaviourCtrl id by position, and
 * Load kills every current wall whose id was not saved.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Walls : MonoBehaviour
{
	[Serializable]
	public class WallInfo
	{
		public int team;
		public GameObject wall;
		public GameObject[] movePoints;
	}
	
	[HideInInspector]
	public static List<GameObject> walls;
	
	public List<WallInfo> wallsInfo;
	
	public static List<WallInfo> allWallsInfo;

	/// <summary>
	/// Returns null when the wall is not listed; index must be within that wall's movePoints.
	/// </summary>
	public static GameObject FindStandPoint(GameObject forWall, int index)
	{
		foreach (WallInfo info in allWallsInfo) {
			if (info.wall == forWall) {
				return info.movePoints[index];
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the first matching index, or logs an error and returns -1 when the wall or point is
	/// not found.
	/// </summary>
	public static int GetStandPointIndex(GameObject forWall, GameObject point)
	{
		foreach (WallInfo info in allWallsInfo) {
			if (info.wall == forWall) {
				for (int i = 0; i < info.movePoints.Length; i++) {
					if (info.movePoints[i] == point) {
						return i;
					}
				}
			}
		}

		Debug.LogError ("CANT FIND WALL AND POINT");
		return -1;
	}

	void Awake()
	{
		// The same list object as wallsInfo, so removals in Update also show in allWallsInfo.
		allWallsInfo = wallsInfo;

		walls = new List<GameObject>();

		foreach (WallInfo info in wallsInfo) {
			walls.Add (info.wall);
		}

		foreach (WallInfo info in wallsInfo) {
			UnitBase unit = UnitBase.Find(info.wall);
			// Each wall's unit gets the team set in the inspector.
			unit.InitOther(info.team);
		}
	}
	
	void Start()
	{
		
	}
	
	void Update()
	{
		for (int i = 0; i < wallsInfo.Count; i ++) {
			if (wallsInfo[i].wall == null) {
				continue;
			}
			if (wallsInfo[i].wall.GetComponentInChildren<Health>().IsDead()) {
				walls.Remove(wallsInfo[i].wall);
				Destroy (wallsInfo[i].wall);
				this.wallsInfo.Remove(wallsInfo[i]);
				// Steps back so the entry shifted into this slot by Remove is checked next.
				i--;
			}
		}
	}
	
	static public Dictionary<string, object> Save()
	{
		Dictionary<string, object> saveData = new Dictionary<string, object>();
		
		saveData["count"] = Walls.walls.Count;
		for ( int i = 0; i < Walls.walls.Count; i++ )
		{
			if (Walls.walls[i] == null) {
				// -1 marks a destroyed slot, which Load skips.
				saveData["wall"+i] = -1;
			}
			else {
				saveData["wall"+i] = Walls.walls[i].GetComponent<StaticBehaviourCtrl>().id;
			}
		}
		
		return saveData;
	}
		
	static public void Load(Dictionary<string, object> data)
	{
		List<GameObject> saved = new List<GameObject>();
		
		// The values are cast directly, so data must hold boxed ints as Save wrote them.
		int amount = (int)data["count"];
		for ( int i = 0; i < amount; i++ )
		{
			int idBox = (int)data["wall"+i];
			if ( idBox < 0 ) 
				continue;
			StaticBehaviourCtrl sbc = StaticBehaviourCtrl.Find(idBox);
			if ( sbc != null )
				saved.Add( sbc.gameObject );
		}
		
		foreach(GameObject testBox in Walls.walls )
		{
			if ( saved.IndexOf(testBox) >= 0 )
				continue;
			// Kills rather than destroys; Update then removes the dead wall on a later frame.
			testBox.GetComponent<Health>().Kill(null, false);
		}
	}
}
