using UnityEngine;

/// <summary>
/// A pool of inactive copies of one prefab for Spawner. Copies are handed out round robin; when
/// none is free the oldest one handed out is taken back.
/// </summary>
[System.Serializable]
public class ObjectCache
{
	public GameObject prefab;
	public int cacheSize = 10;

	private GameObject[] objects;
	private int cacheIndex = 0;

	public void Initialize()
	{
		objects = new GameObject[cacheSize];
		for (int i = 0; i < cacheSize; i++)
		{
			objects[i] = Object.Instantiate(prefab);
			objects[i].SetActive(false);
			objects[i].name = objects[i].name + i;
		}
	}

	public GameObject GetNextObjectInCache()
	{
		// Looks for a free copy, starting after the one handed out last.
		for (int i = 0; i < cacheSize; i++)
		{
			int index = (cacheIndex + i) % cacheSize;
			if (!objects[index].activeSelf)
			{
				cacheIndex = (index + 1) % cacheSize;
				return objects[index];
			}
		}

		// All copies are in use: the oldest handed out is taken back.
		GameObject obj = objects[cacheIndex];
		obj.SetActive(false);
		cacheIndex = (cacheIndex + 1) % cacheSize;
		return obj;
	}
}
