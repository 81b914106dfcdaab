/*
 * Carries object-targeted calls between clients in batches and brings joining or returning players
 * up to date through Photon. Objects register under a unique id. RPC packs the id and method name
 * into a shared RPCStream, which a coroutine flushes to other clients every rpcPeriod seconds.
 * Receivers route each call by SendMessage, or queue it until the object registers. On the master,
 * a player who sets needSynchStep1 gets a full state snapshot every two seconds until it clears
 * the flag. The game stays paused until all players are synched and loaded.
 */
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;

public class PhotonSynchCtrl : Photon.MonoBehaviour
{
    /// <summary>
    /// The single instance used by all static methods. It is null until Awake runs, so AddObject,
    /// RPC and the others must not be called before then.
    /// </summary>
    private static PhotonSynchCtrl This = null;
    
    public static bool needSynchWhenAllInited;

    /// <summary>
    /// Read once in Awake when the send coroutine starts, so later Inspector changes do not alter
    /// the flush interval.
    /// </summary>
    public float rpcPeriod = 0.5f;
    public int processOnUpdate = 10;

    /// <summary>
    /// A received call whose target id was not yet in the table. DispatchFor replays it when the
    /// object is registered.
    /// </summary>
    private struct UnhandledEvent
    {
        public string objId;
        public string method;
        public object[] parameters;
    }
    List<UnhandledEvent> unhandledEvents = new List<UnhandledEvent>();

    /// <summary>
    /// Maps unique id strings to registered GameObjects. It is nulled in OnDestroy, so later
    /// AddObject calls log an error and RemoveObject does nothing.
    /// </summary>
    System.Collections.Hashtable table;
    RPCStream rpcStream;
    bool sending = true;
    List<int> waitPlayerToSynch = new List<int>();
    /// <summary>
    /// Views that disconnected players owned, kept by PlayFab id so ownership can be given back
    /// when they rejoin.
    /// </summary>
    List<PlayerViewCash> cashViews = new List<PlayerViewCash>();
    /// <summary>
    /// Number of other players when WhenAllLoaded ran. It stays 0 before then, so the player-count
    /// check in UpdatePlayersSynch passes.
    /// </summary>
    int countOfPlayers;
    protected Coroutine _sendingDataCorotinue;
    /// <summary>
    /// Players waiting for a snapshot, held without duplicates. _sendingDataCorotinue holds the
    /// running resend loop, or null when none runs.
    /// </summary>
    protected List<int> _playersToSynch = new List<int>();

    void Awake()
    {
        This = this;
        table = new System.Collections.Hashtable();
        rpcStream = new RPCStream();
        StartCoroutine(SendCoroutine(rpcPeriod));
        StartCoroutine(UpdatePlayersSynchCorotinue());
    }

    void OnDestroy()
    {
        table = null;
    }

    IEnumerator SendCoroutine(float period)
    {
        while (sending)
        {
            yield return new WaitForSeconds(period);
            // Flushes everything queued since the last tick to all other clients, which receive it
            // in ReliableRPCPhotonSynchIncome.
            rpcStream.ReliableDispatch("ReliableRPCPhotonSynchIncome", photonView, PhotonTargets.Others);
        }
    }

    public static void AddObject(GameObject obj, string uniqueId)
    {
        if(This.table == null)
        {
            Debug.LogError("Not inited table A! " + obj + " " + uniqueId);
            return;
        }

        if(This.table.Contains(uniqueId))
        {
            Debug.LogError("Already added! " + obj + " " + uniqueId);
            return;
        }

        This.table[uniqueId] = obj;
    }

    public static void RemoveObject(string uniqueId)
    {
        if(This.table == null)
        {
            return;
        }

        This.table.Remove(uniqueId);
    }

    public static void DispatchFor(GameObject obj, string uniqueId)
    {
        // Replays queued calls for this id in arrival order. After RemoveAt the index steps back,
        // so the element that shifted into slot i is not skipped.
        for(int i = 0; i < This.unhandledEvents.Count; i++)
        {
            if(This.unhandledEvents[i].objId == uniqueId)
            {
                This.Dispatch(obj, This.unhandledEvents[i].method, This.unhandledEvents[i].parameters);
                This.unhandledEvents.RemoveAt(i);
                i--;
            }
        }
    }

    public static void RPC(string method, string objId, params object[] parameters)
    {
        // Slots 0 and 1 carry the target id and method name for the receiver. For example,
        // RPC("Hit", "tower3", 5) queues ["tower3", "Hit", 5], and the receiver strips it back to
        // [5].
        object[] newParameters = new object[parameters.Length + 2];
        newParameters[0] = objId;
        newParameters[1] = method;

        for(int i = 0; i < parameters.Length; i++)
        {
            newParameters[i + 2] = parameters[i];
        }

		This.rpcStream.RPC(method, newParameters);
    }

    void ReliableRPCPhotonSynchIncome(object[] p)
    {
        byte[] data = p[0] as byte[];
        long dataLength = (long)p[1];
        RPCPhotonSynchIncome(data, dataLength);
    }

    [PunRPC] void RPCPhotonSynchIncome(byte[] data, long dataLength)
    {
        rpcStream.HandleIncome(data, dataLength, (RPCStream.SingleRPC singleRpc) =>
                                              {
                                                  object[] parameters = singleRpc.parameters;
                                                  string objId = parameters[0] as string;
                                                  string method = parameters[1] as string;
                                                  object[] methodParameter = new object[parameters.Length - 2];
                                                  // The Hashtable indexer returns null for an unknown
                                                  // id, which sends the call to the unhandled queue
                                                  // below.
                                                  GameObject obj = This.table[objId] as GameObject;
                                                  
                                                  for(int i = 0; i < methodParameter.Length; i++)
                                                  {
                                                      methodParameter[i] = parameters[i + 2];
                                                  }
                                                  
                                                  if(obj == null)
                                                  {
                                                      unhandledEvents.Add(new UnhandledEvent
                                                      {
                                                          method = method,
                                                          objId = objId,
                                                          parameters = methodParameter
                                                      });
                                                  }
                                                  else
                                                  {
                                                      Dispatch(obj, method, methodParameter);
                                                  }
                                              });
    }

    /// <summary>
    /// With no parameters the method is called without an argument. Otherwise the whole array is
    /// passed as one object[] argument, so receivers must accept object[]. DontRequireReceiver
    /// makes an object without that method ignore the call.
    /// </summary>
    void Dispatch(GameObject go, string method, object[] p)
    {
        if(p.Length == 0)
        {
            go.SendMessage(method, SendMessageOptions.DontRequireReceiver);
        }else
        {
            go.SendMessage(method, p, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Linear search by PlayFab id. It returns null when the player has no cached views.
    /// </summary>
    PlayerViewCash GetCash(string playFabID)
    {
        foreach(PlayerViewCash cash in cashViews)
        {
            if(cash.playerPlayFabId == playFabID)
            {
                return cash;
            }
        }
        return null;
    }
    
    void OnPhotonPlayerConnected(PhotonPlayer player)
    {
    }

    void OnPhotonPlayerDisconnected(PhotonPlayer player)
    {
        // Only the master, during play, pauses and records the views the leaving player owned, so
        // they can be handed back when the same account rejoins.
        if(GameState.activeState == GameState.State.InGame && PhotonNetwork.isMasterClient)
        {
            PauseCtrl.SetPause(true);
            string playFabID = player.customProperties["playFabId"] as string;
            if(string.IsNullOrEmpty(playFabID))
            {
                Debug.LogError("Empty playFabID: " + player + " " + player.ID);
            }
            else
            {
                PlayerViewCash cash = GetCash(playFabID);
                
                if(cash == null)
                {
                    cash = new PlayerViewCash();
                    cashViews.Add(cash);
                    cash.playerPlayFabId = playFabID;
                }
                
                PhotonView[] views = FindObjectsOfType(typeof(PhotonView)) as PhotonView[];
                
                foreach(PhotonView view in views)
                {
                    if(view.ownerId == player.ID && !cash.views.Contains(view))
                    {
                        cash.views.Add(view);
                    }
                }
            }
        }
        
        // SendSynchData adds the ID on every resend, so all copies are removed.
        while(waitPlayerToSynch.IndexOf(player.ID) >= 0)
        {
            waitPlayerToSynch.Remove(player.ID);
        }
    }

    void OnJoinedRoom()
    {
        Debug.Log("OnJoinedRoom");
        Debug.Log("start corotinue for synch request");
        StartCoroutine(SendSynchDaraRequest());
    }

    void OnLeftRoom()
    {
        Debug.Log("OnLeftRoom >>> !!!!");
    }

    /// <summary>
    /// Waits until the message queue is running and a room exists, polling every 0.25 s. It then
    /// sets both sync flags on the local player, and the master reacts in
    /// OnPhotonPlayerPropertiesChanged.
    /// </summary>
    IEnumerator SendSynchDaraRequest()
    {
        yield return StartCoroutine(CoroutineUtilities.WaitForRealTime(0.2f));

        while(!PhotonNetwork.isMessageQueueRunning || PhotonNetwork.room == null)
        {
            yield return StartCoroutine(CoroutineUtilities.WaitForRealTime(0.25f));
        }
        
        Debug.Log("Send Synch Dara Request");
        
        ExitGames.Client.Photon.Hashtable ht = new ExitGames.Client.Photon.Hashtable();
        ht["needSynchStep1"] = true;
        ht["needSynchStep2"] = true;
        
        PhotonNetwork.player.SetCustomProperties(ht, null, false);
    }

    /// <summary>
    /// Saves the current room name as private user data under LastRoom. On the master, it also
    /// marks the room as in game.
    /// </summary>
    void WhenAllLoaded()
    {
        // Baseline for UpdatePlayersSynch: the master stays paused while fewer other players than
        // this are present.
        countOfPlayers = PhotonNetwork.otherPlayers.Length;
        
        Dictionary<string, string> data = new Dictionary<string, string>();
        data["LastRoom"] = PhotonNetwork.room.name;
        
        PlayFabUserInfoCtrl.SavePrivateData(data, null);
        Debug.Log("save lastRoom: " + PhotonNetwork.room.name);
        if(PhotonNetwork.isMasterClient)
        {
            ExitGames.Client.Photon.Hashtable hash = new ExitGames.Client.Photon.Hashtable();
            hash["isIngame"] = true;
            PhotonNetwork.room.SetCustomProperties(hash, null, false);
        }
    }
    
    void WhenAllInited()
    {
        // The flag is cleared first, so the request is sent once per setting.
        if(PhotonSynchCtrl.needSynchWhenAllInited)
        {
            PhotonSynchCtrl.needSynchWhenAllInited = false;
            OnJoinedRoom();
        }
    }

    void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        if(newMasterClient == PhotonNetwork.player)
        {
            GameManager.ReinitAI();
        }
    }
    
    /// <summary>
    /// Master only. A true needSynchStep1 queues the player and starts the resend loop if none is
    /// running. A false value, which the client sets after loading a snapshot, removes the player
    /// and so ends resending to it.
    /// </summary>
    void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
    {
        if(!PhotonNetwork.isMasterClient)
        {
            return;
        }
        PhotonPlayer player = playerAndUpdatedProps[0] as PhotonPlayer;
        ExitGames.Client.Photon.Hashtable props = playerAndUpdatedProps[1] as ExitGames.Client.Photon.Hashtable;
        
        if(player.customProperties.ContainsKey("needSynchStep1"))
        {
            if((bool)player.customProperties["needSynchStep1"])
            {
                if(_playersToSynch.IndexOf(player.ID) < 0)
                {
                    _playersToSynch.Add(player.ID);
                }
                if(_sendingDataCorotinue == null)
                {
                    _sendingDataCorotinue = StartCoroutine(SendingDataCorotinue());
                }
            }
            else
            {
                while(_playersToSynch.IndexOf(player.ID) >= 0)
                {
                    _playersToSynch.Remove(player.ID);
                }
            }
        }
    }
    
    /// <summary>
    /// Waits 0.1 s, then sends a snapshot to every queued player every 2 s until the queue empties.
    /// It iterates over a copy because SendSynchDataToPlayer can remove players. Clearing the
    /// handle at the end lets the next request start a new loop.
    /// </summary>
    IEnumerator SendingDataCorotinue()
    {
        yield return StartCoroutine(CoroutineUtilities.WaitForRealTime(0.1f));
        while(_playersToSynch.Count > 0)
        {
            foreach(int playerId in _playersToSynch.ToArray())
            {
                SendSynchDataToPlayer(playerId);
            }
            yield return StartCoroutine(CoroutineUtilities.WaitForRealTime(2.0f));
        }
        _sendingDataCorotinue = null;
    }

    void SendSynchDataToPlayer(int toPlayer)
    {
        Debug.Log("Recive synch Request: " + toPlayer);
        PhotonPlayer player = PhotonPlayer.Find(toPlayer);
        
        // A player who has left is dropped from the queue instead of being sent data.
        if(player == null)
        {
            Debug.Log("Can't find Player: " + toPlayer);
            _playersToSynch.Remove(toPlayer);
            return;
        }
        
        string playFabID = player.customProperties["playFabId"] as string;
        
        // Views recorded when this account disconnected are given back before the snapshot is
        // sent.
        PlayerViewCash cash = GetCash(playFabID);
        if(cash != null)
        {
            foreach(PhotonView view in cash.views)
            {
                Debug.Log(view);
                view.TransferOwnership(player);
            }
        }
        
        SendSynchData(player);
    }


    void SendSynchData(PhotonPlayer player)
    {
        Debug.Log("Synch Data sending to: " + player);
		Dictionary<string, object> main = new Dictionary<string, object>();
		main["players"] = Player.SaveAllPlayers();
		main["WaveController"] = WaveController.Save();
		main["TowersController"] = TowersController.Save();
		main["Walls"] = Walls.Save();
		main["CapturePoints"] = CapturePoint.SaveAll();
		main["MonsterKillers"] = MonsterKiller.SaveAll();
		photonView.RPC("ReciveSynchData", player, new object[]{
            main
        });
		
        waitPlayerToSynch.Add(player.ID);
    }
    
    [PunRPC] void ReciveSynchData(Dictionary<string, object> data)
    {
        Debug.Log("Synch Data recived!");
        // Loads in a fixed order: players, waves, towers, walls, capture points, then monster
        // killers. It then clears needSynchStep1 so the master stops resending.
        Player.LoadAllPlayers(data["players"] as object[]);
        WaveController.Load(data["WaveController"] as Dictionary<string, object>);
        TowersController.Load(data["TowersController"] as object[]);
        Walls.Load(data["Walls"] as Dictionary<string, object>);
        CapturePoint.LoadAll(data["CapturePoints"] as Dictionary<string, object>);
        MonsterKiller.LoadAll(data["MonsterKillers"] as Dictionary<string, object>);

        ExitGames.Client.Photon.Hashtable hashTable = new ExitGames.Client.Photon.Hashtable();

        hashTable["needSynchStep1"] = false;
        PhotonNetwork.player.SetCustomProperties(hashTable, null, false);
    }
    
    IEnumerator UpdatePlayersSynchCorotinue()
    {
        yield return StartCoroutine(CoroutineUtilities.WaitForRealTime(0.1f));
        while(true)
        {
            UpdatePlayersSynch();
            yield return StartCoroutine(CoroutineUtilities.WaitForRealTime(1.0f));
        }
    }

    /// <summary>
    /// Ends the master's pause once no snapshot is pending, at least countOfPlayers other players
    /// are present and every PhotonNet player is loaded. It first pushes AI states, health, and
    /// each player's money and bonuses. For example, with three players recorded and one still
    /// away, 2 &lt; 3 keeps the pause.
    /// </summary>
    void UpdatePlayersSynch()
    {
        if(!PhotonNetwork.isMasterClient)
        {
            return;
        }
        
        if(_playersToSynch.Count <= 0 && PauseCtrl.pause && PhotonNetwork.otherPlayers.Length >= countOfPlayers)
        {
            foreach(PhotonNet.PlayerInfo player in PhotonNet.players)
            {
                if(!player.isLoaded)
                {
                    return;
                }
            }
            
            AIManager.ForceSynchStates();
            HealthSync.SynchAllHealth();
            
            foreach(PhotonPlayer player in PhotonNetwork.otherPlayers)
            {
                MoneyController.SynchMoneyToPlayer(player);
                BonusNetSync.Synch(player);
            }
            
            PauseCtrl.SetPause(false);
        }
    }

    class PlayerViewCash
    {
        public string playerPlayFabId;
        public List<PhotonView> views = new List<PhotonView>();
    }
}
