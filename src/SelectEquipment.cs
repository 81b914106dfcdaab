/*
 * Runs an equipment loadout screen. It fills NGUI grids with talent, ability, tower, reinforcement
 * and owned-weapon buttons, and lets the player copy chosen buttons into fixed slot objects for
 * three categories: talents, abilities, and a shared common group of towers, weapons and
 * reinforcement. Double clicks, the accept button and upward drags add picks through AddToSlot or
 * SwitchSlot, which record a Selected entry and then call OrganizeSlots to pack each list into its
 * slots in order and rebuild the cross markers. The three selected lists, scrollIndex and
 * selectedBtn are the shared state; scrollIndex decides which category panel is enlarged each
 * frame and which slot copies a click removes. Awake must set the static instance before the
 * static Clear methods are used, and the Get and Set methods convert between picks and ids.
 */
using System.Collections.Generic;
using UnityEngine;

public class SelectEquipment : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the static Clear methods reach the selected lists through it, so they need an
    /// awakened instance.
    /// </summary>
    public static SelectEquipment instance;

    /// <summary>
    /// One browsable category: the grid whose children are its buttons, the transform that offcet
    /// shifts, and an optional child that Free keeps.
    /// </summary>
    [System.Serializable]
    public class Selectable
    {
        public string name;
        public UIGrid grid;
        public Transform rootElement;
        public GameObject dontClearObject;

        /// <summary>
        /// Holds the last offset already multiplied by the grid's x scale, which is also what the
        /// getter returns.
        /// </summary>
        float _offcet;

        public float offcet
        {
            get { return _offcet; }
            set
            {
                if (value == _offcet) return;
                // Moves the root by the difference between the new scaled offset and the stored
                // one; with grid x scale 2, setting 10 from 0 shifts x by +20 and stores 20, then
                // setting 15 shifts by 30 - 20 = +10.
                var pos = rootElement.localPosition;
                pos.x += value * grid.transform.localScale.x - _offcet;
                rootElement.localPosition = pos;
                _offcet = value * grid.transform.localScale.x;
            }
        }

        /// <summary>
        /// Empties the grid except dontClearObject, which ends up parented under the grid again.
        /// </summary>
        public void Free()
        {
            var children = grid.GetChildList();
            foreach (var c in children)
            {
                if (c.gameObject == dontClearObject) continue;
                Destroy(c.gameObject);
            }
            // Destroy only takes effect at the end of the frame, so detaching removes the doomed
            // buttons from the grid's children right away; otherwise FillEmpty would count them
            // and Reposition would lay them out when OnEnable refills the grid in the same frame.
            // DetachChildren also detaches dontClearObject, hence the reparent below.
            grid.transform.DetachChildren();
            if (dontClearObject != null)
            {
                dontClearObject.transform.parent = grid.transform;
            }
        }

        /// <summary>
        /// Pads the last row of the grid with placeholder copies of the given prefab so the row is
        /// full; a null prefab adds nothing.
        /// </summary>
        public void FillEmpty(GameObject emptyPrefab)
        {

            if (emptyPrefab == null) return;
            var count = grid.GetChildList().Count;
            // Example with maxPerLine 4: 6 children give (4 - 2) % 4 = 2 placeholders, and 8
            // children give (4 - 0) % 4 = 0, so a full last row gets none.
            count = (grid.maxPerLine - (count % grid.maxPerLine)) % grid.maxPerLine;
            for (var c = 0; c < count; ++c)
            {
                var obj = NGUITools.AddChild(grid.gameObject, emptyPrefab);
            }
        }

        /// <summary>
        /// Linear search of the grid's current children for this exact object; slot copies are
        /// parented under slots, not the grid, so they do not match here.
        /// </summary>
        public bool HasButton(GameObject btn)
        {
            var children = grid.GetChildList();
            foreach (var c in children)
            {
                if (c.gameObject == btn) return true;
            }
            return false;
        }

    }

    /// <summary>
    /// Towers, weapons and reinforcement all count as the common category and share commonSlots;
    /// talents and abilities each have their own slot array.
    /// </summary>
    public Selectable towers;
    public Selectable weapons;
    public Selectable reinforcement;
    public Selectable abilities;
    public Selectable talents;

    /// <summary>
    /// Placeholder prefab passed to FillEmpty to complete the last grid row; the weapon grid is not
    /// padded.
    /// </summary>
    public GameObject commingsoonPrefab;
    /// <summary>
    /// Slot objects filled in array order by OrganizeSlots; each array's length caps how many picks
    /// its category can hold, since FindSlot returns null once every slot is referenced.
    /// </summary>
    public GameObject[] commonSlots;
    public GameObject[] abilitySlots;
    public GameObject[] talentSlots;

    /// <summary>
    /// Each needs a PanelHider; the ScrollTo methods show one of the three and hide the other two.
    /// </summary>
    public GameObject scroll_Talents;
    public GameObject scroll_Abilities;
    public GameObject scroll_Common;

    /// <summary>
    /// Anchors are eased toward per-category scale and x offset targets in Update; each paired
    /// Vector3 keeps the anchor's home position from Start, and the offsets are added to it.
    /// </summary>
    public GameObject abilityScaleAnchor;
    Vector3 abilityScaleAnchor_pos;
    public GameObject commonScaleAnchor;
    Vector3 commonScaleAnchor_pos;
    public GameObject talentScaleAnchor;
    Vector3 talentScaleAnchor_pos;

    /// <summary>
    /// Instantiated into each occupied slot of the focused category by UpdateCrosses.
    /// </summary>
    public GameObject slotCrossPrefab;

    public  EquipmentDescriptionCtrl descriptionCtrl;
    public  GameObject acceptBtn;
    public  UILabel     requiresLevelLabel;

    /// <summary>
    /// Parent for the non-interactive preview clone of selectedBtn.
    /// </summary>
    public Transform selectedPos;

    /// <summary>
    /// Shown by AddToSlot when the category has no free slot or the same button is already picked.
    /// </summary>
    public TemporaryWarning fullSlotsWarning;
    public TemporaryWarning alreadySelectedWarning;

    #region PRIVATE

    /// <summary>
    /// Preview clone of the selected button, replaced whenever selectedBtn changes.
    /// </summary>
    GameObject selectedPreview;
    /// <summary>
    /// First button created for each category in OnEnable; OnScrollTo selects it when that category
    /// is brought into focus. firstCommon is the first tower, or failing that the first
    /// reinforcement or weapon button.
    /// </summary>
    GameObject firstAbility;
    GameObject firstCommon;
    GameObject firstTalent;

    protected UIPanel panel;
    /// <summary>
    /// When false, clicks, presses and SwitchSlot do nothing and OnScrollTo leaves scrollIndex
    /// unchanged, so the panels keep their current scales.
    /// </summary>
    [HideInInspector]
    public bool equipmentMode = false;

    public static void ClearAbility()
    {
        ClearSelected(instance.selectedAbilities);
    }

    public static void ClearTalents()
    {
        ClearSelected(instance.selectedTalents);
    }

    public static void ClearCommon()
    {
        ClearSelected(instance.selectedCommon);
    }

    /// <summary>
    /// Destroys each slot copy in the list, shows the slot's own children again, empties the list,
    /// then OrganizeSlots repacks the other categories and rebuilds the crosses.
    /// </summary>
    static void ClearSelected(List<Selected> list)
    {
        foreach (var s in list)
        {
            Destroy(s.buttonCopy);
            instance.FreeSlot(s.slot);
        }
        list.Clear();
        instance.OrganizeSlots();
    }

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        // Home positions cached once; AnimateScale targets them plus an x offset, so the anchors
        // ease back to where they started when the offsets are zero.
        abilityScaleAnchor_pos = abilityScaleAnchor.transform.localPosition;
        commonScaleAnchor_pos = commonScaleAnchor.transform.localPosition;
        talentScaleAnchor_pos = talentScaleAnchor.transform.localPosition;
        // The panel's root supplies the UI width and height used by GetMousePosition.
        panel = GetComponent<UIPanel>();
    }


    /// <summary>
    /// Cross markers currently placed in slots; rebuilt by UpdateCrosses and toggled by
    /// showCrosses.
    /// </summary>
    GameObject[] slotCrosses;
    private bool _showCrosses = false;

    /// <summary>
    /// -1 means no category is focused, 0 talents, 1 abilities, 2 common. Update uses it to choose
    /// scale targets, and OnClick and SwitchSlot compare it with a slot copy's category.
    /// </summary>
    private int scrollIndex = -1;
    /// <summary>
    /// Any index other than 0 or 1 means common. Unless the index is already focused, it selects
    /// that category's first button, which fills the preview and description, records the index
    /// only in equipment mode, and redraws crosses for the focused category.
    /// </summary>
    void OnScrollTo(int index)
    {
        if (scrollIndex == index) return;
        if (index == 0)
        {
            if (equipmentMode) scrollIndex = 0;
            selectedBtn = firstTalent;
        }
        else if (index == 1)
        {
            if (equipmentMode) scrollIndex = 1;
            selectedBtn = firstAbility;
        }
        else
        {
            if (equipmentMode) scrollIndex = 2;
            selectedBtn = firstCommon;
        }
        UpdateCrosses();
    }

    /// <summary>
    /// Returning to -1 makes Update ease every anchor back to scale 1 and its home position;
    /// crosses and the selection are left as they are.
    /// </summary>
    public void ResetScaleAnchors()
    {
        scrollIndex = -1;
    }

    /// <summary>
    /// Exponential easing: each frame moves every anchor a fraction deltaTime * 6 of the remaining
    /// way to its target, about 0.1 per frame at 60 fps. Mathf.Lerp clamps that fraction at 1, so a
    /// very long frame snaps to the target. The scale is uniform and read from the x component.
    /// </summary>
    void AnimateScale(float talentScale, float abilityScale, float commonScale, float talentOffcet, float abilityOffcet, float commonOffcet)
    {
        abilityScaleAnchor.transform.localScale = Vector3.one * Mathf.Lerp(abilityScaleAnchor.transform.localScale.x, abilityScale, Time.deltaTime * 6);
        commonScaleAnchor.transform.localScale = Vector3.one * Mathf.Lerp(commonScaleAnchor.transform.localScale.x, commonScale, Time.deltaTime * 6);
        talentScaleAnchor.transform.localScale = Vector3.one * Mathf.Lerp(talentScaleAnchor.transform.localScale.x, talentScale, Time.deltaTime * 6);

        abilityScaleAnchor.transform.localPosition = Vector3.Lerp(abilityScaleAnchor.transform.localPosition, abilityScaleAnchor_pos + new Vector3(abilityOffcet, 0), Time.deltaTime * 6);
        commonScaleAnchor.transform.localPosition = Vector3.Lerp(commonScaleAnchor.transform.localPosition, commonScaleAnchor_pos + new Vector3(commonOffcet, 0), Time.deltaTime * 6);
        talentScaleAnchor.transform.localPosition = Vector3.Lerp(talentScaleAnchor.transform.localPosition, talentScaleAnchor_pos + new Vector3(talentOffcet, 0), Time.deltaTime * 6);
    }

    void Update()
    {

        // The focused category grows to 1.25 while the other two shrink to 0.8, and each anchor is
        // shifted along x from its home position by the listed offset.
        switch (scrollIndex)
        {
            case -1:
                AnimateScale(1, 1, 1, 0, 0, 0);
                break;
            case 0:
                AnimateScale(1.25f, 0.8f, 0.8f, 50, 70, 0);
                break;
            case 1:
                AnimateScale(0.8f, 1.25f, 0.8f, -20, 20, 30);
                break;
            case 2:
                AnimateScale(0.8f, 0.8f, 1.25f, -70, -105, -50);
                break;
        }

        // Drag started by OnClickPressed; it ends on the first frame the left mouse button is no
        // longer held.
        if (_draging)
        {
            var pos = GetMousePosition();
            var offset = pos - _startDragPos;
            if (Input.GetMouseButton(0) == false)
            {
                _draging = false;
                // Only a release more than 100 UI units above the press point counts as a drop;
                // shorter releases just discard the ghost.
                if (offset.y > 100 && _dragButton != null)
                {
                    Ray r = UICamera.mainCamera.ScreenPointToRay(Input.mousePosition);
                    RaycastHit[] hits = Physics.RaycastAll(r);
                    // The default drop target is whatever NGUI reports under the pointer; a
                    // raycast hit on an already picked button takes precedence. RaycastAll returns
                    // hits in no guaranteed order, so with overlapping colliders the first match
                    // in the array wins.
                    var obj = UICamera.hoveredObject;
                    if (hits != null)
                    {
                        foreach (RaycastHit h in hits)
                        {
                            if (IsPicked(h.collider.gameObject))
                            {
                                obj = h.collider.gameObject;
                                break;
                            }
                        }
                    }
                    // Dropping onto a slot copy of the focused category replaces that pick;
                    // anything else falls back to OnClickAccept, which adds selectedBtn, the
                    // button OnClickPressed just selected through OnClick.
                    if (!SwitchSlot(obj, _dragButton))
                    {
                        OnClickAccept();
                    }
                }
                Destroy(_dragedObject);
                _dragButton = null;
            }
            else 
            {
                // The ghost appears only after moving more than 64 units up and then follows the
                // pointer, so short presses never show it.
                if (_dragedObject != null && offset.y > 64)
                {
                    _dragedObject.SetActive(true);
                }
                if (_dragedObject != null)
                {
                    _dragedObject.transform.localPosition = pos;
                }
            }
        }
    }

    /// <summary>
    /// Returns the first slot in the array that no Selected entry of any category points to, or
    /// null when all are taken. Entries just appended by AddToSlot still have a null slot, so they
    /// block nothing until OrganizeSlots assigns one.
    /// </summary>
    GameObject FindSlot(GameObject[] slots)
    {
        foreach (var s in slots)
        {
            bool foundSlot = false;
            foreach (var d in selectedAbilities)
            {
                if (d.slot == s)
                {
                    foundSlot = true;
                    break;
                }
            }
            foreach (var d in selectedTalents)
            {
                if (d.slot == s)
                {
                    foundSlot = true;
                    break;
                }
            }
            foreach (var d in selectedCommon)
            {
                if (d.slot == s)
                {
                    foundSlot = true;
                    break;
                }
            }
            if (foundSlot == false)
            {
                return s;
            }
        }
        return null;
    }

    /// <summary>
    /// Category tests accept either a slot copy held in the category's list or a button in the
    /// category's grid; FindSelected and IsPicked ask ability first, then talent, then common.
    /// </summary>
    bool IsAbility(GameObject btn)
    {
        foreach (var d in selectedAbilities)
        {
            if (d.buttonCopy == btn)
            {
                return true;
            }
        }
        return abilities.HasButton(btn);
    }

    bool IsTalent(GameObject btn)
    {
        foreach (var d in selectedTalents)
        {
            if (d.buttonCopy == btn)
            {
                return true;
            }
        }
        return talents.HasButton(btn);
    }

    bool IsCommon(GameObject btn)
    {
        foreach (var d in selectedCommon)
        {
            if (d.buttonCopy == btn)
            {
                return true;
            }
        }
        // Common covers the three grids that share commonSlots.
        if (towers.HasButton(btn) ||
            weapons.HasButton(btn) ||
            reinforcement.HasButton(btn)
            )
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Ids follow list order, which is slot order after OrganizeSlots; an empty list gives an empty
    /// array.
    /// </summary>
    public string[] GetSelectedTalents()
    {
        var ret = new string[selectedTalents.Count];
        for (int i = 0; i < selectedTalents.Count; ++i)
        {
            ret[i] = GameButtonPrefabs.SkillButtonToId(selectedTalents[i].button);
        }
        return ret;
    }

    public string[] GetSelectedAbilities()
    {
        var ret = new string[selectedAbilities.Count];
        for (int i = 0; i < selectedAbilities.Count; ++i)
        {
            ret[i] = GameButtonPrefabs.AbilityButtonToId(selectedAbilities[i].button);
        }
        return ret;
    }

    /// <summary>
    /// Common picks are mixed, so this keeps only entries whose original button has a
    /// TowerUIHandler before mapping them to types; the weapon and reinforcement getters below
    /// filter the same way by their own handler.
    /// </summary>
    public Tower.Type[] GetSelectedTowers()
    {
        List<Selected> towers = new List<Selected>();
        for (int i = 0; i < selectedCommon.Count; ++i)
        {
            if (selectedCommon[i].button.GetComponent<TowerUIHandler>() == null) continue;
            towers.Add(selectedCommon[i]);
        }
        var ret = new Tower.Type[towers.Count];
        for (int i = 0; i < towers.Count; ++i)
        {
            ret[i] = GameButtonPrefabs.TowerButtonToType(towers[i].button);
        }
        return ret;
    }

    public string[] GetSelectedWeapons()
    {
        List<Selected> sweapons = new List<Selected>();
        for (int i = 0; i < selectedCommon.Count; ++i)
        {
            if (selectedCommon[i].button.GetComponent<WeaponUIHandler>() == null) continue;
            sweapons.Add(selectedCommon[i]);
        }
        var ret = new string[sweapons.Count];
        for (int i = 0; i < sweapons.Count; ++i)
        {
            ret[i] = GameButtonPrefabs.WeaponButtonToId(sweapons[i].button);
        }
        return ret;
    }

    public string[] GetSelectedReinforcement()
    {
        List<Selected> sweapons = new List<Selected>();
        for (int i = 0; i < selectedCommon.Count; ++i)
        {
            if (selectedCommon[i].button.GetComponent<ReinforcementUIHandler>() == null) continue;
            sweapons.Add(selectedCommon[i]);
        }
        var ret = new string[sweapons.Count];
        for (int i = 0; i < sweapons.Count; ++i)
        {
            ret[i] = GameButtonPrefabs.ReinforcementButtonToId(sweapons[i].button);
        }
        return ret;
    }

    /// <summary>
    /// Rebuilds picks from saved ids by scanning the talent grid for matching SkillUIHandler ids
    /// and passing each match to AddToSlot. Pick order becomes slot order, a repeated id raises
    /// alreadySelectedWarning, and ids beyond the last free slot raise fullSlotsWarning. Ids
    /// without a button are skipped, and neither equipmentMode nor unlock level is checked.
    /// </summary>
    public void SetSelectedTalents(string[] pick)
    {
        foreach (var p in pick)
        {
            var children = talents.grid.GetChildList();
            foreach (var c in children)
            {
                var handler = c.GetComponent<SkillUIHandler>();
                if (handler == null) continue;
                if (handler.skillID == p)
                {
                    AddToSlot(c.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Same pattern as SetSelectedTalents, matched on AbilityUIHandler.abilityId in the ability
    /// grid.
    /// </summary>
    public void SetSelectedAbilities(string[] pick)
    {
        foreach (var p in pick)
        {
            var children = abilities.grid.GetChildList();
            foreach (var c in children)
            {
                var handler = c.GetComponent<AbilityUIHandler>();
                if (handler == null) continue;
                if (handler.abilityId == p)
                {
                    AddToSlot(c.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Same pattern, matched on TowerUIHandler.towerType; towers land in commonSlots alongside
    /// weapons and reinforcement.
    /// </summary>
    public void SetSelectedTowers(Tower.Type[] pick)
    {
        foreach (var p in pick)
        {
            var children = towers.grid.GetChildList();
            foreach (var c in children)
            {
                var handler = c.GetComponent<TowerUIHandler>();
                if (handler == null) continue;
                if (handler.towerType == p)
                {
                    AddToSlot(c.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Same pattern, matched on WeaponUIHandler.id among the owned-weapon buttons built in
    /// OnEnable.
    /// </summary>
    public void SetSelectedWeapons(string[] pick)
    {
        foreach (var p in pick)
        {
            var children = weapons.grid.GetChildList();
            foreach (var c in children)
            {
                var handler = c.GetComponent<WeaponUIHandler>();
                if (handler == null) continue;
                if (handler.id == p)
                {
                    AddToSlot(c.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Same pattern, matched on ReinforcementUIHandler.id in the reinforcement grid.
    /// </summary>
    public void SetSelectedReinforcement(string[] pick)
    {
        foreach (var p in pick)
        {
            var children = reinforcement.grid.GetChildList();
            foreach (var c in children)
            {
                var handler = c.GetComponent<ReinforcementUIHandler>();
                if (handler == null) continue;
                if (handler.id == p)
                {
                    AddToSlot(c.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Hides whatever the target slot currently shows before children of the source slot are moved
    /// under it.
    /// </summary>
    void ChangeSlot(GameObject from, GameObject to)
    {
        for (var i = 0; i < to.transform.childCount; ++i)
        {
            to.transform.GetChild(i).gameObject.SetActive(false);
        }
        for (var i = 0; i < from.transform.childCount; ++i)
        {
            var oldButton = from.transform.GetChild(i).gameObject;
            if (oldButton.activeSelf)
            {
                oldButton.transform.parent = to.transform;
            }
            else
            {
                oldButton.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Hiding the slot's children first also hides the copy itself when it already sits in this
    /// slot, which is why the copy is activated after the loop; reversing the steps would leave it
    /// hidden. The transform is reset so the copy sits at the slot's origin at unit scale, and the
    /// slot is recorded for FindSlot.
    /// </summary>
    void AssignSlot(Selected selected, GameObject slot)
    {
        for (var i = 0; i < slot.transform.childCount; ++i)
        {
            var oldButton = slot.transform.GetChild(i).gameObject;
            oldButton.SetActive(false);
        }
        selected.buttonCopy.SetActive(true);
        selected.buttonCopy.transform.parent = slot.transform;
        selected.buttonCopy.transform.localPosition = Vector3.zero;
        selected.buttonCopy.transform.localRotation = Quaternion.identity;
        selected.buttonCopy.transform.localScale = new Vector3(1, 1, 1);
        selected.slot = slot;
    }

    /// <summary>
    /// Reactivates every child of the slot, bringing back whatever AssignSlot hid, including any
    /// copy still parented there.
    /// </summary>
    void FreeSlot(GameObject slot)
    {
        for (var i = 0; i < slot.transform.childCount; ++i)
        {
            var oldButton = slot.transform.GetChild(i).gameObject;
            oldButton.SetActive(true);
        }
    }

    /// <summary>
    /// Packs each list into its slot array from the front: entry i goes to slot i and every later
    /// slot is freed. With three abilities picked, removing the second moves the third from slot 2
    /// into slot 1 and frees slot 2. Indexing relies on no list being longer than its array, which
    /// AddToSlot keeps by appending only after FindSlot finds a free slot.
    /// </summary>
    void OrganizeSlots()
    {
        int index = 0;
        foreach (var s in selectedAbilities)
        {
            AssignSlot(s, abilitySlots[index++]);
        }
        for (var i = index; i < abilitySlots.Length; ++i)
        {
            FreeSlot(abilitySlots[i]);
        }
        index = 0;
        foreach (var s in selectedTalents)
        {
            AssignSlot(s, talentSlots[index++]);
        }
        for (var i = index; i < talentSlots.Length; ++i)
        {
            FreeSlot(talentSlots[i]);
        }
        index = 0;
        foreach (var s in selectedCommon)
        {
            AssignSlot(s, commonSlots[index++]);
        }
        for (var i = index; i < commonSlots.Length; ++i)
        {
            FreeSlot(commonSlots[i]);
        }
        // Crosses are rebuilt last because AssignSlot hides every existing child of a slot, old
        // crosses included.
        UpdateCrosses();
    }

    /// <summary>
    /// Setting it toggles each remaining cross; the null check skips crosses that have already been
    /// destroyed.
    /// </summary>
    public bool showCrosses
    {
        get
        {
            return _showCrosses;
        }
        set
        {
            _showCrosses = value;
            if (slotCrosses != null)
            {
                foreach (var o in slotCrosses)
                {
                    if (o != null)
                    {
                        o.SetActive(_showCrosses);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Destroys the previous crosses and, for the focused category, puts one cross into each of its
    /// first Count slots, which OrganizeSlots keeps as the occupied ones. With scrollIndex -1 no
    /// new crosses are made.
    /// </summary>
    void UpdateCrosses()
    {
        if (slotCrosses != null)
        {
            foreach (var o in slotCrosses)
            {
                Destroy(o);
            }
        }
        switch (scrollIndex)
        {
            case -1:
                break;
            case 0:
                slotCrosses = new GameObject[selectedTalents.Count];
                for (int i = 0; i < slotCrosses.Length; ++i)
                {
                    slotCrosses[i] = NGUITools.AddChild(talentSlots[i], slotCrossPrefab);
                }
                break;
            case 1:
                slotCrosses = new GameObject[selectedAbilities.Count];
                for (int i = 0; i < slotCrosses.Length; ++i)
                {
                    slotCrosses[i] = NGUITools.AddChild(abilitySlots[i], slotCrossPrefab);
                }
                break;
            case 2:
                slotCrosses = new GameObject[selectedCommon.Count];
                for (int i = 0; i < slotCrosses.Length; ++i)
                {
                    slotCrosses[i] = NGUITools.AddChild(commonSlots[i], slotCrossPrefab);
                }
                break;
        }
        // New crosses come out active, so reassigning the property applies the current visibility
        // to them.
        showCrosses = showCrosses;
    }

    #endregion



    /// <summary>
    /// Each time the screen is enabled, all picks are discarded and every grid is rebuilt, with
    /// click, press and double-click handlers wired to this component. Grids are freed before
    /// refilling, padded with placeholders except the weapon grid, and repositioned. firstTalent
    /// and firstAbility come from their own grids, while firstCommon takes the first tower, or
    /// failing that the first reinforcement, then weapon button.
    /// </summary>
    void OnEnable()
    {
        firstAbility = null;
        firstCommon = null;
        firstTalent = null;

        foreach (var s in selectedAbilities)
        {
            if (s.buttonCopy != null)
            {
                Destroy(s.buttonCopy);
            }
            FreeSlot(s.slot);
        }
        selectedAbilities.Clear();
        foreach (var s in selectedTalents)
        {
            if (s.buttonCopy != null)
            {
                Destroy(s.buttonCopy);
            }
            FreeSlot(s.slot);
        }
        selectedTalents.Clear();
        foreach (var s in selectedCommon)
        {
            if (s.buttonCopy != null)
            {
                Destroy(s.buttonCopy);
            }
            FreeSlot(s.slot);
        }
        selectedCommon.Clear();
        talents.Free();
        foreach (var s in GameButtonPrefabs.skillButtons)
        {
            var btn = NGUITools.AddChild(talents.grid.gameObject, s);
            btn.GetComponent<UIHandler>().onClick += OnClick;
            btn.GetComponent<UIHandler>().onClickPressed += OnClickPressed;
            btn.GetComponent<UIHandler>().onDoubleClick += OnDoubleClick;
            // UIDragScrollView lets dragging on a grid button scroll its view; AddToSlot strips it
            // from slot copies.
            btn.AddComponent<UIDragScrollView>();
            if (firstTalent == null) firstTalent = btn;
        }
        talents.FillEmpty(commingsoonPrefab);
        talents.grid.Reposition();

        abilities.Free();
        foreach (var s in GameButtonPrefabs.abilitiesButtons)
        {
            var btn = NGUITools.AddChild(abilities.grid.gameObject, s);
            btn.GetComponent<UIHandler>().onClick += OnClick;
            btn.GetComponent<UIHandler>().onClickPressed += OnClickPressed;
            btn.GetComponent<UIHandler>().onDoubleClick += OnDoubleClick;
            btn.AddComponent<UIDragScrollView>();
            if (firstAbility == null) firstAbility = btn;
        }
        abilities.FillEmpty(commingsoonPrefab);
        abilities.grid.Reposition();

        towers.Free();
        foreach (var s in GameButtonPrefabs.towerButtons)
        {
            var btn = NGUITools.AddChild(towers.grid.gameObject, s);
            btn.GetComponent<UIHandler>().onClick += OnClick;
            btn.GetComponent<UIHandler>().onClickPressed += OnClickPressed;
            btn.GetComponent<UIHandler>().onDoubleClick += OnDoubleClick;
            btn.AddComponent<UIDragScrollView>();
            if (firstCommon == null) firstCommon = btn;
        }
        towers.FillEmpty(commingsoonPrefab);
        towers.grid.Reposition();

        reinforcement.Free();
        foreach (var s in GameButtonPrefabs.reinforcementButtons)
        {
            var btn = NGUITools.AddChild(reinforcement.grid.gameObject, s);
            btn.GetComponent<UIHandler>().onClick += OnClick;
            btn.GetComponent<UIHandler>().onClickPressed += OnClickPressed;
            btn.GetComponent<UIHandler>().onDoubleClick += OnDoubleClick;
            btn.AddComponent<UIDragScrollView>();
            if (firstCommon == null) firstCommon = btn;
        }
        reinforcement.FillEmpty(commingsoonPrefab);
        reinforcement.grid.Reposition();

        weapons.Free();
        // Weapon buttons come from owned guns rather than a prefab list, and each is initialised
        // with its own gun data through InitSpecific.
        var ownedWeapons = GunController.ownedGuns;
        foreach (var weapon in ownedWeapons)
        {
            var btn = NGUITools.AddChild(weapons.grid.gameObject, GameButtonPrefabs.WeaponIdToButton(weapon.prototype));
            btn.GetComponent<WeaponUIHandler>().InitSpecific(weapon);
            btn.GetComponent<UIHandler>().onClick += OnClick;
            btn.GetComponent<UIHandler>().onClickPressed += OnClickPressed;
            btn.GetComponent<UIHandler>().onDoubleClick += OnDoubleClick;
            btn.AddComponent<UIDragScrollView>();
            if (firstCommon == null) firstCommon = btn;
        }
        weapons.grid.Reposition();

        // The weapon root is shifted using the row count; 5 weapons with maxPerLine 2 give rows =
        // ceil(2.5) = 3, so cellWidth 100 gives offcet 150 before the setter applies the grid's x
        // scale.
        var rows = Mathf.CeilToInt((float)weapons.grid.GetChildList().Count / weapons.grid.maxPerLine);
        weapons.offcet = weapons.grid.cellWidth * rows / 2;
    }

    /// <summary>
    /// Parent of the drag ghost; Update writes GetMousePosition values into the ghost's
    /// localPosition.
    /// </summary>
    public UIPanel dragPanel;
    /// <summary>
    /// Drag state shared by OnClickPressed and Update: whether a drag is active, the ghost clone,
    /// the pressed grid button, and the pointer position at press time in UI units.
    /// </summary>
    protected bool _draging = false;
    protected GameObject _dragedObject = null;
    protected GameObject _dragButton = null;
    protected Vector3 _startDragPos;

    /// <summary>
    /// Starts a potential drag. The ghost clone stays hidden until Update sees enough upward
    /// movement, and its colliders are disabled so the drop raycast and hover detection cannot land
    /// on it instead of the slot below. The pressed button is then passed to OnClick, which makes
    /// it selectedBtn.
    /// </summary>
    public void OnClickPressed(GameObject buttonObj)
    {
        // Any ghost left from an earlier press is removed even outside equipment mode.
        if (_dragedObject != null) Destroy(_dragedObject);

        if (equipmentMode == false) return;
        _dragButton = buttonObj;
        _dragedObject = NGUITools.AddChild(dragPanel.gameObject, buttonObj);
        _dragedObject.SetActive(false);
        var colliders = _dragedObject.GetComponentsInChildren<Collider>();
        if (colliders != null)
        {
            foreach (var c in colliders)
            {
                c.enabled = false;
            }
        }
        _startDragPos = GetMousePosition();
        _draging = true;

        OnClick(_dragButton);
    }

    /// <summary>
    /// Maps the pointer to UI units centred on the screen: the viewport range 0 to 1 is scaled by
    /// the root's manualWidth and activeHeight and shifted by half; with manualWidth 1280, viewport
    /// x 0.75 gives 0.75 * 1280 - 640 = 320.
    /// </summary>
    Vector3 GetMousePosition()
    {
        var touch = UICamera.mainCamera.ScreenToViewportPoint(Input.mousePosition);
        touch.x = touch.x * panel.root.manualWidth - panel.root.manualWidth / 2;
        touch.y = touch.y * panel.root.activeHeight - panel.root.activeHeight / 2;
        return touch;
    }

    /// <summary>
    /// Selects the button and adds it at once; OnClickAccept still refuses a locked button.
    /// </summary>
    public void OnDoubleClick(GameObject buttonObj)
    {
        OnClick(buttonObj);
        OnClickAccept();
    }

    /// <summary>
    /// A click on a slot copy either removes that pick, when the focused category matches the
    /// copy's (talents for 0, abilities for 1, common for any other index including -1), or,
    /// outside the Tutorial_Menu state, scrolls to the copy's category. A click on anything else
    /// makes it selectedBtn.
    /// </summary>
    public void OnClick(GameObject buttonObj)
    {
        if (equipmentMode == false) return;

        bool slotFound = false;
        var selected = FindSelected(buttonObj);
        foreach (var s in selected)
        {
            if (s.buttonCopy == buttonObj)
            {
                bool isAbility = IsAbility(s.buttonCopy);
                bool isTalent = IsTalent(s.buttonCopy);
                if ((isTalent && scrollIndex == 0) ||
                    (isAbility && scrollIndex == 1) ||
                    (isAbility == false && isTalent == false && scrollIndex != 0 && scrollIndex != 1))
                {
                    Destroy(buttonObj);
                    FreeSlot(s.slot);
                    // Removal during the foreach is followed by the break below, so the enumerator
                    // never advances over the changed list.
                    selected.Remove(s);
                    OrganizeSlots();
                }
                else
                {
                    if (GameState.activeState != GameState.State.Tutorial_Menu)
                    {
                        if (isTalent)
                        {
                            ScrollToTalents();
                        }
                        else if (isAbility)
                        {
                            ScrollToAbility();
                        }
                        else
                        {
                            ScrollToCommon();
                        }
                    }
                }
                slotFound = true;
                break;
            }
        }

        if (slotFound == false)
        {
            selectedBtn = buttonObj;
        }
    }

    /// <summary>
    /// Replaces the pick whose slot copy is from with the button to, keeping its list position and
    /// so its slot. It refuses when to is locked for the current level or already picked by unique
    /// name, when from is not a copy in its list, or when from's category is not the focused one; a
    /// false result sends Update to OnClickAccept.
    /// </summary>
    public bool SwitchSlot(GameObject from, GameObject to)
    {
        if (equipmentMode == false || from == null || to == null)
        {
            return false;
        }
        if (ValidateToPick(to) == false)
        {
            return false;
        }
        if (IsPicked(to) == true) return false;
        var selected = FindSelected(from);
        if (selected == null) return false;
        foreach (var s in selected)
        {
            if (s.buttonCopy == from)
            {
                bool isAbility = IsAbility(s.buttonCopy);
                bool isTalent = IsTalent(s.buttonCopy);
                if ((isTalent && scrollIndex == 0) ||
                    (isAbility && scrollIndex == 1) ||
                    (isAbility == false && isTalent == false && scrollIndex != 0 && scrollIndex != 1))
                {
                    Destroy(from);
                    FreeSlot(s.slot);
                    // OnClick makes to the selected button before the entry is rewritten; the new
                    // copy gets the same setup as in AddToSlot, and OrganizeSlots puts it into the
                    // freed slot.
                    OnClick(to);
                    var copy = (GameObject)Instantiate(to);
                    Destroy(copy.GetComponent<UIDragScrollView>());
                    copy.GetComponent<UIHandler>().onClick += OnClick;
                    s.button = to;
                    s.buttonCopy = copy;
                    OrganizeSlots();
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Only 0, 1 and 2 have an effect.
    /// </summary>
    public void ScrollToIndex(int index)
    {
        if (index == 0) ScrollToTalents();
        else if (index == 1) ScrollToAbility();
        else if (index == 2) ScrollToCommon();
    }
    /// <summary>
    /// Shows one scroll panel through its PanelHider, hides the other two, then focuses that
    /// category; the two methods below follow the same pattern.
    /// </summary>
    public void ScrollToTalents()
    {
        scroll_Talents.GetComponent<PanelHider>().Show(true);
        scroll_Abilities.GetComponent<PanelHider>().Show(false);
        scroll_Common.GetComponent<PanelHider>().Show(false);
        OnScrollTo(0);
    }

    public void ScrollToAbility()
    {
        scroll_Talents.GetComponent<PanelHider>().Show(false);
        scroll_Abilities.GetComponent<PanelHider>().Show(true);
        scroll_Common.GetComponent<PanelHider>().Show(false);
        OnScrollTo(1);
    }

    public void ScrollToCommon()
    {
        scroll_Talents.GetComponent<PanelHider>().Show(false);
        scroll_Abilities.GetComponent<PanelHider>().Show(false);
        scroll_Common.GetComponent<PanelHider>().Show(true);
        OnScrollTo(2);
    }

    /// <summary>
    /// Adds the selected button only when one exists and its UIHandler reports it unlocked.
    /// </summary>
    public void OnClickAccept()
    {
        if (selectedBtn == null) return;
        if (selectedBtn.GetComponent<UIHandler>().unlocked == false) return;
        AddToSlot(selectedBtn);
    }

    GameObject _sellectedBtn;
    /// <summary>
    /// Changing the selection moves the highlight, replaces the description and preview clone, and
    /// switches between the accept button and the level label. Setting null only clears the preview
    /// and description. The preview has its UIButton and collider disabled so it does not react,
    /// and is forced unlocked with autoLock off. With unlockLevel 4 the label reads Requires level
    /// 5.
    /// </summary>
    GameObject selectedBtn
    {
        get
        {
            return _sellectedBtn;
        }
        set
        {
            if (value == _sellectedBtn) return;
            if (_sellectedBtn != null)
            {
                _sellectedBtn.GetComponent<UIHandler>().selection = false;
            }
            if (selectedPreview != null)
            {
                Destroy(selectedPreview);
                selectedPreview = null;
            }
            _sellectedBtn = value;
            descriptionCtrl.SetBtn(_sellectedBtn);
            if (_sellectedBtn == null) return;
            
			selectedPreview = NGUITools.AddChild(selectedPos.gameObject, _sellectedBtn);
            
            if (selectedPreview != null)
            {
                var button = selectedPreview.GetComponentInChildren<UIButton>();
                if (button != null)
                {
                    button.enabled = false;
                    button.defaultColor = Color.white;
                }
                if (selectedPreview.GetComponent<Collider>() != null)
                {
                    selectedPreview.GetComponent<Collider>().enabled = false;
                }
                selectedPreview.GetComponent<UIHandler>().unlocked = true;
                selectedPreview.GetComponent<UIHandler>().autoLock = false;
            }
            _sellectedBtn.GetComponent<UIHandler>().selection = true;
            acceptBtn.SetActive(selectedBtn.GetComponent<UIHandler>().unlocked);
            requiresLevelLabel.gameObject.SetActive(!acceptBtn.activeSelf);
            requiresLevelLabel.text = "Requires\nlevel " + (selectedBtn.GetComponent<UIHandler>().unlockLevel + 1).ToString();
        }
    }

    /// <summary>
    /// Refuses with alreadySelectedWarning when the same original button is already in its list,
    /// and with fullSlotsWarning when FindSlot finds no free slot in the category's array.
    /// Otherwise a clone without UIDragScrollView, routed back to OnClick, is appended with no slot
    /// yet, and OrganizeSlots places it. Returns whether it was added.
    /// </summary>
    bool AddToSlot(GameObject buttonObj)
    {
        var selection = FindSelected(buttonObj);

        foreach (var s in selection)
        {
            if (s.button == buttonObj)
            {
                alreadySelectedWarning.Show();
                return false;
            }
        }

        var slot = FindSlot(IsAbility(buttonObj) ? abilitySlots : (IsTalent(buttonObj) ? talentSlots : commonSlots));
        if (slot == null)
        {
            fullSlotsWarning.Show();
            return false;
        }
        var copy = (GameObject)Instantiate(buttonObj);
        Destroy(copy.GetComponent<UIDragScrollView>());
        copy.GetComponent<UIHandler>().onClick += OnClick;
        var newSelected = new Selected();
        newSelected.button = buttonObj;
        newSelected.buttonCopy = copy;
        selection.Add(newSelected);

        OrganizeSlots();


        return true;
    }

    /// <summary>
    /// One pick: button is the grid button used for ids and duplicate checks, buttonCopy is the
    /// clone shown in the slot and clicked to remove it, and slot is where the clone sits, set by
    /// AssignSlot.
    /// </summary>
    class Selected
    {
        public GameObject button;
        public GameObject buttonCopy;
        public GameObject slot;
    }
    /// <summary>
    /// List order is slot order, because OrganizeSlots assigns slots by index.
    /// </summary>
    List<Selected> selectedTalents = new List<Selected>();
    List<Selected> selectedAbilities = new List<Selected>();
    List<Selected> selectedCommon = new List<Selected>();

    /// <summary>
    /// Returns the list that a grid button or slot copy belongs to, or null when no category claims
    /// it.
    /// </summary>
    List<Selected> FindSelected(GameObject buttonObj)
    {
        if (IsAbility(buttonObj))
        {
            return selectedAbilities;
        }
        else if (IsTalent(buttonObj))
        {
            return selectedTalents;
        }
        else if (IsCommon(buttonObj))
        {
            return selectedCommon;
        }
        return null;
    }

    /// <summary>
    /// Tells whether the item is already chosen by comparing UIHandler.GetUniqueName with the
    /// original buttons in the object's category list, so a different object for the same item
    /// still counts. Unclassified objects and objects without a UIHandler give false.
    /// </summary>
    bool IsPicked(GameObject buttonObj)
    {
        var objHandler = buttonObj.GetComponent<UIHandler>();
        if (IsAbility(buttonObj))
        {
            return IsPicked(selectedAbilities, objHandler);
        }
        else if (IsTalent(buttonObj))
        {
            return IsPicked(selectedTalents, objHandler);
        }
        else if (IsCommon(buttonObj))
        {
            return IsPicked(selectedCommon, objHandler);
        }
        return false;
    }

    bool IsPicked(List<Selected> selected, UIHandler handler)
    {
        if (selected == null || handler == null) return false;
        foreach (var selec in selected)
        {
            if (selec.button.GetComponent<UIHandler>().GetUniqueName() == handler.GetUniqueName())
                return true;
        }
        return false;
    }

    bool ValidateToPick(GameObject btn)
    {
        if (btn == null) return false;
        var handler = btn.GetComponent<UIHandler>();
        return ValidateToPick(handler);
    }

    /// <summary>
    /// A button can be picked when its unlockLevel does not exceed the player's current level;
    /// unlockLevel 3 passes at level 3 and fails at level 2. A missing handler fails.
    /// </summary>
    bool ValidateToPick(UIHandler handler)
    {
        if (handler == null) return false;
        return handler.unlockLevel <= PlayFabUserInfoCtrl.currentLevel;
    }
}
