/*
 * A gun buff that registers a critical-strike chance and multiplier on the fire controller found
 * in the gun's children. A static hook later shows a red "CRIT" damage label for hits whose custom
 * table carries the critical key. StartAf zeroes curentTime, and collapsing keeps the larger time.
 */
using UnityEngine;
using System.Collections;
using System;

public class AffectorCriticalStrikes : Affector, PlayerGunController.IGunBufAffector {
	/// <summary>
	/// Key looked up in a hit's custom Hashtable. ProcessCriticalDamage returns at once when the
	/// table is null or the key is absent.
	/// </summary>
	public const string CRITICAL = "critical";

	[Serializable]
	public class CriticalStricke {
		public float chance = 0.1f;
		public float multiplier = 2f;

		public CriticalStricke(float chance, float multiplier) {
			this.chance = chance;
			this.multiplier = multiplier;
		}
	}
	public float criticalChance = 0.1f;
	public float criticalMult = 2f;
	
	public override void StartAf() {
		curentTime = 0;
	}
	
	public override void UpdateAf() {
	}
	
	public override void EndAf() {
	}
	
	public override void CollapseWith(Affector af) {
		if (af.time > curentTime)
			curentTime = af.time;
	}

	public void UpplyToGun(GameObject gunObj) {
		FireCtrlBase fireCtrl = gunObj.GetComponentInChildren<FireCtrlBase>();
		if(fireCtrl == null) {
			Debug.LogError("Cant find Fire Ctrl in : " + gunObj.name);
		}
		fireCtrl.AddCritical(new CriticalStricke(criticalChance, criticalMult));
	}

	public static void ProcessCriticalDamage(float healthDmg, Health targetHealth, UnitBase who, Hashtable custom) {
		// Only the key's presence matters here, not its value. The label casts damage to int, so
		// 57.9 damage shows as "CRIT 57".
		if(custom == null || !custom.Contains(CRITICAL)) {
			return;
		}

		NGUIEventTextController.AddText(
			new NGUIEventTextController.NGUIEventText("CRIT " + ((int)healthDmg).ToString(), 38, Color.red, Vector3.up * 3f, 1.5f, 0.2f, 0.5f, false), 
			targetHealth.transform.position + new Vector3(UnityEngine.Random.Range(-1f, 1f), 0f, UnityEngine.Random.Range(-1f, 1f)), false, true);
	}
}
