/*
 * Mirrors the player's PlayFab inventory and performs gun selling, gun crafting, purchases and
 * catalog loading. A refresh stores the whole inventory, keeps only valid "guns" items in a
 * separate list, hands their custom data to GunController and then fires the update event. Selling
 * and crafting run the server-side "sellItem" and "craftItem" scripts and then refresh. Crafting
 * relies on that refresh to find the new gun by its instance id. All state is static and is
 * written only from PlayFab callbacks.
 */
using System;
using PlayFab;
using PlayFab.ClientModels;
using System.Collections.Generic;
using UnityEngine;

public class PlayFabInventoryCtrl
{
    /// <summary>
    /// On failure, craftedGun is left null.
    /// </summary>
    public delegate void CraftCallBack(bool result, GunController.SpecificGun craftedGun = null);
    public delegate void OnUpdateInventory();
    /// <summary>
    /// Fired after each successful inventory refresh, once the gun list and GunController have been
    /// reloaded.
    /// </summary>
    public static OnUpdateInventory onUpdateInventory;
    /// <summary>
    /// The full inventory returned by the last successful fetch.
    /// </summary>
    static List<ItemInstance> inventorySnapshot = new List<ItemInstance>();
    /// <summary>
    /// The subset of the snapshot that passed ValidateGun. It is rebuilt on every refresh.
    /// </summary>
    static List<ItemInstance> guns = new List<ItemInstance>();
    public static List<CatalogItem> catalogItems = new List<CatalogItem>();
    /// <summary>
    /// Builds a new list on each read, holding each gun's CustomData in the same order as the gun
    /// list.
    /// </summary>
    static List<Dictionary<string, string>> GunsData
    {
        get
        {
            var result = new List<Dictionary<string, string>>();
            foreach (var item in guns)
            {
                result.Add(item.CustomData);
            }
            return result;
        }
    }
    public static void SellGun(string uniqueId, int sellReturnGold, PlayFabCtrl.CallBack callBack)
    {
        // The id searched for is the "id" entry in the item's custom data, not its PlayFab
        // instance id.
        var gunItem = FindGun(uniqueId);
        if (gunItem == null)
        {
            Debug.LogError("Can't find gun item! " + uniqueId);
            callBack(false);
            return;
        }
        // Only items that track uses are checked here; an item with no RemainingUses value passes.
        if (gunItem.RemainingUses.HasValue && gunItem.RemainingUses.Value <= 0)
        {
            Debug.LogError(" RemainingUses <= 0 " + uniqueId);
            callBack(false);
            return;
        }
        var request = new RunCloudScriptRequest()
        {
            ActionId = "sellItem",
            Params = new
            {
                key = gunItem.ItemInstanceId
            }
        };
        PlayFabClientAPI.RunCloudScript(request,
            (RunCloudScriptResult result) =>
        {
            // The callback fires before the inventory and currency refreshes finish, so anything
            // it reads still holds the old values.
            callBack(true);
            UpdateInventory();
            PlayFabUserInfoCtrl.UpdateUserInfo();
            Debug.Log("sell return value: " + result.Results.ToString());
        }, 
         (error) =>
        {
            PlayFabCtrl.onError(error);
            callBack(false);
        }, null);
    }
    public static void SellDefectedGun(ItemInstance gunItem, PlayFabCtrl.CallBack callBack = null)
    {
        // Only logs the item and player id and reports false to the callback; no request is sent.
        Debug.LogError("Need sell defected gun! item: " + gunItem + " PlayFabId: " + PlayFabCtrl.PlayFabId);
        if (callBack != null)
            callBack(false);
    }
    static ItemInstance FindGun(string uniqueId)
    {
        foreach (var item in guns)
        {
            // The key check keeps items without an "id" entry from throwing KeyNotFoundException.
            if (item.CustomData.ContainsKey("id") && item.CustomData["id"] == uniqueId)
                return item;
        }
        return null;
    }
    public static void UpdateInventory(PlayFabCtrl.CallBack callBack = null)
    {
        var request = new GetUserInventoryRequest();

        PlayFabClientAPI.GetUserInventory(request,
        (result) =>
        {
            // The order matters: the snapshot, the gun list and GunController are all updated
            // before the event and callback run, so listeners see the new data.
            inventorySnapshot = result.Inventory;
            SplitInventory();
            GunController.LoadGuns(GunsData);
            if (onUpdateInventory != null)
                onUpdateInventory();
            if (callBack != null)
                callBack(true);
        },
            (error) =>
            {
                PlayFabCtrl.onError(error);
                if (callBack != null)
                    callBack(false);
            },
            null
            );
    }
    static void SplitInventory()
    {
        // Clearing first stops guns from a previous fetch from lingering.
        guns.Clear();
        foreach (var item in inventorySnapshot)
        {
            if (ValidateGun(item))
                guns.Add(item);
        }
    }
    private static bool ValidateGun(ItemInstance gunItem)
    {
        if (gunItem == null)
            return false;
        // Any item whose class is not exactly "guns" is ignored.
        if (gunItem.ItemClass != "guns")
            return false;
        // A gun with no custom data cannot be parsed, so it is logged, passed to SellDefectedGun
        // and left out of the list.
        if (gunItem.CustomData == null || gunItem.CustomData.Count == 0)
        {
            Debug.LogError("Sell deffected gun! : " + gunItem.ItemId + " " + gunItem.ItemInstanceId);
            SellDefectedGun(gunItem);
            return false;
        }
        return true;
    }

    public static void CraftGun(string gunName, int price, CraftCallBack callBack)
    {
        var request = new RunCloudScriptRequest()
        {
            ActionId = "craftItem",
            Params = new
            {
                name = gunName
            }
        };
        PlayFabClientAPI.RunCloudScript(request, (result) =>
        {
            // The script result is read as a flat string map. It must contain "status" equal to
            // "OK", and also "ItemInstanceId" for the lookup below.
            Dictionary<string, string> arrayResult = PlayFab.SimpleJson.DeserializeObject<Dictionary<string, string>>(result.Results.ToString());
            if (arrayResult == null || !arrayResult.ContainsKey("status") || arrayResult["status"] != "OK")
            {
                Debug.LogError("crafting error no OK: " + result.Results.ToString());
                callBack(false);
                return;
            }
            PlayFabUserInfoCtrl.UpdateUserInfo();
            // Runs after the inventory refresh, so guns already holds the newly crafted item if
            // the server granted it.
            PlayFabCtrl.CallBack updateCallBack = (inventoryResult) =>
            {
                if (inventoryResult)
                {
                    try
                    {
                        // A missing "ItemInstanceId" key throws here and is handled by the catch
                        // below as a failed craft.
                        string ItemInstanceId = arrayResult["ItemInstanceId"];
                        foreach (var gun in guns)
                        {
                            if (gun.ItemInstanceId == ItemInstanceId)
                            {
                                // The matching gun's custom data is parsed into the gun
                                // description passed back to the caller.
                                callBack(true, GunController.ParceSpecific(gun.CustomData));
                                return;
                            }
                        }
                        callBack(false);
                        Debug.LogError("Cant find crafted gun in inventory! " + ItemInstanceId);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("crafting error: " + e);
                        callBack(false);
                    }
                }
                else
                    callBack(false);
            };
            UpdateInventory(updateCallBack);
            Debug.Log("and return value: " + result.Results.ToString());
        }, (error) =>
        {
            Debug.Log("Error calling helloWorld in Cloud Script:");
            Debug.Log(error.ErrorMessage);
            callBack(false);
        }, null);
    }

    public static void PurchaseItem(string itemId, string virtualCurrency, int price, PlayFabCtrl.CallBack callBack)
    {
        PlayFabClientAPI.ProcessApiCallback<PurchaseItemResult> successCallBack = (result) =>
        {
            // Success requires exactly one granted item; anything else is reported as failure.
            if (result.Items == null || result.Items.Count != 1)
            {
                callBack(false);
                return;
            }
            // The currency refresh is started but not awaited, so the callback can run before the
            // balances update.
            PlayFabUserInfoCtrl.UpdateUserInfo();
            callBack(true);

        };
        ErrorCallback errorCallback = (error) =>
        {
            Debug.LogError("Buying item: " + itemId + " ERROR: " + error.ErrorMessage);
            PlayFabCtrl.onError(error);
            callBack(false);
        };

        PurchaseItem(itemId, virtualCurrency, price, successCallBack, errorCallback);
    }
    /// <summary>
    /// Sends the purchase with caller-supplied callbacks; the public overload above wraps this one
    /// with its own.
    /// </summary>
    protected static void PurchaseItem(string itemId, string virtualCurrency, int price, PlayFabClientAPI.ProcessApiCallback<PurchaseItemResult> successCallBack, ErrorCallback errorCallback)
    {
        var request = new PurchaseItemRequest { ItemId = itemId, VirtualCurrency = virtualCurrency, Price = price };
        PlayFabClientAPI.PurchaseItem(request, successCallBack, errorCallback);
    }
    public static void UpdateCatalog(PlayFabCtrl.CallBack callBack = null)
    {
        PlayFabClientAPI.ProcessApiCallback<GetCatalogItemsResult> successCallBack = (result) =>
        {
            // Replaces the cached catalog with the server's list.
            catalogItems = result.Catalog;
            if (callBack != null)
                callBack(true);
        };

        ErrorCallback errorCallback = (error) =>
        {
            Debug.LogError("Update store ERROR: " + error.ErrorMessage);
            PlayFabCtrl.onError(error);
            if (callBack != null)
                callBack(false);
        };
        
        var request = new GetCatalogItemsRequest();
        PlayFabClientAPI.GetCatalogItems(request, successCallBack, errorCallback);
    }

}
