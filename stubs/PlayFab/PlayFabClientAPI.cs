// Stand-in for PlayFab's client SDK (PlayFabClientAPI, PlayFabError, PlayFabSettings): calls answer from the in-process Backend.
using System;
using System.Collections.Generic;
using PlayFab.ClientModels;

namespace PlayFab
{
	public delegate void ErrorCallback(PlayFabError error);

	public class PlayFabError
	{
		public int HttpCode;
		public string ErrorMessage;
		public Dictionary<string, List<string>> ErrorDetails;
	}

	public static class PlayFabSettings
	{
		public static string TitleId;
	}

	public static class PlayFabClientAPI
	{
		public delegate void ProcessApiCallback<TResult>(TResult result);

		// The session ticket of this client; the Backend knows which account holds it.
		static string sessionTicket;
		static PlayFabClientAPI() { UnityEngine.Host.resetting += () => sessionTicket = null; }

		public static bool IsClientLoggedIn() { return Backend.HasSession(sessionTicket); }

		// Does the work now and delivers the answer on the next frame, as a web call would.
		static void Call<T>(Func<T> work, ProcessApiCallback<T> resultCallback, ErrorCallback errorCallback)
		{
			T result = default(T);
			PlayFabError error = null;
			try { result = work(); }
			catch (BackendException e) { error = e.error; }
			UnityEngine.Host.Post(() =>
			{
				if (error != null) { if (errorCallback != null) errorCallback(error); }
				else if (resultCallback != null) resultCallback(result);
			});
		}

		/// <summary>
		/// The request's TitleId and the customData argument are not read here, whereas PlayFab's
		/// SDK fails the call when no title id is set.
		/// </summary>
		public static void RegisterPlayFabUser(RegisterPlayFabUserRequest request, ProcessApiCallback<RegisterPlayFabUserResult> resultCallback, ErrorCallback errorCallback, object customData = null)
		{
			Call(() =>
			{
				var r = Backend.Register(request.Username, request.Password);
				sessionTicket = r.SessionTicket;
				return r;
			}, resultCallback, errorCallback);
		}

		public static void LoginWithPlayFab(LoginWithPlayFabRequest request, ProcessApiCallback<LoginResult> resultCallback, ErrorCallback errorCallback, object customData = null)
		{
			Call(() =>
			{
				var r = Backend.Login(request.Username, request.Password);
				sessionTicket = r.SessionTicket;
				return r;
			}, resultCallback, errorCallback);
		}

		public static void GetPhotonAuthenticationToken(GetPhotonAuthenticationTokenRequest request, ProcessApiCallback<GetPhotonAuthenticationTokenResult> resultCallback, ErrorCallback errorCallback, object customData = null)
		{
			Call(() => Backend.PhotonToken(sessionTicket, request.PhotonApplicationId), resultCallback, errorCallback);
		}

		public static void GetTitleData(GetTitleDataRequest request, ProcessApiCallback<GetTitleDataResult> resultCallback, ErrorCallback errorCallback, object customData = null)
		{
			Call(() => Backend.TitleData(sessionTicket), resultCallback, errorCallback);
		}

		public static void GetTitleNews(GetTitleNewsRequest request, ProcessApiCallback<GetTitleNewsResult> resultCallback, ErrorCallback errorCallback, object customData = null)
		{
			Call(() => Backend.TitleNews(sessionTicket), resultCallback, errorCallback);
		}

		public static void UpdateUserData(UpdateUserDataRequest request, ProcessApiCallback<UpdateUserDataResult> resultCallback, ErrorCallback errorCallback, object customData = null)
		{
			Call(() => Backend.UpdateUserData(sessionTicket, request.Data, request.Permission == UserDataPermission.Public), resultCallback, errorCallback);
		}

		public static void GetUserData(GetUserDataRequest request, ProcessApiCallback<GetUserDataResult> resultCallback, ErrorCallback errorCallback, object customData = null)
		{
			Call(() => Backend.GetUserData(sessionTicket, request.Keys), resultCallback, errorCallback);
		}

		public static void GetUserCombinedInfo(GetUserCombinedInfoRequest request, ProcessApiCallback<GetUserCombinedInfoResult> resultCallback, ErrorCallback errorCallback, object customData = null)
		{
			Call(() => Backend.CombinedInfo(sessionTicket, request), resultCallback, errorCallback);
		}

		public static void GetCatalogItems(GetCatalogItemsRequest request, ProcessApiCallback<GetCatalogItemsResult> resultCallback, ErrorCallback errorCallback, object customData = null)
		{
			Call(() => Backend.Catalog(sessionTicket), resultCallback, errorCallback);
		}

		public static void GetUserInventory(GetUserInventoryRequest request, ProcessApiCallback<GetUserInventoryResult> resultCallback, ErrorCallback errorCallback, object customData = null)
		{
			Call(() => Backend.Inventory(sessionTicket), resultCallback, errorCallback);
		}

		public static void PurchaseItem(PurchaseItemRequest request, ProcessApiCallback<PurchaseItemResult> resultCallback, ErrorCallback errorCallback, object customData = null)
		{
			Call(() => Backend.Purchase(sessionTicket, request.ItemId, request.VirtualCurrency, request.Price), resultCallback, errorCallback);
		}

		public static void AddFriend(AddFriendRequest request, ProcessApiCallback<AddFriendResult> resultCallback, ErrorCallback errorCallback, object customData = null)
		{
			Call(() => Backend.AddFriend(sessionTicket, request.FriendUsername), resultCallback, errorCallback);
		}

		public static void GetFriendsList(GetFriendsListRequest request, ProcessApiCallback<GetFriendsListResult> resultCallback, ErrorCallback errorCallback, object customData = null)
		{
			Call(() => Backend.Friends(sessionTicket), resultCallback, errorCallback);
		}

		public static void GetCloudScriptUrl(GetCloudScriptUrlRequest request, ProcessApiCallback<GetCloudScriptUrlResult> resultCallback, ErrorCallback errorCallback, object customData = null)
		{
			Call(() => Backend.CloudScriptUrl(sessionTicket), resultCallback, errorCallback);
		}

		public static void RunCloudScript(RunCloudScriptRequest request, ProcessApiCallback<RunCloudScriptResult> resultCallback, ErrorCallback errorCallback, object customData = null)
		{
			Call(() => Backend.RunCloudScript(sessionTicket, request.ActionId, request.Params), resultCallback, errorCallback);
		}
	}
}
