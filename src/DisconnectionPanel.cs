/*
 * Shows a pause overlay during a match that lists each player's connection state and counts down
 * before showing a leave button. Its visibility follows PauseCtrl pause events, but it only
 * appears while the game state is InGame, whereas hiding is always allowed. Handlers are
 * subscribed in WhenAllInited and removed in OnDestroy. While the content is active, Update
 * refreshes name colours, the you or other text, and the timer.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DisconnectionPanel : MonoBehaviour
{
    [Serializable]
    public class PlayerVisualInfo
    {
        public UILabel nameLabel;
        public UIGrid eqipmentGrid;
    }


    public GameObject activateContent;

    public UILabel timeLabel;

    public UIButton leaveButton;

    public GameObject youText;
    public GameObject otherText;

    public float timeForLeave = 60;

    public List<PlayerVisualInfo> playersVisualInfos = new List<PlayerVisualInfo>();

    void Awake()
    {
        // Hides the content at start; canShow never blocks hiding.
        OnPause(false);
        if (leaveButton != null)
            leaveButton.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        PauseCtrl.onPause -= OnPause;
        GameState.onStateChanged -= OnStateChanged;
    }

    /// <summary>
    /// Static, so every panel instance shares it.
    /// </summary>
    static bool canShow = false;

    void WhenAllInited()
    {
        PauseCtrl.onPause += OnPause;
        GameState.onStateChanged += OnStateChanged;
        canShow = GameState.activeState == GameState.State.InGame;
        OnPause(PauseCtrl.pause);
    }

    void OnStateChanged(GameState.State state)
    {
        canShow = state == GameState.State.InGame;
        OnPause(PauseCtrl.pause);
    }

    void OnPause(bool pauseValue)
    {
        // Hiding always goes through; showing needs canShow. E.g. canShow false with pauseValue
        // true leaves the content as it was.
        if (canShow || !pauseValue)
            activateContent.SetActive(pauseValue);
    }

    void Update()
    {
        if (!activateContent.activeInHierarchy)
            return;
        foreach (PhotonNet.PlayerInfo pi in PhotonNet.players)
        {
            PlayerVisualInfo vi = GetPlayerVisualInfo(pi.team, pi.seq_id, playersVisualInfos);
            if (vi == null)
                continue;
            vi.nameLabel.text = pi.name;
            // Green means online, in a room and loaded; white means online but not loaded; red
            // means offline or this client is not in a room.
            if (pi.isOnline && PhotonNetwork.inRoom)
            {
                if (pi.isLoaded)
                    vi.nameLabel.color = Color.green;
                else
                    vi.nameLabel.color = Color.white;
            }
            else
                vi.nameLabel.color = Color.red;
        }

        if (youText != null)
            youText.SetActive(!PhotonNetwork.inRoom);
        if (otherText != null)
            otherText.SetActive(PhotonNetwork.inRoom);
        // Unscaled time keeps the countdown running regardless of time scale; the clamp stops it
        // at zero.
        timeForLeave = Mathf.Clamp(timeForLeave - Time.unscaledDeltaTime, 0, float.MaxValue);
        if (timeLabel != null)
            timeLabel.text = ((int)timeForLeave).ToString();
        // The leave button appears once the countdown reaches zero.
        if (timeForLeave <= 0 && leaveButton != null)
        {
            if (!leaveButton.gameObject.activeSelf)
                leaveButton.gameObject.SetActive(true);
        }
    }

    public static PlayerVisualInfo GetPlayerVisualInfo(int team, int seq_id, List<PlayerVisualInfo> playersVisualInfos)
    {
        // Needs four slots: team 0 uses slots 0 and 1, any other team 2 and 3; seq_id 0 takes the
        // first, any other seq_id the second. E.g. team 1, seq_id 2 gives slot 3.
        if (playersVisualInfos.Count < 4)
            return null;
        if (team == 0)
        {
            if (seq_id == 0)
            {
                return playersVisualInfos[0];
            }
            else
            {
                return playersVisualInfos[1];
            }
        }
        else
        {
            if (seq_id == 0)
            {
                return playersVisualInfos[2];
            }
            else
            {
                return playersVisualInfos[3];
            }
        }
    }

    public void OnLeaveBtn()
    {
        NGUIMainHUD.ExitToMenu();
    }
}
