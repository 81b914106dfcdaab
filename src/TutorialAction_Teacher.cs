/*
 * Shows the configured teacher text with its sound and duration through the tutorial UI; an empty
 * text sends nothing.
 */
using UnityEngine;

public class TutorialAction_Teacher : TutorialAction
{
	
	public AudioClip sound;
	public string text = string.Empty;
	public float duration = 5.0f;
	
	public bool foreceOverride = true;
	
	public override void StartAction ()
	{
		if(!string.IsNullOrEmpty(text))
		{
			NGUITutorialCtrl.AddTeacherText(text, duration, sound, foreceOverride);
		}
	}
	
}//end class
