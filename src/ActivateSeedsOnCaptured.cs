/*
 * Enables the listed tower seed points for the capturing team, and on loss sets their team to -2
 * and disables them.
 */
using UnityEngine;

class ActivateSeedsOnCaptured : OnPolicyCapturedPolicy 
{
	public TowerSeedPoint[] seeds;
	public override void OnPointCaptured(int team)
	{
		foreach (TowerSeedPoint seed in seeds)
		{
			seed.enabled = true;
			seed.teamId = team;
		}
	}
	public override void OnPointLost(int team)
	{
		foreach (TowerSeedPoint seed in seeds)
		{
				seed.teamId = -2;
				seed.enabled = false;
		}	
	}	
}
