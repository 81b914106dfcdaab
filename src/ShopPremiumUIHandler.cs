/*
 * Product tile for timed items: on enable it shows the catalog price like the base tile and, for
 * the Days display, the item's consumable usage period in days.
 */
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;

public class ShopPremiumUIHandler : ShopProductUIHandler
{

    public UILabel rewardLabel;
    public DisplayType displayType;

    [System.Serializable]
    public enum DisplayType
    {
        Days
    }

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

                priceObj.GetComponentInChildren<UILabel>().text = (productPrice / dividePriceTo).ToString("G");

                if (displayType == DisplayType.Days)
                {
                    // UsagePeriod is in seconds, so 2592000 divided by 86400 seconds per day shows
                    // 30 DAYS.
                    rewardLabel.text = item.Consumable.UsagePeriod/86400 + " DAYS";
                }
                // Only the first catalog item with a matching id is used.
                return;
            }
        }
    }
}
