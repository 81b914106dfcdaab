/*
 * Shows one tutorial objective: a label that types out its text over time, a pair of sprites and a
 * colour that show whether the objective is met, and an optional fade. The fade ends by asking the
 * tutorial UI controller to remove the objective. Completion is recomputed every frame from two
 * lists of event names.
 */
#pragma warning disable
using System.Collections.Generic;
using UnityEngine;

public class UIObjectiveHandler : MonoBehaviour {
	/// <summary>
	/// Characters revealed per second of game time.
	/// </summary>
	public float textShowSpeed = 50f;

	public Color notCompleteColor = Color.black;
	public Color completeColor = Color.green;

	[HideInInspector]
	public List<string> trueEvents = new List<string>();

	[HideInInspector]
	public List<string> falseEvents = new List<string>();

	public UISprite noCompleteSprite;

	public UISprite completeSprite;

	public UILabel label;

	[HideInInspector]
	public string uniqueName;
	
	string text;
	
	bool textShowing;
	
	float textShowingStartTime;
	
	bool autoDestroy;
	
	float autoDestroyStartTime;
	
	float autoDestroyTime;
	
	public void SetText(string text) {
		this.text = text;
		this.label.text = string.Empty;
		
		this.textShowing = true;
		this.textShowingStartTime = Time.time;
	}

	public void FadeDestroy(float destroyTime) {
		this.autoDestroy = true;
		this.autoDestroyStartTime = Time.time;
		this.autoDestroyTime = destroyTime;
	}
	
	void Start() {
		this.UpdateStatus();
	}
	
	void Update() {
		// The order matters here. UpdateStatus resets the label colour including alpha, so
		// UpdateAutoDestroy must run after it for the fade to show.
		this.UpdateStatus();
		this.UpdateTextShow();
		this.UpdateAutoDestroy();
	}
	
	protected void UpdateTextShow() {
		if(!this.textShowing) {
			return;
		}
		
		float dTime = Time.time - this.textShowingStartTime;
		
		// The number of characters shown grows with elapsed time. For example, at 50 per second,
		// 0.3 s shows 15 characters, and a 10-character text is complete at 0.2 s.
		int showCount = Mathf.Clamp((int)(this.textShowSpeed * dTime), 0, this.text.Length);
		
		if(showCount >= this.text.Length) {
			this.textShowing = false;
		}
		
		this.label.text = this.text.Substring(0, showCount);
	}
	
	protected void UpdateAutoDestroy() {
		if(!this.autoDestroy) {
			return;
		}
		
		float dTime = Time.time - this.autoDestroyStartTime;
		
		if(dTime >= this.autoDestroyTime) {
			NGUITutorialCtrl.RemoveObjective(this);
			return;
		}
		
		Color fadeColor = this.label.color;
		// Alpha falls linearly from 1 to 0 and is applied to the label and both sprites. For
		// example, 1 s into a 4 s fade gives 0.75.
		fadeColor.a = 1f - dTime / this.autoDestroyTime;
		this.label.color = fadeColor;
		
		this.noCompleteSprite.alpha = fadeColor.a;
		this.completeSprite.alpha = fadeColor.a;
	}
	
	protected void UpdateStatus() {
		// The objective is complete only if every name in trueEvents is set and no name in
		// falseEvents is set. With both lists empty it counts as complete.
		bool complete = true;
		
		foreach(string name in this.trueEvents) {
			if(!TutorialEventsCtrl.GetEvent(name)) {
				complete = false;
				break;
			}
		}
		
		if(complete) {
			foreach(string name in this.falseEvents) {
				if(TutorialEventsCtrl.GetEvent(name)) {
					complete = false;
					break;
				}
			}
		}
		
		// Activation is changed only on a mismatch, which avoids a SetActive call every frame.
		if(this.completeSprite.gameObject.activeSelf != complete) {
			this.completeSprite.gameObject.SetActive(complete);
		}
		
		if(this.noCompleteSprite.gameObject.activeSelf == complete) {
			this.noCompleteSprite.gameObject.SetActive(!complete);
		}
		
		this.label.color = complete ? this.completeColor : this.notCompleteColor;
	}
}
