using UnityEngine;

[System.Serializable]
public class LevelingFloat
{
	public string name;
	public float baseValue;
	[HideInInspector]
	public int playerId = -1;

	public LevelingFloat()
	{
		baseValue = 0;
	}

	public LevelingFloat(float value)
	{
		baseValue = value;
	}

	public float value
	{
		get
		{
			if( string.IsNullOrEmpty(name) )
			{
				return baseValue;
            }
			
			// Negative ids, including the default -1, give the unscaled base. Otherwise a
			// base of 10 at progress 150 gives 15.
			if( playerId < 0 )
			{
				return baseValue;
			}

			return baseValue * LevelingSystem.GetProgress(name, playerId);
		}
	}

	public static implicit operator float(LevelingFloat d)
	{
		return d.value;
	}
}
