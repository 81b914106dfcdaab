/*
 * Suspends the listed wave behaviours in Start and on loss, and calls Process on them when the
 * point is captured.
 */
using UnityEngine;

class BackupOnCaptured : OnPolicyCapturedPolicy 
{
	public WaveBehaviour[] behaviours;
	void Start()
	{
		foreach(WaveBehaviour wb in behaviours)
		{
			wb.Suspend();
		}
	}
	public override void OnPointCaptured(int team)
	{
		foreach (WaveBehaviour wb in behaviours)
		{
			wb.Process();
		}
	}
	public override void OnPointLost(int team)
	{
		foreach (WaveBehaviour wb in behaviours)
		{
			wb.Suspend();
		}
	}	
}
