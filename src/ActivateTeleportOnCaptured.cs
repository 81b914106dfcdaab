/*
 * Activates the listed teleports for the capturing team on capture and calls ActivateFor(-1) on
 * each of them on loss.
 */
using UnityEngine;

class ActivateTeleportOnCaptured : OnPolicyCapturedPolicy 
{
	public Teleport[] teleports;
	public override void OnPointCaptured(int team)
	{
		foreach (Teleport teleport in teleports)
		{
			teleport.ActivateFor(team);
		}
	}
	public override void OnPointLost(int team)
	{
		foreach (Teleport teleport in teleports)
		{
			teleport.ActivateFor(-1);
		}
	}	
}
