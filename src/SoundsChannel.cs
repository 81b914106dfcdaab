/*
 * Wraps the AudioSource on the same object so game code can play looped, one-shot or restarting
 * clips. The source is muted while the object's fog-of-war unit reports it hidden. Awake records
 * the source's starting volume and subscribes to the fog-of-war event, and on becoming visible
 * again the volume returns to that saved value.
 */
using UnityEngine;

public class SoundsChannel : MonoBehaviour {
    private AudioSource source;

    private bool fogOfVarInvisible;

    /// <summary>
    /// Taken from the source once in Awake; becoming visible restores this value, not whatever
    /// volume was set in between.
    /// </summary>
    private float SavedVolume = 1;

    private void Awake()
    {
        source = GetComponent<AudioSource>();
        SavedVolume = source.volume;

        var fow = FogOfWarUnit.Find( gameObject );
        if (fow != null)
        {
            fow.onFogOfWarInvisible += OnFogOfWarInvisible;
        }


    }

    void OnFogOfWarInvisible( bool invisible )
    {

        // Repeated reports of the same state are ignored, so only real changes touch the volume.
        if (invisible == fogOfVarInvisible)
            return;

        fogOfVarInvisible = invisible;
        if (invisible)
            source.volume = 0;
        else
            source.volume = SavedVolume;
    }

    public void Play( AudioClip clip, bool looped = false )
    {
        source.clip = clip;
        source.loop = looped;

        source.Play();
    }

    /// <summary>
    /// Unlike Play, a looped request for the clip that is already playing does not restart it;
    /// non-looped calls always restart.
    /// </summary>
    public void EnsurePlaying( AudioClip clip, bool looped = false )
    {
        if (looped && source.clip == clip && source.isPlaying)
            return;

        source.clip = clip;
        source.loop = looped;

        source.Play();
    }

    /// <summary>
    /// Plays over whatever clip is set and leaves source.clip unchanged.
    /// </summary>
    public void PlayOneShot( AudioClip clip, float volumeScale )
    {
        source.PlayOneShot( clip, volumeScale );
    }

    public void Stop()
    {
        source.Stop();
    }

    public bool isPlaying
    {
        get { return source.isPlaying; }
    }

}
