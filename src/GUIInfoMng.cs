/*
 * Each frame, if gunInfoText is set, shows the current gun as "magazine / reserve", with "unlimet"
 * in place of any unlimited count.
 */
using UnityEngine;

public class GUIInfoMng : MonoBehaviour
{
	public GameObject player;
	public GUIText gunInfoText;

	private PlayerGunController shootController;

	// Use this for initialization
	void Start ()
	{
		shootController = player.GetComponent<PlayerGunController>();
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (gunInfoText)
		{
			FireCtrlBase fireCtrl = shootController.GetGun().fireCtrl;

			string ammo = "";
			if (fireCtrl.UnlimitedMagazine)
				ammo += "unlimet";
			else 
				ammo += fireCtrl.magazineBulletCount.ToString();
			
			ammo += " / ";
			
			if (fireCtrl.UnlimitedAmmo)
				ammo += "unlimet";
			else 
				ammo += fireCtrl.bulletCount.ToString();
			
			gunInfoText.text = ammo;
		}
	}
}
