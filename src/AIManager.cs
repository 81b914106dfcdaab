/*
 * Relays remote calls aimed at individual AI enemies over Photon and keeps a registry of the live
 * enemies. The static RPC and ReliableRPC methods put the target id and method name in front of
 * the arguments and queue the call on one of two RPCStream buffers. A coroutine flushes both
 * buffers to the other clients every rpcPeriod seconds. On arrival AINetSyncIncome unpacks each
 * call and delivers it by SendMessage to the registered GameObject, or parks it until DispatchFor
 * is called for that enemy. Wave spawn and death events keep the tables current, Update advances a
 * slice of enemies per frame, and OnPhotonSerializeView lets non-master clients take positions
 * from the master.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System;

public class AIManager : Photon.MonoBehaviour
{
    /// <summary>
    /// Every static member goes through this instance, which is only assigned in Start, so static
    /// calls need Start to have run first.
    /// </summary>
    private static AIManager This;

    /// <summary>
    /// Start combines these names into the visibilityLayer bit mask, one bit per name.
    /// </summary>
    public string[] visibilityLayers;
    private int _visibilityLayer;

    private RPCStream rpcStream;
    private RPCStream reliableRpcStream;
    public float rpcPeriod = 0.5f;
    /// <summary>
    /// Number of enemies whose Advance runs in each frame; see Update.
    /// </summary>
    public int processOnUpdate = 10;
    /// <summary>
    /// Index in enemies where the next Update slice begins.
    /// </summary>
    private int processed;

    /// <summary>
    /// Maps uniqueId to the enemy GameObject; FindAI, incoming calls and position sync all read it.
    /// </summary>
    private Hashtable table = new Hashtable();
    /// <summary>
    /// Maps uniqueId to its AIEnemy for FindAIEnemy.
    /// </summary>
    private Hashtable aiEnemyTable = new Hashtable();
    /// <summary>
    /// Incoming calls whose id was not yet in table, kept in arrival order until DispatchFor
    /// delivers them.
    /// </summary>
    List<UnhandledEvent> unhandledEvents = new List<UnhandledEvent>();
    private List<AIEnemy> enemies = new List<AIEnemy>();

    struct UnhandledEvent
    {
        public int objId;
        public string method;
        public object[] parameters;
    }

    private bool sending = true;

    public static List<AIEnemy> GetAllEnemies()
    {
        return This.enemies;
    }

    void Start()
    {
        This = this;
        rpcStream = new RPCStream();
        reliableRpcStream = new RPCStream();

        // Flushing starts only once both streams exist.
        StartCoroutine(SendCoroutine(rpcPeriod));

        Wave.onSpawn += OnSpawn;
        Wave.onDeath += OnDeath;

        // Init layer mask for visibility raycast.
        _visibilityLayer = 0;
        foreach (var layerName in visibilityLayers)
        {
            // Each name sets its own layer's bit; for example, layers 8 and 9 give 256 | 512 =
            // 768.
            _visibilityLayer |= (1 << LayerMask.NameToLayer(layerName));
        }
    }

    private IEnumerator SendCoroutine(float period)
    {
        while (sending)
        {
            // Waiting first means that every call queued during a period goes out together in one
            // batch.
            yield return new WaitForSeconds(period);

            // The unreliable buffer goes to the AINetSyncIncome RPC and the reliable one to
            // ReliableAINetSyncIncome, both on all other clients.
            rpcStream.Dispatch("AINetSyncIncome", photonView,
                PhotonTargets.Others);

            reliableRpcStream.ReliableDispatch(
                "ReliableAINetSyncIncome", photonView, PhotonTargets.Others);
        }
    }

    void OnSpawn(Wave.Enemy enemy, Wave wave)
    {
        enemies.Add(enemy.aiEnemy);

        // Store id <-> GameObject correspondance.
        table[enemy.aiEnemy.uniqueId] = enemy.go;
        
        // Store id <-> AIEnemy correspondance.
        aiEnemyTable[enemy.aiEnemy.uniqueId] = enemy.aiEnemy;
    }

    void OnDeath(GameObject go)
    {
        // The id is read from the dying object itself, so it must carry the same AIEnemy that
        // OnSpawn stored.
        int id = go.GetComponent<AIEnemy>().uniqueId;
        table.Remove(id);
        aiEnemyTable.Remove(id);
        enemies.Remove(go.GetComponent<AIEnemy>());
    }

    public static int visibilityLayer { get { return This._visibilityLayer; } }
    /// <summary>
    /// A Hashtable returns null for a missing key, so an unknown id yields null rather than an
    /// exception.
    /// </summary>
    public static GameObject FindAI(int id) { return This.table[id] as GameObject; }
    public static AIEnemy FindAIEnemy(int id) { return This.aiEnemyTable[id] as AIEnemy; }

    public static void DispatchFor(AIEnemy enemy)
    {
        int i = 0;
        // Delivers, in arrival order, each parked call for this enemy's id. After RemoveAt the
        // index steps back, so the element shifted into slot i is not skipped.
        while (i != This.unhandledEvents.Count)
        {
            if (This.unhandledEvents[i].objId == enemy.uniqueId)
            {
                This.Dispatch(enemy.gameObject, This.unhandledEvents[i].method,
                    This.unhandledEvents[i].parameters);
                This.unhandledEvents.RemoveAt(i);
                --i;
            }
            ++i;
        }
    }

    public static void RPC(string method, int objId, params object[] parameters)
    {
        // Packs the call as [objId, method, args...]. For example, RPC("Hit", 7, 3.5f) queues [7,
        // "Hit", 3.5f], which AINetSyncIncome splits back into id 7, "Hit" and [3.5f].
        object[] realParams = new object[parameters.Length + 2];
        realParams[0] = objId;
        realParams[1] = method;
        for (int i = 0; i < parameters.Length; ++i) realParams[i + 2] = parameters[i];
        This.rpcStream.RPC(method, realParams);
    }

    public static void ReliableRPC(string method, int objId, params object[] parameters)
    {
        // Same packing as RPC, but queued on the reliable stream.
        object[] realParams = new object[parameters.Length + 2];
        realParams[0] = objId;
        realParams[1] = method;
        for (int i = 0; i < parameters.Length; ++i)
            realParams[i + 2] = parameters[i];
        This.reliableRpcStream.RPC(method, realParams);
    }

    void ReliableAINetSyncIncome(object[] callParams)
    {
        // Expects the batch bytes in slot 0 and their length as a long in slot 1, then handles
        // them like an unreliable batch.
        var data = callParams[0] as byte[];
        var dataLength = (long)callParams[1];

        AINetSyncIncome(data, dataLength);
    }

    [PunRPC]
    void AINetSyncIncome(byte[] data, long dataLength)
    {
        // The callback runs once for each call unpacked from the batch.
        rpcStream.HandleIncome(data, dataLength, (singleRpc) =>
            {
                var p = singleRpc.parameters;
                var id = (int)p[0];
                var methodName = p[1] as string;

                // This is empty for a call sent without arguments, and Dispatch then sends a
                // parameterless message.
                var parameters = new object[p.Length - 2];

                // Find target object to call method (if possible)
                var go = This.table[id] as GameObject;

                // Realse correct parameters array.
                for (int i = 0; i < parameters.Length; ++i) parameters[i] = p[i + 2];

                // Well there is no way to send this RPC now, so save it and send
                // when it will be possible.
                if (go == null)
                {
                    UnhandledEvent ev;
                    ev.method = methodName;
                    ev.objId = id;
                    ev.parameters = parameters;
                    unhandledEvents.Add(ev);
                }
                else
                {
                    // Otherwise just send it right now. Hooray.
                    Dispatch(go, methodName, parameters);
                }
            });
    }

    void Dispatch(GameObject go, string method, object[] p)
    {
        // Without arguments the message goes out bare; otherwise the whole array is passed as the
        // single argument. DontRequireReceiver means a GameObject with no matching method raises
        // no error.
        if (p.Length == 0) go.SendMessage(method, SendMessageOptions.DontRequireReceiver);
        else go.SendMessage(method, p, SendMessageOptions.DontRequireReceiver);
    }

    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            // The arrays are sized for every registered id, but n counts only entries whose
            // GameObject still exists, and the receiver reads only the first n.
            int[] ids = new int[table.Keys.Count];
            int[] masterClientState = new int[table.Keys.Count];
            Vector3[] positions = new Vector3[table.Keys.Count];
            int n = 0;

            // Iterate through all saved AI and compose flat arrays for transmitting over network
            foreach (var id in table.Keys)
            {
                var go = table[id] as GameObject;
                // Unity's == reports a destroyed GameObject as null, so stale entries are skipped.
                if (go == null) continue;

                var aiEnemy = go.GetComponent<AIEnemy>();

                ids[n] = aiEnemy.uniqueId;
                // Every entry carries the same flag: 1 when this sender is the master client.
                masterClientState[n] = PhotonNetwork.isMasterClient ? 1 : 0;
                positions[n] = aiEnemy.transform.position;

                ++n;
            }

            stream.SendNext(n); // Length (amount of sending AI)
            stream.SendNext(ids);
            stream.SendNext(masterClientState);
            stream.SendNext(positions);
        }
        else if (stream.isReading)
        {
            // Decompose sent flat arrays into target objects.
            int AICount = (int)stream.ReceiveNext();
            var ids = stream.ReceiveNext() as int[];
            var masterClientState = stream.ReceiveNext() as int[];
            var positions = stream.ReceiveNext() as Vector3[];
            var masterState = PhotonNetwork.isMasterClient ? 1 : 0;

            // Ids unknown on this client are skipped because FindAI returns null for them.
            for (int i = 0; i < AICount; ++i)
            {
                var go = FindAI(ids[i]);
                if (go == null) continue;

                // If sender is master client and local player is not, after changing
                // master client it could be than some AI will have desynchronized states,
                // so take the position sent by the master.
                if (masterClientState[i] > masterState)
                {
                    var aiEnemy = go.GetComponent<AIEnemy>();
                    aiEnemy.targetPosition = positions[i];
                }
            }
        }
    }

    public static void ForceSynchStates()
    {
        foreach (var e in This.enemies)
        {
            e.ForceSynch();
        }
    }

    void Update()
    {
        // Runs at most processOnUpdate enemies from processed onward. For example, 25 enemies at
        // 10 per frame run 0–9, 10–19 and 20–24; processed then reaches 30 and wraps to 0.
        for (int i = processed; i < processed + processOnUpdate && i < enemies.Count; ++i)
        {
            enemies[i].Advance();
        }

        processed += processOnUpdate;
        // The same wrap also restarts the slice when the list has shrunk below processed.
        if (processed >= enemies.Count) processed = 0;
    }
}
