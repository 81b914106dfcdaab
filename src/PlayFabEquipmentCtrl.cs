/*
 * Saves and loads five string lists of the player's loadout in PlayFab user data as public
 * key-value pairs. Each list is flattened into a count key plus one key per index, then rebuilt
 * from those keys on load. Both paths notify onUpdateEquipment after a success.
 */
using System.Collections.Generic;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;

public class PlayFabEquipmentCtrl
{

	public delegate void CallBack(bool result);
	public delegate void LoadCallBack(bool result, string[] towers, string[] abilities, string[] guns, string[] reinforcement, string[] talents);
	public delegate void OnUpdateEquipment();
	public static OnUpdateEquipment onUpdateEquipment = null;
	/// <summary>
	/// Set after the first successful load.
	/// </summary>
	public static bool loaded;

	void Test()
	{

	}

	public static void Save(string[] towers, string[] abilities, string[] guns, string[] reinforcement, string[] talents, CallBack callBack)
	{
		// More details on the Data methods can be found here: https://api.playfab.com/Documentation/Client/method/UpdateUserData
		var dataPacket = new Dictionary<string, string>();
		EmbedArray(towers, "towers", dataPacket);
		EmbedArray(abilities, "abilities", dataPacket);
		EmbedArray(guns, "guns", dataPacket);
		EmbedArray(reinforcement, "reinforcement", dataPacket);
		EmbedArray(talents, "talents", dataPacket);

		PlayFabClientAPI.ProcessApiCallback<UpdateUserDataResult> onResult = (UpdateUserDataResult result) =>
			{
			callBack(true);
			if(onUpdateEquipment != null)
			{
				onUpdateEquipment();
			}
			};

		PlayFab.ErrorCallback onError = (PlayFab.PlayFabError error) =>
			{
			PlayFabCtrl.onError(error);
			callBack(false);
			};

		// Public permission lets other players read these keys.
		PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest()
		                                {
			Data = dataPacket,
			Permission = UserDataPermission.Public
		}, onResult, onError);
	}

	public static void Load(LoadCallBack callBack)
	{
		PlayFabClientAPI.ProcessApiCallback<GetUserDataResult> onResult = (GetUserDataResult result) =>
		{
			Dictionary<string, UserDataRecord>  data = result.Data;
			string [] towers = ReachArray("towers", data);
			string [] abilities = ReachArray("abilities", data);
			string [] guns = ReachArray("guns", data);
			string [] reinforcement = ReachArray("reinforcement", data);
			string [] talents = ReachArray("talents", data);
			loaded = true;
			callBack(true, towers, abilities, guns, reinforcement, talents);
			if(onUpdateEquipment != null)
			{
				onUpdateEquipment();
			}};
		
		PlayFab.ErrorCallback onError = (PlayFab.PlayFabError error) =>
		{
			PlayFabCtrl.onError(error);
			// On failure, all five arrays are null.
			callBack(false, null, null, null, null, null);
		};

		PlayFabClientAPI.GetUserData(new GetUserDataRequest(), onResult, onError);
	}

	/// <summary>
	/// Example: towers ["a","b"] gives towerssCount = "2", towers0 = "a" and towers1 = "b". A null
	/// array is stored with count 0.
	/// </summary>
	static void EmbedArray(string[] array, string itemName, Dictionary<string, string> dict)
	{
		int length = array != null ? array.Length : 0;
		dict[itemName + "sCount"] = length.ToString();
		for(int i = 0; i < length; i++)
		{
			dict[itemName + i] = array[i];
		}
	}

	/// <summary>
	/// A missing count key gives an empty array, and a missing index key leaves a null slot. Only
	/// indexes below the stored count are read, so keys left by a longer earlier save are ignored.
	/// int.Parse throws on a non-numeric count.
	/// </summary>
	static string[] ReachArray(string itemName, Dictionary<string, UserDataRecord> dict)
	{
		if(!dict.ContainsKey(itemName + "sCount"))
		{
			return new string[0];
		}
		int length = int.Parse(dict[itemName + "sCount"].Value);
		string[] array = new string[length];
		for(int i = 0; i < length; i++)
		{
			if(!dict.ContainsKey(itemName + i))
			{
				continue;
			}

			array[i] = dict[itemName + i].Value;
		}

		return array;
	}
}
