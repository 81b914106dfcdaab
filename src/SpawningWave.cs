/*
 * Plans and releases the enemies of one wave. StartSpawning fills a list of groups from the
 * WavesInfo rules within the wave's power budget and stamps the start time. Spawn, called
 * repeatedly, turns groups whose delay has passed into spawns for each team wave, either all at
 * once or as a queue of timed single monsters, and IsSpawned reports when both lists are empty.
 * Save and Load convert pending groups, the start time and team wave ids to and from a dictionary
 * of plain objects; queued single monsters are not included.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// CLASS FOR USE INSIDE WAVECONTROLLER!
/// </summary>
public class SpawningWave
{
    public Wave[] teamWaves;

    double startTime;
    List<Group2Spawn> groups = new List<Group2Spawn>();
    List<Monster2Spawn> monsters = new List<Monster2Spawn>();

    /// <summary>
    /// Start spawning avalability for current wave
    /// </summary>
    public void StartSpawning(PredefinedRandom random, WavesInfo info, int waveNumber)
    {
        //Init parser 
        var parser = new MathFunctions.MathParser();
        var parserDict = new Dictionary<MathFunctions.Parameters, decimal>();
        // The formulas see N as waveNumber + 1, while interval lookups use waveNumber as is.
        parserDict[MathFunctions.Parameters.N] = waveNumber + 1;
        parser.Parameters = parserDict;

        //Parse interval
        var pi        = info.PickInverval(info.powerIntervals, waveNumber);
        var waveSize  = decimal.ToInt32(parser.Calculate(pi.expr));
        int wCurSize  = 0;

        int exceedValue = 0; // wave size sometimes could be exceeded.

        int groupCounter = 0;

        while(wCurSize < waveSize)
        {
            bool findGroup = false;
            List<WavesInfo.Group> looperGroups = new List<WavesInfo.Group>();

            // Candidates are groups with an interval covering this wave whose power still fits:
            // with a budget of 10 and powers 4 and 7, picking 7 first ends the wave at 7, while
            // picking 4 can lead to 4 + 4 = 8 before nothing fits.
            for (int i = 0; i < info.groups.Count; i++)
            {
                if (info.PickInverval(info.groups[i].intervals, waveNumber) == null)
                    continue;

                if (info.groups[i].power + wCurSize <= waveSize + exceedValue)
                    looperGroups.Add(info.groups[i]);
            }

            if (looperGroups.Count > 0)
            {
                int num = random.value % looperGroups.Count;
                wCurSize += looperGroups[num].power;

                Group2Spawn spawn = new Group2Spawn();
                spawn.enemies = looperGroups[num].enemies;
                spawn.healthMultiply = looperGroups[num].healthMultiply;
                spawn.damageMultiply = looperGroups[num].damageMultiply;
                // Group delay is looked up by the group's position in the wave, not by which group
                // was chosen.
                spawn.delay = info.GetGroupDelay(groupCounter, waveNumber);
                spawn.monstersDelay = looperGroups[num].delay;
                groupCounter++;
                groups.Add(spawn);

                findGroup = true;
            }

            // Stops once no candidate fits, even if the budget is not fully used.
            if(!findGroup)
                break;
        }

        // Group delays are measured from this moment on the WaveController clock.
        startTime = WaveController.GetUsingTime();
    }

    /// <summary>
    /// Each call handles groups whose delay since startTime has passed, then releases queued
    /// monsters whose time has come; a handled group is removed even if no team had a route for it.
    /// </summary>
    public void Spawn(Routes routes)
    {
        int cur = 0;
        while(cur < groups.Count)
        {
            if(WaveController.GetUsingTime() - startTime > groups[cur].delay) //Then it's time to spawn
            {
                for (int i = 0; i < teamWaves.Length; i++)
                {
                    // One route per enemy, per team; path[j] belongs to enemies[j].
                    Route[] path = routes.MakeRoutes(groups[cur].enemies.ToArray(), i);
                    if (path == null) //No any path!
                        continue;

                    if (groups[cur].monstersDelay != 0)
                    {
                        for (int j = 0; j < groups[cur].enemies.Count; j++)
                        {
                            var monster    = new Monster2Spawn();
                            monster.teamId = i;
                            monster.monster          = groups[cur].enemies[j];
                            monster.healthMultiply   = groups[cur].healthMultiply;
                            monster.damageMultiply   = groups[cur].damageMultiply;
                            monster.route            = path[j];
                            monster.wave             = teamWaves[i];
                            // With monstersDelay 2 and three enemies, they leave now, 2 s later
                            // and 4 s later.
                            monster.time             = WaveController.GetUsingTime() + groups[cur].monstersDelay * j;

                            monsters.Add(monster);
                        }
                    }
                    else
                        teamWaves[i].Spawn(groups[cur].enemies, path, groups[cur].healthMultiply, groups[cur].damageMultiply);
                }

                // RemoveAt without advancing cur keeps the next group, now at the same index, from
                // being skipped.
                groups.RemoveAt(cur);
            }
            else
                cur++;
        }

        cur = 0;
        while (cur < monsters.Count)
        {
            if (WaveController.GetUsingTime() >= monsters[cur].time)
            {
                monsters[cur].wave.Spawn(monsters[cur].monster, monsters[cur].route, monsters[cur].healthMultiply, monsters[cur].damageMultiply);
                monsters.RemoveAt(cur);
            }
            else
                cur++;
        }
    }

    public bool IsSpawned()
    {
        return groups.Count == 0 && monsters.Count == 0;
    }

    /// <summary>
    /// A single delayed monster: time is an absolute WaveController time, and wave is the team wave
    /// that spawns it.
    /// </summary>
    public class Monster2Spawn
    {
        public string monster;
        public double time;
        public Route  route;
        public Wave   wave;
        public int teamId;
        public float healthMultiply = 1;
        public float damageMultiply = 1;
    }

    /// <summary>
    /// A planned group; delay counts from the wave start and monstersDelay is the gap between its
    /// monsters, where 0 spawns them together.
    /// </summary>
    public class Group2Spawn
    {
        public float delay;           // delay before spawn
        public float monstersDelay;   // delay between monster spawn

        public List<string> enemies = new List<string>();
        public float healthMultiply = 1;
        public float damageMultiply = 1;

        public object[] Save()
        {
            // Layout is [count, names..., delay, monstersDelay, healthMultiply, damageMultiply],
            // so two enemies give 7 entries.
            object[] data      = new object[enemies.Count + 5];
            data[0]            = enemies.Count;

            int j = 1;
            for (; j-1 < enemies.Count; j++)
                data[j] = enemies[j - 1];

            data[j++] = delay;
            data[j++] = monstersDelay;
            data[j++] = healthMultiply;
            data[j++] = damageMultiply;
            return data;
        }

        public void Load(object[] data)
        {
            // Fewer than five entries cannot hold the count and four floats; the group is then
            // left unchanged.
            if (data == null || data.Length < 5)
            {
                Debug.Log("Can't load from data!: " + data);
                return;
            }

            // The casts unbox, so entries must be a boxed int and boxed floats, as Save writes
            // them.
            int count = (int)data[0];
            int j    = 1;

            enemies.Clear();
            if(count > 0)
            {
                for(;j-1<count;j++)
                {
                    enemies.Add(data[j] as string);
                }
            }

            delay = (float)data[j++];
            monstersDelay = (float)data[j++];
            healthMultiply = (float)data[j++];
            damageMultiply = (float)data[j++];
        }
    }

    /// <summary>
    /// Each group block is preceded by the index where the next block starts: one group of 7
    /// entries gives dt a length of 9, with dt[1] = 9 and the group in dt[2..8].
    /// </summary>
    public Dictionary<string, object> Save()
    {
        int gCount = 0;
        List<object[]> dataList = new List<object[]>();
        foreach(var group in groups)
        {
            var arr = group.Save();
            dataList.Add(arr);
            gCount += arr.Length;
        }

        //--Make dt arr
        object[] dt = new object[1 + gCount + dataList.Count];
        dt[0]       = startTime;

        int s       = 1;
        foreach (var arr in dataList)
        {
            int e = s + arr.Length + 1;
            dt[s] = e;

            for (int i = 0; i < arr.Length; i++)
                dt[s + 1 + i] = arr[i];

            s = e;
        }
        //--

        var dict          = new Dictionary<string, object>();
        dict["WIData"]    = dt;
        // Team waves are stored by waveId under TW0, TW1 and so on, with their count in TWCount.
        dict["TWCount"]   = teamWaves == null ? 0 : teamWaves.Length;

        if(teamWaves != null)
        {
            for (int i = 0; i < teamWaves.Length; i++)
                dict["TW" + i] = teamWaves[i].waveId;
        }

        return dict;
    }

    /// <summary>
    /// Reads the layout written by Save, following each stored end index to the next block; pending
    /// groups are replaced, and queued monsters are left as they are.
    /// </summary>
    public void Load(Dictionary<string, object> dict)
    {
        object[] data = dict["WIData"] as object[];
        startTime     = (double)data[0];
        int j         = 1;
        groups.Clear();
        while (j < data.Length)
        {
            int end = (int)data[j];

            var g = new Group2Spawn();
            var arr = new object[end - j - 1];
            for(int i=0;i<end-j-1;i++)
                arr[i] = data[j+1+i];

            g.Load(arr);
            groups.Add(g);

            j = end;           
        }

        int tc = (int)dict["TWCount"];
        if(tc == 0)
        {
            teamWaves = null;
        }
        else
        {
            teamWaves = new Wave[tc];
            for (int i = 0; i < tc; i++)
            {
                var wave = WaveController.FindWave((int)dict["TW" + i]);
                // A wave that cannot be found is logged and its slot stays null.
                if(wave == null)
                {
                    Debug.LogError("Can't find wave: " + (int)dict["TW" + i]);
                    continue;
                }

                teamWaves[i] = wave;
            }
        }
    }
}
