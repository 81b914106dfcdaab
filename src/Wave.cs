/*
 * Holds one spawned wave. It creates monsters by name at a route's first waypoint, sets them up
 * for a team or for a single player, scales their health and damage, and keeps them in a list
 * until they die. A death callback only queues the object; Update later destroys it and removes it
 * from the list. Save and Load flatten the wave and its enemies into arrays and string-keyed
 * dictionaries. On load, enemies still alive are reattached by their unique id and the rest are
 * spawned again.
 */
using System.Collections.Generic;
using UnityEngine;

public class Wave
{
    public class Enemy
    {
        public string name;
        public GameObject go;
        public AIEnemy aiEnemy;

        public Vector3 offset;
        public Route route;
        public bool isFlying;
        public float healthMultiply;
        public float damageMultiply;
    }

    public delegate void OnSpawnDelegate(Enemy enemy, Wave wave);
    public delegate void OnDeathDelegate(GameObject go);

    [HideInInspector]
    public int teamId;
    /// <summary>
    /// -1 means no player owns the wave; any value of 0 or more makes its units personal to that
    /// player.
    /// </summary>
    [HideInInspector]
    public int playerId = -1;
    [HideInInspector]
    public int waveId;
    [HideInInspector]
    public PredefinedRandom random;
    [HideInInspector]
    public Route forceRoute;
    public bool spawning;

    int localId;

    /// <summary>
    /// Static hooks shared by all waves; Spawn and OnDeath invoke them directly.
    /// </summary>
    public static OnSpawnDelegate onSpawn;
    public static OnDeathDelegate onDeath;

    List<Enemy> spawnedObjects = new List<Enemy>();
    List<GameObject> delayedRemove = new List<GameObject>();

    public Wave()
    {
        spawning = true;
    }

    public List<Enemy> GetEnemies()
    {
        return spawnedObjects;
    }
    public Enemy FindEnemy(GameObject forGO)
    {
        for (int i = 0; i < spawnedObjects.Count; i++)
        {
            if (spawnedObjects[i].go == forGO)
            {
                return spawnedObjects[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Removal is deferred to Update because KillAllEnemy kills enemies while iterating this wave's
    /// list, and an immediate RemoveAt would change the list under that loop.
    /// </summary>
    void OnDeath(GameObject killer, GameObject self, bool isSynchDeath = false)
    {
        onDeath(self);
        //Delayed remove
        delayedRemove.Add(self);
    }
    Enemy Spawn(string monster, Vector3 offset, Route route, 
        float healthMultiply, float damageMultiply, int enemyId)
    {
        // When a forced route is set, it overrides the per-enemy route for every enemy in this
        // wave.
        Route wRoute = forceRoute == null ? route : forceRoute;
        Waypoint firstPoint = wRoute.Get(0);

        Vector3 pos = firstPoint.transform.position + offset;
        bool isFlying = WaveController.IsFlying(monster);

        if (isFlying)
        {
            // Flying monsters take the height of the FlyingLayer object (0 if there is none)
            // instead of the waypoint's height.
            pos.y = WaveController.GetFlyingHeight();
        }

        GameObject go = WaveController.CreateMonster(monster, pos, Quaternion.identity);
        if (go == null)
        {
            return null;
        }
        
        AIEnemy aiEnemy = go.GetComponent<AIEnemy>();
        aiEnemy.teamId = teamId;
        aiEnemy.playerId = playerId;
        aiEnemy.health.onDeathDelegat += OnDeath;
        
        // Owned waves give each unit a personal setup that marks whether it belongs to the local
        // player; unowned waves only receive the team.
        bool exclusive = playerId >= 0;
        bool isMineEnemy = Player.localPlayer.playerId == playerId;

        UnitBase[] ubs = UnitBase.FindAll(go);
        foreach (var ub in ubs)
        {
            //Для дуэлей
            if (exclusive)
            {
                ub.InitPersonal(isMineEnemy, teamId, playerId);
            }
            else
            {
                ub.InitOther(teamId);
            }
            // The multiplied base value is also written as current health, so a 1.5 multiplier on
            // a base of 200 starts the unit at 300.
            if (healthMultiply != 1f)
            {
                ub.health.health.baseValue *= healthMultiply;
                ub.health.SetHealth(ub.health.health.baseValue, true);
            }
        }

        BehaviourCtrl behCtrl = go.GetComponentInChildren(typeof(BehaviourCtrl)) as BehaviourCtrl;
        if (behCtrl != null && damageMultiply != 1)
        {
            // The multiplier is passed as a whole percent and truncated, so 1.25 becomes 125.
            behCtrl.AddDamageModifer((int)(damageMultiply * 100), DamageModiferMode.Multiply);
        }

        var e = new Enemy();
        e.name = monster;
        e.go = go;
        e.aiEnemy = aiEnemy;
        e.offset = offset;
        e.route = wRoute;
        e.isFlying = isFlying;
        e.healthMultiply = healthMultiply;
        e.damageMultiply = damageMultiply;
        aiEnemy.uniqueId = enemyId;
        spawnedObjects.Add(e);
        onSpawn(e, this);
        return e;
    }
    /// <summary>
    /// Ids are waveId*1000 plus a per-wave counter, so wave 7's third enemy gets 7002. They stay
    /// distinct across waves while the counter is below 1000.
    /// </summary>
    int GetNextEnemyID()
    {
        int newID = this.waveId * 1000 + this.localId;
        this.localId++;
        return newID;
    }
    public Enemy Spawn(string monster, Route route, float healthMultiply, float damageMultiply)
    {
        // A random horizontal direction is scaled by a second draw in 0..1, so enemies scatter
        // within one unit of the start waypoint. Both draws come from the shared sequence.
        var circle = random.insideUnitCircle;
        Vector3 offset = new Vector3(circle.x, 0, circle.y);
        offset.Normalize();
        offset *= random.Range(0f, 1f);
        return Spawn(monster, offset, route, healthMultiply, damageMultiply, GetNextEnemyID());
    }
    /// <summary>
    /// routes must hold at least group.Count entries, indexed in step with the names. A null result
    /// from a failed creation is kept in its slot.
    /// </summary>
    public List<Enemy> Spawn(List<string> group, Route[] routes, float healthMultiply, float damageMultiply)
    {   
        List<Enemy> result = new List<Enemy>(group.Count);
        for (int i = 0; i < group.Count; i++)
        {
            result.Add(Spawn(group[i], routes[i], healthMultiply, damageMultiply));
        }
        return result;
    }

    public void Update()
    {
        foreach (GameObject go in delayedRemove)
        {
            for (int i = 0; i < spawnedObjects.Count; i++)
            {
                if (spawnedObjects[i].go == go)
                {
                    Spawner.Destroy(spawnedObjects[i].go);
                    spawnedObjects.RemoveAt(i);
                    break;
                }
            }
        }
        delayedRemove.Clear();
    }

    /// <summary>
    /// Position-indexed layout that Load reads back in the same order. Index 7 holds a dictionary
    /// with enemyCount and entries SE0, SE1 and so on.
    /// </summary>
    public object[] Save()
    {
        object[] ret = new object[8];

        ret[0] = this.teamId;
        ret[1] = this.playerId;
        ret[2] = this.waveId;
        ret[3] = this.random.values;
        ret[4] = this.random.currentPos;
        ret[5] = this.spawning;
        ret[6] = this.localId;

        var dict = new Dictionary<string, object>();

        dict["enemyCount"] = this.spawnedObjects.Count;

        for (int i = 0; i < this.spawnedObjects.Count; i++)
        {
            dict["SE" + i] = this.SaveEnemy(this.spawnedObjects[i]);
        }
        ret[7] = dict;

        return ret;
    }

    public void Load(object[] data)
    {
        this.teamId = (int)data[0];
        this.playerId = (int)data[1];
        this.waveId = (int)data[2];

        if (this.random == null)
        {
            this.random = new PredefinedRandom();
        }
        this.random.values = (int[])data[3];
        this.random.currentPos = (int)data[4];

        this.spawning = (bool)data[5];
        this.localId = (int)data[6];

        var dict = data[7] as Dictionary<string, object>;
        int enemyCount = (int)dict["enemyCount"];
        for (int i = 0; i < enemyCount; i++)
        {
            this.LoadEnemy(dict["SE" + i] as Dictionary<string, object>);
        }
    }

    Dictionary<string, object> SaveEnemy(Enemy e)
    {
        var dict = new Dictionary<string, object>();
        dict["name"] = e.name;
        dict["aiID"] = e.aiEnemy.uniqueId;
        dict["off_x"] = e.offset.x;
        dict["off_y"] = e.offset.y;
        dict["off_z"] = e.offset.z;
        dict["route"] = e.route.Save();

        dict["isFly"] = e.isFlying;
        dict["healthM"] = e.healthMultiply;
        dict["damageM"] = e.damageMultiply;

        // The current position is stored apart from the offset, so a reloaded enemy is put back
        // where it was rather than at its start point.
        dict["pos_x"] = e.go.transform.position.x;
        dict["pos_y"] = e.go.transform.position.y;
        dict["pos_z"] = e.go.transform.position.z;

        return dict;
    }
    Enemy LoadEnemy(Dictionary<string, object> dict)
    {
        var e = new Enemy();

        e.name = System.Convert.ToString(dict["name"]);
        e.offset = new Vector3((float)dict["off_x"], (float)dict["off_y"], (float)dict["off_z"]);
        var r = new Route();
        r.Load(dict["route"] as object[]);
        e.route = r;
        e.isFlying = System.Convert.ToBoolean(dict["isFly"]);
        e.healthMultiply = (float)dict["healthM"];
        e.damageMultiply = (float)dict["damageM"];

        // If an enemy is found alive by its id, it is adopted and its death hook is registered
        // again. Otherwise it is spawned again with the same id, which also adds it to the list
        // and fires onSpawn.
        int aiID = System.Convert.ToInt32(dict["aiID"]);
        var enemy = AIManager.FindAIEnemy(aiID);
        if (enemy != null)
        {
            e.aiEnemy = enemy;
            e.go = enemy.gameObject;

            this.spawnedObjects.Add(e);
            enemy.health.onDeathDelegat += this.OnDeath;
        }
        else
        {
            e = Spawn(e.name, e.offset, e.route, 
                e.healthMultiply, e.damageMultiply, aiID);
        }


        e.go.transform.position = new Vector3((float)dict["pos_x"], (float)dict["pos_y"], (float)dict["pos_z"]);

        return e;
    }
}
