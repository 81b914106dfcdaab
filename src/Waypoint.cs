using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Node of the enemy path graph; each awake waypoint registers in a static list that Find searches
/// by GameObject name and Reset empties.
/// </summary>
public class Waypoint : MonoBehaviour
{
	//Waypoints to which can go enemy
	public Waypoint[] canMoveTo;

	public bool rangeBreakHere;
	public float probability = 0.5f;

	static List<Waypoint> _allPoints = new List<Waypoint>();

	public static void Reset()
	{
		_allPoints.Clear();
	}

	//Find waypoint by name
	public static Waypoint Find(string name)
	{
		// Returns the first registered waypoint with that name, or null.
		foreach (Waypoint point in _allPoints)
		{
			if (point.name == name)
				return point;
		}
		return null;
	}

	void Awake()
	{
		_allPoints.Add(this);
	}

	void OnDrawGizmos()
	{
		Gizmos.DrawIcon(transform.position, "patrol.tif", true);
		if (canMoveTo != null) {
			for (int i = 0; i < canMoveTo.Length; i++) {
				Gizmos.color = Color.blue;
				// Blue editor lines show each allowed next waypoint.
				Gizmos.DrawLine(transform.position, canMoveTo[i].transform.position);
			}
		}
	}

}
