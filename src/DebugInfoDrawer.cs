/*
 * Shows in a UI label the DebugInfo text of the last right-clicked object, falling back to
 * defaultObject. OnClick toggles the label; while it is hidden the sprite shrinks to height 100
 * and Update does nothing.
 */
using UnityEngine;

public class DebugInfoDrawer : MonoBehaviour
{
	public static DebugInfoDrawer This;
	
	public UILabel debugSlot;
	public UISprite debugSprite;
	public GameObject defaultObject;
	
	public GameObject lastRaycasted = null;
	int initialHeight;
	
	void Start()
	{
		This = this;
		
		// The scene height is captured before the first OnClick so that expanding can restore it.
		initialHeight = debugSprite.height;
		OnClick();
	}
	
	public void OnClick()
	{	
		if(debugSlot.enabled)
		{
			debugSlot.enabled = false;
			debugSprite.height = 100;
		}
		
		else
		{
			debugSlot.enabled = true;
			debugSprite.height = initialHeight;
		}
			
	}
	
	void Update()
	{
		if(!debugSlot.enabled)
			return;
		
		if(Input.GetMouseButtonUp(1))
		{
			Ray r = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit = new RaycastHit();
			if(Physics.Raycast(r, out hit))
			{
				// A hit on an object with no DebugInfo in reach clears the selection, so the
				// default object shows again; a miss keeps the current selection.
				var dbg = DebugInfo.FindDbg(hit.collider.gameObject);
				
				if(dbg != null)
				{
					lastRaycasted = hit.collider.gameObject;
				}
				else
				{
					lastRaycasted = null;
				}
			}
		}
		
		GameObject toDbg = lastRaycasted;
		if(toDbg == null)
			toDbg = defaultObject;
		
		
		// Stays true, and the placeholder shows, unless some DebugInfo text was written.
		bool assigned = true;
		if(toDbg!=null)
		{
			var dbg = DebugInfo.FindDbg(toDbg);
				
			if(dbg!=null)
			{
				debugSlot.text = dbg.ToString();
				assigned = false;
			}
		}
		
		if(assigned)
			debugSlot.text = "... Select Object ...";
	}
	
}
