/*
 * Library screen with three tabs (tutorial, glossary and news) plus a category list; the selected
 * category's units fill a scrolling list. Categories and units come from libraryData, and each
 * specification caches the LibraryCategory or LibraryUnit created for it. Switching categories
 * parks the old units, inactive, under this panel and reuses them later instead of creating them
 * again. OnReposition, hooked to the unit grid, stacks the units in name order using each unit's
 * height. The static This, set in Awake, lets category clicks and StartFrontendTutor reach the
 * instance.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class LibraryPanel : MonoBehaviour
{
    [Serializable]
    public class LibraryUnitSpecification
    {
        public string name;
        public string sortingName;
        public string description;
        public GameObject imagePrefab;
        public bool subCategory;

        /// <summary>
        /// Filled by CreateUnits the first time the category is shown and reused afterwards.
        /// </summary>
        [HideInInspector]
        public LibraryUnit unit;
    }

    [Serializable]
    public class LibraryCategorySpecification
    {
        public string name;
        public string sortingName;
        public LibraryUnitSpecification[] units;

        /// <summary>
        /// Filled by CreateCategories; a spec that already has one is not built again.
        /// </summary>
        [HideInInspector]
        public LibraryCategory category;
    }

    public GameObject categoryPrefab;
    public UIGrid categoryGrid;

    public GameObject unitPrefab;
    public UIGrid unitGrid;
    public UIScrollView unitScrollView;

    public LibraryData libraryData;

    public GameObject tutorialPanel;
    public UIButton tutorialBtn;

    public GameObject glossaryPanel;
    public UIButton glossaryBtn;

    public GameObject newsPanel;
    public UIButton newsBtn;
    public GameObject newTitleNewsIndicator;

    [HideInInspector]
    public GameObject backPanel;

    /// <summary>
    /// The last instance to run Awake. OnClicCategory uses it without a null check, so a panel must
    /// have woken first.
    /// </summary>
    private static LibraryPanel This;
    LibraryCategorySpecification selectedCategory;

    public Vector3 deselectScale = Vector3.one;
    public Vector3 selectScale = Vector3.one;
    public float btnScaleDuration = 0.5f;

    public static void OnClicCategory(LibraryCategory cat)
    {
        This.OnClicCategoryImpl(cat);
    }

    public static void StartFrontendTutor()
    {
        // Does nothing when no panel has woken; otherwise it returns to backPanel.
        if (This != null)
        {
            This.StartFrontendTutorImpl();
        }
    }

    void OnEnable()
    {
        if (backPanel != null)
        {
            backPanel.GetComponent<MatchGamePanel>().stayInRoom = true;
        }

        // Opening the panel always selects the tutorial tab. The zero-duration tweens that follow
        // snap the three buttons to their final scales, replacing the animated ones OnTutorial
        // started.
        OnTutorial();

        TweenScale.Begin(tutorialBtn.gameObject, 0, selectScale);
        TweenScale.Begin(glossaryBtn.gameObject, 0, deselectScale);
        TweenScale.Begin(newsBtn.gameObject, 0, deselectScale);
        // The unread-news dot reflects the saved read ids at the moment of opening.
        newTitleNewsIndicator.SetActive(TitleNewsCtrl.HasUnreadedNews());
    }

    void OnDisable()
    {
        if (backPanel != null)
        {
            backPanel.GetComponent<MatchGamePanel>().stayInRoom = false;
        }
    }

    public void OnBack()
    {
        backPanel.SetActive(true);
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Each tab method shows its own content panel and hides the other two. Its button grows to
    /// selectScale and is tinted gray (0.6), while the other two shrink to deselectScale and return
    /// to white.
    /// </summary>
    public void OnTutorial()
    {
        glossaryPanel.SetActive(false);
        tutorialPanel.SetActive(true);
        newsPanel.SetActive(false);

        TweenScale.Begin(tutorialBtn.gameObject, btnScaleDuration, selectScale);
        tutorialBtn.GetComponent<UIButton>().defaultColor = new Color(0.6f, 0.6f, 0.6f);

        TweenScale.Begin(glossaryBtn.gameObject, btnScaleDuration, deselectScale);
        glossaryBtn.GetComponent<UIButton>().defaultColor = Color.white;

        TweenScale.Begin(newsBtn.gameObject, btnScaleDuration, deselectScale);
        newsBtn.GetComponent<UIButton>().defaultColor = Color.white;
    }

    public void OnGlossary()
    {
        tutorialPanel.SetActive(false);
        glossaryPanel.SetActive(true);
        newsPanel.SetActive(false);

        TweenScale.Begin(tutorialBtn.gameObject, btnScaleDuration, deselectScale);
        tutorialBtn.GetComponent<UIButton>().defaultColor = Color.white;

        TweenScale.Begin(glossaryBtn.gameObject, btnScaleDuration, selectScale);
        glossaryBtn.GetComponent<UIButton>().defaultColor = new Color(0.6f, 0.6f, 0.6f);

        TweenScale.Begin(newsBtn.gameObject, btnScaleDuration, deselectScale);
        newsBtn.GetComponent<UIButton>().defaultColor = Color.white;
    }

    public void OnNews()
    {
        tutorialPanel.SetActive(false);
        glossaryPanel.SetActive(false);
        newsPanel.SetActive(true);

        TweenScale.Begin(tutorialBtn.gameObject, btnScaleDuration, deselectScale);
        tutorialBtn.GetComponent<UIButton>().defaultColor = Color.white;

        TweenScale.Begin(glossaryBtn.gameObject, btnScaleDuration, deselectScale);
        glossaryBtn.GetComponent<UIButton>().defaultColor = Color.white;

        TweenScale.Begin(newsBtn.gameObject, btnScaleDuration, selectScale);
        newsBtn.GetComponent<UIButton>().defaultColor = new Color(0.6f, 0.6f, 0.6f);

        // The unread-news check runs again after the news panel is activated.
        newTitleNewsIndicator.SetActive(TitleNewsCtrl.HasUnreadedNews());
    }

    private void StartFrontendTutorImpl()
    {
        OnBack();
    }

    void Awake()
    {
        This = this;
        // Subscribed in Awake, so OnReposition follows every unitGrid.Reposition, including the
        // one in CreateUnits.
        unitGrid.onReposition += OnReposition;
    }

    void Start()
    {
        CreateCategories();
        // The first category child is selected at startup, so categoryGrid needs at least one
        // child by then.
        OnClicCategoryImpl(categoryGrid.GetChild(0).GetComponent<LibraryCategory>());
    }

    void CreateCategories()
    {
        foreach (var cat in libraryData.categories)
        {
            // Skipping specs that already have a category object means a second call adds no
            // duplicates.
            if (cat.category != null)
                continue;

            GameObject newCat = NGUITools.AddChild(categoryGrid.gameObject, categoryPrefab);
            cat.category = newCat.GetComponent<LibraryCategory>();
            cat.category.SetName(cat.name, cat.sortingName);
            cat.category.selection = false;
        }
        categoryGrid.Reposition();
    }

    LibraryCategorySpecification FindCategory(LibraryCategory cat)
    {
        foreach (var category in libraryData.categories)
        {
            if (category.category == cat)
                return category;
        }
        // Returns null when cat belongs to none of the specifications.
        return null;
    }

    void CreateUnits(LibraryCategorySpecification cat)
    {
        foreach (var unit in cat.units)
        {
            if(unit.unit != null)
            {
                // A cached unit is moved back under the grid and reactivated instead of being
                // built again.
                unit.unit.transform.parent = unitGrid.transform;
                unit.unit.gameObject.SetActive(true);

                // Every unit gets its line here; OnReposition then hides the line of the last
                // unit.
                unit.unit.showLine = true;
            }
            else
            {
				GameObject newUnit;
				newUnit = NGUITools.AddChild(unitGrid.gameObject, unitPrefab);
                unit.unit = newUnit.GetComponent<LibraryUnit>();
                unit.unit.SetName(unit.name, unit.sortingName);
                unit.unit.SetDescription(unit.description);
                // subCategory chooses the alternate image anchor and, on the next line, shows the
                // subcategory sprite.
                unit.unit.SetImage(unit.imagePrefab, unit.subCategory);
                unit.unit.subcategory.gameObject.SetActive(unit.subCategory);

                unit.unit.showLine = true;
            }
        }
        unitGrid.Reposition();
    }

    private void OnReposition()
    {
        List<Transform> children = unitGrid.GetChildList();

        if (children == null || children.Count <= 0)
            return;

        // Sorting by GameObject name, which SetName set to the sorting name or the name, fixes the
        // display order whatever the grid's child order is.
        children.Sort((i1, i2)=>
            { return i1.name.CompareTo(i2.name); }
        );

        // Each unit sits below the previous one by that unit's height: heights 200 and 260 give y
        // positions 0, -200 and -460.
        Vector3 curPos = Vector3.zero;

        foreach (var child in children)
        {
            child.transform.localPosition = curPos;
            curPos -= new Vector3(0, child.GetComponent<LibraryUnit>().GetHeight());
        }

        // After sorting, only the last unit hides its separator line.
        children[children.Count - 1].GetComponent<LibraryUnit>().showLine = false;
    }

    void RemoveUnits(LibraryCategorySpecification cat)
    {
        foreach (var unit in cat.units)
        {
            if (unit.unit == null)
                continue;

            // Moving the units under this panel takes them out of unitGrid, so GetChildList and
            // the positioning only see the selected category's units.
            unit.unit.transform.parent = this.transform;
            unit.unit.gameObject.SetActive(false);
        }
    }

    void OnClicCategoryImpl(LibraryCategory cat)
    {
        // The old category's units are parked and its button deselected before the new one is
        // looked up; if the lookup fails, nothing is selected and the unit list stays empty.
        if(selectedCategory != null)
        {
            RemoveUnits(selectedCategory);
            selectedCategory.category.selection = false;
        }

        selectedCategory = FindCategory(cat);
        if (selectedCategory == null)
            return;

        selectedCategory.category.selection = true;
        CreateUnits(selectedCategory);

        // The scroll view goes back to its start for the new list.
        unitScrollView.ResetPosition();
    }
}
