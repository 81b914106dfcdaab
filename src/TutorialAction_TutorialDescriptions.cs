/*
 * Creates on-screen tutorial labels, each attached either to the player or to a world position.
 * trackPlayer takes precedence over trackWorldPos, and an entry with neither flag set creates
 * nothing.
 */
using UnityEngine;

public class TutorialAction_TutorialDescriptions : TutorialAction
{
	[System.Serializable]
	public class CreateDescription
	{
		public string name;
		public string text;
		
		public Vector3 pixelOffcet;
		
		public bool trackWorldPos = true;
		
		public bool trackPlayer = false;
		
		public Transform worldPoint;
		public Vector3 worldPos;
		
		public UITutorialDescription.Orientation orientation;
	}
	
	public CreateDescription[] create;
	
	public override void StartAction ()
	{
		foreach(CreateDescription cd in create)
		{
			if(cd.trackPlayer)
			{
				NGUITutorialCtrl.CreatTutorialDescriptionOnPlayer(cd.name, cd.text, cd.pixelOffcet,cd.orientation);
			}
			else if(cd.trackWorldPos)
			{			
				// A set worldPoint wins; worldPos is used only when worldPoint is null.
				NGUITutorialCtrl.CreatTutorialDescriptionWorldPos(cd.name, cd.text, cd.pixelOffcet, cd.orientation, (cd.worldPoint != null ? cd.worldPoint.position : cd.worldPos));
			}
		}//end cycle
		
	}//end start actions
	
}
