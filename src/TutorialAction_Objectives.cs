/*
 * Tutorial step that edits the objective list through NGUITutorialCtrl: an optional clear first,
 * then the removals, then the additions.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialAction_Objectives : TutorialAction {
	[System.Serializable]
	public class Objective{
		public string uniqueName;
		public string text;
		public List<string> trueEvents = new List<string>();
		public List<string> falseEvents = new List<string>();
	}

	[System.Serializable]
	public class ObjectiveToDestroy{
		public string uniqueName;
		public float fadeTime;
	}

	public bool clearAll;
	public Objective[] createObjectives;
	public ObjectiveToDestroy[] removeObjectives;

	/// <summary>
	/// Because removals run before additions, one step can replace an objective by removing a name
	/// and adding a new objective with the same unique name.
	/// </summary>
	public override void StartAction () {
		if(clearAll) NGUITutorialCtrl.ClearAllObjective();

		foreach (var item in removeObjectives) {
			// A positive fadeTime fades the objective out, while zero or a negative value removes
			// it immediately.
			if(item.fadeTime > 0){
				NGUITutorialCtrl.FadeRemoveObjective(item.uniqueName, item.fadeTime);
			}else{
				NGUITutorialCtrl.RemoveObjective(item.uniqueName);
			}
		}

		foreach (var item in createObjectives) {
			NGUITutorialCtrl.AddObjective(item.uniqueName, item.text, item.trueEvents, item.falseEvents);
		}
	}
}
