/*
 * Routes interface sounds and speech to four SoundsChannel objects, picked by the Chanel enum
 * through a static instance set in Start. PlayClip ignores null clips and skips an unimportant
 * clip when its channel is already playing. Otherwise it calls EnsurePlaying or Play on the chosen
 * channel.
 */
using UnityEngine;

public class GuiSoundsController : MonoBehaviour
{
    public enum Chanel
    {
        Main = 0,
        SpeechCommentator = 10,
        SpeechPlayer = 20,
        SpeechOther = 30
    }
    private static GuiSoundsController This;
    public AudioClip reloadSound;

    public SoundsChannel channel;
    public SoundsChannel chanelSpeechComment, chanelSpeechPlayer, chanelSpeechOther;

    void Start()
    {
        This = this;

        // In the tutorial, the commentator channel's AudioSource is muted at start.
        if (GameState.activeState == GameState.State.Tutorial)
        {
            This.chanelSpeechComment.GetComponent<AudioSource>().volume = 0f;
        }
    }

    public static void PlayReload()
    {
        This.channel.Play(This.reloadSound);
    }

    public static void PlayClip(AudioClip clip, Chanel chanel = Chanel.Main, bool ensurePlaying = false, bool unimportant = false)
    {
        if (clip == null)
            return;

        var selectedChannel = This.GetChanel(chanel);

        // Unimportant clips never interrupt a channel that is already playing.
        if (unimportant && selectedChannel.isPlaying)
            return;

        PlayClipImpl(clip, selectedChannel, ensurePlaying);
    }

    public static bool ChanelIsPlaying(Chanel chanel = Chanel.Main)
    {
        var selectedChannel = This.GetChanel(chanel);
        return selectedChannel.isPlaying;
    }

    private static void PlayClipImpl(AudioClip clip, SoundsChannel channel, bool ensurePlaying = false)
    {
        if (ensurePlaying)
            channel.EnsurePlaying(clip);
        else
            channel.Play(clip);
    }


    /// <summary>
    /// Maps each enum value to its Inspector field; any other value gives null.
    /// </summary>
    private SoundsChannel GetChanel(Chanel chanel)
    {
        switch (chanel)
        {
            case Chanel.Main:
                return This.channel;
            case Chanel.SpeechCommentator:
                return This.chanelSpeechComment;
            case Chanel.SpeechPlayer:
                return This.chanelSpeechPlayer;
            case Chanel.SpeechOther:
                return This.chanelSpeechOther;
        }
        return null;
    }

}
