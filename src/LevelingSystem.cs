/*
 * The central store of per-player leveling progress, plus the player and tower skill lists built
 * on it. Each player id gets a list of named LevelingValue records. RegisterValue creates them on
 * demand, and GetValue and GetProgress read them; LevelingInt uses GetProgress to scale its base.
 * Init runs every skill's Init once per player id. Load clears, initialises and then applies
 * levels from a "players"/"towers" dictionary, and GetPlayerLeveling builds that same shape back.
 * UpdateLeveling sets each skill for player 0 to level 1 or clears it, depending on the equipped
 * talents.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LevelingSystem : MonoBehaviour
{
    public Level[] levels;
    public LevelingParameter[] playerSkills;
    public LevelingParameter[] towersSkills;

    /// <summary>
    /// OnEnable sets this field. The static lookups return null or 1 when it is unset, but the
    /// other static members dereference it directly.
    /// </summary>
    static LevelingSystem This;

    protected class PlayerValues
    {
        public int playerId = int.MinValue;
        public List<LevelingValue> values = new List<LevelingValue>();
    }

    List<PlayerValues> playerValues = new List<PlayerValues>();

    public static Level[] Levels
    {
        get
        {
            return This.levels;
        }
    }

    static PlayerValues GetPlayerValues(int playerId)
    {
        foreach (var it in This.playerValues)
        {
            if( it.playerId == playerId )
            {
                return it; 
            }
        }

        return null;
    }

    List<int> initedPlayersId = new List<int>();

    public static LevelingParameter[] players
    {
        get
        {
            return This.playerSkills;
        }
    }

    public static LevelingParameter[] towers
    {
        get
        {
            return This.towersSkills;
        }
    }

    public static void UpdateLeveling()
    {
        foreach( var it in players )
        {
            // A skill is matched against the talent list by its btnName, not its name. A match
            // gets level 1 only; any other skill has its values reset to 100.
            if( Array.IndexOf(Equipment.Talents, it.btnName) >= 0 )
            {
                it.ApplyLevel(1);
            }
            else
            {
                it.Clear(0);
            }
        }

        foreach (var it in towers)
        {
            if (Array.IndexOf(Equipment.Talents, it.btnName) >= 0)
            {
                it.ApplyLevel(1);
            }
            else
            {
                it.Clear(0);
            }
        }
    }

    public static void Load( Dictionary<string, object> dict, int playerId = 0 )
    {
        // Clearing comes first because ApplyLevel only writes the tiers below the new level and
        // never resets the ones above it.
        This.Clear(playerId);
        This.Init(playerId);

        Dictionary<string, object> playersSkills = null;

        if (dict.ContainsKey("players"))
        {
            playersSkills = dict["players"] as Dictionary<string, object>;
        }

        Dictionary<string, object> towersSkills = null;

        if (dict.ContainsKey("towers"))
        {
            towersSkills = dict["towers"] as Dictionary<string, object>;
        }

        if (playersSkills != null)
        {
            foreach (var it in This.playerSkills)
            {
                if (playersSkills.ContainsKey(it.name))
                {
                    // Convert.ToInt32 accepts boxed numeric types, so a boxed long 2 becomes level
                    // 2. Skills that are absent from the dictionary stay at the cleared level 0.
                    it.ApplyLevel(Convert.ToInt32(playersSkills[it.name]), playerId);
                }
            }
        }

        if (towersSkills != null)
        {
            foreach (var it in This.towersSkills)
            {
                if (towersSkills.ContainsKey(it.name))
                {
                    it.ApplyLevel(Convert.ToInt32(towersSkills[it.name]), playerId);
                }
            }
        }
    }

    public static Dictionary<string, object> GetPlayerLeveling( int playerId = 0 )
    {
        Dictionary<string, object> result = new Dictionary<string, object>();

        Dictionary<string, object> playersLeveling = new Dictionary<string, object>();
        foreach (var it in This.playerSkills)
        {
            // This throws for a player id that was never initialised, because GetPlayerLevels then
            // returns null.
            playersLeveling[it.name] = it.GetPlayerLevels(playerId).currentLevel;
        }

        Dictionary<string, object> towersLeveling = new Dictionary<string, object>();
        foreach (var it in This.towersSkills)
        {
            towersLeveling[it.name] = it.GetPlayerLevels(playerId).currentLevel;
        }

        result["players"] = playersLeveling;
        result["towers"] = towersLeveling;

        return result;
    }

    void Clear(int playerId)
    {
        foreach( var it in playerSkills )
        {
            it.Clear(playerId);
        }

        foreach( var it in towersSkills )
        {
            it.Clear(playerId);
        }
    }

	public static void ResetAll()
	{
		// Only ids that went through Init are reset; their levels and values are cleared but their
		// registrations are kept.
		foreach (var playerId in This.initedPlayersId)
		{
			This.Clear(playerId);
		}
	}

    public static LevelingValue GetValue(string name, int playerId)
    {
        if (This == null)
        {
            return null;
        }

        if( GetPlayerValues(playerId) == null )
        {
            Debug.LogError("cant find leveling for playerid: " + playerId + " namevalue: " + name);
            return null;
        }

		foreach( var value in GetPlayerValues(playerId).values )
        {
            if (value.name == name)
            {
                return value;
            }
        }

		return null;
    }

	public static float GetProgress(string name, int playerId)
	{
        if (This == null)
        {
            return 1.0f;
        }

		var value = GetValue(name, playerId);
		if (value == null)
		{
			return 1.0f;
		}

		// Progress is a percentage, so 100 gives 1.0 and 150 gives 1.5. A missing system or value
		// also gives 1.0, which leaves bases unscaled.
		return 0.01f * value.progress;
	}
	
	public static LevelingValue RegisterValue(string name, int playerId)
    {
        if (This == null)
        {
            return null;
        }

		var pv = GetPlayerValues(playerId);
		if (pv == null)
		{
			pv = new PlayerValues();
			pv.playerId = playerId;
			This.playerValues.Add(pv);
		}

	    // The player's entry is created before this check, so an empty name still leaves that
	    // player registered.
	    if (name == string.Empty)
	    {
		    Debug.LogError("Don't try to register empty leveling value");
		    return null;
	    }

		// Looking up the name first means a repeat call with the same name and id returns the same
		// record instead of adding a second one.
		int index = pv.values.FindIndex(value => name == value.name);
		if( index < 0 )
		{
			// new
			LevelingValue value = new LevelingValue();
			value.name = name;
			value.progress = 100;

			pv.values.Add(value);

			return value;
	    }

		return pv.values[index];
	}

    void OnEnable()
    {
        // OnEnable initialises player 0 here, and Start then calls Init(0) again; the
        // initedPlayersId check turns the second call into a no-op.
        This = this;

        Init();
    }

	void Start()
	{
        DontDestroyOnLoad(gameObject);
		Init(0);
	}

    void Init( int PlayerId = 0 )
    {
		// This guard stops LevelingParameter.Init from running twice for one id, which would
		// otherwise only log an error.
		if( initedPlayersId.IndexOf(PlayerId) >= 0 )
		{
			return;
		}

        foreach (var it in playerSkills)
        {
			it.Init(PlayerId);
        }

        foreach (var it in towersSkills)
        {
            it.Init(PlayerId);
        }

		initedPlayersId.Add(PlayerId);
    }
}
