/*
 * Sets a named tutorial event to a configured value when clicked. An empty name only logs a
 * message.
 */
using UnityEngine;

public class UITutorialButton : MonoBehaviour {
	public string onClickEvent;
	
	public bool onClickValue = true;
	
	public void OnClick() {
		if(string.IsNullOrEmpty(this.onClickEvent)) {
			Debug.Log("onClickEvent - is empty!");
			return;
		}

		TutorialEventsCtrl.SetEvent(this.onClickEvent, this.onClickValue);
	}
}
