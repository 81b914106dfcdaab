/*
 * Numeric ids for in-game buttons, grouped with gaps (0 to 5, 10 to 11, 50 to 54), so the values
 * are not contiguous.
 */
#pragma warning disable
using UnityEngine;

public enum IngameButtons {
	Btn_TowerGround = 0,
	Btn_TowerAir = 1,
	Btn_TowerRocket = 2,
	Btn_TowerTesla = 3,
	Btn_TowerFlame = 4,
	Btn_TowerUniversal = 5,
	Btn_TowerNum = 10,
	Btn_Tactics = 11,
	Btn_CancelTower = 50,
	Btn_UpgradeTower = 51,
	Btn_SellTower = 52,
	Btn_ThrowWeapon = 53,
	Btn_SwitchGun = 54
}
