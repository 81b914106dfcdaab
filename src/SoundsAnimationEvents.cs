/*
 * Handlers called from animation events that play random clips through a SoundsChannel. FootStep
 * throttles steps, and PlaySoundEvent looks up a named event and plays one of its clips at that
 * event's volume scale.
 */
using UnityEngine;

public class SoundsAnimationEvents : MonoBehaviour {
    [System.Serializable]
    public class SoundEvent {
        public string eventName;

        public AudioClip[] clips;

        [Range( 0, 1 )]
        public float volumeScale = 1;
    }

    public SoundsChannel soundChanel;

    public AudioClip[] stepClips;

    private float _lastStepTime;

    public SoundEvent[] events;

    public float minStepDelay = 0.15f;

    [Range( 0, 1 )]
    public float stepVolumeScale = 1;

    public void FootStep()
    {
        // With the default 0.15, a step 0.1 seconds after the last played one is ignored and does
        // not reset the timer.
        if (Time.time - _lastStepTime < minStepDelay)
            return;
        soundChanel.PlayOneShot( stepClips[ UnityEngine.Random.Range( 0, stepClips.Length ) ], stepVolumeScale );
        _lastStepTime = Time.time;
    }

    public void PlaySoundEvent( string eventName )
    {
        var eventItem = GetEvent( eventName );
        if (eventItem == null)
            return;
        // The matched event's clips array must not be empty for the random index to be valid.
        soundChanel.PlayOneShot( eventItem.clips[ UnityEngine.Random.Range( 0, eventItem.clips.Length ) ], eventItem.volumeScale );
    }

    /// <summary>
    /// Returns the first event with the name, or null when none matches or events is unset; the
    /// caller then plays nothing.
    /// </summary>
    SoundEvent GetEvent( string name )
    {
        if (events == null)
            return null;
        foreach (var item in events)
        {
            if (item.eventName == name)
                return item;
        }
        return null;
    }
}
