/*
 * A gun buff that registers a heal factor on the gun's fire controller. The static ProcessHeal
 * hook then heals the shooter by a share of the damage dealt, but only when the hit's custom table
 * carries the heal-strike key.
 */
using UnityEngine;
using System.Collections;
using System;

public class AffectorHealStrikes : Affector, PlayerGunController.IGunBufAffector {
	public const string HEAL_STRIKE = "healstrike";
	public float healFactor = 0.1f;
	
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
		fireCtrl.AddHealFactor(healFactor);
	}

	public static void ProcessHeal(float healthDmg, Health targetHealth, UnitBase who, Hashtable custom) {
		if(custom == null || !custom.Contains(HEAL_STRIKE)) {
			return;
		}
		if(who != null) {
			// The value is unboxed as float, so it must be stored as a boxed float. For example,
			// factor 0.1 on 40 damage heals 4.
			float healAmmount = (float)custom[HEAL_STRIKE] * healthDmg;
			if(healAmmount > 0) {
				who.Heal(healAmmount, who, null);
			}

			// The green label appears only when debug text is on. It appears even when the heal
			// amount is zero or below.
			if(NGUIEventTextController.showDebugText) {
				NGUIEventTextController.AddText(
					new NGUIEventTextController.NGUIEventText("Heal " + ((int)healAmmount).ToString(), 28, Color.green, Vector3.up * 3f, 1.5f, 0.2f, 0.5f, false), 
					targetHealth.transform.position + new Vector3(UnityEngine.Random.Range(-1f, 1f), 0f, UnityEngine.Random.Range(-1f, 1f)), false, true);
			}
		}
	}
}
