using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A pick-up on the map that gives its talent to the player who touches it. The master decides the
/// pick; BonusNetSync removes the bonus and gives the talent on every client.
/// </summary>
public class Bonus : MonoBehaviour
{
	public static List<Bonus> allBonuses = new List<Bonus>();

	public Talent.TalentType talent;

	// Spawn point index, the bonus's id in BonusNetSync.
	[HideInInspector]
	public int point = -1;
	[HideInInspector]
	public int prefabIndex = -1;

	bool picked = false;

	void OnEnable()
	{
		allBonuses.Add(this);
	}

	void OnDisable()
	{
		allBonuses.Remove(this);
	}

	void OnTriggerEnter(Collider other)
	{
		if (picked || !PhotonNetwork.isMasterClient)
			return;

		Player player = other.gameObject.GetComponentInChildren<Player>();
		if (player == null || player.IsRespawning())
			return;

		picked = true;
		BonusNetSync.Pick(this, player);
	}
}
