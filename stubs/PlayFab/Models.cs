// Stand-in for PlayFab's client SDK request/result models (PlayFab.ClientModels): the fields the game reads and writes.
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
	/// <summary>
	/// These models keep only the fields written here; PlayFab's own request and result classes
	/// carry more, such as the account info, inventory and user data of a combined-info result.
	/// </summary>
	public class RegisterPlayFabUserRequest { public string TitleId; public string Username; public string Password; public bool? RequireBothUsernameAndEmail; }
	public class RegisterPlayFabUserResult { public string PlayFabId; public string SessionTicket; }
	public class LoginWithPlayFabRequest { public string TitleId; public string Username; public string Password; }
	public class LoginResult { public string PlayFabId; public string SessionTicket; }

	public class GetPhotonAuthenticationTokenRequest { public string PhotonApplicationId; }
	public class GetPhotonAuthenticationTokenResult { public string PhotonCustomAuthenticationToken; }

	public class GetTitleDataRequest { }
	public class GetTitleDataResult { public Dictionary<string, string> Data; }
	public class GetTitleNewsRequest { }
	public class GetTitleNewsResult { public List<TitleNewsItem> News; }
	public class TitleNewsItem { public string NewsId; public string Title; public string Body; }

	public enum UserDataPermission { Private, Public }
	public class UpdateUserDataRequest { public Dictionary<string, string> Data; public UserDataPermission? Permission; }
	public class UpdateUserDataResult { }
	public class GetUserDataRequest { public List<string> Keys; }
	public class GetUserDataResult { public Dictionary<string, UserDataRecord> Data; }
	public class UserDataRecord { public string Value; }

	public class GetUserCombinedInfoRequest
	{
		public string PlayFabId;
		public bool GetAccountInfo, GetInventory, GetVirtualCurrency, GetUserData, GetReadOnlyData;
	}
	public class GetUserCombinedInfoResult { public Dictionary<string, int> VirtualCurrency; }

	public class GetCatalogItemsRequest { }
	public class GetCatalogItemsResult { public List<CatalogItem> Catalog; }
	public class CatalogItem
	{
		public string ItemId;
		public string ItemClass;
		public Dictionary<string, uint> VirtualCurrencyPrices;
		public Dictionary<string, uint> RealCurrencyPrices;
		public CatalogItemBundleInfo Bundle;
		public CatalogItemConsumableInfo Consumable;
	}
	public class CatalogItemBundleInfo { public Dictionary<string, uint> BundledVirtualCurrencies; }
	public class CatalogItemConsumableInfo { public uint? UsagePeriod; }

	public class ItemInstance
	{
		public string ItemId;
		public string ItemInstanceId;
		public string ItemClass;
		public int? RemainingUses;
		public Dictionary<string, string> CustomData;
	}
	public class GetUserInventoryRequest { }
	public class GetUserInventoryResult { public List<ItemInstance> Inventory; public Dictionary<string, int> VirtualCurrency; }
	public class PurchaseItemRequest { public string ItemId; public string VirtualCurrency; public int Price; }
	public class PurchaseItemResult { public List<ItemInstance> Items; }

	public class AddFriendRequest { public string FriendUsername; }
	public class AddFriendResult { public bool Created; }
	public class GetFriendsListRequest { }
	public class GetFriendsListResult { public List<FriendInfo> Friends; }
	public class FriendInfo { public string FriendPlayFabId; public string Username; }

	public class GetCloudScriptUrlRequest { public bool? Testing; }
	public class GetCloudScriptUrlResult { public string Url; }
	public class RunCloudScriptRequest { public string ActionId; public object Params; }
	public class RunCloudScriptResult { public object Results; public string ActionLog; }
}
