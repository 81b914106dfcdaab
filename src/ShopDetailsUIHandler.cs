/*
 * Product tile for bundles: on enable it finds its catalog item, shows the price the way the base
 * tile does, and adds the amount of rewardCurrencyName currency that the bundle grants.
 */
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;

//Donate shop UI
public class ShopDetailsUIHandler : ShopProductUIHandler
{
    public UILabel rewardLabel;
    public string rewardCurrencyName = "GD";

    protected override void OnEnable()
    {
        foreach (var item in PlayFabInventoryCtrl.catalogItems)
        {
            if (item.ItemId == productId)
            {
                if (itsVirtualCurrency)
                {
                    productPrice = (int)item.VirtualCurrencyPrices[productCurrencyName];
                }
                else
                {
                    productPrice = (int)item.RealCurrencyPrices[productCurrencyName];
                }

                // dividePriceTo is a float, so a price of 199 with a divisor of 100 shows 1.99.
                priceObj.GetComponentInChildren<UILabel>().text = (productPrice / dividePriceTo).ToString("G");
                rewardLabel.text = ((int)item.Bundle.BundledVirtualCurrencies[rewardCurrencyName]).ToString();
                return;
            }
        }

    }
}
