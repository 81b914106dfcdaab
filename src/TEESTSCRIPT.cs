/*
 * Handles debug keys. X requests the Cloud Script URL from PlayFab and V runs the craftItem Cloud
 * Script action with an item name, and both only log their outcome. Keypad 9 spawns a remote
 * player for the configured team at this object's position, using a newly allocated Photon view
 * ID, and switches it to AI control.
 */
using UnityEngine;

public class TEESTSCRIPT : Photon.MonoBehaviour {

	/// <summary>
	/// Team passed to the player spawned with keypad 9.
	/// </summary>
	public int team;

	void Awake () {
	
	}

	void Update () {
	
		if (Input.GetKeyDown(KeyCode.X)) {
			var request = new PlayFab.ClientModels.GetCloudScriptUrlRequest {
				Testing = false
			};
			PlayFab.PlayFabClientAPI.GetCloudScriptUrl(request, result => {
				Debug.Log("URL is set");
			}, error => {
				Debug.Log("Failed to retrieve Cloud Script URL");
			});
		}

		if (Input.GetKeyDown(KeyCode.V)) {
			var request = new PlayFab.ClientModels.RunCloudScriptRequest {
				ActionId = "craftItem",
				Params = new {
					itemName = "Machinegun"
				}
			};
			PlayFab.PlayFabClientAPI.RunCloudScript(request, result => {
				Debug.Log("Got log entries:");
				Debug.Log(result.ActionLog);
				Debug.Log("and return value: " + result.Results.ToString());
			}, error => {
				Debug.Log("Error calling helloWorld in Cloud Script:");
				Debug.Log(error.ErrorMessage);
			});
		}

		if(Input.GetKeyDown(KeyCode.Keypad9)){
			var p = Player.CreateRemotePlayer(transform.position, Quaternion.identity, team, PhotonNetwork.AllocateViewID(), 999, string.Empty);
			p.GetComponent<Player>().InitAI();
		}

	
	}
}
