/*
 * Keeps a static list of buttons keyed by id. AddButton, called during each GUI pass, finds or
 * creates a button, draws it, and raises onButtonPressed on a new press. Update polls every
 * button, raises onButtonReleased with whether the release was inside, then frees its touch. Both
 * delegates must be assigned before any press or release.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIButtonMng : MonoBehaviour
{
    private static List<GUIButton> buttons = new List<GUIButton>();

    public delegate void OnButtonPressedDelegate(int btnId);
    public delegate void OnButtonReleasedDelegate(int btnId, bool inside);

    public static OnButtonPressedDelegate onButtonPressed;
    public static OnButtonReleasedDelegate onButtonReleased;
    
	public static Vector2 GetButtonTouchPos(int btnId)
	{
		for (int i = 0; i < buttons.Count; ++i)
		{
			if (buttons[i].id == btnId)
			{
				return buttons[i].GetTouchPos();
			}
		}

		return Vector2.zero;
	}

	public static void AddButton(int id, bool releaseInsideOnly, Rect rect, GUIContent content)
	{
		GUIButton button = null;

		for (int i = 0; i < buttons.Count; ++i)
		{
			if (buttons[i].id == id)
			{
				button = buttons[i];
				break;
			}
		}

		if (button == null)
		{
			button = new GUIButton();
			button.id = id;
			// Fixed at creation; later AddButton calls with the same id do not change it.
			button.releaseInsideOnly = releaseInsideOnly;
			buttons.Add(button);
		}
		
		button.Set(rect, content);

		if (button.WasPressed())
		{
			onButtonPressed(button.id);
		}
	}
	
	void Update()
	{
		for (int i = 0; i < buttons.Count; ++i)
		{
			buttons[i].CheckInput();
			if (buttons[i].WasReleased())
			{
				onButtonReleased(buttons[i].id, buttons[i].WasReleasedInside() );
				buttons[i].OnReleaseHandled();
			}
		}
	}
}
