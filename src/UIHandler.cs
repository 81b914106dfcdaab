/*
 * Provides a base button behaviour and a weapon-specific button built on it. UIHandler finds
 * optional Lock, LockLabel and selection children, locks itself by comparing player level with
 * unlockLevel, dims locked buttons, and turns press events into press, click and double-click
 * callbacks. WeaponUIHandler shows either a gun class or one specific gun: InitSimple, InitClass
 * or InitSpecific wire the action button and pick the mode, Refresh redraws, and rank backgrounds
 * follow the gun's star count. SetSourceBack and SetAltBack reconfigure the same button's
 * backgrounds for other screens.
 */
using UnityEngine;

public class UIHandler : MonoBehaviour
{
    public delegate void OnClickDlg(GameObject btn);

    public OnClickDlg onClick;
    public OnClickDlg onClickPressed;
    public OnClickDlg onDoubleClick;
    /// <summary>
    /// Player level needed; Awake compares it with PlayFabUserInfoCtrl.currentLevel, and
    /// GameButtonPrefabs sorts its arrays by it.
    /// </summary>
    public int unlockLevel;
    /// <summary>
    /// When false, Awake leaves _unlocked at its default of true.
    /// </summary>
    public bool autoLock = true;

    protected GameObject lockSprite;
    protected UILabel lockLabel;
    protected GameObject selectionSprite;
    private bool _unlocked = true;
    private bool _selection;

    /// <summary>
    /// Time of the last release that did not count as a double click; see OnPress.
    /// </summary>
    protected float lastClickTime = 0f;

    virtual protected void Awake()
    {
        if (lockSprite == null)
        {
            // Children are found by name; a missing one leaves its field null, and later uses
            // check for that.
            Transform pr = transform.FindChild("Lock");
            if (pr != null)
                lockSprite = pr.gameObject;
        }
        if (lockLabel == null)
        {
            Transform pr = transform.FindChild("Lock/LockLabel");
            if (pr != null)
                lockLabel = pr.GetComponent<UILabel>();
        }

        if (autoLock)
        {
            // Unlocked once the player's level reaches unlockLevel; e.g. unlockLevel 5 needs
            // currentLevel 5 or more.
            if (PlayFabUserInfoCtrl.currentLevel >= unlockLevel)
                _unlocked = true;
            else
                _unlocked = false;

            if (lockSprite != null && lockLabel != null)
            {
                if (_unlocked == false)
                    lockLabel.text = (unlockLevel + 1) + "";
            }
        }

        if (GameState.activeState == GameState.State.Tutorial)
            unlocked = true;

        // Outside these menu and loading states the Background-Back child is turned off.
        if (GameState.activeState != GameState.State.InMenu &&
            GameState.activeState != GameState.State.Tutorial_Menu &&
            GameState.activeState != GameState.State.FinisBoard &&
            GameState.activeState != GameState.State.LoadingScene)
        {
            Transform back = transform.FindChild("Background-Back");
            if (back != null)
            {
                back.gameObject.SetActive(false);
            }
        }
    }

    virtual protected void Start()
    {
        InitSelection();
        // Self-assignment runs the setter, so the lock sprite and colours match the _unlocked
        // value Awake wrote directly to the field.
        unlocked = unlocked;
    }

    public bool selection
    {
        set
        {
            _selection = value;
            // Without a sprite yet, InitSelection finds or creates one and applies _selection
            // itself.
            if (selectionSprite != null)
                selectionSprite.gameObject.SetActive(value);
            else
                InitSelection();
        }
        get { return _selection; }
    }

    protected void InitSelection()
    {
        if (selectionSprite == null)
        {
            Transform pr = gameObject.transform.FindChild("selection_sprite");
            if (pr != null)
                selectionSprite = pr.gameObject;
        }
        // Falls back to a copy of the shared selection prefab, named so the name lookup above
        // finds it next time.
        if (selectionSprite == null)
        {
            selectionSprite = NGUITools.AddChild(gameObject, GameButtonPrefabs.SelectionSprite);
            selectionSprite.name = "selection_sprite";
        }
        // Applies the stored flag so a selection set before the sprite existed still shows.
        selectionSprite.gameObject.SetActive(_selection);
    }


    public bool unlocked
    {
        set
        {
            _unlocked = value;
            if (lockSprite != null)
            {
                // During play and on the finish board the lock sprite stays hidden; only the
                // colours show the locked state.
                if (GameState.AnyIngameState() || GameState.activeState == GameState.State.FinisBoard)
                    lockSprite.SetActive(false);
                else
                    lockSprite.SetActive(!_unlocked);
            }
            UIButton btn = GetComponent<UIButton>();
            if (btn == null)
                return;

            // Locked buttons are dimmed to 0.2 grey, and 0.3 when hovered; UpdateColor then
            // refreshes the shown colour.
            btn.defaultColor = _unlocked ? Color.white : new Color(0.2f, 0.2f, 0.2f);
            btn.hover = _unlocked ? Color.white : new Color(0.3f, 0.3f, 0.3f);
            btn.UpdateColor(false);
        }
        get { return _unlocked; }
    }

    /// <summary>
    /// The colour is only set when a lock label exists; the text overload returns early without
    /// one.
    /// </summary>
    public void SetUnlockText(string text, Color color)
    {
        SetUnlockText(text);
        if (lockLabel != null)
            lockLabel.color = color;
    }

    public void SetUnlockText(string text)
    {
        if (lockLabel == null)
        {
            return;
        }
        lockLabel.text = text;
    }

    public virtual void OnPress(bool pressed)
    {
        // Press-down fires onClickPressed; release fires onClick and may also fire onDoubleClick.
        if (pressed)
        {
            if (onClickPressed != null)
            {
                onClickPressed(gameObject);
            }
        }
        else
        {
            if (onClick != null)
            {
                onClick(gameObject);
            }
            // A release within 0.3 s of the last recorded one counts as a double click and does
            // not move lastClickTime, so releases at 1.0, 1.2 and 1.25 s give double clicks at
            // both 1.2 and 1.25. onClick still fires on every release.
            if (Time.unscaledTime - lastClickTime < 0.3f)
            {
                if (onDoubleClick != null)
                {
                    onDoubleClick(gameObject);
                }
            }
            else
                lastClickTime = Time.unscaledTime;
        }
    }

    /// <summary>
    /// Identifier for this button; weapon buttons return their specific gun's unique id instead.
    /// </summary>
    public virtual string GetUniqueName()
    {
        return name;
    }
}

public class WeaponUIHandler : UIHandler
{
    /// <summary>
    /// Background sprites for one rank; UpdateMainBack picks an entry by star count, clamped to the
    /// array.
    /// </summary>
    [System.Serializable]
    public struct RankOption
    {
        public GameObject backSpriteObj;
        public GameObject partSpriteObj;
        public string backSpriteName;
        public string partSpriteName;
        public bool showPart;
    }

    public UIButton actionButton;
    public GameObject weaponSprite;
    public GameObject altBack;
    public GameObject sourceBack;
    public GameObject sourceAltBack;

    public Transform perkPos1;
    public Transform perkPos2;

    public GameObject starsPos;

    public string id;

    [HideInInspector]
    public GunController.GunSettings gunClass;

    [HideInInspector]
    public GunController.SpecificGun specificGun;

    public OnClickDlg onActionClick;

    private DescriptionUnit description;

    public RankOption[] ranksOptions;
    /// <summary>
    /// Rank currently drawn, unclamped; -1 means none, and asking for the same rank again draws
    /// nothing new.
    /// </summary>
    private int currentDisplayRank = -1;

    private GameObject mainBack;
    private GameObject mainBackPart;

    public override string GetUniqueName()
    {
        return specificGun.uniqueId;
    }

    override protected void Start()
    {
        base.Start();

        // An active alternate background clears the selection highlight.
        if (altBack != null && altBack.activeSelf)
        {
            selection = false;
        }

        description = GetComponent<DescriptionUnit>();
        // Perk slots and stars only stay visible in the menu, tutorial menu and loading states.
        if (GameState.activeState != GameState.State.InMenu &&
            GameState.activeState != GameState.State.Tutorial_Menu &&
            GameState.activeState != GameState.State.LoadingScene)
        {
            perkPos1.gameObject.SetActive(false);
            perkPos2.gameObject.SetActive(false);
            starsPos.SetActive(false);
        }
    }

    public void Refresh()
    {
        // Redraws whichever of gun class or specific gun was set last; with neither it does
        // nothing.
        if (gunClass != null)
        {
            Refresh(gunClass);
        }
        else if (specificGun != null)
        {
            Refresh(specificGun);
        }
    }

    public void SetSourceBack()
    {
        UpdateMainBack(-1);
        if (altBack != null)
            altBack.SetActive(false);
        if (sourceBack != null)
            sourceBack.SetActive(true);
        if (sourceAltBack != null)
            sourceAltBack.SetActive(false);
        // Button colour tweens now act on the source background.
        GetComponent<UIButton>().tweenTarget = sourceBack;
        Transform back = transform.FindChild("Background-Back");
        if (back != null)
        {
            back.gameObject.SetActive(false);
        }

        if (selectionSprite == null)
            InitSelection();

        if (selectionSprite != null)
        {
            selectionSprite.GetComponent<UISprite>().spriteName = "common_item_selection_orange";
        }
    }

    private void UpdateMainBack(int rank)
    {
        // A negative rank hides every rank background and the weapon sprite and resets
        // currentDisplayRank, then returns at the check below because the rank equals the reset
        // value.
        if (rank < 0)
        {
            HideAllBack();
            if (weaponSprite != null)
                weaponSprite.SetActive(false);
            currentDisplayRank = -1;
        }

        if (rank == currentDisplayRank || ranksOptions == null || ranksOptions.Length <= 0)
        {
            return;
        }

        // The previously drawn background and part are hidden before the new rank is shown.
        if (mainBack != null)
        {
            mainBack.SetActive(false);
        }
        if (mainBackPart != null)
        {
            mainBackPart.SetActive(false);
        }

        currentDisplayRank = rank;
        // The stored rank stays unclamped while the lookup is clamped; e.g. 5 stars with 3 options
        // uses entry 2.
        rank = Mathf.Clamp(rank, 0, ranksOptions.Length - 1);
        RankOption backRank = ranksOptions[rank];
        mainBack = backRank.backSpriteObj;
        mainBack.SetActive(true);
        mainBack.GetComponent<UISprite>().spriteName = backRank.backSpriteName;
        // The part sprite is shown only for ranks that ask for it.
        if (backRank.showPart)
        {
            mainBackPart = backRank.partSpriteObj;
            mainBackPart.SetActive(true);
            mainBackPart.GetComponent<UISprite>().spriteName = backRank.partSpriteName;
        }
    }

    private void HideAllBack()
    {
        if (ranksOptions == null || ranksOptions.Length <= 0)
        {
            return;
        }
        for (int i = 0; i < ranksOptions.Length; ++i)
        {
            RankOption backRank = ranksOptions[i];
            if (backRank.backSpriteObj != null && backRank.backSpriteObj.activeSelf)
                backRank.backSpriteObj.SetActive(false);
            if (backRank.partSpriteObj != null && backRank.partSpriteObj.activeSelf)
                backRank.partSpriteObj.SetActive(false);
        }
    }

    public void SetAltBack()
    {
        // Alternate mode always unlocks the button, and it destroys the perk and star anchors.
        unlocked = true;

        // Must run before UpdateMainBack(-1) resets currentDisplayRank: the alt background is used
        // only while a rank is drawn; otherwise the source alt background takes over from an
        // active source background.
        if (altBack != null && currentDisplayRank >= 0)
        {
            altBack.SetActive(true);
            sourceAltBack.SetActive(false);
        }
        else if (sourceAltBack != null && sourceBack != null && sourceBack.activeSelf)
        {
            altBack.SetActive(false);
            sourceAltBack.SetActive(true);
        }

        UpdateMainBack(-1);
        if (sourceBack != null)
            sourceBack.SetActive(false);

        if (perkPos1 != null)
        {
            Destroy(perkPos1.gameObject);
        }

        if (perkPos2 != null)
        {
            Destroy(perkPos2.gameObject);
        }

        if (starsPos != null)
        {
            Destroy(starsPos);
        }
        Transform back = transform.FindChild("Background-Back");
        if (back != null)
        {
            back.gameObject.SetActive(false);
        }
    }

    public void Refresh(GunController.GunSettings cl)
    {
        gunClass = cl;
        specificGun = null;
        // Three cases: unlocked clears the label; a level above the player's shows the
        // requirement; otherwise the class is unlocked here, marked on the settings, and shown in
        // green. E.g. level 3 with player level 3 shows "4" in green.
        unlocked = cl.unlocked;
        if (cl.unlocked)
        {
            SetUnlockText("", Color.white);
        }
        else if (cl.level > PlayFabUserInfoCtrl.currentLevel)
        {
            SetUnlockText((cl.level + 1) + "");
        }
        else
        {
            unlocked = true;
            cl.unlocked = true;
            SetUnlockText((cl.level + 1) + "", Color.green);
        }
    }

    public void Refresh(GunController.SpecificGun sg)
    {
        gunClass = null;
        specificGun = sg;

        if (description == null)
            description = GetComponent<DescriptionUnit>();
        description.title = sg.prototype;


        // Only the first two perks get icons, one per anchor; any further perks are not drawn.
        if (sg.perks != null && sg.perks.Length != 0)
        {
            for (int i = 0; i < sg.perks.Length; ++i)
            {
                if (i == 0 && perkPos1 != null)
                {
                    GameObject perk = NGUITools.AddChild(perkPos1.gameObject, GameButtonPrefabs.PerkIdToButton(sg.perks[i]));
                }
                if (i == 1 && perkPos2 != null)
                {
                    GameObject perk = NGUITools.AddChild(perkPos2.gameObject, GameButtonPrefabs.PerkIdToButton(sg.perks[i]));
                }
            }
        }

        // Star count picks the rank background and is also written into the name.
        int starsCount = GunVisualCtrl.CalculateStars(sg);
        UpdateMainBack(starsCount);

        GunController.GunSettings set = GunController.GetGunSetting(sg.prototype);
        // Name is level padded to four digits, prototype, stars padded to two and unique id; e.g.
        // level 7 and 3 stars give 0007-prototype-03-id, so sorting names as strings orders by
        // level first.
        gameObject.name = set.level.ToString("D4") + "-" + sg.prototype + "-" + starsCount.ToString("D2") + "-" + sg.uniqueId;
    }

    private void Init()
    {
        if (actionButton != null)
        {
            // NGUI binds this by method name, so OnActionButton must keep its name.
            actionButton.onClick.Add(new EventDelegate(this, "OnActionButton"));
        }
    }

    public void InitSimple()
    {
        Init();
        gunClass = null;
        specificGun = null;
    }

    public void InitClass(GunController.GunSettings cl)
    {
        Init();
        Refresh(cl);
    }

    public void InitSpecific(GunController.SpecificGun sg)
    {
        Init();
        // GameButtonPrefabs.WeaponIdToButton matches on this id.
        id = sg.uniqueId;
        Refresh(sg);
    }

    void OnActionButton()
    {
        if (onActionClick != null)
        {
            onActionClick(gameObject);
        }
    }
}
