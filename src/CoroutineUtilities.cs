using System.Collections;
using UnityEngine;

//COROUTINE UTILITIES
public static class CoroutineUtilities
{
	//You can wait for REAL SECONDS even if you stop the game
	//USE like 'yield CoroutineUtilities.WaitForRealTime(0.5f);'
	public static IEnumerator WaitForRealTime(float delay)
	{ 
		// The outer loop always runs once, because of the break below.
		while(true)
		{ 
			float pauseEndTime = Time.realtimeSinceStartup + delay;
			// realtimeSinceStartup ignores timeScale, so the wait continues while the game is
			// paused.
			while (Time.realtimeSinceStartup < pauseEndTime)
			{ 
				yield return 0; 
			}
		  break; 
		} 
	}
}
