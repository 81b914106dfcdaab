/*
 * Shows, hides, enables, disables and adds UI elements for a tutorial step. Each element comes
 * either from a direct reference or from a name lookup through a static cache shared by all
 * instances. Objects added from prefabs go into that cache so later steps can find them by name.
 * StartAction handles the element list before the add list.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// GLOBAL!
/// </summary>
public class TutorialAction_UIElements : TutorialAction
{
	[System.Serializable]
	public struct UIAddAction
	{
		public string elementName;
		public GameObject prefab;
		
		public string toUIElement;
		public Vector3 offcet;
	}
	
	[System.Serializable]
	public struct UIElementAction
	{
		public GameObject element;
		public string elementName;
		
		public bool show;
		public bool hide;
		
		public bool activate;
		public bool deactivate;
		
		public bool activateScroll;
		public bool deactivateScroll;
		
	}
	
	public UIElementAction[] uIElements;
	public UIAddAction[] addActions;
	
	/// <summary>
	/// Cache of found or created elements. It keeps references to objects after they are
	/// deactivated, which a later GameObject.Find call would no longer return.
	/// </summary>
	public static List<GameObject> uiElements = new List<GameObject>();
	
	public override void StartAction ()
	{
		if(uIElements != null)
		{
			foreach(UIElementAction action in uIElements)
			{
				GameObject elementGo = action.element;
				if(elementGo == null)
				{
					elementGo = FindUIElemrnt(action.elementName);	
				}
				
				if(elementGo == null)
				{
					continue;
				}
				
				// Within each pair, show wins over hide, activate over deactivate, and
				// activateScroll over deactivateScroll. With neither flag of a pair set, that
				// state is left alone.
				if(action.show)
				{
					ShowUIElement(elementGo, true);
				}
				else
					if(action.hide)
				{
					ShowUIElement(elementGo, false);
				}
				
				if(action.activate)
				{
					ActivateUIElement(elementGo, true);
				}
				else
					if(action.deactivate)
				{
					ActivateUIElement(elementGo, false);
				}
				
				
				
				if(action.activateScroll)
				{
					ActivateScroll(elementGo, true);
				}
				else
					if(action.deactivateScroll)
				{
					ActivateScroll(elementGo, false);
				}
				
			}//end cycle
		}
		
		if(addActions != null)
		{
			foreach(UIAddAction action in addActions)
			{
				if(action.prefab == null)
				{
					continue;
				}
				
				GameObject parentGo = FindUIElemrnt(action.toUIElement);
				
				if(parentGo == null)
				{
					Debug.LogError("Can't find: " + action.toUIElement + " in: " + gameObject.name);
					continue;
				}
				
				GameObject createdGO = NGUITools.AddChild(parentGo,action.prefab);
				createdGO.name = action.elementName;
				
				AddElement(createdGO);
				
				// The offset is applied as a local position after parenting, so it is relative to
				// the parent element.
				createdGO.transform.localPosition = action.offcet;
				
			}//end cycle
		}
			
	}//end start action
	
	private void ActivateScroll(GameObject elementGO, bool activate)
	{
		// The scroll view component and ScrollViewCtrl are each switched when present; a missing
		// one is ignored.
		UIScrollView scrView = elementGO.GetComponent<UIScrollView>();
		if(scrView != null)
		{
			scrView.enabled = activate;
		}
		
		ScrollViewCtrl scrCtrl = elementGO.GetComponent<ScrollViewCtrl>();
		if(scrCtrl != null)
		{
			scrCtrl.disabled = !activate;
		}
		
	}
		
	private void ShowUIElement(GameObject elementGO, bool show)
	{
		elementGO.SetActive(show);
	}//end show
	
	
	private void ActivateUIElement(GameObject elementGO, bool activate)
	{
		if(elementGO.GetComponent<UIPanel>() != null)
		{
			// In the Tutorial_Menu state the panel's alpha (1 or 0.3) is left unchanged, while the
			// buttons, colliders and handlers below are still switched.
			if(GameState.activeState != GameState.State.Tutorial_Menu)
			{
				elementGO.GetComponent<UIPanel>().alpha = activate?1:0.3f;
			}
		}
		
		// The true argument includes inactive children, so hidden controls are switched too.
		UIButton[] buttons = elementGO.GetComponentsInChildren<UIButton>(true);
		foreach(UIButton button in buttons)
		{
			button.isEnabled = activate;
		}
		
		Collider[] colliders = elementGO.GetComponentsInChildren<Collider>(true);
		foreach(Collider coll in colliders)
		{
			coll.enabled = activate;
		}
		
		UIHandler[] handlers = elementGO.GetComponentsInChildren<UIHandler>(true);
		foreach(UIHandler handler in handlers)
		{
			handler.enabled = activate;
		}
	}//end activate
	
	
	
	
	private GameObject FindUIElemrnt(string elementName)
	{
		// Destroyed objects compare equal to null in Unity, so they are purged before matching by
		// name.
		uiElements.RemoveAll(cached => cached == null);
		foreach(GameObject go in uiElements)
		{
			if(go.name == elementName)
			{
				return go;
			}
		}
		
		GameObject findedObj = null;
		
		// Reached only on a cache miss. A match is added to the cache; a miss logs a message and
		// returns null.
		findedObj = GameObject.Find(elementName);
		
		if(findedObj != null)
		{
			uiElements.Add(findedObj);
		}
		else
		{
			Debug.Log("<<< ERROR: ------->>> can't find UIelement: " + elementName);
		}
		
		return findedObj;
	}
	
	private void AddElement(GameObject element)
	{
		if(element == null)
		{
			return;
		}
		
		if(uiElements.IndexOf(element) >= 0)
		{
			return;
		}
		
		uiElements.Add(element);
	}
	
}
