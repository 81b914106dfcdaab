/*
 * Reconfigures tower layers whose mesh object is in TowerLayers, using fixed inspector values:
 * teamWhenCaptured and permissionWhenCaptured on capture, teamWhenLost and permissionWhenLost on
 * loss. The team argument is ignored. Each handler scans the layers that TowersController returns
 * and recolours every layer it changes.
 */
using UnityEngine;

public class ActivateTowerLayersOnCaptured : OnPolicyCapturedPolicy 
{
	public GameObject[] TowerLayers;
	public int teamWhenCaptured;
	public TowersController.LayerPermission permissionWhenCaptured;
	
	public int teamWhenLost;
	public TowersController.LayerPermission permissionWhenLost;
	
	public override void OnPointCaptured(int team)
	{
		foreach (GameObject go in TowerLayers)
		{
			// The layer list is fetched and copied to an array again for every listed object.
			TowersController.TowerLayer[] ls = TowersController.GetTowerLayers().ToArray();
			
			foreach (TowersController.TowerLayer l in ls)
			{
				// Layers are matched by reference to their mesh object, so a listed object with no
				// layer changes nothing, and several layers sharing one mesh are all updated.
				if (l.layerMesh == go)
				{
					l.teamId = teamWhenCaptured;
					l.permission = permissionWhenCaptured;
					l.UpdateMeshColor();
				}
			}
		}
	}
	public override void OnPointLost(int team)
	{
		foreach (GameObject go in TowerLayers)
		{
			TowersController.TowerLayer[] ls = TowersController.GetTowerLayers().ToArray();
			
			foreach (TowersController.TowerLayer l in ls)
			{
				if (l.layerMesh == go)
				{
					l.teamId = teamWhenLost;
					l.permission = permissionWhenLost;
					l.UpdateMeshColor();
				}
			}
		}
	}	
}
