using UnityEngine;

/// <summary>
/// A built tower's health. Towers are made on every client without a network view of their own,
/// so health is sent through TowersController by the tower's unique id, as EnemyHealth does through
/// AIManager.
/// </summary>
public class TowerHealth : Health
{
	protected override void RPCSetHealth(float h)
	{
		Tower tower = GetComponent<Tower>();
		if (tower == null)
		{
			base.RPCSetHealth(h);
			return;
		}
		TowersController.RPC("RPC_OnSetHealth", tower.uniqueId, uniqueName, h);
	}

	private void RPC_OnSetHealth(object[] parameters)
	{
		string name = parameters[0] as string;
		if (name != uniqueName)
			return;
		OnSetHealth((float)parameters[1]);
	}
}
