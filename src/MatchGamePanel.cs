/*
 * Drives the main-menu match lobby panel. On enable it fills in currency, name, level, news and
 * unread-message indicators. Unless stayInRoom is set, it then locks its buttons, shows the
 * connecting overlay and either creates a private room or re-enters lastRoom. Events from the
 * match and slot controllers feed OnMatchStateChanged and UpdateMatchButtons, which decide whether
 * the buttons are usable and which single, match, start, ready or not-ready button shows.
 * Navigation handlers give this GameObject to other panels as their backPanel and deactivate it,
 * and disabling the panel leaves the room unless stayInRoom is set or a game launch is pending.
 */
using System.Collections.Generic;
using UnityEngine;

public class MatchGamePanel : MonoBehaviour
{
  /// <summary>
  /// EnableButtons skips buttons listed here, so they keep their own enabled state while the lobby
  /// is locked.
  /// </summary>
  public List<UIButton> notMyButtons=new List<UIButton>();
  public UILabel money;
  public GameObject equipment;
  public GameObject matchLayer;
  public GameObject armory;
  public GameObject shop;
  public GameObject friends;
  public GameObject settingsPanel;
  public GameObject libraryPanel;
  public GameObject skillsPanel;
  public GameObject connecting;
  public GameObject singleButton;
  public GameObject matchButton;
  public GameObject startButton;
  public GameObject readyButton;
  public GameObject notReadyButton;
  public GameObject abortMatchButton;

  public UILabel connectingStatus;

  public UserPanel userPanel;
  public UILabel userName;
  public UILabel levelNumber;
  public MenuCharacterAnimCtrl charAnimCtrl;

  /// <summary>
  /// When true the match room is kept while this panel is disabled
  /// </summary>
  public bool stayInRoom;

  public ChooseFriendPanel chooseFriend;

  /// <summary>
  /// Room to re-enter on enable. When it is null or empty, OnEnable creates a new private room
  /// instead.
  /// </summary>
  public static string lastRoom=string.Empty;

  public GameObject CharacterCamera;

  /// <summary>
  /// Sends the text to the debug monitor and the connecting label. It does nothing until some
  /// panel's Awake has set This.
  /// </summary>
  public static void SetConnectingStatus(string text)
  {
    if (This == null)
    {
      return;
    }
    NGUIPlayFabMonitor.AddDebugMessage(text);
    This.connectingStatus.text = text;
  }

  /// <summary>
  /// Set in Awake to the latest instance and read by SetConnectingStatus.
  /// </summary>
  public static MatchGamePanel This;

  private void Awake()
  {
    This = this;

    // These handlers are subscribed in Awake and removed in OnDestroy, so they still fire while
    // the panel is disabled.
    PlayFabUserInfoCtrl.onUpdateCurrency += OnUpdateCurrency;
    PlayFabCtrl.onNewsUpdated+=UpdateTitleNews;

    PhotonChatCtrl.onNewMessage+=OnNewMessage;
  }

  private void OnDestroy()
  {
    PlayFabUserInfoCtrl.onUpdateCurrency -= OnUpdateCurrency;
    PhotonMatchCtrl.onStateChanged-=OnMatchStateChanged;
    PlayFabCtrl.onNewsUpdated-=UpdateTitleNews;

    PhotonChatCtrl.onNewMessage-=OnNewMessage;
  }

  private void OnUpdateCurrency()
  {
    // Updates that arrive while the panel is inactive are dropped. OnEnable re-reads the currency,
    // so the label catches up.
    if (gameObject.GetActive())
    {
      money.text = PlayFabUserInfoCtrl.GetCurrency("GD").ToString();
    }
  }

  void Start()
  {
    equipment.SetActive(false);
    matchLayer.SetActive(false);

    // The match and slot events are hooked here in Start, which runs after the first OnEnable.
    PhotonMatchCtrl.onStateChanged += OnMatchStateChanged;
    MatchSlotsCtrl.onPlayerPropertiesChanged += OnPlayerPropertiesChanged;
    MatchSlotsCtrl.onChangeReadyToMatch += OnChangeReadyToMatch;
  }

  public NGUIConfirmWindow confirmWindow;

  void OnMatchStateChanged(PhotonMatchCtrl.State state)
  {
    // Abort is hidden only when the controller is idle or is creating the private lobby room. Any
    // other state has something to abort.
    if (state == PhotonMatchCtrl.State.NoNe ||
        state == PhotonMatchCtrl.State.CreatingPrivateRoom)
    {
      abortMatchButton.SetActive(false);
    }
    else
    {
      abortMatchButton.SetActive(true);
    }

    // Buttons stay locked while a room is being created, joined or waited on, or an invitation is
    // being accepted. Other states unlock them unless a check below overrides that.
    bool isActive = true;
    switch (state)
    {
      case PhotonMatchCtrl.State.NoNe:            
      case PhotonMatchCtrl.State.CreatingPrivateRoom:
      case PhotonMatchCtrl.State.JoiningRandomRoom:
      case PhotonMatchCtrl.State.CreatingPablicRoom:
      case PhotonMatchCtrl.State.WaitingForPlayers:
      case PhotonMatchCtrl.State.AcceptInvitation:
      case PhotonMatchCtrl.State.WaitForJoiningRandomRoom:
        isActive = false; break;
      default:isActive = true; break;
    }

    // In match mode the panel stays locked whatever the state.
    if (PhotonMatchCtrl.isMatchMode)
    {
      isActive = false;
    }

    // A guest who is ready, or has asked to be, stays locked until the flag clears. Ready and
    // not-ready still work because UpdateMatchButtons re-enables them after the bulk disable.
    if (!PhotonMatchCtrl.isMyRoom)
    {
      if (MatchSlotsCtrl.readyToMatch || MatchSlotsCtrl.desiredreadyToMatch)
      {
        isActive = false;
      }
    }

    EnableButtons(isActive);

    // The overlay is hidden only on unlock. Locking does not show it; callers that start a request
    // show it themselves.
    if (isActive)
    {
      connecting.SetActive(false);
    }
  }

  void OnEnable()
  {
    money.text = PlayFabUserInfoCtrl.GetCurrency("GD").ToString();
    userName.text = PlayFabCtrl.UserName;
    // The stored level is zero-based, so 0 displays as level 1.
    levelNumber.text = (PlayFabUserInfoCtrl.currentLevel + 1).ToString();
    UpdateTitleNews();
    UpdateUnreadedMessagesCount();

    CharacterCamera.SetActive(true);

    // With stayInRoom the existing room is kept, so no new room request is made and only the
    // tutorial event is raised.
    if (stayInRoom)
    {
      TutorialEventsCtrl.SetEvent(
      TutorialEventsCtrl.TutorialGlobalEvents.GlobalEvent_MatchGamePanelActive.ToString(),
      true);
      return;
    }
    // The panel stays locked with the overlay up until a state change unlocks it through
    // OnMatchStateChanged.
    EnableButtons(false);

    connecting.SetActive(true);

    if (string.IsNullOrEmpty(lastRoom))
    {
      PhotonMatchCtrl.CreatePrivateRoom();
    }
    else
    {
      PhotonMatchCtrl.EnterToRoom(lastRoom);
    }

    MatchSlotsCtrl.ResetPlayers();
  }

  /// <summary>
  /// Restarts the match controller and requests a fresh private room. It follows the same path as
  /// OnEnable, except that it never re-enters lastRoom.
  /// </summary>
  public void OnAbortMatch()
  {
    EnableButtons(false);
    connecting.SetActive(true);

    PhotonMatchCtrl.Deactivate(true);
    PhotonMatchCtrl.Activate();

    PhotonMatchCtrl.CreatePrivateRoom();

    MatchSlotsCtrl.ResetPlayers();
  }

  void OnDisable()
  {
    if (CharacterCamera != null)
    {
      CharacterCamera.SetActive(false);
    }

    TutorialEventsCtrl.SetEvent(
      TutorialEventsCtrl.TutorialGlobalEvents.GlobalEvent_MatchGamePanelActive.ToString(),
      false);


    // The room is kept when stayInRoom is set or a game launch is under way. Otherwise the match
    // controller is deactivated.
    if (stayInRoom)
    {
      return;
    }

    if (PhotonMatchCtrl.LaunchGame)
    {
      return;
    }
    PhotonMatchCtrl.Deactivate(true);
  }

  /// <summary>
  /// Last value given to EnableButtons. Handlers that refresh only the match buttons reuse it, so
  /// they cannot unlock a locked panel.
  /// </summary>
  bool _enableButtonsSave = true;

  private void EnableButtons(bool enable)
  {
    _enableButtonsSave = enable;
    // Without includeInactive this finds buttons on active objects only, so buttons that are
    // currently hidden keep their old isEnabled.
    var btns = GetComponentsInChildren<UIButton>();
    foreach (var b in btns)
    {
      if (notMyButtons.IndexOf(b) >= 0)
      {
        continue;
      }
      b.isEnabled = enable;
    }

    // This must run after the loop, which has just set the match buttons as well. It then hides
    // all but one and gives that one its proper enabled state.
    UpdateMatchButtons(enable);

    if (enable)
    {
      TutorialEventsCtrl.SetEvent(
      TutorialEventsCtrl.TutorialGlobalEvents.GlobalEvent_MatchGamePanelActive.ToString(),
      true);
    }
  }

  public void OnSignOut()
  {
    // The confirm window is shared, and this assignment replaces whatever callback it held before.
    confirmWindow.onConfirm = OnSignConfirm;
    confirmWindow.label.text = "Are you sure you want to log out?";
    confirmWindow.gameObject.SetActive(true);
  }

  private void OnSignConfirm(bool confirm)
  {
    // Cancelling does nothing. Confirming logs out, hides this panel and returns to a reset user
    // panel.
    if (!confirm)
    {
      return;
    }

    PlayFabCtrl.LogOut();
    gameObject.SetActive(false);
    userPanel.GetComponent<UserPanel>().ResetUserInfo();
    userPanel.gameObject.SetActive(true);
  }


  public void OnEquipment()
  {
    ActivateEquipment();
    equipment.GetComponent<CharacterEquipmentPanel>().ScrollTo(1);
  }

  public void OnEquipmentToTalentSlots()
  {
    ActivateEquipment();
    equipment.GetComponent<SelectEquipment>().ScrollToTalents();
  }

  public void OnEquipmentToAbilitySlots()
  {
    ActivateEquipment();
    equipment.GetComponent<SelectEquipment>().ScrollToAbility();
  }

  public void OnEquipmentToCommonSlots()
  {
    ActivateEquipment();
    equipment.GetComponent<SelectEquipment>().ScrollToCommon();
  }

  private void ActivateEquipment()
  {
    // Equipment opens on top with this panel as its back target. Unlike the other navigation
    // handlers, this one hides only the match layer and leaves the panel active.
    equipment.GetComponent<CharacterEquipmentPanel>().backPanel = gameObject;
    equipment.GetComponent<CharacterEquipmentPanel>().EnableEquipmentList(true);
    matchLayer.SetActive(false);
  }

  public void OnArmory()
  {
    // The target panel gets backPanel before the switch so it can reactivate the lobby.
    // Deactivating this panel runs OnDisable, which may leave the room.
    armory.GetComponent<ArmoryPanel>().backPanel = gameObject;
    armory.SetActive(true);
    gameObject.SetActive(false);
  }

  public void OnShop()
  {
    shop.GetComponent<ShopPanel>().backPanel = gameObject;
    shop.SetActive(true);
    gameObject.SetActive(false);
  }

  public void OnFriends()
  {
    // Friends opens as an overlay with no backPanel, and the lobby stays active.
    friends.SetActive(true);
  }

  public void OnSettings()
  {
    settingsPanel.GetComponent<FrontendSettingsPanel>().backPanel = gameObject;
    settingsPanel.SetActive(true);
    gameObject.SetActive(false);
  }

  public void OnLibrary()
  {
    libraryPanel.GetComponent<LibraryPanel>().backPanel = gameObject;
    libraryPanel.SetActive(true);
    gameObject.SetActive(false);
  }

  public void OnSkills()
  {
    skillsPanel.GetComponent<AdjustSkills>().backPanel = gameObject;
    skillsPanel.SetActive(true);
    gameObject.SetActive(false);
  }

  public void OnInviteFriendT2(GameObject buttonGO)
  {
    // The InviteButton decides the action. An invite slot opens the friend picker; an occupied
    // slot kicks the player at its index in team 2's list.
    var invBtn = buttonGO.GetComponent<InviteButton>();
    if (invBtn.isInvite)
    {
      chooseFriend.Show(OnChooseFriendT2Callback);
    }
    else
    {
      MatchSlotsCtrl.KickPlayer(MatchSlotsCtrl.GetTeam2Players()[invBtn.index]);
    }
  }

  public void OnInviteFriendT1(GameObject buttonGO)
  {
    var invBtn = buttonGO.GetComponent<InviteButton>();
    if (invBtn.isInvite)
    {
      chooseFriend.Show(OnChooseFriendT1Callback);
    }
    else
    {
      MatchSlotsCtrl.KickPlayer(MatchSlotsCtrl.GetTeam1Players()[invBtn.index]);
    }
  }

  /// <summary>
  /// Team 1 uses team index 0. Choosing the AI entry toggles AI players instead, then refreshes the
  /// buttons, because AI decides whether Match or Start shows.
  /// </summary>
  private void OnChooseFriendT1Callback(string friendId)
  {
    if (friendId != ChooseFriendPanel.AI_SLOT_NAME)
    {
      MatchSlotsCtrl.InvatePlayer(0, friendId);
    }
    else
    {
      MatchSlotsCtrl.EnableAIPlayers = !MatchSlotsCtrl.EnableAIPlayers;
      UpdateMatchButtons(_enableButtonsSave);
    }
  }

  /// <summary>
  /// Same as the team 1 callback, but invites into team index 1.
  /// </summary>
  private void OnChooseFriendT2Callback(string friendId)
  {
    if (friendId!=ChooseFriendPanel.AI_SLOT_NAME)
    {
      MatchSlotsCtrl.InvatePlayer(1, friendId);
    }
    else
    {
      MatchSlotsCtrl.EnableAIPlayers = !MatchSlotsCtrl.EnableAIPlayers;
      UpdateMatchButtons(_enableButtonsSave);
    }
  }

  public void OnStartSingle()
  {
    //Если кто-то уже зашел то ничего не делаем
    if (PhotonNetwork.otherPlayers.Length > 0)
    {
      return;
    }
    PhotonMatchCtrl.StartSingle();
  }

  private void OnPlayerPropertiesChanged(PhotonPlayer player)
  {
    UpdateMatchButtons(_enableButtonsSave);
  }  

  /// <summary>
  /// Hides all five buttons, then shows at most one. When not in a foreign room: with at most one
  /// player and AI off it shows Match, otherwise Start, enabled only if unlocked and the others are
  /// ready. Example: two players, AI off, others not ready, so Start shows but is disabled. In a
  /// foreign room it shows Ready or Not Ready, always enabled, according to the local ready flag.
  /// </summary>
  void UpdateMatchButtons(bool enabled)
  {
    ActivateButton(singleButton, false, false);
    ActivateButton(matchButton, false, false);
    ActivateButton(startButton, false, false);
    ActivateButton(readyButton, false, false);
    ActivateButton(notReadyButton, false, false);
   
    if (PhotonMatchCtrl.state != PhotonMatchCtrl.State.InForeignRoom)
    {
      if (MatchSlotsCtrl.PlayersCount()<=1&&!MatchSlotsCtrl.EnableAIPlayers)
      {
        ActivateButton(matchButton, true, enabled);
      }
      else
      {
        ActivateButton(startButton, true, enabled 
          && MatchSlotsCtrl.OthersReadyToMatch()
          );
      }
    }

    else
    {
      if (MatchSlotsCtrl.readyToMatch)
      {
        ActivateButton(notReadyButton, true, true);
      }
      else
      {
        ActivateButton(readyButton, true, true);
      }
    }
  }

  /// <summary>
  /// Null buttons are skipped, and the enabled state is applied only when the button is being
  /// shown.
  /// </summary>
  private static void ActivateButton(GameObject btn, bool active, bool enabled)
  {
    if (btn==null)
    {
      return;
    }
    btn.SetActive(active);
    if (!active)
    {
      return;
    }
    var button = btn.GetComponent<UIButton>();
    if (button!=null)
    {
      button.isEnabled = enabled;
    }
  }

  public void OnMatchGame()
  {
    // Only the room owner can start matchmaking; the call is ignored for guests.
    if (!PhotonMatchCtrl.isMyRoom)
    {
      return;
    }
    connecting.SetActive(true);
    EnableButtons(false);
    PhotonMatchCtrl.MatchGame();
  }

  public void OnStartBtn()
  {
    // Unlike OnStartSingle, this does not check whether other players have joined.
    PhotonMatchCtrl.StartSingle();
  }

  void OnChangeReadyToMatch(bool ready)
  {
      Debug.Log("My ready changed: " + ready);
    // Runs the full state handler again, because the ready flag decides whether a guest's panel is
    // locked.
    OnMatchStateChanged(PhotonMatchCtrl.state);
  }

  public void OnReadyBtn()
  {
    MatchSlotsCtrl.readyToMatch = true;
  }

  public void OnNotReadyBtn()
  {
    MatchSlotsCtrl.readyToMatch = false;
  }


  public GameObject newTitleNewsIndicator;

  void UpdateTitleNews()
  {
    // Called on enable and whenever the news is updated.
    newTitleNewsIndicator.SetActive(TitleNewsCtrl.HasUnreadedNews());
  }


  public HotMessageUIHandler hotMessage;
  /// <summary>
  /// Shows a popup if a handler is assigned, then refreshes the unread badge.
  /// </summary>
  private void OnNewMessage(string fromPlayFabId, string fromUserName, string message)
  {
    if (hotMessage != null)
    {
      hotMessage.Show(message, fromUserName);
    }
    UpdateUnreadedMessagesCount();
  }

  public UILabel unreadedMessageCount;
  public void UpdateUnreadedMessagesCount()
  {
    if (unreadedMessageCount != null)
    {
      // The badge is hidden when no sender has unread messages and otherwise shows the number of
      // senders.
      unreadedMessageCount.gameObject.SetActive(
        PhotonChatCtrl.unreadedMessagesFrom.Count>0);
      unreadedMessageCount.text = PhotonChatCtrl.unreadedMessagesFrom.Count.ToString();
    }
  }

  void OnAskToLoadLevel(int index)
  {
    // Locks the panel and shows a waiting status.
    SetConnectingStatus("Waiting for start (1)");
    EnableButtons(false);
  }
}
