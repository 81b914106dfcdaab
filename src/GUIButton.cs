/*
 * Tracks one on-screen button across touch and mouse input. Set draws with GUI.RepeatButton, so it
 * runs during OnGUI: it clears the per-frame flags, scales the rect from a 1280x720 layout to the
 * screen, and on a new press stores the touch's finger id, or 0 for the mouse. CheckInput watches
 * that id for its end and records whether it ended inside the rect. The id stays held until
 * OnReleaseHandled, so Set ignores presses meanwhile.
 */
using UnityEngine;

public class GUIButton
{
	public int id;
	private bool isPressed;
	private bool wasPressed;
	private bool wasReleased;
	private bool wasLeaved;
	private bool wasReleasedOutside;
	public bool releaseInsideOnly = false;
    private Rect currRect;
	private int touchId = -1;
	
	
	public bool IsPressed()
	{
		return isPressed;
	}
	
	public bool WasPressed()
	{
		return wasPressed;
	}

	public bool WasLeaved()
	{
		return wasLeaved;
	}
	
	public bool WasReleased()
	{
		// With releaseInsideOnly, a release off the button does not count.
		return releaseInsideOnly ? wasReleased && !wasReleasedOutside : wasReleased;
	}

	public bool WasReleasedInside()
	{
		return !wasReleasedOutside;
	}

	public void Set(Rect rect, GUIContent content)
	{
		wasPressed = false;
		wasReleased = false;
		wasLeaved = false;
		wasReleasedOutside = false;
		currRect = rect;

		// A held id means the press is already tracked; no new press is taken until
		// OnReleaseHandled.
		bool btnPressedByUser = !(touchId == -1);

        //пересчет относительных координат кнопок (высчитанных под модельное разрешение)
		Vector3 ratio = new Vector3(1.0f * Screen.width / 1280f, 1.0f * Screen.height / 720f, 1);

		// For example, at 1920x1080 a 200x80 rect at (100,50) becomes 300x120 at (150,75).
		currRect.width *= ratio.x;
		currRect.height *= ratio.y;

		currRect.x *= ratio.x;
		currRect.y *= ratio.y;

        if (GUI.RepeatButton(currRect, content))
		{
			if (!btnPressedByUser)
			{
				if (!isPressed)
				{
					touchId = FindTouch(currRect);
					wasPressed = touchId != -1;
				}
				isPressed = touchId != -1;
			}
		}
	}

	public Vector2 GetTouchPos()
	{
		if (touchId != -1)
		{
			for (int i = 0; i < Input.touchCount; ++i)
			{
				Touch touch = Input.GetTouch(i);
				if (touch.fingerId == touchId)
				{
					return touch.position;
				}
			}

			// A held id with no matching touch is treated as the mouse.
			return new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		}

		return Vector2.zero;
	}
    
    //проверка таки нажатия на кнопку
	public void CheckInput()
	{
		if (touchId != -1)
		{
			for (int i = 0; i < Input.touchCount; ++i)
			{
				Touch touch = Input.GetTouch(i);
				if (touch.fingerId == touchId)
				{
					if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
					{
						wasReleased = true;
						// Touch position is bottom-origin while the rect is GUI top-origin, so
						// Y is flipped before the test.
						wasReleasedOutside = !currRect.Contains(new Vector2(touch.position.x, Screen.height - touch.position.y));
						isPressed = false;
					}
				}
			}

            //для эмулятора
			if (touchId != -1 && Input.GetMouseButtonUp(0))
			{
				wasReleased = true;
				wasReleasedOutside = !currRect.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
				isPressed = false;
			}
		}
	}
	
	public void OnReleaseHandled()
	{
		touchId = -1;
	}
	
	private int FindTouch(Rect rect)
	{
		for (int i = 0; i < Input.touchCount; ++ i)
		{
			Touch touch = Input.GetTouch(i);
			// Only touches that begin this frame inside the rect are taken.
			if (touch.phase == TouchPhase.Began && rect.Contains(new Vector2(touch.position.x, Screen.height - touch.position.y)))
			{
				return touch.fingerId;
			}
		}

        Vector2 position = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
		// A mouse inside the rect is reported as id 0.
		if (rect.Contains(position))
			return 0;

		Debug.Log("Found nothing");
		// -1 leaves the button unpressed and untracked.
		return -1;
	}
}
