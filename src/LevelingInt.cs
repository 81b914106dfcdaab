/*
 * An int that can be scaled by one player's progress on a named leveling value. It returns the
 * base unchanged when it has no name or a negative player id.
 */
using UnityEngine;


[System.Serializable]
public class LevelingInt
{
	public string name;
	public int baseValue;
	[HideInInspector]
	public int playerId = -1;

	public LevelingInt()
	{
		baseValue = 0;
	}

	public LevelingInt(int value)
	{
		baseValue = value;
	}

	public int value
	{
		get
		{
			if( string.IsNullOrEmpty(name) )
			{
				return baseValue;
			}

			// Negative ids, including the default -1, give the unscaled base value.
			if( playerId < 0 )
			{
				return baseValue;
			}

			// Progress is a multiplier here, so a base of 10 at progress 150 gives 15.
			return Mathf.RoundToInt(baseValue * LevelingSystem.GetProgress(name, playerId));
		}
	}

	public static implicit operator int(LevelingInt d)
	{
		return d.value;
	}
}
