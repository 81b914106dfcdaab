/// <summary>
/// Holds the type codes of the BehaviourCtrl kinds, as BehaviourCtrl.type reports them and
/// BehaviourCtrl.FindUnit reads them back.
/// </summary>
public static class BehaviourManager
{
	public enum BehaviourType
	{
		Player = 0,
		AIEnemy = 1,
		Tower = 3,
		Fountain = 4,
		Static = 5,
	}
}
