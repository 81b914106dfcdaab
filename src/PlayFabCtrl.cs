/*
 * Wraps the PlayFab client API for login, registration, title data, news and the Photon token,
 * storing the session results in static fields. After a login, LoadBasik chains inventory, then
 * equipment, then friends and user info, then the Photon token, and reports through one callback.
 * Listeners subscribe to onChange, onNewsUpdated and onLogOut. Errors are formatted once and sent
 * to the log and the on-screen monitor. Awake must run before AddDebugMessage, which reads the
 * instance's debug flags.
 */
using UnityEngine;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;

public class PlayFabCtrl : MonoBehaviour
{
    /// <summary>
    /// Title data key whose value is the minimum game version clients must have.
    /// </summary>
    public const string TITLE_DATA_MINIMAL_VERSION = "minimalBuildVersion";
    public static OnChange onChange;
    
    public static OnChange onNewsUpdated;
    
    public static OnChange onLogOut;
    
    public delegate void CallBack(bool result);

    public delegate void CallBackWithError(bool result, string errorMessage = null);

    public delegate void OnChange();
    
    /// <summary>
    /// Set in Awake. AddDebugMessage reads the debug switches through it.
    /// </summary>
    private static PlayFabCtrl This;
    public string titleId;
    public bool debugLog;
    public bool debugLogToMonitor = true;
    
    public static Dictionary<string, string> titleData = new Dictionary<string, string>();
    
    public static List<TitleNewsItem> titleNews = new List<TitleNewsItem>();

    private static string playFabId;
    private static string sessionTicket;
    private static string _photonCustomAuthenticationToken;
    private static string _userName;

    /// <summary>
    /// Returns its input unchanged, so callers can log and pass on the same text, as onError does.
    /// </summary>
    public static string AddDebugMessage(string message)
    {
        if(This.debugLogToMonitor)
        {
            NGUIPlayFabMonitor.AddDebugMessage(message);
        }

        if(This.debugLog)
        {
            Debug.Log(message);
        }

        return message;
    }

    /// <summary>
    /// Exceptions from onChange listeners are logged rather than thrown, so they do not escape into
    /// the PlayFab callback that triggered the change.
    /// </summary>
    protected static void ProcessChange()
    {
        try
        {
            if(onChange != null)
            {
                onChange();
            }
        }catch(System.Exception e)
        {
            Debug.LogError(e);
        }
    }

    public static bool isLogged
    {
        get
        {
            return PlayFabClientAPI.IsClientLoggedIn();
        }
    }
    
    public static string PlayFabId
    {
        get
        {
            return playFabId;
        }
    }
    
    public static string SessionTicket
    {
        get
        {
            return sessionTicket;
        }
    }
    
    public static string PhotonCustomAuthenticationToken
    {
        get
        {
            return _photonCustomAuthenticationToken;
        }
    }
    
    public static string UserName
    {
        get
        {
            return _userName;
        }
    }

    void Awake()
    {
        This = this;
        // Must be set before any PlayFabClientAPI call, because the login and register requests
        // read TitleId from these settings.
        PlayFabSettings.TitleId = titleId;
    }

    /// <summary>
    /// When not logged in, this reports false at once. Otherwise the catalog, Cloud Script URL and
    /// news load alongside while the callback waits for the chain. A failed inventory or equipment
    /// load reports false; on success, the result is that of the Photon token request. onChange
    /// fires after each step.
    /// </summary>
    public static void LoadBasik(CallBack callBack)
    {
        if(!isLogged)
        {
            callBack.Invoke(false);
            return;
        }
        
        CallBack onInventory = (bool inventoryResult) =>
        {
            if(!inventoryResult)
            {
                callBack.Invoke(false);
                ProcessChange();
                return;
            }

            Equipment.CallBack onEquipment = (bool equipResult) =>
                                              {
                if(!equipResult)
                {
                    callBack.Invoke(false);
                }
                else
                {
                    AddDebugMessage("success load equipment.");
                    // Friends and user info are started without waiting for them.
                    PlayFabFriendsCtrl.UpdateFriendList(null);
                    PlayFabUserInfoCtrl.UpdateUserInfo(null, true);
                    GetPhotonToken(callBack);
                }
                ProcessChange();
            };

            AddDebugMessage("success update inventory.");
            Equipment.Load(onEquipment);
            ProcessChange();
        };

        AddDebugMessage("success login playfab.");
        PlayFabInventoryCtrl.UpdateInventory(onInventory);
        PlayFabInventoryCtrl.UpdateCatalog(null);
        ProcessChange();
        InitCloudScript();
        UpdateTitleNews();
    }

    /// <summary>
    /// Fetches title data and compares its minimalBuildVersion with the running build through
    /// PhotonNet.ValidateGameVersion. A missing key and a failed request also report false, each
    /// with its own message for the player.
    /// </summary>
    public static void ValidateVersion(CallBackWithError callBack)
    {
        CallBackWithError onTitleData = (bool result, string errorMessage) =>
        {
            if(result)
            {
                if(titleData.ContainsKey(TITLE_DATA_MINIMAL_VERSION))
                {
                    bool r = PhotonNet.ValidateGameVersion(titleData[TITLE_DATA_MINIMAL_VERSION]);
                    if(r)
                    {
                        callBack(true);
                    }else
                    {
                        callBack(false, "Your version of the game is outdated. Please, download the latest version.");
                    }
                    return;
                }
                callBack(false, "Sorry, we experienced some troubles. Please, launch the game later.");
                Debug.LogError("Sorry, we have some trouble. Please launch game later.");
                return;
            }else
            {
                callBack(false, errorMessage);
                return;
            }
        };
        UpdateTitleData(onTitleData);
    }

    private static void UpdateTitleData(CallBackWithError callBack)
    {
        var request = new GetTitleDataRequest();
        PlayFabClientAPI.ProcessApiCallback<GetTitleDataResult> onTitleData = (GetTitleDataResult result) =>
        {
            // Replaces the whole dictionary, so keys absent on the server disappear locally.
            titleData = result.Data;
            callBack(true);
        };
        ErrorCallback onFailure = (PlayFabError error) =>
        {
            onError(error);
            callBack(false, error.ErrorMessage);
        };

        PlayFabClientAPI.GetTitleData(request, onTitleData, onFailure);
    }

    /// <summary>
    /// On success, stores the news list, then calls the optional callback and the onNewsUpdated
    /// listeners.
    /// </summary>
    private static void UpdateTitleNews(CallBack callBack = null)
    {
        var request = new GetTitleNewsRequest();
        PlayFabClientAPI.ProcessApiCallback<GetTitleNewsResult> onNews = (GetTitleNewsResult result) =>
                                          {
            titleNews = result.News;
            if(callBack != null)
            {
                callBack(true);
            }
            if(onNewsUpdated != null)
            {
                onNewsUpdated();
            }
        };
        ErrorCallback onFailure = (PlayFabError error) =>
                                 {
            onError(error);
            if(callBack != null)
            {
                callBack(false);
            }
        };
        
        PlayFabClientAPI.GetTitleNews(request, onNews, onFailure);
    }

    /// <summary>
    /// Only requests the URL. A result is ignored, and a failure is logged with the player id.
    /// </summary>
    private static void InitCloudScript()
    {
        GetCloudScriptUrlRequest request = new GetCloudScriptUrlRequest();
        request.Testing = false;
        PlayFabClientAPI.GetCloudScriptUrl(request, (result) => { }, (error) => {
            Debug.LogError("Failed to retrieve Cloud Script URL " + playFabId);
        });
    }

    private static void GetPhotonToken(CallBack callBack)
    {
        var request = new GetPhotonAuthenticationTokenRequest();
        // Trim drops surrounding whitespace from the app id in the Photon settings before it is
        // sent.
        request.PhotonApplicationId = PhotonNetwork.PhotonServerSettings.AppID.Trim();
        PlayFabClientAPI.ProcessApiCallback<GetPhotonAuthenticationTokenResult> resultCallback = (GetPhotonAuthenticationTokenResult result) =>
        {
            _photonCustomAuthenticationToken = result.PhotonCustomAuthenticationToken;
            AddDebugMessage("success get photon token.");
            callBack(true);
        };
        ErrorCallback onFailure = (PlayFabError error) => 
        {
            onError(error);
            callBack(false);
        };
        PlayFabClientAPI.GetPhotonAuthenticationToken(request, resultCallback, onFailure);
    }
    
    /// <summary>
    /// On success, stores the PlayFab id, user name and session ticket before calling back, so
    /// LoadBasik can run next. Both outcomes notify onChange after the callback.
    /// </summary>
    public static void LoginWithPlayFab(string userName, string password, CallBackWithError callBack)
    {
        PlayFabClientAPI.ProcessApiCallback<LoginResult> onLogon = (LoginResult result) => 
        {
            playFabId = result.PlayFabId;
            _userName = userName;
            sessionTicket = result.SessionTicket;
            callBack(true);
            ProcessChange();
        };
		
        ErrorCallback onFailure = (PlayFabError error) => 
        {
            onError(error);
            callBack(false, ParsePlayFabError(error));
            ProcessChange();
        };
        
        var request = new LoginWithPlayFabRequest()
        {
            TitleId = PlayFabSettings.TitleId,
            Username = userName,
            Password = password
        };
        
        PlayFabClientAPI.LoginWithPlayFab(request, onLogon, onFailure);
    }
    
    /// <summary>
    /// Clears the stored id, user name and Photon token, logs out of chat and disconnects Photon,
    /// then notifies onChange and onLogOut in that order.
    /// </summary>
    public static void LogOut()
    {
        playFabId = string.Empty;
        _userName = string.Empty;
        _photonCustomAuthenticationToken = string.Empty;
        PhotonChatCtrl.LogOut();
        PhotonConnectionCtrl.Disconnect();
        ProcessChange();
        if(onLogOut != null)
        {
            onLogOut();
        }
    }

    /// <summary>
    /// Follows the same flow as LoginWithPlayFab. With RequireBothUsernameAndEmail set to false, a
    /// user name and password are enough.
    /// </summary>
    public static void RegisterPlayFabUser(string userName, string password, CallBackWithError callBack)
    {
        PlayFabClientAPI.ProcessApiCallback<RegisterPlayFabUserResult> onResult = (RegisterPlayFabUserResult result) => 
        {
            playFabId = result.PlayFabId;
            _userName = userName;
            sessionTicket = result.SessionTicket;
            callBack(true);
            ProcessChange();
        };

        ErrorCallback onFailure = (PlayFabError error) => 
        {
            onError(error);
            callBack(false, ParsePlayFabError(error));
            ProcessChange();
        };
            
        var request = new RegisterPlayFabUserRequest
        {
            TitleId = PlayFabSettings.TitleId,
            Username = userName,
            Password = password,
            RequireBothUsernameAndEmail = false
        };
            
        PlayFabClientAPI.RegisterPlayFabUser(request, onResult, onFailure);
    }

    /// <summary>
    /// Formats the error, records it through AddDebugMessage and also logs it as a Unity error.
    /// </summary>
    public static void onError(PlayFabError error)
    {
        Debug.LogError(AddDebugMessage(ParsePlayFabError(error)));
    }

    /// <summary>
    /// Builds a header from the HTTP code and message, then adds one line per detail string.
    /// Example: code 400, message "Invalid input" and details {Username: ["too short"]} give "Error
    /// 400: Invalid input" followed by a line "too short".
    /// </summary>
    static string ParsePlayFabError(PlayFabError error)
    {
        string errorMessage = string.Format("Error {0}: {1}", error.HttpCode, error.ErrorMessage);
        if(error.ErrorDetails != null)
        {
            foreach(List<string> list in error.ErrorDetails.Values)
            {
                foreach(string message in list)
                {
                    errorMessage += "\n" + message;
                }
            }
        }
        return errorMessage;
    }


}
