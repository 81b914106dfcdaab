/*
 * Holds tower build positions, nodesT0 for team 0 and nodesT1 for any other team. The last
 * instance to run Awake is published in This for PlayerAITowers.
 */
using UnityEngine;

public class PlayerAITowerNodes 
	: MonoBehaviour
{
    public static PlayerAITowerNodes This;
	
    public Transform[] nodesT0 = new Transform[] { };
    public Transform[] nodesT1 = new Transform[] { };
	
	
	private void Awake()
	{
		This = this;
	}
	
	void OnDrawGizmos()
    {
		foreach (Transform node in nodesT0)	
		{
			if (node == null) 
				continue;
			
			Gizmos.color = Color.blue;
			Gizmos.DrawSphere (node.position, 0.5f);
		}
		foreach (Transform node in nodesT1)	
		{
			if (node == null)
				continue;
			
			Gizmos.color = Color.yellow;
			Gizmos.DrawSphere (node.position, 0.5f);
		}
	}
}
