/*
 * Keeps per-match kill and death counts for the local player and, every rpcPeriod seconds, sends
 * them to the other clients as a seven-element object array over a Photon RPC. The static calls go
 * through the instance stored in This, and the local record is created there too, so both depend
 * on Start having run. Receiving clients look up the sender by name in a list of other players'
 * records, create one on first contact, and overwrite its fields from the array. FinishGame
 * reports the local totals as GameAnalytics design events, plus the ability picks when equipment
 * is loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InGameStatisticCtrl : Photon.MonoBehaviour
{
    private static InGameStatisticCtrl This;

    /// <summary>
    /// The field order in Save must match Load index for index: name at 0, team at 1, the four kill
    /// counters at 2 to 5, and deathCount at 6.
    /// </summary>
    public class PlayerStatistic
    {
        public string name;
        public int team;
        public int kills_Players;
        public int kills_Reinforcements;
        public int kills_Monsters;
        public int kills_Towers;
        public int deathCount;

        /// <summary>
        /// Save reuses this one array, so each call overwrites and returns the same object rather
        /// than a fresh snapshot.
        /// </summary>
        private object[] data = new object[7];

        /// <summary>
        /// Each element is cast directly, so a shorter array, or an element at 1 to 6 that is not a
        /// boxed int, throws.
        /// </summary>
        public void Load( object[] data )
        {
            name = data[0] as string;
            team = ( int )data[1];
            kills_Players = ( int )data[2];
            kills_Reinforcements = ( int )data[3];
            kills_Monsters = ( int )data[4];
            kills_Towers = ( int )data[5];
            deathCount = ( int )data[6];
        }

        public object[] Save()
        {
            data[0] = name;
            data[1] = team;
            data[2] = kills_Players;
            data[3] = kills_Reinforcements;
            data[4] = kills_Monsters;
            data[5] = kills_Towers;
            data[6] = deathCount;
            return data;
        }
    }

    public List<GroupCtrl.Group> playerGroups;
    public List<GroupCtrl.Group> reinforcementGroups;
    public List<GroupCtrl.Group> monsterGroups;
    public List<GroupCtrl.Group> towerGroups;

    /// <summary>
    /// Only the local record is counted. The death is matched to it by name, and other players'
    /// deaths are ignored here, since their records are filled only from RPC data.
    /// </summary>
    public static void RecordPlayerDeath( Player player )
    {

        if (string.IsNullOrEmpty( player.name ))
        {
            Debug.Log( "NO NAME PERS" );
            return;
        }

        if (player.name == This._localPlayerStatistic.name)
        {
            This._localPlayerStatistic.deathCount++;
        }
    }

    private PlayerStatistic _localPlayerStatistic;

    public static PlayerStatistic localPlayerStatistic
    {
        get { return This._localPlayerStatistic; }
    }

    public static List<PlayerStatistic> otherPlayersStatistic
    {
        get { return This._otherPlayersStatistic; }
    }

    /// <summary>
    /// Records of remote players, filled only by RPCSynchInGameStatistic, with one entry per
    /// distinct name received.
    /// </summary>
    private List<PlayerStatistic> _otherPlayersStatistic = new List<PlayerStatistic>();

    /// <summary>
    /// Counts only kills whose killer is the local player's object. The target's group is checked
    /// against the lists in the order monster, reinforcement, player, tower, so a group listed in
    /// several counts only for the first match, and a group in none counts nothing.
    /// </summary>
    public static void RegisterKill( Health targetHealth, GameObject killer )
    {
        if (killer == null)
            return;

        if (killer == Player.localPlayer.gameObject)
        {
            if (This.monsterGroups.Contains( targetHealth.group ))
            {
                This._localPlayerStatistic.kills_Monsters++;
            }
            else
                if (This.reinforcementGroups.Contains( targetHealth.group ))
                {
                    This._localPlayerStatistic.kills_Reinforcements++;
                }
                else
                    if (This.playerGroups.Contains( targetHealth.group ))
                    {
                        This._localPlayerStatistic.kills_Players++;
                    }
                    else
                        if (This.towerGroups.Contains( targetHealth.group ))
                        {
                            This._localPlayerStatistic.kills_Towers++;
                        }
        }

    }

    /// <summary>
    /// Read once in Start when the coroutine begins, so later changes do not alter the running send
    /// interval.
    /// </summary>
    public float rpcPeriod = 5;

    void Start()
    {
        // This and the local record must exist before the coroutine's first send and before any
        // static call reaches them.
        This = this;
        _localPlayerStatistic = CreateLocalPlayerStatistic();

        StartCoroutine( SendCoroutine( rpcPeriod ) );

        if (GameState.activeState == GameState.State.InGame)
        {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "Session:State:Loaded" );
        }
    }

    /// <summary>
    /// The loop keeps sending while this stays true.
    /// </summary>
    private bool sending = true;

    private IEnumerator SendCoroutine( float period )
    {
        while (sending)
        {
            // The wait comes first, so the first broadcast goes out one period after Start, which
            // is 5 seconds with the default.
            yield return new WaitForSeconds( period );
            // The message is sent to Others only, so a client never stores its own record in the
            // other-players list.
            photonView.RPC( "RPCSynchInGameStatistic", PhotonTargets.Others, _localPlayerStatistic.name, _localPlayerStatistic.Save() );
        }
    }

    /// <summary>
    /// Acts as an upsert by name: the first message from a new player adds a record, and later
    /// messages overwrite all seven fields of that same record.
    /// </summary>
    [PunRPC]
    private void RPCSynchInGameStatistic( string playerName, object[] data )
    {
        var pstat = GetPlayerStatistic( playerName );
        if (pstat == null)
        {
            pstat = CreatePlayerStatistic( playerName );
            _otherPlayersStatistic.Add( pstat );
        }
        pstat.Load( data );
    }

    /// <summary>
    /// Linear search by name that returns null for a player not seen yet.
    /// </summary>
    private PlayerStatistic GetPlayerStatistic( string name )
    {
        foreach (var item in _otherPlayersStatistic)
        {
            if (item.name == name)
                return item;
        }
        return null;
    }

    private PlayerStatistic CreatePlayerStatistic( string name )
    {
        return new PlayerStatistic() {
            name = name,
        };
    }

    /// <summary>
    /// Reads name and teamID from Player.localPlayer, which must already exist when Start runs.
    /// </summary>
    private PlayerStatistic CreateLocalPlayerStatistic()
    {
        return new PlayerStatistic() {
            name = Player.localPlayer.name,
            team = Player.localPlayer.teamID,
        };
    }

    /// <summary>
    /// The events are sent in this order, and an exception from any of them is logged and skips the
    /// rest. Each ability pick is sent with 0 when lost is true and 1 otherwise.
    /// </summary>
    public static void FinishGame( bool lost )
    {
        try
        {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "Session:State:Finished" );
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "Session:Length", TimeCtrl.time );
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "Session:Expirience", PlayerLevelPoints.accumulatedPoints );
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "Session:LobbyGold", PlayerLevelGold.accumulatedGold );
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "Player:Death", localPlayerStatistic.deathCount );
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "Player:Kills:Players", localPlayerStatistic.kills_Players );
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "Player:Kills:Monsters", localPlayerStatistic.kills_Monsters );
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "Player:Kills:Reinforcements", localPlayerStatistic.kills_Reinforcements );
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "Player:Kills:Towers", localPlayerStatistic.kills_Towers );

            // Ability events are skipped entirely while equipment is not loaded.
            if (PlayFabEquipmentCtrl.loaded)
            {
                for (int i = 0; i < Equipment.Abilities.Length; i++)
                {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "Abilities:SessionPick:" + Equipment.Abilities[i], lost ? 0 : 1 );
                }
            }

        }
        catch (Exception ex)
        {
            Debug.LogError( ex );
        }
    }

}
