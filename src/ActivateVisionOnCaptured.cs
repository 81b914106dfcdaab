/*
 * Gathers the fog-of-war vision shapes on the listed objects once in Start. On capture their team
 * is set to the capturing team, and on loss it is set to -1.
 */
using UnityEngine;
using System.Collections.Generic;

public class ActivateVisionOnCaptured : OnPolicyCapturedPolicy
{
	public GameObject[] visionObjects;
	/// <summary>
	/// Filled only in Start, so objects added to visionObjects later are never affected.
	/// </summary>
	List<IFogOfWarShapeVision> shapes = new List<IFogOfWarShapeVision>();

	void Start()
	{
		foreach (GameObject go in visionObjects)
		{
				
			IFogOfWarShapeVision vision = go.GetComponent(typeof(IFogOfWarShapeVision)) as IFogOfWarShapeVision;
			  
			// An object without the component is logged and skipped, so a missing component does
			// not stop the other objects from being registered.
			if (vision == null)
			{
				Debug.LogError("TJIS NOT IFogOfWarShapeVision object: " + go.ToString());
				continue;
			}
			shapes.Add(vision);
		
		}
	}
	
	public override void OnPointCaptured(int team)
	{
		foreach (IFogOfWarShapeVision shape in shapes)
		{
			shape.SetTeam(team);
		}
	}
	public override void OnPointLost(int team)
	{
		foreach (IFogOfWarShapeVision shape in shapes)
		{
			shape.SetTeam(-1);
		}
	}	
}
