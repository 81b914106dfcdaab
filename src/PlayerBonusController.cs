using UnityEngine;

/// <summary>
/// What a picked bonus gives the player: the bonus's talent, run by the player's TalentsManager.
/// </summary>
public class PlayerBonusController : MonoBehaviour
{
	/// <summary>
	/// timeOffset (negative) takes off the time the pick took to arrive over the network.
	/// </summary>
	public void RegisterTalent(Talent.TalentType type, float timeOffset = 0)
	{
		TalentsManager manager = GetComponent<TalentsManager>();
		if (manager != null)
			manager.AddTalent(type, timeOffset);
	}
}
