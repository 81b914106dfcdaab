/*
 * Capture and loss handlers whose bodies, like Start, are empty, so capturing or losing the point
 * changes nothing here.
 */
using UnityEngine;

class ActivateBridgeOnCaptured : OnPolicyCapturedPolicy 
{
	public bool activateOnCapture;
	public bool activateOnLost = true;
	public GameObject[] bridges;
	Bridge[] bridgesCmp;
	void Start()
	{
	}
	public override void OnPointCaptured(int team)
	{
	}
	public override void OnPointLost(int team)
	{
	}	
}
