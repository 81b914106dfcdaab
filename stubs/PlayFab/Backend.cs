// Stand-in for the PlayFab service (server, not rebuilt): accounts, data, currencies, inventory, friends, cloud script; state beside PlayerPrefs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;

namespace PlayFab
{
	class BackendException : Exception
	{
		public PlayFabError error;
		public BackendException(int httpCode, string message, string field = null, string detail = null) : base(message)
		{
			error = new PlayFabError { HttpCode = httpCode, ErrorMessage = message };
			if (field != null) error.ErrorDetails = new Dictionary<string, List<string>> { { field, new List<string> { detail } } };
		}
	}

	// The title's configuration (PlayFabTitle.json).
	class TitleConfig
	{
		public Dictionary<string, string> TitleData = new Dictionary<string, string>();
		public List<TitleNewsItem> News = new List<TitleNewsItem>();
		public Dictionary<string, int> StartingBalances = new Dictionary<string, int>();
		public List<CatalogItem> Catalog = new List<CatalogItem>();
		public CraftRules Craft = new CraftRules();
	}
	class CraftRules
	{
		public int RandomGunPrice;
		public int SellReturn;
		public Dictionary<string, GunStats> Guns = new Dictionary<string, GunStats>();
	}
	class GunStats
	{
		public float DamageMin, DamageMax, ReloadTimeMin, ReloadTimeMax;
		public int ClipSizeMin, ClipSizeMax;
	}

	// The service's state (saved as JSON).
	class BackendState { public Dictionary<string, Account> Accounts = new Dictionary<string, Account>(); }
	class Account
	{
		public string PlayFabId, Username, PasswordHash, SessionTicket;
		public Dictionary<string, StoredRecord> Data = new Dictionary<string, StoredRecord>();
		public Dictionary<string, int> Currency = new Dictionary<string, int>();
		public List<ItemInstance> Inventory = new List<ItemInstance>();
		public List<string> Friends = new List<string>();
	}
	class StoredRecord { public string Value; public bool Public; }

	/// <summary>
	/// The service itself runs in this process, and every call acts at once on one JSON file in the
	/// data folder; PlayFab's real service is a remote server that the client reaches over the web.
	/// </summary>
	static class Backend
	{
		const string TitleFile = "PlayFabTitle.json";
		const string StateFile = "PlayFabBackend.json";
		static TitleConfig title;
		static BackendState state;
		static string statePath;
		static Random random = new Random();

		static TitleConfig Title
		{
			get
			{
				if (title == null) title = JsonConvert.DeserializeObject<TitleConfig>(File.ReadAllText(FindTitleFile()));
				return title;
			}
		}

		// Beside the assembly (copied to the output), or in stubs/PlayFab/ of a folder above it.
		static string FindTitleFile()
		{
			string path = Path.Combine(AppContext.BaseDirectory, TitleFile);
			if (File.Exists(path)) return path;
			for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
			{
				path = Path.Combine(dir.FullName, "stubs", "PlayFab", TitleFile);
				if (File.Exists(path)) return path;
			}
			throw new FileNotFoundException("PlayFab title configuration not found", TitleFile);
		}

		// The state lives in the engine's data folder; it is read again whenever that folder changes.
		static BackendState State
		{
			get
			{
				string path = Path.Combine(UnityEngine.Application.persistentDataPath ?? "", StateFile);
				if (state == null || path != statePath)
				{
					statePath = path;
					state = File.Exists(path) ? JsonConvert.DeserializeObject<BackendState>(File.ReadAllText(path)) : new BackendState();
				}
				return state;
			}
		}

		static void Save() { File.WriteAllText(statePath, JsonConvert.SerializeObject(state, Formatting.Indented)); }

		static T Copy<T>(T value) { return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value)); }

		static string NewId(int bytes) { return Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)); }

		static string Hash(string password) { return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password ?? ""))); }

		static Account FindByName(string username)
		{
			return State.Accounts.Values.FirstOrDefault(a => string.Equals(a.Username, username, StringComparison.OrdinalIgnoreCase));
		}

		public static bool HasSession(string ticket)
		{
			return ticket != null && State.Accounts.Values.Any(a => a.SessionTicket == ticket);
		}

		static Account Session(string ticket)
		{
			var account = ticket == null ? null : State.Accounts.Values.FirstOrDefault(a => a.SessionTicket == ticket);
			if (account == null) throw new BackendException(401, "Must be logged in to call this method");
			return account;
		}

		static string StartSession(Account account)
		{
			// A ticket here never expires, and each login replaces the account's earlier ticket,
			// so that earlier ticket stops working; PlayFab's session tickets expire after a
			// while.
			account.SessionTicket = account.PlayFabId + "-" + NewId(16);
			Save();
			return account.SessionTicket;
		}

		// ---- accounts ----
		public static RegisterPlayFabUserResult Register(string username, string password)
		{
			if (string.IsNullOrEmpty(username) || username.Length < 3 || username.Length > 20)
				throw new BackendException(400, "Invalid input parameters", "Username", "The username must be between 3 and 20 characters long.");
			if (string.IsNullOrEmpty(password) || password.Length < 6 || password.Length > 100)
				throw new BackendException(400, "Invalid input parameters", "Password", "The password must be between 6 and 100 characters long.");
			if (FindByName(username) != null) throw new BackendException(400, "The username is not available.");
			string id;
			do id = NewId(8); while (State.Accounts.ContainsKey(id));
			var account = new Account { PlayFabId = id, Username = username, PasswordHash = Hash(password) };
			foreach (var pair in Title.StartingBalances) account.Currency[pair.Key] = pair.Value;
			State.Accounts[id] = account;
			return new RegisterPlayFabUserResult { PlayFabId = id, SessionTicket = StartSession(account) };
		}

		public static LoginResult Login(string username, string password)
		{
			var account = FindByName(username);
			if (account == null) throw new BackendException(400, "User not found.");
			if (account.PasswordHash != Hash(password)) throw new BackendException(400, "Invalid username or password.");
			return new LoginResult { PlayFabId = account.PlayFabId, SessionTicket = StartSession(account) };
		}

		public static GetPhotonAuthenticationTokenResult PhotonToken(string ticket, string appId)
		{
			var account = Session(ticket);
			return new GetPhotonAuthenticationTokenResult { PhotonCustomAuthenticationToken = "photon-" + account.PlayFabId + "-" + NewId(8) };
		}

		// ---- title ----
		public static GetTitleDataResult TitleData(string ticket)
		{
			Session(ticket);
			return new GetTitleDataResult { Data = Copy(Title.TitleData) };
		}

		public static GetTitleNewsResult TitleNews(string ticket)
		{
			Session(ticket);
			return new GetTitleNewsResult { News = Copy(Title.News) };
		}

		public static GetCatalogItemsResult Catalog(string ticket)
		{
			Session(ticket);
			return new GetCatalogItemsResult { Catalog = Copy(Title.Catalog) };
		}

		// ---- user data ----
		public static UpdateUserDataResult UpdateUserData(string ticket, Dictionary<string, string> data, bool isPublic)
		{
			var account = Session(ticket);
			if (data != null)
				foreach (var pair in data)
				{
					if (pair.Value == null) account.Data.Remove(pair.Key);
					else account.Data[pair.Key] = new StoredRecord { Value = pair.Value, Public = isPublic };
				}
			Save();
			return new UpdateUserDataResult();
		}

		public static GetUserDataResult GetUserData(string ticket, List<string> keys)
		{
			var account = Session(ticket);
			var data = new Dictionary<string, UserDataRecord>();
			foreach (var pair in account.Data)
				if (keys == null || keys.Count == 0 || keys.Contains(pair.Key))
					data[pair.Key] = new UserDataRecord { Value = pair.Value.Value };
			return new GetUserDataResult { Data = data };
		}

		public static GetUserCombinedInfoResult CombinedInfo(string ticket, GetUserCombinedInfoRequest request)
		{
			var account = Session(ticket);
			if (!string.IsNullOrEmpty(request.PlayFabId) && request.PlayFabId != account.PlayFabId)
			{
				if (!State.Accounts.TryGetValue(request.PlayFabId, out account)) throw new BackendException(400, "User not found.");
			}
			// Only the currencies are returned here; the account info, inventory and user data
			// that the request's other flags ask for are left unfilled, though the real service
			// returns them.
			return new GetUserCombinedInfoResult { VirtualCurrency = request.GetVirtualCurrency ? Copy(account.Currency) : null };
		}

		// ---- inventory and currencies ----
		public static GetUserInventoryResult Inventory(string ticket)
		{
			var account = Session(ticket);
			return new GetUserInventoryResult { Inventory = Copy(account.Inventory), VirtualCurrency = Copy(account.Currency) };
		}

		static int Balance(Account account, string currency)
		{
			int value;
			return account.Currency.TryGetValue(currency, out value) ? value : 0;
		}

		static void Pay(Account account, string currency, int price)
		{
			if (Balance(account, currency) < price)
				throw new BackendException(400, "Insufficient funds: " + price + " " + currency + " needed, " + Balance(account, currency) + " held.");
			account.Currency[currency] = Balance(account, currency) - price;
		}

		static ItemInstance Grant(Account account, string itemId, string itemClass, Dictionary<string, string> customData)
		{
			var item = new ItemInstance { ItemId = itemId, ItemClass = itemClass, ItemInstanceId = NewId(8), CustomData = customData };
			account.Inventory.Add(item);
			return item;
		}

		public static PurchaseItemResult Purchase(string ticket, string itemId, string currency, int price)
		{
			var account = Session(ticket);
			var item = Title.Catalog.FirstOrDefault(c => c.ItemId == itemId);
			if (item == null) throw new BackendException(400, "Item not found in the catalog: " + itemId);
			uint listed;
			if (currency == null || item.VirtualCurrencyPrices == null || !item.VirtualCurrencyPrices.TryGetValue(currency, out listed))
				throw new BackendException(400, "Item " + itemId + " is not for sale in virtual currency " + currency);
			if (listed != price) throw new BackendException(400, "Wrong price: " + itemId + " costs " + listed + " " + currency);
			Pay(account, currency, price);
			var bought = Grant(account, item.ItemId, item.ItemClass, null);
			if (item.Bundle != null && item.Bundle.BundledVirtualCurrencies != null)
				foreach (var pair in item.Bundle.BundledVirtualCurrencies) account.Currency[pair.Key] = Balance(account, pair.Key) + (int)pair.Value;
			Save();
			return new PurchaseItemResult { Items = new List<ItemInstance> { Copy(bought) } };
		}

		// ---- friends ----
		public static AddFriendResult AddFriend(string ticket, string friendUsername)
		{
			var account = Session(ticket);
			var friend = FindByName(friendUsername);
			if (friend == null) throw new BackendException(400, "User not found: " + friendUsername);
			if (friend == account) throw new BackendException(400, "You cannot add yourself as a friend.");
			if (account.Friends.Contains(friend.PlayFabId)) throw new BackendException(400, "Users are already friends.");
			account.Friends.Add(friend.PlayFabId);
			Save();
			return new AddFriendResult { Created = true };
		}

		public static GetFriendsListResult Friends(string ticket)
		{
			var account = Session(ticket);
			var list = new List<FriendInfo>();
			foreach (var id in account.Friends)
			{
				Account friend;
				if (State.Accounts.TryGetValue(id, out friend)) list.Add(new FriendInfo { FriendPlayFabId = id, Username = friend.Username });
			}
			return new GetFriendsListResult { Friends = list };
		}

		// ---- cloud script ----
		public static GetCloudScriptUrlResult CloudScriptUrl(string ticket)
		{
			Session(ticket);
			// This is always the same local address, while the real service returns the title's
			// own CloudScript endpoint.
			return new GetCloudScriptUrlResult { Url = "http://localhost/cloudscript" };
		}

		/// <summary>
		/// Only the three action names below are handled, by fixed code here, and any other name
		/// gives an error; the real service runs whatever handlers the title has uploaded as
		/// CloudScript.
		/// </summary>
		public static RunCloudScriptResult RunCloudScript(string ticket, string actionId, object parameters)
		{
			var account = Session(ticket);
			var args = parameters == null ? new JObject() : JObject.FromObject(parameters);
			JObject results;
			if (actionId == "craftItem") results = CraftItem(account, (string)(args["itemName"] ?? args["name"]));
			else if (actionId == "sellItem") results = SellItem(account, (string)args["key"]);
			else if (actionId == "finishGame") results = FinishGame(account, (int?)args["gold"] ?? 0, (int?)args["points"] ?? 0);
			else throw new BackendException(400, "Cloud script action not found: " + actionId);
			Save();
			return new RunCloudScriptResult { Results = results, ActionLog = actionId + ": " + results.ToString(Formatting.None) };
		}

		// A named gun costs its catalog price in GD; no name crafts a random gun at the random price.
		static JObject CraftItem(Account account, string gunName)
		{
			int price;
			if (string.IsNullOrEmpty(gunName))
			{
				var names = Title.Craft.Guns.Keys.ToList();
				gunName = names[random.Next(names.Count)];
				price = Title.Craft.RandomGunPrice;
			}
			else
			{
				var item = Title.Catalog.FirstOrDefault(c => c.ItemId == gunName && c.ItemClass == "guns");
				uint listed;
				if (item == null || !Title.Craft.Guns.ContainsKey(gunName) || item.VirtualCurrencyPrices == null || !item.VirtualCurrencyPrices.TryGetValue("GD", out listed))
					throw new BackendException(400, "Gun cannot be crafted: " + gunName);
				price = (int)listed;
			}
			Pay(account, "GD", price);
			var s = Title.Craft.Guns[gunName];
			var data = new Dictionary<string, string>();
			data["id"] = "gun-" + NewId(8);
			data["prototype"] = gunName;
			data["damage"] = (s.DamageMin + (float)random.NextDouble() * (s.DamageMax - s.DamageMin)).ToString();
			data["clipSize"] = random.Next(s.ClipSizeMin, s.ClipSizeMax + 1).ToString();
			data["reloadTime"] = (s.ReloadTimeMin + (float)random.NextDouble() * (s.ReloadTimeMax - s.ReloadTimeMin)).ToString();
			data["perksCount"] = "0";
			var gun = Grant(account, gunName, "guns", data);
			return new JObject { { "status", "OK" }, { "ItemInstanceId", gun.ItemInstanceId } };
		}

		static JObject SellItem(Account account, string key)
		{
			var item = account.Inventory.FirstOrDefault(i => i.ItemInstanceId == key);
			if (item == null) throw new BackendException(400, "Item not in inventory: " + key);
			account.Inventory.Remove(item);
			account.Currency["GD"] = Balance(account, "GD") + Title.Craft.SellReturn;
			return new JObject { { "status", "OK" }, { "GD", Title.Craft.SellReturn } };
		}

		static JObject FinishGame(Account account, int gold, int points)
		{
			if (gold < 0 || points < 0) throw new BackendException(400, "finishGame: gold and points cannot be negative.");
			account.Currency["GD"] = Balance(account, "GD") + gold;
			account.Currency["EX"] = Balance(account, "EX") + points;
			return new JObject { { "status", "OK" }, { "GD", account.Currency["GD"] }, { "EX", account.Currency["EX"] } };
		}
	}
}
