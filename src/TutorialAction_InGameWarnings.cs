/*
 * Tutorial step that optionally drops the predefined warnings or clears the current ones, then
 * shows each listed message for its time.
 */
using UnityEngine;

public class TutorialAction_InGameWarnings : TutorialAction {
	[System.Serializable]
	public struct TutorialWarningMessage{
		public string text;
		public float time;
	}

	public bool removePredefinedMessages;
	public bool clear;
	public TutorialWarningMessage[] messages;

	public override void StartAction () {
		if(removePredefinedMessages){
			NGUIIngameWarningsCtrl.RemovePredefinedMessages();
		}

		if(clear){
			NGUIIngameWarningsCtrl.Clear();
		}

		// With no messages array, only the removal and clear options take effect.
		if(messages == null) return;
		
		foreach (var item in messages) {
			NGUIIngameWarningsCtrl.ShowMessage(item.text, item.time);
		}
	}

}
