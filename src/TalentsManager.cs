using UnityEngine;

/// <summary>
/// Runs a player's talents: each one is a copy of its type's prefab under the player, applied at a
/// level and living for the prefab's lifeTime (Talent counts it down and destroys itself). Getting a
/// talent that is still running raises its level by one and restarts its time. At most maxTalents
/// run at once; when all slots are taken, the one closest to expiry gives way.
/// </summary>
public class TalentsManager : MonoBehaviour
{
	[System.Serializable]
	public class TalentPrefab
	{
		public Talent.TalentType type;
		public GameObject prefab;
	}

	public TalentPrefab[] talentPrefabs;

	public int maxTalents = 3;

	// One slot per running talent; a talent that ran out leaves its slot null.
	[HideInInspector]
	public Talent[] activeTalents = new Talent[0];

	void Awake()
	{
		activeTalents = new Talent[maxTalents];
	}

	Talent Find(Talent.TalentType type)
	{
		foreach (var talent in activeTalents)
		{
			if (talent != null && talent.type == type)
				return talent;
		}
		return null;
	}

	GameObject FindPrefab(Talent.TalentType type)
	{
		if (talentPrefabs == null)
			return null;
		foreach (var item in talentPrefabs)
		{
			if (item.type == type)
				return item.prefab;
		}
		return null;
	}

	/// <summary>
	/// Level of the running talent of this type, from 1; 0 when none runs.
	/// </summary>
	public int GetTalentLevel(Talent.TalentType type)
	{
		Talent talent = Find(type);
		return talent == null ? 0 : talent.level;
	}

	/// <summary>
	/// Gives the talent to the player. timeOffset (negative) takes off the time the grant took to
	/// arrive over the network.
	/// </summary>
	public void AddTalent(Talent.TalentType type, float timeOffset = 0)
	{
		if (!enabled || activeTalents.Length == 0)
			return;

		Talent talent = Find(type);
		if (talent != null)
		{
			// Level up: the talent is taken off and applied again at the new level.
			talent.DisableTalent();
			talent.level++;
			talent.Apply(gameObject, timeOffset);
			return;
		}

		GameObject prefab = FindPrefab(type);
		if (prefab == null)
		{
			Debug.LogWarning("No talent prefab for " + type);
			return;
		}

		// A timed talent whose time already passed on the way is not applied.
		float lifeTime = prefab.GetComponent<Talent>().lifeTime;
		if (lifeTime >= 0 && lifeTime + timeOffset <= 0.001f)
			return;

		int slot = FreeSlot();

		GameObject go = Instantiate(prefab, transform.position, transform.rotation);
		go.transform.parent = transform;
		talent = go.GetComponent<Talent>();
		talent.type = type;
		talent.level = 1;
		activeTalents[slot] = talent;
		talent.Apply(gameObject, timeOffset);
	}

	int FreeSlot()
	{
		int slot = 0;
		float least = float.MaxValue;
		for (int i = 0; i < activeTalents.Length; i++)
		{
			Talent talent = activeTalents[i];
			if (talent == null)
				return i;
			float left = talent.lifeTime < 0 ? float.MaxValue : talent.currentTime;
			if (left < least)
			{
				least = left;
				slot = i;
			}
		}
		activeTalents[slot].DestroyTalent();
		activeTalents[slot] = null;
		return slot;
	}

	/// <summary>
	/// Ends the owner's talent of this type now, e.g. invisibility when the player fires.
	/// </summary>
	public static void DisableTalent(GameObject owner, Talent.TalentType type)
	{
		if (owner == null)
			return;
		TalentsManager manager = owner.GetComponent<TalentsManager>();
		if (manager == null)
			return;

		for (int i = 0; i < manager.activeTalents.Length; i++)
		{
			Talent talent = manager.activeTalents[i];
			if (talent != null && talent.type == type)
			{
				talent.DestroyTalent();
				manager.activeTalents[i] = null;
			}
		}
	}
}
