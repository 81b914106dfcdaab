/*
 * Sends this AI unit's health changes through AIManager.RPC, tagged with the unit's uniqueId and
 * this component's uniqueName.
 */
using UnityEngine;

public class EnemyHealth : Health {

	private int uniqueId = -1;

	protected override void Init ()
	{
		base.Init();
	
		uniqueId = AIEnemy.FindAIEnemy(gameObject).uniqueId;
	}

	protected override void RPCSetHealth(float h)
	{
		AIManager.RPC("RPC_OnSetHealth", uniqueId, uniqueName, h);
	}

	private void RPC_OnSetHealth(object[] parameters)
	{
		string name = parameters[0] as string;
		// Messages carrying another component's name are dropped, so only the matching Health
		// applies the value.
		if (name != uniqueName)
			return;
		OnSetHealth((float)parameters[1]);
	}
}
