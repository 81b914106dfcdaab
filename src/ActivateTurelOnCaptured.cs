/*
 * Restarts the listed turrets that belong to the capturing team and stops those of the team that
 * lost the point; turrets of other teams are left alone.
 */
using UnityEngine;
public class ActivateTurelOnCaptured : OnPolicyCapturedPolicy 
{
	public Turel[] turels;
	public override void OnPointCaptured(int team)
	{
		foreach (Turel turel in turels)
		{
			if (turel.teamId == team)
				turel.isStoped = false;
		}
	}
	public override void OnPointLost(int team)
	{
		foreach (Turel turel in turels)
		{
			if (turel.teamId == team)
				turel.isStoped = true;
		}

	}
}
