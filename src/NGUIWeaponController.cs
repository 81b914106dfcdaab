/*
 * Shows the local player's ammo text each frame and cycles weapons with the Q key or
 * OnSwitchWeapon; HideAmmoLabel reaches the instance through This, which is set in Awake.
 */
using UnityEngine;

public class NGUIWeaponController : MonoBehaviour {
	
	static NGUIWeaponController This;
	
	public UILabel				gunLabel;
	
	public static void HideAmmoLabel() {
		This.gunLabel.enabled = false;
	}
	
	public void OnSwitchWeapon() {
		Player.localPlayer.gunController.ChooseNextGun();
	}
	
	void Awake() {
		This = this;
	}
	
	void Update() {
	
		if (Input.GetKeyDown(KeyCode.Q) ) {
			// Q does the same as the switch button.
			Player.localPlayer.gunController.ChooseNextGun(); 
		}
		
		UpdateAmmoHUD();
	}
	
	void UpdateAmmoHUD() {
		FireCtrlBase gun = Player.localPlayer.gunController.GetGun().fireCtrl;
		if (gun != null) {
			gunLabel.text = gun.AmmoInfo();
		} else {
			// Fallback text when the current gun has no fire controller.
			gunLabel.text = "gunInfo";
		}
	}
}
