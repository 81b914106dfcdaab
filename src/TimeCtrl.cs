using UnityEngine;

/// <summary>
/// The match clock in seconds. It counts scaled time since the match scene loaded, so it stands
/// still while PauseCtrl holds the game (timeScale 0), as it does until every player has loaded.
/// </summary>
public static class TimeCtrl
{
	public static float time
	{
		get
		{
			return Time.timeSinceLevelLoad;
		}
	}
}
