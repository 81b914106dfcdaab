/*
 * Central registry and per-frame driver for waves. WaveBehaviours register through a static
 * instance set in OnEnable and get a uniqueId built from team and object name. They are kept
 * sorted by that id, so a behaviour's list index, which goes into wave ids, depends on ids rather
 * than registration order. Update advances every behaviour, then updates active waves and drops
 * finished ones. Remote calls are packed with the target id and method name, then routed back to
 * the named behaviour through SendMessage.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaveController : Photon.MonoBehaviour
{
    public GameObject[] enemies;
    public GameObject[] whoFlying;

    private List<WaveBehaviour> externalBehaviours = new List<WaveBehaviour>();
    public bool enableSpawn = true;
    /// <summary>
    /// Single instance used by all static members; only spawnEnabled and GetWaves check it for
    /// null.
    /// </summary>
    static WaveController This;

    List<Wave> activeWaves = new List<Wave>();

    /// <summary>
    /// Chooses the clock used by GetUsingTime and whether only the master decides when waves are
    /// due.
    /// </summary>
    public static bool spawnFromMaster = true;

    public static List<WaveBehaviour> waveBechaviours { get { return This.externalBehaviours; } }

    public static bool spawnEnabled
    {
        get { return This == null ? false : This.enableSpawn; }
        set
        {
            if (This == null) return;
            This.enableSpawn = value;
        }
    }

    public static double GetUsingTime()
    {
        if (spawnFromMaster) return TimeCtrl.time;
        return PhotonNetwork.time;
    }

    void OnEnable()
    {
        This = this;
        waveBechaviours.Clear();
        

        if(!PlayFabCtrl.isLogged)
        {
            // Without a PlayFab login, Photon is switched to offline mode.
            PhotonNetwork.offlineMode = true;
        }
    }

    /// <summary>
    /// Uses the same [uniqueId, method, parameters...] layout as RPC but sends through
    /// EventsHistory.RPC; RPCIncome unpacks either.
    /// </summary>
    public static void EventsHistoryRPC(string method, string uniqueId, params object[] parameters)
    {
        var parametersWithId = new object[parameters.Length + 2];
        parametersWithId[0] = uniqueId;
        parametersWithId[1] = method;
        for (int i = 0; i < parameters.Length; i++)
        {
            parametersWithId[i + 2] = parameters[i];
        }
        EventsHistory.RPC("RPCIncome", This.photonView, parametersWithId);
    }

    public static void RPC(string method, string uniqueId, params object[] parameters)
    {
        var parametersWithId = new object[parameters.Length + 2];
        parametersWithId[0] = uniqueId;
        parametersWithId[1] = method;
        for (int i = 0; i < parameters.Length; i++)
        {
            parametersWithId[i + 2] = parameters[i];
        }
        EventsHistory.SendReliableRPCToAll("RPCIncome", This.photonView, parametersWithId);
    }

    [PunRPC]
    void RPCIncome(object[] parameters)
    {
        // If this client has no behaviour with that id, the call is dropped. With no extra
        // parameters, the message is sent without an argument; otherwise the rest go as one
        // object[], so handlers index from 0. Example: RPC("RPCProcess", id, id, t) arrives as
        // [id, "RPCProcess", id, t], and RPCProcess gets [id, t].
        var findingId = parameters[0] as string;
        var implementId = parameters[1] as string;
        WaveBehaviour wb = FindBehaviour(findingId);
        if (wb == null)
        {
            return;
        }

        var retParameters = new object[parameters.Length - 2];
        if (retParameters.Length == 0)
        {
            wb.SendMessage(implementId, SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            for (int i = 0; i < retParameters.Length; i++)
            {
                retParameters[i] = parameters[i + 2];
            }
            wb.SendMessage(implementId, retParameters, SendMessageOptions.DontRequireReceiver);
        }
    }

    public static void AddWaveBehaviour(WaveBehaviour wb)
    {
        // Example id: team 1 on an object named Gate gives WBt1Gate. A duplicate id only logs an
        // error, and the behaviour is still added.
        wb.uniqueId = ("WBt" + wb.forTeam) + wb.gameObject.name;
        if (FindBehaviour(wb.uniqueId) != null)
        {
            Debug.LogError("Add existing name WaveBehaviour: " + wb.gameObject.name);
        }
        // Initialize runs before the behaviour is in the list.
        wb.Initialize();
        This.externalBehaviours.Add(wb);
        This.externalBehaviours.Sort((WaveBehaviour x, WaveBehaviour y) => { return x.uniqueId.CompareTo(y.uniqueId); });
    }

    public static WaveBehaviour FindBehaviour(string id)
    {
        foreach (WaveBehaviour wb in This.externalBehaviours)
        {
            if (wb.uniqueId == id)
            {
                return wb;
            }
        }
        return null;
    }

    public static int GetBehaviourIndex(WaveBehaviour wb)
    {
        return This.externalBehaviours.IndexOf(wb);
    }

    public static bool CheckIfPassable()
    {
        return true;
    }

    public static void AddWave(Wave wave)
    {
        This.activeWaves.Add(wave);
    }
    public static Wave FindWave(int waveID)
    {
        foreach (Wave wave in This.activeWaves)
        {
            if (wave.waveId == waveID)
            {
                return wave;
            }
        }
        return null;
    }
    public static List<Wave> GetWaves()
    {
        return This == null ? null : This.activeWaves;
    }
    public static bool HasActiveWaves()
    {
        return This.activeWaves.Count != 0;
    }
    public static GameObject CreateMonster(string name, Vector3 pos, Quaternion rot)
    {
        foreach (GameObject go in This.enemies)
        {
            if (name == go.name)
            {
                return Spawner.Spawn(go, pos, rot);
            }
        }

        Debug.LogError("Failed to find monster " +
            name + ". Make sure you've added it into list");
        return null;
    }
    public static bool IsFlying(string enemy)
    {
        foreach (GameObject go in This.whoFlying)
        {
            if (enemy == go.name)
            {
                return true;
            }
        }

        return false;
    }

    public static float GetFlyingHeight()
    {
        GameObject go = GameObject.FindGameObjectWithTag("FlyingLayer");
        if (go != null)
            return go.transform.position.y;
        return 0;
    }

    public static Wave.Enemy FindEnemy(GameObject forGO)
    {
        for (int i = 0; i < This.activeWaves.Count; i++)
        {
            var enemy = This.activeWaves[i].FindEnemy(forGO);
            if (enemy != null)
            {
                return enemy;
            }
        }
        return null;
    }

    /// <summary>
    /// A wave is finished once it has stopped spawning and its enemy list is empty. Enemies leave
    /// the list only in Wave.Update, so one killed this frame still counts until then.
    /// </summary>
    public static bool IsWaveWasted(Wave wave)
    {
        return !wave.spawning && wave.GetEnemies().Count == 0;
    }

    public void Update()
    {
        if (!enableSpawn)
        {
            return;
        }
        // Behaviours advance before waves update, so waves created this frame are also updated
        // this frame.
        foreach (var wb in externalBehaviours)
        {
            wb.Advance();
        }

        // i is stepped back after RemoveAt so that the entry shifted into i is not skipped.
        for (int i = 0; i < activeWaves.Count; i++)
        {
            var wave = activeWaves[i];
            wave.Update();
            if (IsWaveWasted(wave))
            {
                activeWaves.RemoveAt(i);
                i--;
            }
        }
    }

    void KillAllEnemy()
    {
        foreach (Wave wave in this.activeWaves)
        {
            foreach (Wave.Enemy go in wave.GetEnemies())
            {
                // Each wave's Update runs after its kill loop, so removals queued by death
                // callbacks are applied then and not during the iteration.
                go.aiEnemy.health.Kill(null, true);
            }
            wave.Update();
        }
    }

    public static Dictionary<string, object> Save()
    {
        return This.SaveImpl();
    }

    public static void Load(Dictionary<string, object> dict)
    {
        This.LoadImpl(dict);
    }

    /// <summary>
    /// Keys are ActiveWavesCount with AW0, AW1 and so on, and WaveBehaviourCount with WB0, WB1 and
    /// so on, each holding [uniqueId, behaviour data].
    /// </summary>
    Dictionary<string, object> SaveImpl()
    {
        var dict = new Dictionary<string, object>();

        dict["ActiveWavesCount"] = this.activeWaves.Count;
        for (int i = 0; i < this.activeWaves.Count; i++)
        {
            dict["AW" + i] = this.activeWaves[i].Save();
        }

        dict["WaveBehaviourCount"] = this.externalBehaviours.Count;
        for (int i = 0; i < this.externalBehaviours.Count; i++)
        {
            dict["WB" + i] = new object[2];
            (dict["WB" + i] as object[])[0] = this.externalBehaviours[i].uniqueId;
            (dict["WB" + i] as object[])[1] = this.externalBehaviours[i].Save();
        }

        return dict;
    }


    void LoadImpl(Dictionary<string, object> dict)
    {
        // Current enemies are killed and the list is emptied before rebuilding. Waves load first
        // because WaveBehaviour.Load links its tracked waves by id through FindWave.
        KillAllEnemy();
        this.activeWaves.Clear();
        int activeWavesCount = (int)dict["ActiveWavesCount"];
        for (int i = 0; i < activeWavesCount; i++)
        {
            var w = new Wave();
            w.Load(dict["AW" + i] as object[]);
            this.activeWaves.Add(w);
        }

        int externalBehavioursCount = (int)dict["WaveBehaviourCount"];
        for (int i = 0; i < externalBehavioursCount; i++)
        {
            object[] waveData = dict["WB" + i] as object[];
            // Behaviours are matched by uniqueId, not by saved position. A saved behaviour that is
            // not registered now is logged and skipped.
            var foundWB = FindBehaviour(waveData[0] as string);
            if (foundWB == null)
            {
                Debug.LogError("Cant load bechav: " + waveData[0]);
            }
            else
            {
                foundWB.Load(waveData[1] as Dictionary<string, object>);
            }
        }
    }
}
