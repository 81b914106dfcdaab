/*
 * When submitEvent is set, sends a GameAnalytics design event named eventName, with TimeCtrl.time
 * attached as the event value when timeAsParametr is on.
 */
using UnityEngine;
using GameAnalyticsSDK;

public class TutorialAction_Statistic : TutorialAction
{
	public bool submitEvent = false;
	public string eventName;
	
	public bool timeAsParametr = false;
	
	public override void StartAction ()
	{
		if(!submitEvent){return;}
		
		if(timeAsParametr)
		{
			GameAnalytics.NewDesignEvent(eventName, TimeCtrl.time);
		}
		else
		{
			GameAnalytics.NewDesignEvent(eventName);
		}
	}
}//end class
