using UnityEngine;

/// <summary>
/// The craft machine of the armory. gun2Craft names the gun class to craft: "" is nothing,
/// null a random gun. OnCraft asks the server to craft it; when the answer comes, lastCraftedGun
/// holds the new gun (null on failure) and the armory's CraftEndCallBack runs.
/// </summary>
public class CraftGunPanel : MonoBehaviour {
	public UILabel gunNameLabel;
	public UILabel priceLabel;

	[HideInInspector]
	public ArmoryPanel armory;
	[HideInInspector]
	public string gun2Craft = string.Empty;
	[HideInInspector]
	public int price;
	[HideInInspector]
	public GunController.SpecificGun lastCraftedGun;

	bool crafting;

	// True from OnCraft until the server's answer; the armory blocks its buttons meanwhile.
	public bool IsCrafting {
		get { return crafting; }
	}

	// Shows what the machine is set to craft and for how much.
	public void UpdateMachine() {
		if (gunNameLabel != null)
			gunNameLabel.text = gun2Craft == null ? "Random gun" : gun2Craft;
		if (priceLabel != null)
			priceLabel.text = price.ToString();
	}

	/// <summary>
	/// The server takes the price and rolls the gun; gun2Craft is read now, as the armory clears
	/// it right after this call.
	/// </summary>
	public void OnCraft() {
		if (crafting || gun2Craft == string.Empty)
			return;
		crafting = true;
		lastCraftedGun = null;
		PlayFabInventoryCtrl.CraftGun(gun2Craft, price, CraftEnd);
	}

	// The inventory, and so GunController.ownedGuns, is already reloaded with the new gun.
	void CraftEnd(bool result, GunController.SpecificGun craftedGun) {
		crafting = false;
		if (result && craftedGun != null) {
			lastCraftedGun = craftedGun;
			StatisticCtrl.CraftedGun(craftedGun);
			TutorialEventsCtrl.SetEvent(TutorialEventsCtrl.TutorialGlobalEvents.GlobalEvent_NewGunCrafted.ToString(), true);
		}
		if (armory != null)
			armory.CraftEndCallBack();
	}
}
