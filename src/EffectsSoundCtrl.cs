/*
 * Plays sounds for affectors attached to an owner object. A start sound fires as a one-shot at the
 * owner, but only when the owner is visible through the fog of war. A loop sound is shared per
 * owner and clip, and AddAffector and RemoveAffector keep a list of the affectors that use it. The
 * loop source is created with the first affector and destroyed when the last one is removed, so
 * the two calls must be paired per affector.
 */
using System.Collections.Generic;
using UnityEngine;

public class EffectsSoundCtrl : MonoBehaviour
{
    /// <summary>
    /// One playing loop per owner and clip; affectors works as its reference list.
    /// </summary>
    private class AffectorSound
    {
        public AudioClip sound;
        public GameObject owner;
        public AudioSource source;
        public List<Affector> affectors = new List<Affector>();
    }

    private static EffectsSoundCtrl This;

    public GameObject sourcePrefabOneShot;
    public GameObject sourcePrefabLoop;

    /// <summary>
    /// Static, so the entries are shared through the static methods rather than held by the
    /// instance.
    /// </summary>
    private static List<AffectorSound> createdSounds = new List<AffectorSound>();

    void Awake()
    {
        This = this;
    }

    public static void AddAffector(Affector af)
    {
        if (af.owner == null)
            return;

        if (af.startSound != null && FogOfWarUnit.IsVisible(af.owner.transform.position, 2))
        {
            GameObject obj = Instantiate(This.sourcePrefabOneShot, af.owner.transform.position, af.owner.transform.rotation) as GameObject;
            AudioSource source = obj.GetComponent<AudioSource>();
            source.clip = af.startSound;
            source.Play();
        }

        if (af.loopSound != null)
        {
            AffectorSound sounds = Find(af.owner, af.loopSound);
            if (sounds != null)
            {
                sounds.affectors.Add(af);
            }
            else
            {
                sounds = new AffectorSound();
                sounds.affectors.Add(af);
                sounds.sound = af.loopSound;
                sounds.owner = af.owner;

                GameObject obj = Instantiate(This.sourcePrefabLoop, af.owner.transform.position, af.owner.transform.rotation) as GameObject;
                // Parenting makes the loop sound follow the owner as it moves.
                obj.transform.parent = af.owner.transform;

                sounds.source = obj.GetComponent<AudioSource>();

                sounds.source.clip = sounds.sound;
                sounds.source.Play();

                createdSounds.Add(sounds);
            }
        }
    }

    private static AffectorSound Find(GameObject owner, AudioClip sound)
    {
        foreach(AffectorSound ds in createdSounds)
        {
            if (ds.owner == owner && ds.sound == sound)
            {
                return ds;
            }
        }

        return null;
    }
    public static void RemoveAffector(Affector af)
    {
        foreach(AffectorSound ds in createdSounds)
        {
            // Find keeps owner and clip pairs unique, so an affector added once sits in one entry
            // only. The break after removing an emptied entry also ends the foreach before it
            // steps over the modified list, which List enumeration would reject with an exception.
            if (ds.affectors.Remove(af))
                if (ds.affectors.Count == 0)
                {
                    if (ds.source != null)
                        Destroy(ds.source.gameObject);
                    createdSounds.Remove(ds);
                    break;
                }
        }
    }
}
