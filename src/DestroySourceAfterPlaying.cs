/*
 * Destroys its GameObject once its first AudioSource clip has had time to play, or at once when
 * there is no source or clip.
 */
using UnityEngine;

public class DestroySourceAfterPlaying : MonoBehaviour
{
    void Start()
    {
        AudioSource source = GetComponentInChildren<AudioSource>();
        if (source == null || source.clip == null)
            Destroy(gameObject);
        else
            Destroy(gameObject, source.clip.length);
    }
}
