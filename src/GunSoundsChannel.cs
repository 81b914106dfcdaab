/*
 * SoundsChannel subclass for gun sounds, with a static method that stops every active instance.
 */
using UnityEngine;

public class GunSoundsChannel : SoundsChannel
{
    public static void StopAllChanels()
    {
        // FindObjectsOfType searches active objects only, so inactive channels are left as they
        // are.
        var chanels = GameObject.FindObjectsOfType<GunSoundsChannel>();
        foreach (var chanel in chanels)
        {
            chanel.Stop();
        }
    }
}
