/*
 * Builds a tower of the set type in front of the local player. First, it removes that player's
 * oldest towers of this type until fewer than maxTowersCount remain. It runs only when the owner
 * is the local player, and collapsing only logs an error.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AffectorTowerCreate : Affector {
	public Tower.Type towerType;
	public Vector3 buildOffceet;
	public int maxTowersCount = 3;
	
	public override void StartAf() {
		base.StartAf();
		curentTime = 0f;

		if (Player.localPlayer.gameObject != owner) {
			return;
		}

		List<TowersController.BuiltTower> towers = new List<TowersController.BuiltTower>();
		foreach (TowersController.BuiltTower t in TowersController.towers) {
			if (t.playerId == Player.localPlayer.playerId && t.tower.towerType == this.towerType) {
				towers.Add(t);
			}
		}

		if(towers.Count >= maxTowersCount) {
			// A lower uniqueId is treated as older. With a limit of 3 and three existing towers,
			// the lowest-id tower goes, leaving two before the build.
			towers.Sort(delegate(TowersController.BuiltTower x, TowersController.BuiltTower y) {
                return x.tower.uniqueId.CompareTo(y.tower.uniqueId);
            });
			while(towers.Count >= maxTowersCount) {
				DestroyTower(towers[0]);
				towers.RemoveAt(0);
			}
		}

		// RotateTowards with an unbounded angle step and a zero magnitude step turns buildOffceet
		// to the owner's forward while keeping its length.
		TowersController.BuiltTower towerCreated = TowersController.BuildTower(towerType, owner.transform.position + Vector3.RotateTowards(buildOffceet, owner.transform.forward, float.MaxValue, 0f));
	}

	/// <summary>
	/// Only bomb towers can be removed, by exploding them. Other types log an error but are still
	/// dropped from the local list.
	/// </summary>
	protected void DestroyTower(TowersController.BuiltTower bt) {
		if(bt.tower.towerType == Tower.Type.Type_Bomb) {
			bt.tower.GetComponent<TowerBomb>().Explode();
		} else {
			Debug.LogError("Can't destroy tower: " + bt.tower + " " + bt.tower.towerType);
		}
	}
	
	public override void UpdateAf() {
	}
	
	public override void EndAf() {
	}
	
	public override void CollapseWith(Affector af) {
		Debug.LogError("mine affector not for merge!");
	}
}
