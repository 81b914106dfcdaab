/*
 * Counts how many times each RPC name has been registered in a static table, and writes all counts
 * to the Unity log as one multi-line message.
 */
using UnityEngine;
using System.Collections;

public class PhotonStatistic
{
	static Hashtable _rpcStats = new Hashtable();

	public static void RegRPCStats(string rpcName)
	{
		if(_rpcStats.ContainsKey(rpcName))
		{
			_rpcStats[rpcName] = (int)_rpcStats[rpcName] + 1;
		}
		else
		{
			_rpcStats[rpcName] = 1;
		}
	}

	public static void LogRPCStats()
	{
		string stats = "RPC STATS:";
		foreach(object key in _rpcStats.Keys)
		{
			stats += "\n" + (key as string) + ": " + (int)_rpcStats[key as string];
		}
		Debug.Log(stats);
	}
}
