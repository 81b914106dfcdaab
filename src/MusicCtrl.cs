/*
 * Plays background music that follows the game state and nearby enemies, with fades between clips.
 * A single instance survives scene loads and maps GameState changes to a music State. A polling
 * coroutine switches between idle and battle music by checking for enemies around the local
 * player. SetState picks the clip and fade times and restarts SwitchSoundTo, which fades the
 * AudioSource down, swaps the clip and fades it back up. Start must run before SetState, as the
 * fades use the source it fetches.
 */
using UnityEngine;
using System.Collections;

public class MusicCtrl : MonoBehaviour 
{
    public enum State
    {
        None = 0,
        InMenu = 100,
        InGame_idle = 200,
        InGame_battle = 300
    }

    protected static MusicCtrl This;
    protected AudioSource source;

    public AudioClip menuSound;
    public AudioClip idleSound;
    public AudioClip battleSound;

    protected State _currentState;

    private Coroutine battleCheckCorotinue;
    private Coroutine swapCoroutinue;

    void Awake()
    {
        // Any later copy destroys itself, so only the first instance keeps playing across scenes.
        if (This != null)
        {
            Destroy(gameObject);
            return;
        }

        This = this;

        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        source = GetComponent<AudioSource>();

        GameState.onStateChanged += OnStateChanged;
        UpdateState();

        battleCheckCorotinue = StartCoroutine(BattleCheckCorotinue());
    }

    void OnDestroy()
    {
        GameState.onStateChanged -= OnStateChanged;
        if (battleCheckCorotinue != null)
            StopCoroutine(battleCheckCorotinue);
    }

    private void OnStateChanged(GameState.State state)
    {
        UpdateState();
    }

    private void UpdateState()
    {
        switch (GameState.activeState)
        {
            case GameState.State.InMenu:
            case GameState.State.Tutorial_Menu:
            case GameState.State.LoadingScene:
                SetState(State.InMenu);
                break;
            case GameState.State.InGame:
            case GameState.State.FinisBoard:
            case GameState.State.Tutorial:
                // Entering an in-game state keeps an existing idle or battle state, leaving the
                // battle check in control. GameState values not listed here leave the music
                // unchanged.
                if (_currentState != State.InGame_battle
                 && _currentState != State.InGame_idle)
                    SetState(State.InGame_idle);
                break;
        }
    }

    private void SetState(State state)
    {
        if (_currentState == state)
            return;
        
        AudioClip sound = null;
        float fadeOutDuration = 2f;
        float fadeInDuration = 2f;
        
        _currentState = state;
        switch(state)
        {
            case State.None:
                break;
            case State.InMenu:
                sound = menuSound;
                break;
            case State.InGame_idle:
                sound = idleSound;
                // Leaving battle music uses a longer fade-out of 8 instead of 2.
                if (source.clip == battleSound)
                {
                    fadeOutDuration = 8f;
                    fadeInDuration = 2f;
                }
                break;
            case State.InGame_battle:
                fadeOutDuration = 1f;
                fadeInDuration = 1f;
                sound = battleSound;
                break;
        }

        // Only one fade runs at a time. A new request stops the old one wherever its volume stood,
        // and the new fade starts from there.
        if (swapCoroutinue != null)
            StopCoroutine(swapCoroutinue);

        swapCoroutinue = StartCoroutine(SwitchSoundTo(sound, fadeOutDuration, fadeInDuration));
    }
    
    private IEnumerator BattleCheckCorotinue()
    {
        yield return new WaitForSeconds(0.25f);
        while (true)
        {
            yield return new WaitForSeconds(1f);
            // Battle starts when an enemy is within 14 but ends only once none is within 17. This
            // keeps an enemy hovering near one distance from toggling the music every second.
            if (_currentState ==  State.InGame_idle)
            {
                if (HasEnemy(14))
                {
                    SetState(State.InGame_battle);
                }
            }
            else if (_currentState == State.InGame_battle)
            {
                if (!HasEnemy(17))
                {
                    SetState(State.InGame_idle);
                }
            }
        }
    }
    
    /// <summary>
    /// Volume moves by 0.015 / duration per frame, so the timing depends on frame rate. With
    /// duration 2 the step is 0.0075, and a full fade from 1 takes about 134 frames, about 2.2
    /// seconds at 60 fps.
    /// </summary>
    private IEnumerator SwitchSoundTo(AudioClip sound, float outDuration = 2f, float inDuration = 2f)
    {
        if (source.clip != sound)
        {
            while (source.volume > 0f)
            {
                source.volume -= 0.015f / outDuration;
                yield return null;
            }
        }

        // The clip is also restarted when it already matches but is not playing.
        if (source.clip != sound || !source.isPlaying)
        {
            source.clip = sound;
            source.Play();
        }

        while (source.volume < 1f)
        {
            source.volume += 0.015f / inDuration;
            yield return null;
        }
    }
    
    /// <summary>
    /// Counts as an enemy, within radius of the local player, any non-local player of another team
    /// that is neither invisible nor respawning. Wave enemies of another team and towers of another
    /// team count too. Any exception is logged and treated as no enemy.
    /// </summary>
    private bool HasEnemy(float radius)
    {
        try
        {
            //check players
            foreach (GameObject playerObj in Player.allPlayers)
            {
                if (Player.IsLocalPlayer(playerObj))
                    continue;

                var player = playerObj.GetComponentInChildren<Player>();
                if (player.teamID == Player.localPlayer.teamID)
                    continue;

                if (player.isInvisible || player.IsRespawning())
                    continue;

                if (Vector3.Distance(Player.localPlayer.transform.position, player.transform.position) < radius)
                {
                    return true;
                }
            }

            //check waves
            var waves = WaveController.GetWaves();
            if (waves != null)
            foreach (var wave in waves)
            {
                if (wave == null)
                    continue;
                var enemys = wave.GetEnemies();
                for (int i = 0; i < enemys.Count; i++)
                {
                    if (enemys[i].aiEnemy.teamId == Player.localPlayer.teamID)
                        continue;
                    if (Vector3.Distance(Player.localPlayer.transform.position, enemys[i].aiEnemy.transform.position) < radius)
                    {
                        return true;
                    }
                }
            }
        
            //check towers
            if (TowersController.towers != null)
            foreach (var tower in TowersController.towers)
            {
                if (tower.tower.teamId == Player.localPlayer.teamID)
                    continue;
                if (Vector3.Distance(Player.localPlayer.transform.position, tower.tower.transform.position) < radius)
                {
                    return true;
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError(e);
        }
        return false;
    }
}
