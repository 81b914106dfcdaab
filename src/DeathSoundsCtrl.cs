/*
 * Plays one-off death sounds at world positions through a scene-wide instance that Awake stores in
 * a static field. Both PlayDeathSound overloads drop the sound when the position is at or beyond
 * maxDistance from the listener, or is not visible through the fog of war. Otherwise they hand a
 * clip to PlayClip, which spawns deathSourcePrefab there and starts its AudioSource. The static
 * methods need Awake to have run first.
 */
using UnityEngine;
using System;

public class DeathSoundsCtrl : MonoBehaviour
{
    [Serializable]
    public class DeathSound
    {
        public DeathSoundSource sourceType;
        public GroupCtrl.BodyType bodyType;
        public AudioClip[] clips;
    }

    public enum DeathSoundSource
    {
        Default = 0
    }

    public DeathSound[] sounds;
    public GameObject deathSourcePrefab;
    public AudioListener listener;
    public float maxDistance;

    private static DeathSoundsCtrl This;

    void Awake()
    {
        This = this;

        // A listener set in the Inspector wins; otherwise the first AudioListener under an object
        // named "Listener" is used.
        if (listener == null)
        {
            GameObject go = GameObject.Find("Listener");
            if (go != null)
            {
                listener = go.GetComponentInChildren<AudioListener>();
            }
        }
    }

    public static void PlayDeathSound(Vector3 pos, AudioClip clip)
    {
        float distance = Vector3.Distance(This.listener.transform.position, pos);
        if (distance >= This.maxDistance)
            return;

        //не проигрываем, если игрок не видит умирающего бота - >>
        if (!FogOfWarUnit.IsVisible(pos, 0.5f))
        {
            return;
        }

        PlayClip(pos, clip);
    }

    public static void PlayDeathSound(Vector3 pos, DeathSoundSource sourceType, GroupCtrl.BodyType bodyType)
    {
        float distance = Vector3.Distance(This.listener.transform.position, pos);
        if (distance >= This.maxDistance)
            return;

        //не проигрываем, если игрок не видит умирающего бота - >>
        if (!FogOfWarUnit.IsVisible(pos, 0.5f))
        {
            return;
        }

        // The first entry that matches both source type and body type wins, and with no match
        // nothing plays. Random.Range with ints excludes the upper bound, so any clip index from 0
        // to Length-1 can be picked.
        foreach (var s in This.sounds)
            if (s.sourceType == sourceType && s.bodyType == bodyType)
            {
                PlayClip(pos, s.clips[UnityEngine.Random.Range(0, s.clips.Length)]);
                return;
            }
    }


    private static void PlayClip(Vector3 pos, AudioClip clip)
    {
        // The prefab must carry an AudioSource on its root, since GetComponent is called on the
        // spawned object directly.
        GameObject obj = Instantiate(This.deathSourcePrefab, pos, Quaternion.identity) as GameObject;
        obj.GetComponent<AudioSource>().clip = clip;
        obj.GetComponent<AudioSource>().Play();
    }
}
