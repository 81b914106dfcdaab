/*
 * Builds the skill upgrade screen each time it is enabled: player skill buttons go into one grid
 * and tower buttons into another. All of them are tracked in one list, and the tower part of that
 * list starts at firstTowerIndex. Scrolling to page 0 or 1 selects the first entry of that page,
 * and each selection updates the name, description and info buttons. A purchase that changes the
 * point count marks the screen as needing a save. Disabling destroys every created button, so the
 * next enable starts from an empty list.
 */
using UnityEngine;
using System.Collections.Generic;

public class AdjustSkills : MonoBehaviour 
{
	public enum Type
	{
		Towers,
		Players
	}

	public UILabel nameLabel;

	public UIScrollView scrollView;
	public UIGrid gridAbility;
	public UIGrid gridTower;
	public UILabel description;

	AdjustSingleSkill lastSelected;

	ScrollViewCtrl scrollCtrl;


	List<GameObject> skills = new List<GameObject>();
	/// <summary>
	/// Stays -1 while no buttons exist; OnScrollTo checks it before indexing into the tower part.
	/// </summary>
	int firstTowerIndex = -1;

	public UILabel actionPointsNumber;


	bool needSave = false;

	public GameObject quitPanel;

	public UIGrid infoButtonsGrid;

	List<GameObject> infoButtons = new List<GameObject>();

	[HideInInspector]
	public GameObject backPanel;
	void Awake()
	{
		scrollCtrl = scrollView.GetComponent<ScrollViewCtrl>();

		scrollCtrl.onScrollTo += new ScrollViewCtrl.OnScrollTo(OnScrollTo);
	}

	public void ClickCancel()
	{
		if (needSave)
		{
			quitPanel.SetActive(true);
		}
		else
		{
			Quit();
		}
		// Cleared on both paths, so a second cancel quits directly even after the quit panel was
		// shown.
		needSave = false;
	}
	public void ClickBuy()
	{
		if (lastSelected != null)
		{
			// Points are read before and after the purchase; only a change counts as an unsaved
			// edit.
			var currentActionPoints = PlayFabUserInfoCtrl.points;
			lastSelected.OnBuy();
			actionPointsNumber.text = PlayFabUserInfoCtrl.points.ToString();
			if (currentActionPoints != PlayFabUserInfoCtrl.points)
			needSave = true;
				
		}
	}
	void WhenSaved(bool value)
	{

	}
	public void SaveAndQuit()
	{
		this.backPanel.SetActive(true);
		this.gameObject.SetActive(false);
	}
	public void ResetAndQuit()
	{
		this.backPanel.SetActive(true);
		this.gameObject.SetActive(false);
	}
	public void Quit()
	{
		this.backPanel.SetActive(true);
		this.gameObject.SetActive(false);
	}


	void OnScrollTo(int index)
	{
		if (index == 0)
		{
			if (skills.Count > 0)
				lastSelected = skills[0].GetComponent<AdjustSingleSkill>();
		}
		else if (index == 1)
		{
			if (firstTowerIndex >= 0)
				lastSelected = skills[firstTowerIndex].GetComponent<AdjustSingleSkill>();
		}
		// OnSelect calls back into OnSelected, which unselects the previously chosen button.
		if (lastSelected != null)
			lastSelected.OnSelect();
	}
	
	public void OnSelected(AdjustSingleSkill what, int level)
	{
		if (lastSelected != null && lastSelected != what)
			lastSelected.Unselect();
		lastSelected = what;
		// Descriptions are indexed by the next level; for example, level 3 with a two-entry array
		// falls back to mainDescription.
		if (level >= 0 && level < what.parameter.descriptions.Length)
		{
			description.text = what.parameter.descriptions[level];
		}
		else
		{
			description.text = what.parameter.mainDescription;
		}

		nameLabel.text = what.parameter.name;

		// Old buttons are destroyed before the new skill's prefabs are added, so infoButtons only
		// ever holds one skill's set.
		RemoveInfoButtons();
		CreatInfoButtons(what);

	}
	void CreatInfoButtons(AdjustSingleSkill skill)
	{
		foreach(var prefab in skill.infoButtonsPrefabs)
		{
			var res = NGUITools.AddChild(this.infoButtonsGrid.gameObject, prefab);
			this.infoButtons.Add(res);
			infoButtonsGrid.AddChild(res.transform);
		}
		infoButtonsGrid.repositionNow = true;
		infoButtonsGrid.Reposition();
	}

	void RemoveInfoButtons()
	{
		foreach(var infoButton in infoButtons)
		{

			GameObject.DestroyObject(infoButton);
			
		}
		this.infoButtons.Clear();
	}

	void OnEnable()
	{

		if (backPanel != null)
			backPanel.GetComponent<MatchGamePanel>().stayInRoom = true;
		this.actionPointsNumber.text = PlayFabUserInfoCtrl.points.ToString();
		FillGrid(gridAbility, LevelingSystem.players);
		// With two player skills, tower buttons start at index 2.
		firstTowerIndex = skills.Count;
		FillGrid(gridTower, LevelingSystem.towers);
		scrollView.RestrictWithinBounds(true);
		scrollCtrl.ScrollTo(0);

		quitPanel.SetActive(false);
		needSave = false;
	}

	void FillGrid(UIGrid grid, LevelingParameter[] parameters)
	{
		foreach(var parameter in parameters)
		{
			GameObject res = NGUITools.AddChild(grid.gameObject, GameButtonPrefabs.SkillIdToButton(parameter.btnName));
			var altCtrl = res.GetComponent<AdjustSingleSkill>();
			altCtrl.parent = this;
			altCtrl.parameter = parameter;
			skills.Add(res);
		}
		grid.Reposition();
	}

	void OnDisable()
	{
		if (backPanel != null)
			backPanel.GetComponent<MatchGamePanel>().stayInRoom = false;
		foreach(var button in skills)
		{
			GameObject.DestroyObject(button);
		}
		skills.Clear();
		firstTowerIndex = -1;
	}
}
