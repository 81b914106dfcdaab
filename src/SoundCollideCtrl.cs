/*
 * Plays impact sounds chosen by the pair of bullet sound type and body type. The static Play call
 * goes through the instance stored in Awake and drops hits at or beyond maxDistance from the
 * listener. It then picks a random clip from the first matching CollisionSound entry and queues it
 * with a due time. Update spawns hitSourcePrefab at the hit point for each due sound, but only if
 * that point is visible through the fog of war; due sounds are dequeued either way.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundCollideCtrl : MonoBehaviour
{
    [System.Serializable]
    public enum BulletSoundType
    {
        None = 0,
        Bullet = 100,
        ShotGun = 200,
        Sword = 300,
        Electric = 400,
        Poision = 500,
        Fire = 600,
        BossBearHit = 700,
        Boomerang = 800
    }

    [System.Serializable]
    public class CollisionSound
    {
        public BulletSoundType bulletType;

        public GroupCtrl.BodyType bodyType;

        public AudioClip[] clips;

        [Range( 0, 1 )]
        public float volume = 1;
    }

    public CollisionSound[] sounds;

    public GameObject hitSourcePrefab;

    public AudioListener listener;

    public float maxDistance;

    private static SoundCollideCtrl This;

    /// <summary>
    /// playTime is an absolute Time.time value, not a remaining delay.
    /// </summary>
    protected struct DelayedSound
    {
        public AudioClip clip;
        public Vector3 pos;
        public float playTime;
        public float volume;

        public DelayedSound( AudioClip clip, Vector3 pos, float playTime, float volume )
        {
            this.clip = clip;
            this.pos = pos;
            this.playTime = playTime;
            this.volume = volume;
        }


    }

    private List<DelayedSound> soundsToPlay = new List<DelayedSound>();


    /// <summary>
    /// None on either side means no sound. timeDelay postpones playback, e.g. 0.2 requested at
    /// Time.time 10 plays on the first Update at or after 10.2.
    /// </summary>
    public static void Play( Vector3 pos, BulletSoundType bulletType, GroupCtrl.BodyType bodyType, float timeDelay = 0 )
    {
        if (bulletType == BulletSoundType.None || bodyType == GroupCtrl.BodyType.None)
            return;

        This.PlayImpl( pos, bulletType, bodyType, timeDelay );
    }

    private void PlayImpl( Vector3 pos, BulletSoundType bulletType, GroupCtrl.BodyType bodyType, float timeDelay )
    {
        // Distance is measured when the sound is queued, not when it plays.
        var dist = Vector3.Distance( listener.transform.position, pos );
        if (dist >= maxDistance)
            return;

        foreach (var item in sounds)
        {
            // Only the first matching entry is used, and its clips array must not be empty for the
            // random index to be valid.
            if (item.bulletType == bulletType && item.bodyType == bodyType)
            {
                soundsToPlay.Add( new DelayedSound( item.clips[ Random.Range( 0, item.clips.Length ) ], pos, Time.time + timeDelay, item.volume ) );
                return;
            }
        }


    }


    /// <summary>
    /// Falls back to a scene object named Listener when none is assigned; if that is missing too,
    /// listener stays null and PlayImpl cannot measure distance.
    /// </summary>
    private void Awake()
    {
        This = this;

        if (listener == null)
        {
            var playerObj = GameObject.Find( "Listener" );
            if (playerObj != null)
                listener = playerObj.GetComponentInChildren<AudioListener>();
        }
    }


    void Update()
    {
        for (int i = 0; i < soundsToPlay.Count; i++)
        {
            if (soundsToPlay[i].playTime <= Time.time)
            {
                if (FogOfWarUnit.IsVisible( soundsToPlay[i].pos, 0.5f ))
                {
                    var source = Instantiate( hitSourcePrefab, soundsToPlay[i].pos, Quaternion.identity ) as GameObject;
                    source.GetComponent<AudioSource>().volume = soundsToPlay[i].volume;
                    source.GetComponent<AudioSource>().clip = soundsToPlay[i].clip;
                    source.GetComponent<AudioSource>().Play();
                }

                // Removing the entry and stepping i back keeps the index on the element that
                // shifted into this position.
                soundsToPlay.RemoveAt( i );
                i--;
            }

        }
    }
}
