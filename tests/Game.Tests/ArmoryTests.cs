using System.Linq;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using Xunit;

// The armory lists owned guns and gun classes, crafts a gun through the cloud script (GD taken) and sells
// one (GD returned).
public class ArmoryTests : EngineTest
{
	static ArmoryPanel armory { get { return MenuPanels.armory; } }

	static string[] Guns(UIGrid grid)
	{
		return grid.GetChildList().Select(t => t.GetComponent<WeaponUIHandler>()).Select(h => h.specificGun != null ? h.specificGun.prototype : h.gunClass.name).ToArray();
	}

	static void Craft()
	{
		MenuPanels.Click(MenuPanels.craftButton);
		Host.RunUntil(() => !armory.craftPanel.IsCrafting, 100);
		Host.Frame();
	}

	[Fact]
	public void CraftTakesTheGoldAndAddsTheGunSellGivesGoldBack()
	{
		MenuPanels.Open("carol");
		MenuPanels.Click(MenuPanels.armoryButton);
		Assert.Equal(new[] { "Shotgun", "Sword" }, Guns(armory.available2Craft));
		Assert.Empty(Guns(armory.yourGuns));
		Assert.Equal("Shotgun parts", armory.gunName.text);

		Craft();
		Assert.Equal(400, PlayFabUserInfoCtrl.GetCurrency("GD"));
		Assert.Equal("400", armory.money.detailsLabel.text);
		Assert.Equal(new[] { "Shotgun" }, Guns(armory.yourGuns));
		Assert.Equal("Shotgun", GunController.ownedGuns.Single().prototype);
		Assert.Equal("Your Shotgun", armory.gunName.text);

		MenuPanels.Click(MenuPanels.sellButton);
		MenuPanels.Click(MenuPanels.confirmYes);
		Host.RunUntil(() => PlayFabUserInfoCtrl.GetCurrency("GD") == 440, 100);
		Host.Frame();
		Assert.Equal("440", armory.money.detailsLabel.text);
		Assert.Empty(Guns(armory.yourGuns));
		Assert.Empty(GunController.ownedGuns);
	}

	// A class above the player's level cannot be crafted until the level is reached; a craft without the GD fails.
	[Fact]
	public void CraftNeedsTheClassLevelAndTheGold()
	{
		MenuPanels.Open("dave");
		MenuPanels.Click(MenuPanels.armoryButton);
		MenuPanels.Click(armory.available2Craft.GetChild(1).gameObject);
		Assert.Equal("Sword parts", armory.gunName.text);
		Assert.Equal("Requires\nlevel 1", armory.requiresLevelLabel.text);
		Craft();
		Assert.Empty(GunController.ownedGuns);

		// After a craft the new gun is selected: the class is chosen again for the next one.
		for (int i = 0; i < 6; i++)
		{
			MenuPanels.Click(armory.available2Craft.GetChild(0).gameObject);
			Craft();
		}
		Assert.Equal(5, Guns(armory.yourGuns).Length);
		Assert.Equal("0", armory.money.detailsLabel.text);
		Assert.Equal("Shotgun parts", armory.gunName.text);
		Assert.False(armory.craftPanel.IsCrafting);
		Assert.True(armory.craftButton.isEnabled);

		// A match won: 100 points reach the second level and 100 GD come with them.
		PlayFabClientAPI.RunCloudScript(new RunCloudScriptRequest { ActionId = "finishGame", Params = new { gold = 100, points = 100 } }, r => PlayFabUserInfoCtrl.UpdateUserInfo(), PlayFabCtrl.onError);
		Host.RunUntil(() => PlayFabUserInfoCtrl.currentLevel == 1, 100);
		MenuPanels.Click(MenuPanels.armoryBack);
		MenuPanels.Click(MenuPanels.armoryButton);
		MenuPanels.Click(armory.available2Craft.GetChild(1).gameObject);
		Assert.False(armory.requiresLevelLabel.gameObject.activeSelf);
		Craft();
		Assert.Equal(1, GunController.ownedGuns.Count(g => g.prototype == "Sword"));
		Assert.Equal(0, PlayFabUserInfoCtrl.GetCurrency("GD"));
	}
}
