using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Spawns the map bonuses and keeps them the same on every client: the master spawns one at a free
/// spawn point every spawnPeriod seconds of match time and decides who picks what; every client
/// mirrors that by RPC, and a late joiner gets the bonuses on the map through Synch.
/// </summary>
public class BonusNetSync : Photon.MonoBehaviour
{
	static BonusNetSync This;

	public GameObject[] bonusPrefabs;
	public Transform[] spawnPoints;
	public float spawnPeriod = 30;
	public bool spawnBonuses = true;

	// The bonus standing on each spawn point, or null.
	Bonus[] spawned = new Bonus[0];
	float nextSpawnTime;

	public static bool SpawnBonuses
	{
		get { return This != null && This.spawnBonuses; }
		set
		{
			if (This == null) return;
			This.spawnBonuses = value;
		}
	}

	void Awake()
	{
		This = this;
		spawned = new Bonus[spawnPoints.Length];
		nextSpawnTime = spawnPeriod;
	}

	/// <summary>
	/// Starts the match without bonuses; the first one comes spawnPeriod seconds later.
	/// </summary>
	public static void Clear()
	{
		if (This == null)
			return;
		for (int i = 0; i < This.spawned.Length; i++)
			This.RemoveAt(i);
		This.nextSpawnTime = TimeCtrl.time + This.spawnPeriod;
	}

	void Update()
	{
		if (!PhotonNetwork.isMasterClient || !spawnBonuses || bonusPrefabs.Length == 0)
			return;
		if (TimeCtrl.time < nextSpawnTime)
			return;
		nextSpawnTime = TimeCtrl.time + spawnPeriod;

		List<int> free = new List<int>();
		for (int i = 0; i < spawned.Length; i++)
		{
			if (spawned[i] == null)
				free.Add(i);
		}
		if (free.Count == 0)
			return;

		int point = free[Random.Range(0, free.Count)];
		int prefab = Random.Range(0, bonusPrefabs.Length);
		photonView.RPC("RPCSpawnBonus", PhotonTargets.All, point, prefab);
	}

	/// <summary>
	/// Master: the player took the bonus.
	/// </summary>
	public static void Pick(Bonus bonus, Player player)
	{
		if (This == null)
			return;
		This.photonView.RPC("RPCPickBonus", PhotonTargets.All, bonus.point, player.playerId, PhotonNetwork.time);
	}

	/// <summary>
	/// Master: sends the bonuses on the map to a player who joined late.
	/// </summary>
	public static void Synch(PhotonPlayer player)
	{
		if (This == null)
			return;
		List<int> points = new List<int>();
		List<int> prefabs = new List<int>();
		for (int i = 0; i < This.spawned.Length; i++)
		{
			if (This.spawned[i] == null)
				continue;
			points.Add(i);
			prefabs.Add(This.spawned[i].prefabIndex);
		}
		This.photonView.RPC("RPCSynchBonuses", player, points.ToArray(), prefabs.ToArray());
	}

	void RemoveAt(int point)
	{
		if (spawned[point] != null)
			Destroy(spawned[point].gameObject);
		spawned[point] = null;
	}

	[PunRPC]
	void RPCSpawnBonus(int point, int prefab)
	{
		if (point < 0 || point >= spawned.Length || prefab < 0 || prefab >= bonusPrefabs.Length)
			return;
		RemoveAt(point);
		Transform at = spawnPoints[point];
		GameObject go = Instantiate(bonusPrefabs[prefab], at.position, at.rotation);
		Bonus bonus = go.GetComponentInChildren<Bonus>();
		bonus.point = point;
		bonus.prefabIndex = prefab;
		spawned[point] = bonus;
	}

	[PunRPC]
	void RPCPickBonus(int point, int playerId, double time)
	{
		if (point < 0 || point >= spawned.Length || spawned[point] == null)
			return;
		Talent.TalentType talent = spawned[point].talent;
		RemoveAt(point);

		Player player = Player.GetPlayer(playerId);
		if (player == null)
			return;
		PlayerBonusController receiver = player.GetComponentInChildren<PlayerBonusController>();
		if (receiver != null)
			receiver.RegisterTalent(talent, -(float)(PhotonNetwork.time - time));
	}

	[PunRPC]
	void RPCSynchBonuses(int[] points, int[] prefabs)
	{
		for (int i = 0; i < spawned.Length; i++)
			RemoveAt(i);
		for (int i = 0; i < points.Length; i++)
			RPCSpawnBonus(points[i], prefabs[i]);
	}
}
