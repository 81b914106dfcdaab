using System.Collections;
using UnityEngine;

/// <summary>
///     Sets up an object pool for the specified prefab when the scene starts
///     and provides a mechanism for attaining preexisting instances from the pool
/// </summary>
internal class Spawner : MonoBehaviour
{
    public ObjectCache[] caches;           // Cache holders

    private Hashtable activeCachedObjects;  // A list of active objects in the cache

    private static Spawner This; // for static methods

    // Adjust the cache
    private void Awake()
    {
        This = this;
        // Loop over caches
        // Keep track of total cache size
        // Initialize and tell each cache to create a cache of objects n size

        // Hack to count total size before we initialize our Hash tables
        var CacheSize = 0;

        var len = this.caches.Length;

        // Calc Cache size
        for (var Count = 0; Count < len; Count++)
        {
            this.caches[Count].Initialize();

            CacheSize += this.caches[Count].cacheSize;
        }
        // The table is sized to the total of all cache sizes. Initialize runs before cacheSize is
        // read.
        this.activeCachedObjects = new Hashtable( CacheSize );
    }

    /// <summary>
    /// Instantiate a prefab using the cache system.
    /// Searches through the ObjectCaches to check if a copy of the prefab exists. If so, it returns that.
    /// Otherwise, it spawns a prefab as usual and returns that.
    /// </summary>
    /// <returns>Spawned Object</returns>
    /// <param name="prefab">Prefab to spawn</param>
    /// <param name="position">Position to spawn at</param>
    /// <param name="rotation">Rotation object will spawn with</param>
    public static GameObject Spawn( GameObject prefab, Vector3 position, Quaternion rotation )
    {
        // Loop over our caches until we find one that has the type of prefab that we are asking for

        ObjectCache ObjectCacheToUse = null;
        // Prefabs with a PhotonView anywhere in their hierarchy are never pooled and always get a
        // fresh Instantiate.
        var hasPhotonView = prefab.GetComponentInChildren<PhotonView>() != null;

        // Without a Spawner in the scene, there are no caches and every spawn falls back to
        // Instantiate.
        var caches_len = This == null ? 0 : This.caches.Length;

        if (This && !hasPhotonView)
        {
            for (var i = 0; i < caches_len; i++)
            {
                // The loop has no break, so if several caches hold the same prefab, the last one
                // is used.
                if (This.caches[i].prefab == prefab)
                {
                    ObjectCacheToUse = This.caches[i];
                }
            }
        }

        if (ObjectCacheToUse == null)
        {
            return Instantiate( prefab, position, rotation ) as GameObject;
        }

        // Grab our next object in the cache
        var inst = ObjectCacheToUse.GetNextObjectInCache();

        // Set the position and rotation

        inst.transform.position = position;
        inst.transform.rotation = rotation;
        inst.SetActive( true );

        // Marked as active so that Destroy deactivates this object instead of destroying it.
        This.activeCachedObjects[inst] = true;
        return inst;
    }

    /// <summary>
    /// Destroys or 'releases' the object and tells the cache to make the object inactive.
    /// </summary>
    /// <param name="objectToDestroy">GameObject to destory or release</param>
    public static void Destroy( GameObject objectToDestroy )
    {

        if (objectToDestroy == null) return;

        // Pooled objects stay as keys after release, with the value false, so releasing one again
        // just deactivates it. Anything never pooled is destroyed.
        if (This && This.activeCachedObjects.ContainsKey( objectToDestroy ))
        {
            // Relese the object and make it inactive
            objectToDestroy.SetActive( false );
            This.activeCachedObjects[objectToDestroy] = false;
        }
        else
        {
            Object.Destroy( objectToDestroy );
        }
    }
}
