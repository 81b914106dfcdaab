/*
 * Fills the end-of-match board when the object is enabled, then animates the gold and experience
 * counters. FillBoard sorts the per-player statistics into the local team and the other team and
 * spawns one team-stats panel for each, at the winner or loser anchor. It also sets the team color
 * and the match time, and records the target totals. Update then counts both labels up from zero
 * over animTime seconds of unscaled time. Each label change only raises a flag, which LateUpdate
 * turns into at most one counter click every minCounterTime seconds.
 */
using UnityEngine;

public class FinishBoardUI : MonoBehaviour
{
    public UISprite bandana;
    public Color t0Color;
    public Color t1Color;
    public UILabel timeLabel;
    public UILabel goldLabel;
    public UILabel expLabel;
    public float minCounterTime = 0.05f;
    public float animTime = 2.0f;
    public AudioClip[] counterSounds;
    public AudioClip expirienceSound;
    public GameObject teamStatsPrefab;
    public Transform winnerStatsPos;
    public Transform loserStatsPos;
    public AudioSource soundSource;

    bool _isActive;
    float _animStartTime = 0f;

    int _targetGold = 0;
    int _targetEx = 0;

    float _lastCounterSoundTime;
    bool _playCounterSound = false;

    void OnEnable()
    {
        FillBoard();
    }

    void FillBoard()
    {
        bool win = Player.localPlayer.win;

        var myTeamStatic = new InGameStatisticCtrl.PlayerStatistic[2];
        var nomyTeamStatic = new InGameStatisticCtrl.PlayerStatistic[2];
        // On a win the local team's panel goes to the winner anchor and the other team's to the
        // loser anchor; on a loss it is the reverse.
        var myTeamPos = win ? winnerStatsPos : loserStatsPos;
        var noMyTeamPos = win ? loserStatsPos : winnerStatsPos;

        // Slot 0 holds the local player. The loop puts a teammate in slot 1 and fills the other
        // team's array in the order the players appear.
        myTeamStatic[0] = InGameStatisticCtrl.localPlayerStatistic;

        int counter = 0;

        foreach (var player in InGameStatisticCtrl.otherPlayersStatistic)
        {

            if (player.team == Player.localPlayer.teamID)
            {
                
                myTeamStatic[1] = player;
            }
            else
            {
                nomyTeamStatic[counter] = player;
                counter++;
            }
        }


        var go = NGUITools.AddChild(myTeamPos.gameObject, teamStatsPrefab);

        var script = go.GetComponent<TeamStatsUIHandler>();
        script.LoadPlayers(win, Player.localPlayer.teamID, myTeamStatic[0], myTeamStatic[1]);

        go = NGUITools.AddChild(noMyTeamPos.gameObject, teamStatsPrefab);

        script = go.GetComponent<TeamStatsUIHandler>();
        // The other team's id is the opposite of the local one: a local team of 0 gives 1, and any
        // other id gives 0.
        script.LoadPlayers(!win, Player.localPlayer.teamID == 0 ? 1 : 0, nomyTeamStatic[0], nomyTeamStatic[1]);



        bandana.color = Player.localPlayer.teamID == 0 ? t0Color : t1Color;
        float time = TimeCtrl.time;
        int m = Mathf.FloorToInt(time / 60f);
        // Shows minutes and zero-padded seconds: 125.7 s gives m = 2 and 5 seconds, shown as "2 :
        // 05".
        timeLabel.text = m + " : " + Mathf.FloorToInt((time - m * 60)).ToString("00");

        _targetEx = PlayerLevelPoints.accumulatedPoints;
        _targetGold = PlayerLevelGold.accumulatedGold;

        // Unscaled time keeps the count running even when the time scale is zero or slowed.
        _animStartTime = Time.unscaledTime;
        _isActive = true;

        soundSource.clip = expirienceSound;
        soundSource.Play();
       
    }

    void Update()
    {
        if (!_isActive)
            return;

        // Progress runs from 0 to 1. With animTime 2 and a target of 300 gold, one second in the
        // label shows 150.
        float animProgress = Mathf.Clamp01((Time.unscaledTime - _animStartTime) / animTime);

        string exString = ((int)(_targetEx * animProgress)).ToString();
        if (expLabel.text != exString)
        {
            expLabel.text = exString;
            // Only sets a flag, so when both labels change in the same frame they still produce a
            // single click in LateUpdate.
            PlayCounterSound();
        }

        string goldString = ((int)(_targetGold * animProgress)).ToString();
        if (goldLabel.text != goldString)
        {
            goldLabel.text = goldString;
            PlayCounterSound();
        }

        if (animProgress >= 1.0f)
            _isActive = false;
    }

    void LateUpdate()
    {
        if (!_playCounterSound)
            return;
        // Throttles the clicks so that a fast count plays at most one sound per minCounterTime
        // seconds.
        if (Time.unscaledTime - _lastCounterSoundTime < minCounterTime)
            return;
        _lastCounterSoundTime = Time.unscaledTime;
        _playCounterSound = false;
        if (counterSounds == null || counterSounds.Length <= 0)
            return;
        soundSource.PlayOneShot(counterSounds[Random.Range(0, counterSounds.Length)]);
    }

    void PlayCounterSound()
    {
        _playCounterSound = true;
    }
}
