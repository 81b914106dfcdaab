/*
 * Drives timed enemy waves for one spawner and keeps them in step across networked clients.
 * Initialize loads the wave table. WhenAllLoaded starts the clock and, on the master, creates and
 * broadcasts the shared random sequence; Advance does nothing until then. Each frame, Advance
 * works out which wave is due from the elapsed time and the table's delays, or honours a forced
 * spawn. It then builds Wave objects, lets SpawningWave release their enemies along routes, and
 * prunes tracked waves that have finished. Remote calls reach it through WaveController as
 * messages keyed by uniqueId.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaveBehaviour : MonoBehaviour
{
    public TextAsset infoAsset;
    public TextAsset threePlayerInfoAsset;
    /// <summary>
    /// True creates two waves per spawn, in slots 0 and 1, with team -1; false creates one wave for
    /// forTeam.
    /// </summary>
    public bool duplicateForTeams = true;
    public int forTeam = -1;//айдишник команды
    public Routes routes;
    
    public bool restartOnSuspend;
    public bool spawnOnTimer = true;

    public int currentWave;
    public double spawningStartedAt;
    
    [HideInInspector]
    public string uniqueId;
    /// <summary>
    /// Player id copied into each new wave; -1 leaves the waves unowned.
    /// </summary>
    [HideInInspector]
    public int forPlayer = -1;
    /// <summary>
    /// When set, spawned waves are also kept in waves and pruned once wasted; otherwise GetWaves
    /// logs an error.
    /// </summary>
    [HideInInspector]
    public bool trackWaves;
    
    WavesInfo info = new WavesInfo();
    List<SpawningWave> spawningWaves = new List<SpawningWave>();
    protected List<Wave> waves = new List<Wave>();
    PredefinedRandom random;
    /// <summary>
    /// Cleared by Pause or Suspend. While it is false, Advance returns early, so it neither creates
    /// new waves nor lets already spawning ones release more enemies.
    /// </summary>
    bool allowSpawnNew = true;
    int waveId;
    bool forceSpawn;
    bool inited;
    /// <summary>
    /// Set when Process runs before WhenAllLoaded, so that the postponed Process runs at the end of
    /// WhenAllLoaded.
    /// </summary>
    bool need2process;
    bool canSpawnOnTime;
    
    public void Pause(bool pause)
    {
        allowSpawnNew = !pause;
    }

    protected virtual void Start()
    {
        WaveController.AddWaveBehaviour(this);
    }

    public List<Wave> GetWaves()
    {
        if (!trackWaves)
        {
            Debug.LogError("This WaveBechavioor dont tracking!");
        }
        return waves;
    }

    public int wavesCount => waves.Count;
    public int WavesCountForPlayer(int playerId)
    {
        var result = 0;
        foreach (var wave in waves)
        {
            if (wave.playerId == playerId)
            {
                result++;
            }
        }

        return result;
    }

    public void Initialize()
    {
        // The three-player table is used when that asset is set and at least two other players are
        // connected.
        if (threePlayerInfoAsset != null && PhotonNetwork.otherPlayers.Length >= 2)
        {
            info.Load(threePlayerInfoAsset);
        }
        else
        {
            info.Load(infoAsset);
        }

        inited = false;

        // In single play, the clock and random sequence start at once. Otherwise inited stays
        // false, and Advance does nothing until WhenAllLoaded runs.
        if (PhotonNet.isPlayingSingle)
        {
            WhenAllLoaded();
        }
    }

    public void ForceSpawn()
    {
        // Sets the flag locally and also broadcasts it together with forPlayer, so receiving
        // clients create the forced wave on their next Advance.
        forceSpawn = true;

        WaveController.RPC("RPCForceSpawn", uniqueId, uniqueId, forPlayer);
    }

    public void WhenAllLoaded()
    {
        spawningStartedAt = WaveController.GetUsingTime();

        if (PhotonNetwork.isMasterClient)
        {
            // Only the master generates the values. Other clients create a PredefinedRandom
            // without a size and overwrite its values in RPCSyncRandom.
            random = new PredefinedRandom(1000);
            WaveController.EventsHistoryRPC(
                "RPCSyncRandom", 
                uniqueId, uniqueId, random.values, spawningStartedAt);
        }
        else
        {
            random = new PredefinedRandom();
        }
        routes.random = random;
        inited = true;

        if (need2process)
        {
            need2process = false;
            Process();
        }
    }

    void RPCForceSpawn(object[] parameters)
    {
        if ((parameters[0] as string) != this.uniqueId)
        {
            return;
        }
        this.forPlayer = (int)parameters[1];
        this.forceSpawn = true;
    }

    public void RPCSyncRandom(object[] parameters)
    {
        if ((parameters[0] as string) != uniqueId)
        {
            return;
        }
        int[] rndSyncro = (int[])parameters[1];
        double spawningStartedAt = (double)parameters[2];

        this.spawningStartedAt = spawningStartedAt;
        // When the master drives spawning, the local clock replaces the start time that was sent,
        // since GetUsingTime then reads TimeCtrl.time rather than network time.
        if (WaveController.spawnFromMaster)
        {
            this.spawningStartedAt = WaveController.GetUsingTime();
        }
        random.values = rndSyncro;
    }

    public void Process()
    {
        if (PhotonNetwork.isMasterClient)
        {
            if (!inited)
            {
                need2process = true;
                return;
            }

            double curTime = WaveController.GetUsingTime();

            if (restartOnSuspend)
            {
                spawningStartedAt = curTime;
            }

            // Counts the waves whose delay has already passed. With delays 0, 10 and 25 and 12
            // seconds elapsed, w ends at 2, the first wave not yet due. The loop ends only once
            // some delay exceeds the elapsed time.
            int w = 0;

            while (true)
            {
                var delay = info.GetDelayTo(w);
                if (curTime - spawningStartedAt < delay)
                {
                    break;
                }
                w++;
            }

            currentWave = w;

            allowSpawnNew = true;

            WaveController.RPC("RPCProcess", uniqueId, uniqueId, spawningStartedAt);
        }
    }

    void RPCProcess(object[] parameters)
    {
        if ((parameters[0] as string) != uniqueId)
        {
            return;
        }
        double spawningStartedAt = (double)parameters[1];

        this.spawningStartedAt = spawningStartedAt;
        if (WaveController.spawnFromMaster)
        {
            this.spawningStartedAt = WaveController.GetUsingTime();
        }

        int w = 0;
        while (true)
        {
            var delay = info.GetDelayTo(w);
            if (WaveController.GetUsingTime() - this.spawningStartedAt < delay)
            {
                break;
            }
            w++;
        }

        currentWave = w;

        allowSpawnNew = true;
    }

    public void Suspend()
    {
        allowSpawnNew = false;
    }

    void RPCPSpawnWave(object[] parameters)
    {
        if ((parameters[0] as string) != uniqueId)
        {
            return;
        }
        currentWave = (int)parameters[1];
        canSpawnOnTime = true;
    }

    public void Advance()
    {
        if (!inited)
        {
            return;
        }
        if (random == null)
        {
            Debug.LogError("This wasn't supposed to be called before random is initialized!");
            return;
        }
        if (!allowSpawnNew)
        {
            return;
        }

        // The master decides which wave is due, or every client decides when spawnFromMaster is
        // off. Other clients wait for RPCPSpawnWave to set currentWave and canSpawnOnTime.
        if (WaveController.spawnFromMaster && PhotonNetwork.isMasterClient ||
            !WaveController.spawnFromMaster)
        {
            canSpawnOnTime = false;
            // Steps past every wave whose delay has elapsed, then backs up one so that currentWave
            // is the latest due wave. Example: currentWave is 2, wave 2's delay is 10, wave 3's is
            // 25, and 12 s have elapsed. It moves to 3, stops, and returns to 2 with
            // canSpawnOnTime set. Because currentWave is incremented after spawning, each due wave
            // is spawned once.
            while (true)
            {
                float delay = info.GetDelayTo(currentWave);

                if (WaveController.GetUsingTime() -
                    spawningStartedAt < delay)
                {
                    break;
                }
                canSpawnOnTime = true;
                currentWave++;
            }
            if (canSpawnOnTime)
            {
                currentWave--;
            }
        }

        if (currentWave >= 1000)
        {
            Debug.LogError("WAHAHAHA");
            Debug.Break();
        }

        if (forceSpawn || (spawnOnTimer && canSpawnOnTime))
        {
            int wbIndex = WaveController.GetBehaviourIndex(this);
            canSpawnOnTime = false;
            forceSpawn = false;

            // waveId encodes the behaviour index, the spawn counter and the team slot: behaviour
            // 2, counter 5 and slot 1 give 2*1000+5*2+1 = 2011. All these waves share the
            // behaviour's random.
            SpawningWave newSpawningWave = new SpawningWave();
            if (duplicateForTeams)
            {
                newSpawningWave.teamWaves = new Wave[2];
                for (int i = 0; i < 2; i++)
                {
                    newSpawningWave.teamWaves[i] = new Wave();
                    newSpawningWave.teamWaves[i].teamId = -1;
                    newSpawningWave.teamWaves[i].playerId = forPlayer;
                    newSpawningWave.teamWaves[i].waveId = wbIndex * 1000 + waveId * 2 + i;
                    newSpawningWave.teamWaves[i].random = random;
                }
            }
            else
            {
                newSpawningWave.teamWaves = new Wave[1];

                newSpawningWave.teamWaves[0] = new Wave();
                newSpawningWave.teamWaves[0].teamId = forTeam;
                newSpawningWave.teamWaves[0].playerId = forPlayer;
                newSpawningWave.teamWaves[0].waveId = wbIndex * 1000 + waveId * 2;
                newSpawningWave.teamWaves[0].random = random;
            }
            waveId++;

            newSpawningWave.StartSpawning(random, info, currentWave);

            spawningWaves.Add(newSpawningWave);

            foreach (var wave in newSpawningWave.teamWaves)
            {
                if (trackWaves)
                {
                    waves.Add(wave);
                }
                WaveController.AddWave(wave);
            }

            // Clients copy the same wave number and spawn that wave themselves.
            if (WaveController.spawnFromMaster && PhotonNetwork.isMasterClient)
            {
                WaveController.RPC("RPCPSpawnWave", uniqueId, uniqueId, currentWave);
            }

            currentWave++;
        }

        // The index advances only when the current entry stays, since RemoveAt shifts the next
        // entry into position i.
        for (int i = 0; i < spawningWaves.Count; )
        {
            spawningWaves[i].Spawn(routes);
            
            if (spawningWaves[i].IsSpawned())
            {
                foreach (var wave in spawningWaves[i].teamWaves)
                {
                    wave.spawning = false;
                }
                spawningWaves.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }

        if (trackWaves)
        {
            for (int i = 0; i < waves.Count; i++)
            {
                if (waves[i] == null ||
                    WaveController.IsWaveWasted(waves[i]))
                {
                    waves.RemoveAt(i);
                    i--;
                }
            }
        }
    }

    protected virtual void Update()
    {
    }

    /// <summary>
    /// Behaviour state is a fixed seven-slot array that Load reads back by index. Tracked waves are
    /// stored only by waveId and are linked again through WaveController.FindWave, so active waves
    /// must be loaded before this.
    /// </summary>
    public Dictionary<string, object> Save()
    {
        var dict = new Dictionary<string, object>();

        var bvData = new object[7];
        bvData[0] = this.currentWave;
        bvData[1] = this.spawningStartedAt;
        bvData[2] = this.allowSpawnNew;
        bvData[3] = this.waveId;
        bvData[4] = this.forceSpawn;
        bvData[5] = this.random.currentPos;
        bvData[6] = this.random.values;
        dict["BehaviourData"] = bvData;

        dict["SWCount"] = this.spawningWaves.Count;
        for (int i = 0; i < this.spawningWaves.Count; i++)
        {
            dict["SW" + i] = this.spawningWaves[i].Save();
        }

        dict["WaveCount"] = this.waves.Count;
        for (int i = 0; i < this.waves.Count; i++)
        {
            dict["w" + i] = this.waves[i].waveId;
        }

        return dict;
    }

    public void Load(Dictionary<string, object> dict)
    {
        var bvData = dict["BehaviourData"] as object[];
        this.currentWave = (int)bvData[0];
        this.spawningStartedAt = (double)bvData[1];
        this.allowSpawnNew = (bool)bvData[2];
        this.waveId = (int)bvData[3];
        this.forceSpawn = (bool)bvData[4];
        // random must already exist here, because Load only overwrites its position and values.
        this.random.currentPos = (int)bvData[5];
        this.random.values = bvData[6] as int[];

        this.spawningWaves.Clear();
        int SWCount = (int)dict["SWCount"];
        for (int i = 0; i < SWCount; i++)
        {
            var sw = new SpawningWave();
            sw.Load(dict["SW" + i] as Dictionary<string, object>);
            this.spawningWaves.Add(sw);
        }

        this.waves.Clear();
        int WaveCount = (int)dict["WaveCount"];
        for (int i = 0; i < WaveCount; i++)
        {
           var wave = WaveController.FindWave((int)dict["w" + i]);

           if (wave == null)
           {
               Debug.LogError("Can't find wave: " + ((int)dict["w" + i]));
           }
           else
           {
               this.waves.Add(wave);
           }
        }
    }
}
