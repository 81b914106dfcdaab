/*
 * Describes one upgradable skill with four tiers of named percentage values, and keeps a separate
 * copy of those tiers for each player id. Init clones the inspector tiers for a player and binds
 * each clone to a shared LevelingValue from LevelingSystem.RegisterValue. ApplyLevel writes each
 * tier's percent into its bound value for every tier below the chosen level, and Clear sets them
 * all back to 100. UpgradeTo charges points, one per level gained, and then applies the new level.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelingValue
{
	public string name;
	public int progress;
}

[System.Serializable]
public class LevelingParameter
{
    /// <summary>
    /// UpgradeTo clamps requested levels to this, which matches the four tier arrays that Init
    /// builds.
    /// </summary>
    static int maxLevel = 4;

    public string name;
	[System.Serializable]
	public class Value
	{
		public string name;
		public int percent;
		[HideInInspector]
		public LevelingValue value;

		/// <summary>
		/// The clone shares the original's LevelingValue reference; Init replaces it with a
		/// registered one right after cloning.
		/// </summary>
		public Value Clone()
		{
			Value result = new Value();

			result.name = name;
			result.percent = percent;
			result.value = value;

			return result;
		}
	}

	public string btnName = "btn_skill_health";

    public int currentLevel
    {
        get
        {
            // This reads player 0 only, and it throws if player 0 was never passed to Init.
            return GetPlayerLevels(0).currentLevel;
        }
    }

	public Value[] level1;
	public Value[] level2;
	public Value[] level3;
	public Value[] level4;

    public string mainDescription;
    public string[] descriptions = new string[4];

	public class PlayerLevels
	{
		public int playerId;
		public int currentLevel;
		public List<Value[]> levels = new List<Value[]>();
	}

	protected List<PlayerLevels> playerLevels = new List<PlayerLevels>();

	public PlayerLevels GetPlayerLevels(int playerId)
	{
		foreach (var it in playerLevels)
		{
			if (it.playerId == playerId)
			{
				return it;
			}
		}

		return null;
	}

	public void Init(int playerId)
	{
		// Initialising the same player id twice only logs; the existing tiers are kept.
		if (GetPlayerLevels(playerId) != null)
		{
			Debug.LogError("THIS PLAYER LevelingParameter ALREADY INITED " + playerId);
			return;
		}

		PlayerLevels pl = new PlayerLevels();
		pl.playerId = playerId;
		playerLevels.Add(pl);

		// 1
		Value[] value = new Value[level1.Length];
		for (int i = 0; i < level1.Length; ++i)
		{
			value[i] = level1[i].Clone();
		}
		pl.levels.Add(value);

		// 2
		value = new Value[level2.Length];
		for (int i = 0; i < level2.Length; ++i)
		{
			value[i] = level2[i].Clone();
		}

		pl.levels.Add(value);
		// 3
		value = new Value[level3.Length];
		for (int i = 0; i < level3.Length; ++i)
		{
			value[i] = level3[i].Clone();
		}

		pl.levels.Add(value);
		// 4
		value = new Value[level4.Length];
		for (int i = 0; i < level4.Length; ++i)
		{
			value[i] = level4[i].Clone();
		}

		pl.levels.Add(value);

		foreach (Value[] pll in pl.levels)
		{
			foreach (Value v in pll)
			{
				// Tiers that name the same value share one LevelingValue for this player. An empty
				// name registers nothing and leaves the value null, which ApplyLevel skips.
				v.value = LevelingSystem.RegisterValue(v.name, playerId);
			}
		}
	}

	public void Clear(int playerId = 0)
	{
		foreach (var pl in playerLevels)
		{
			if (pl.playerId != playerId)
			{
				continue;
			}

			pl.currentLevel = 0;

			foreach (Value[] pll in pl.levels)
			{
				foreach (Value v in pll)
				{
					v.value.progress = 100;
				}
			}
		}
	}

    public void ApplyLevel( int level, int playerId = 0 )
    {
		var player = GetPlayerLevels(playerId);
		if (player == null)
		{
			Debug.LogError("Can't dind playerLevels " + playerId);
			return;
		}

		player.currentLevel = level;

		// Tiers 0 to level-1 are written in order, so at level 3 three tiers write and the later
		// ones win where names repeat. Higher tiers are not reset, so lowering the level relies on
		// a Clear first.
		for (int i = 0; i < player.currentLevel; ++i)
		{
			Value[] skill = player.levels[i];

			foreach (Value value in skill)
			{
				if (value.value != null)
				{
					value.value.progress = value.percent;
				}
			}
		}
    }

    public void UpgradeTo(int level, int playerId = 0)
    {
		var player = GetPlayerLevels(playerId);
		if (player == null)
		{
			Debug.LogError("Can't dind playerLevels " + playerId);
			return;
		}

        level = Mathf.Clamp(level, 0, maxLevel);

		if (level <= player.currentLevel)
		{
			return;
		}

		// The loop adds one point per step, so going from level 1 to level 4 costs 3 points.
		int price = 0;
		for (int i = player.currentLevel; i < level; ++i)
		{
			++price;
		}

		// If the player has too few points, nothing is charged and the level stays as it was.
		if (PlayFabUserInfoCtrl.points < price)
		{
			return;
		}

		PlayFabUserInfoCtrl.points -= price;

        ApplyLevel(level, playerId);
    }
}
