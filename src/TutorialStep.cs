/*
 * One step of a tutorial state machine. Starting a step runs its start actions and records the
 * time. Each later poll walks the transitions in array order and returns the target of the first
 * one whose delay has passed and whose required event values all match. The caller swaps steps
 * whenever a non-null target comes back.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class TutorialStep : MonoBehaviour {
	[Serializable]
	public class TutorialStepTransition {
		public float timeDelay;
		public TransitionGlobalEvent[] globalEvents;
		public TransitionEvent[] events;
		public TutorialStep targetStep;
		
		/// <summary>
		/// Returns false on the first global or named event whose current value differs from the
		/// required one, so with both arrays empty the transition is open. Global events are looked
		/// up by the enum member's name.
		/// </summary>
		public bool GetEventsStatus(){
			foreach(TransitionGlobalEvent e in this.globalEvents) {
				if(TutorialEventsCtrl.GetEvent(e.globalEvents.ToString()) != e.requiredValue) {
					return false;
				}
			}
			
			foreach(TransitionEvent e in this.events) {
				if(TutorialEventsCtrl.GetEvent(e.eventName) != e.requiredValue) {
					return false;
				}
			}
			
			return true;
		}
	}
	
	[Serializable]
	public struct TransitionEvent{
		public string eventName;
		public bool requiredValue;
	}
	
	[Serializable]
	public struct TransitionGlobalEvent{
		public TutorialEventsCtrl.TutorialGlobalEvents globalEvents;
		public bool requiredValue;
	}
		
	public TutorialStepTransition[] transitions;
	
	public List<TutorialAction> startActions = new List<TutorialAction>();
	
	protected float startTime;
	
	public void StartStep(){
		foreach(TutorialAction a in this.startActions) {
			// Each action is guarded, so a failing action only logs and the remaining actions
			// still run. The start time is recorded after all of them.
			try {
				a.StartAction();
			} catch(Exception e) {
				Debug.LogError(e);
			}
		}
		
		this.startTime = Time.time;
	}
	
	public TutorialStep UpdateTransitions(){
		foreach(TutorialStepTransition trans in this.transitions) {
			// Earlier transitions win. For example, a delay of 2 with startTime 10 can only fire
			// once Time.time reaches 12.
			if(Time.time - startTime >= trans.timeDelay && trans.GetEventsStatus()) {
				return trans.targetStep;
			}
		}
		
		return null;
	}
	
	public void StopStep(){
	}
	
	void Awake() {
	}

	/// <summary>
	/// Logs child actions that are missing from startActions, and listed actions that are not
	/// children. It only reports and changes nothing.
	/// </summary>
	void Validate() {
		TutorialAction[] allActions = this.GetComponentsInChildren<TutorialAction>();
		
		foreach(TutorialAction action in allActions) {
			if(this.startActions.IndexOf(action) < 0) {
				Debug.LogError("FIND unreferenced action: " + action.name + " in step: " + this.name);
			}
		}
		
		foreach(TutorialAction action in this.startActions) {
			bool isChild = false;
			
			foreach(TutorialAction exitAction in allActions) {
				if(action == exitAction) {
					isChild = true;
				}
			}
			
			if(!isChild) {
				Debug.LogError("FIND referenced action(BUT NOT CHILD): " + action.name + " in step: " + this.name);
			}
		}
	}
}
