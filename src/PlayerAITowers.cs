/*
 * Lets a bot build towers. Start picks one tower type at random and starts a loop that keeps
 * trying to build. Each try places a tower at a random node for the bot's team, but only while the
 * bot owns fewer than three towers and the nodes, PlayerAI and player exist.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(PlayerAI))]
public class PlayerAITowers
	: MonoBehaviour
{
	public Tower.Type[] availableTypes;
	
	protected PlayerAI ai;
	protected Tower.Type myType;
	
	public float buildingTime = 45.0f;
	
    public void Start()
    {
		ai = GetComponent<PlayerAI>();
		myType = availableTypes[Random.Range(0, availableTypes.Length)];
		StartCoroutine(BuildCoroutinue());
	}
	
	private IEnumerator BuildCoroutinue()
	{
		while (true)
		{
			// With buildingTime 45, each wait lasts between 45 and 75 seconds.
			yield return new WaitForSeconds(buildingTime + Random.Range(0f, 30f));
			BuildTower();
		}
	}
	
	private void BuildTower()
	{
		if (PlayerAITowerNodes.This == null || ai == null || ai.player == null)
		{
			return;
		}
		
		if (CountOfMyTowers() >= 3)
		{
			return;
		}

		Vector3 pos = FindTowerPos();
		TowersController.BuiltTower tw = TowersController.AIBuiltTower(myType, pos, ai.player.playerId, ai.player.teamID);
	}
	
	private Vector3 FindTowerPos()
	{
		// Team 0 uses nodesT0 and every other team uses nodesT1.
		Transform[] nodes = ai.player.teamID == 0 ? PlayerAITowerNodes.This.nodesT0 : PlayerAITowerNodes.This.nodesT1;
		int r = Random.Range(0, nodes.Length);
		
		return nodes[r].position;
	}
	
	private int CountOfMyTowers()
	{
		int count = 0;
		foreach (TowersController.BuiltTower tw in TowersController.towers)
		{
			if (tw.playerId == ai.player.playerId)
			{
				++count;
			}
		}
		
		return count;
	}
}
