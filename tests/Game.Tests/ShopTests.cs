using UnityEngine;
using Xunit;

// The shop's products buy catalog items with virtual currency through PlayFabInventoryCtrl.
public class ShopTests : EngineTest
{
	static ShopPanel shop { get { return MenuPanels.shop; } }

	static void Buy()
	{
		MenuPanels.Click(MenuPanels.buyButton);
		Host.RunUntil(() => MenuPanels.buyButton.activeSelf, 100);
		Host.Frame();
	}

	[Fact]
	public void BuyingTheDetailsPackSpendsMoneyAndGivesDetails()
	{
		MenuPanels.Open("erin");
		MenuPanels.Click(MenuPanels.shopButton);
		Host.Frame();
		Assert.Equal("10", shop.btnBuyPriceLabel.text);

		Buy();
		Assert.Equal(0, PlayFabUserInfoCtrl.GetCurrency("MO"));
		Assert.Equal(1500, PlayFabUserInfoCtrl.GetCurrency("GD"));
	}

	// Short of the currency the purchase is refused: nothing is spent and the buy button comes back.
	[Fact]
	public void APurchaseShortOfCurrencyFails()
	{
		MenuPanels.Open("fred");
		MenuPanels.Click(MenuPanels.shopButton);
		shop.OnMenuClick(shop.menuBtnPremium);
		Host.Frame();
		Assert.Equal("50", shop.btnBuyPriceLabel.text);

		Buy();
		Assert.Equal(10, PlayFabUserInfoCtrl.GetCurrency("MO"));
		Assert.Equal(500, PlayFabUserInfoCtrl.GetCurrency("GD"));
		AssertLoggedError("Insufficient funds");
		Assert.False(shop.progressionSprite.activeSelf);
	}
}
