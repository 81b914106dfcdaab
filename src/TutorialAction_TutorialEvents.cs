/*
 * Writes each listed name and value into the shared TutorialEventsCtrl flags; an entry with an
 * empty name logs an error and is skipped.
 */
using UnityEngine;

public class TutorialAction_TutorialEvents : TutorialAction
{
	[System.Serializable]
	public class EventAction
	{
		public string eventName;
		public bool value;
	}
	
	public EventAction[] setEvents;
	
	public override void StartAction ()
	{
		foreach(EventAction ea in setEvents)
		{
			if(string.IsNullOrEmpty(ea.eventName))
			{
				Debug.LogError("EMPTY EVENT!");
				continue;
			}
			
			TutorialEventsCtrl.SetEvent(ea.eventName, ea.value);
		}
	}
}//end class
