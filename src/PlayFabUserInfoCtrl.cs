/*
 * Caches the player's virtual currency balances from PlayFab and derives a level and accumulated
 * action points from the "EX" balance. A currency refresh stores the balances, recomputes the
 * level and then notifies listeners. The level queries read the per-level costs in
 * LevelingSystem.Levels. It also reports end-of-game totals to the "finishGame" server script,
 * then refreshes. Private user data can be saved and loaded under chosen keys.
 */
using PlayFab;
using PlayFab.ClientModels;
using System.Collections.Generic;
using UnityEngine;

public class PlayFabUserInfoCtrl
{
    public delegate void OnUpdateCurrency();
    public static OnUpdateCurrency onUpdateCurrency;
    /// <summary>
    /// Balances keyed by currency code. The whole dictionary is replaced on each refresh.
    /// </summary>
    static Dictionary<string, int> userCurrencyBalances = new Dictionary<string, int>();
    /// <summary>
    /// Sum of the action points of every level this account has reached.
    /// </summary>
    static int actionPoints;
    static int level;
    /// <summary>
    /// The PlayFab id that level and actionPoints were last computed for.
    /// </summary>
    static string pointsOwner;

    public static int GetCurrency(string currencyName)
    {
        // An unknown currency reads as 0.
        if (userCurrencyBalances.ContainsKey(currencyName))
            return userCurrencyBalances[currencyName];
        return 0;
    }

    public static void UpdateUserInfo(PlayFabCtrl.CallBack callBack = null, bool updateCurrency = true)
    {
        // Only virtual currency is requested, and only when updateCurrency is set.
        var request = new GetUserCombinedInfoRequest()
        {
            GetAccountInfo = false,
            GetInventory = false,
            GetVirtualCurrency = updateCurrency,
            GetUserData = false,
            GetReadOnlyData = false,
            PlayFabId = PlayFabCtrl.PlayFabId
        };

        PlayFabClientAPI.GetUserCombinedInfo(request,
            (result) =>
            {
                if (updateCurrency)
                {
                    userCurrencyBalances = result.VirtualCurrency;
                    // The level is recomputed before the event so listeners see it consistent with
                    // the new balances.
                    RecalculateLevel();
                    if (onUpdateCurrency != null)
                        onUpdateCurrency();
                }
                if (callBack != null)
                    callBack(true);
            },
            (error) =>
            {
                PlayFabCtrl.onError(error);
                if (callBack != null)
                    callBack(false);
            }
        );
    }

    public static int nextLevelPoints
    {
        get
        {
            // -1 means the player is already at the last level.
            if (level + 1 >= LevelingSystem.Levels.Length)
                return -1;
            return LevelingSystem.Levels[level + 1].pointsForLevelUp;
        }
    }
    public static int LevelPointsToLevel(int toLevel)
    {
        if (toLevel >= LevelingSystem.Levels.Length)
            return -1;
        return LevelingSystem.Levels[toLevel].pointsForLevelUp;
    }
    static int pointsToLevel(int level)
    {
        // Sums the costs of levels below the clamped level. For example, with costs
        // [0,100,200,300], level 2 gives 0+100 = 100.
        level = Mathf.Clamp(level, 0, LevelingSystem.Levels.Length - 1);

        int points = 0;
        for (int i = 0; i < level; i++)
        {
            points += LevelingSystem.Levels[i].pointsForLevelUp;
        }
        return points;
    }
    public static int currentLevelPoints
    {
        get
        {
            // Experience earned within the current level. With costs [0,100,200,300] and EX 250,
            // the level is 1 and pointsToLevel(2) is 100, so this returns 150.
            return levelPoints - pointsToLevel(level + 1);
        }
    }
    public static int currentLevel
    {
        get
        {
            return level;
        }
    }
    public static int maxLevel
    {
        get
        {
            return LevelingSystem.Levels.Length - 1;
        }
    }
    public static int points
    {
        get { return actionPoints; }
        set { actionPoints = value; }
    }
    static int levelPoints
    {
        // Experience is stored as the "EX" virtual currency; a missing entry counts as 0.
        get { return userCurrencyBalances.ContainsKey("EX") ? userCurrencyBalances["EX"] : 0; }
    }
    public static void OnFinishGame()
    {
        int gold = PlayerLevelGold.accumulatedGold;
        int points = PlayerLevelPoints.accumulatedPoints;
        var request = new RunCloudScriptRequest()
        {
            ActionId = "finishGame",
            Params = new
            {
                gold = gold,
                points = points
            }
        };
        PlayFabClientAPI.ProcessApiCallback<RunCloudScriptResult> successCallBack = (result) =>
        {
            // A refresh follows so the server-side gold and experience changes show up in the
            // cache.
            UpdateUserInfo();
            UnityEngine.Debug.Log("onfinish return value: " + result.Results.ToString());
        };
        ErrorCallback errorCallback = (error) =>
        {
            PlayFabCtrl.onError(error);
        };
        PlayFabClientAPI.RunCloudScript(request, successCallBack, errorCallback);
    }

    // Each level reached gives its action points once; another account starts from its own levels.
    static void RecalculateLevel()
    {
        // For the same account, the previous level is kept so its rewards are not paid again. For
        // a new account, -1 makes the loop below pay from level 0, after actionPoints is reset.
        int reached = pointsOwner == PlayFabCtrl.PlayFabId ? level : -1;
        if (reached < 0)
            actionPoints = 0;
        pointsOwner = PlayFabCtrl.PlayFabId;
        level = 0;
        int restPoints = levelPoints;
        // Subtracts each next level's cost while the remaining points cover it. EX 250 with costs
        // [0,100,200,300] stops at level 1 with 150 left.
        while (level + 1 < LevelingSystem.Levels.Length && restPoints >= LevelingSystem.Levels[level + 1].pointsForLevelUp)
        {
            restPoints -= LevelingSystem.Levels[level + 1].pointsForLevelUp;
            level ++;
        }
        // Adds rewards only for newly reached levels. Going from level 1 to 3 adds the rewards of
        // levels 2 and 3, and a lower level adds nothing.
        for (int i = reached + 1; i <= level && i < LevelingSystem.Levels.Length; i++)
            actionPoints += LevelingSystem.Levels[i].actionPoints;
    }

    public delegate void LoadPrivateDataCallBack(bool result, Dictionary<string, UserDataRecord> dict);
    /// <summary>
    /// Sends the given pairs as private user data.
    /// </summary>
    public static void SavePrivateData(Dictionary<string, string> dict, PlayFabCtrl.CallBack callBack)
    {
        PlayFabClientAPI.ProcessApiCallback<UpdateUserDataResult> successCallBack = (UpdateUserDataResult result) =>
        {
            if (callBack != null)
                callBack(true);
        };

        ErrorCallback errorCallback = (error) =>
        {
            PlayFabCtrl.onError(error);
            if (callBack != null)
                callBack(false);
        };

        PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest()
        {
            Data = dict,
            Permission = UserDataPermission.Private
        },
            successCallBack,
            errorCallback
            );
    }

    public static void LoadPrivateData(List<string> keys, LoadPrivateDataCallBack callBack)
    {
        PlayFabClientAPI.ProcessApiCallback<GetUserDataResult> successCallBack = (result) =>
        {
            // The returned records are keyed by the requested data keys.
            var dict = result.Data;
            if (callBack != null)
                callBack(true, dict);
        };

        ErrorCallback errorCallback = (error) =>
        {
            PlayFabCtrl.onError(error);
            if (callBack != null)
                callBack(false, null);
        };

        PlayFabClientAPI.GetUserData(new GetUserDataRequest()
        {
            Keys = keys
        },
            successCallBack,
            errorCallback
        );
    }

}
