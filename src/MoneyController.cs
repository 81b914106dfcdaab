/*
 * Keeps the local money and battle points behind a static instance set in Awake. While enabled,
 * Update adds one battle point every oneBattlePointIn seconds and moneyPerTick every
 * moneyTickDelay seconds; outside single play it starts disabled and waits for WhenAllLoaded.
 * Money is broadcast to other clients under the PlayFab id, and they store it in moneySynchTable.
 * SynchMoneyToPlayer later sends a joining player the stored amount or the starting amount.
 */
using UnityEngine;
using System.Collections;

public class MoneyController : Photon.MonoBehaviour
{
	static protected MoneyController This;

	public int startSessionMouneyCount = 100;
	public int startSessionBattlePoints = 100;

	public float oneBattlePointIn = 1f;
	public int	moneyPerTick = 1;
	public float moneyTickDelay = 5f;

	[HideInInspector] public int curMoneyCount;
	[HideInInspector] public int curBattlePoints;
	private float lastFreeBattlePointsTime;
	private float nextMoneyTickTime;
	[HideInInspector] public bool disabled = false;
	private float _lastSynchValue = 0;
	private Hashtable moneySynchTable = new Hashtable();

	public static MoneyController instance
	{
		get { return This; }
	}

	void Awake()
	{
		This = this;
	}

	void Start()
	{
		curMoneyCount = startSessionMouneyCount;
		_lastSynchValue = curMoneyCount;

		curBattlePoints = startSessionBattlePoints;
		disabled = !PhotonNet.isPlayingSingle;
		if (!disabled)
			Init();
	}

	void WhenAllLoaded()
	{
		disabled = false;
		Init();
	}

	void Init()
	{
		lastFreeBattlePointsTime = Time.time;
		nextMoneyTickTime = Time.time + moneyTickDelay;
	}

	void Update()
	{
		// This runs even while disabled. Example: last sent value 100; 104 sends nothing, 105
		// sends and becomes the new baseline.
		if (Mathf.Abs(curMoneyCount - _lastSynchValue) >= 5f) {
			_lastSynchValue = curMoneyCount;
			if (!string.IsNullOrEmpty(PlayFabCtrl.PlayFabId)) {
				photonView.RPC("RPCSaveRemoteMoney", PhotonTargets.Others, PlayFabCtrl.PlayFabId, curMoneyCount);
			}
		}
		if (disabled)
			return;
		if (Time.time - lastFreeBattlePointsTime >= oneBattlePointIn)
		{
			AddBattlePoints(1);
			lastFreeBattlePointsTime = Time.time;
		}
		if (Time.time >= nextMoneyTickTime) {
			AddMoney(moneyPerTick);
			// Adding to the schedule rather than to Time.time keeps ticks on a fixed grid; after a
			// long stall, at most one missed tick is paid per frame until it catches up.
			nextMoneyTickTime += moneyTickDelay;
		}

		if (Debug.isDebugBuild && Input.GetKeyDown(KeyCode.F11))
		{
			AddMoney(10000);
		}
	}

	[PunRPC]
	private void RPCSaveRemoteMoney(string playFabId, int moneyCount)
	{
		moneySynchTable[playFabId] = moneyCount;
	}
	[PunRPC]
	private void RPCSetMoneyCount(int moneyCount)
	{
		curMoneyCount = moneyCount;
	}

	public static void	SynchMoneyToPlayer(PhotonPlayer player)
	{
		// A missing playFabId property or an id not yet stored falls back to
		// startSessionMouneyCount.
		string playFabId = player.customProperties["playFabId"] as string;
		if (string.IsNullOrEmpty(playFabId) || !This.moneySynchTable.Contains(playFabId)) {
			This.photonView.RPC("RPCSetMoneyCount", player, This.startSessionMouneyCount);
		}
		else {
			This.photonView.RPC("RPCSetMoneyCount", player, (int)This.moneySynchTable[playFabId]);
		}
	}

	public void	AddMoney(int money)
	{
		curMoneyCount += money;
	}

	public void	AddBattlePoints(int amount)
	{
		curBattlePoints += amount;
	}

	public void RemoveMoney(int money)
	{
		curMoneyCount -= money;
		// Removal clamps at 0, so overspending leaves the count at 0 rather than negative.
		if (curMoneyCount < 0) {
			curMoneyCount = 0;
		}
	}

	public void RemoveBattlePoints(int amount)
	{
		curBattlePoints -= amount;
		if (curBattlePoints < 0) {
			curBattlePoints = 0;
		}
	}

	public int	GetCurMoneyCount()
	{
		return curMoneyCount;
	}

	public int GetCurBattlePoints()
	{
		return curBattlePoints;
	}
}
