/*
 * Drives one skill button. Assigning a leveling parameter redraws it, and buying raises its level
 * by one. Selecting it highlights it and reports to the parent list with the next level, which the
 * parent uses to pick a description.
 */
using UnityEngine;

public class AdjustSingleSkill : MonoBehaviour 
{
	public enum State
	{
		Normal,
		Selected,
		Inactive
	}

	[HideInInspector]
	public State state;
	LevelingParameter _parameter;
	public LevelingParameter parameter
	{
		get
		{
			return _parameter;
		}
		set
		{
			_parameter = value;
			Configure();
		}
	}
	public UILabel name;
	public GameObject backGround;

	public UISprite sprite;



	[HideInInspector]
	public AdjustSkills parent;

	public GameObject[] infoButtonsPrefabs;




	public void OnBuy()
	{

		// Requests the next level with 0 as the second argument, then redraws with whatever level
		// the parameter now holds.
		_parameter.UpgradeTo(_parameter.currentLevel + 1, 0);
		this.Configure();
	}

	public void Unselect()
	{
		this.state = State.Normal;
		this.Configure();
	}


	public void OnSelect()
	{
		if (this._parameter == null)
			return;
		if (state != State.Selected)
		{
			this.state = State.Selected;
			this.Configure();
		}

		this.parent.OnSelected(this, this._parameter.currentLevel + 1);

	}


	void Configure()
	{
		if (this._parameter == null)
			return;
		var level = 0;

		if (this._parameter != null)
			level = Mathf.Clamp(this._parameter.currentLevel, 0, 4);

		backGround.GetComponent<UIButton>().normalSprite = "skills_imp_lvl_" + level.ToString();

		if (state == State.Selected)
		{
			this.GetComponent<UIHandler>().selection = true;
		}
		else if (state == State.Inactive)
		{
			this.GetComponent<UIHandler>().selection = false;
		}
		else
		{
			this.GetComponent<UIHandler>().selection = false;
		}

		name.text = this.parameter.name;

	}
}
