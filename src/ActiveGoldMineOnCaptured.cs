/*
 * Keeps the listed gold mines inactive from Start until capture, then activates them for the
 * capturing team. Loss only deactivates them, so teamId keeps the last capturer.
 */
using UnityEngine;

public class ActiveGoldMineOnCaptured : OnPolicyCapturedPolicy 
{
	public GoldMine[] goldMines;
	void Start()
	{
		foreach(GoldMine gm in goldMines)
		{
			gm.isActive = false;
		}
	}
	public override void OnPointCaptured(int team)
	{
		foreach (GoldMine gm in goldMines)
		{
			
			gm.isActive = true;
			gm.teamId = team;
		}
	}
	public override void OnPointLost(int team)
	{
		foreach (GoldMine gm in goldMines)
		{
			gm.isActive = false;
		}
	}	
}
