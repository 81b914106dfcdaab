using UnityEngine;

/// <summary>
/// A virtual thumbstick or touch pad. Each finger drives at most one joystick at a time, and after
/// the dead-zone step position never has a magnitude above 1.
/// </summary>
[RequireComponent(typeof(GUITexture))]
public class JoystickBP : MonoBehaviour
{
	/// <summary>
	/// Shared by all instances and filled on the first UpdateInput call. Disable clears the flag so
	/// the list is collected again.
	/// </summary>
	private static JoystickBP[] joysticks;						// A static collection of all joysticks
	private static bool enumeratedJoysticks = false;

	private bool touchPad = false;
	private Rect touchZone;

	private float deadZone = 0.0f;
	private bool normalize = false;

	public Vector2 position;
	public int tapCount;

	private float tapTimeWindow;
	private Vector2 fingerDownPos;
	private float fingerDownTime;
	private float firstDeltaTime = 0.5f;


	private GUITexture gui;
	private Rect defaultRect;
	private Boundary guiBoundary = new Boundary();

	private Vector2 guiTouchOffset;
	private Vector2 guiCenter;
	private static float tapTimeDelta = 0.3f;

	private int lastFingerId = -1;	// Finger last used for this joystick

	void Start()										// Init
	{
		gui = GetComponent<GUITexture>();						// Get the GUI component
		defaultRect = gui.pixelInset;						// Store the default rect for the gui, so we can snap back to it

		// pixelInset is relative to the transform's viewport position, so that offset is folded in
		// as pixels, e.g. x 0.1 on a 1000 px screen adds 100. This must run before the transform
		// is zeroed below, which makes the inset absolute.
		defaultRect.x += transform.position.x * Screen.width;
		defaultRect.y += transform.position.y * Screen.height;

		Vector3 pos = transform.position;					// Change the location of the GUI Texture object to the (0,0) position in world space
		pos.x = 0.0f;
		pos.y = 0.0f;
		transform.position = pos;

		if (touchPad)
		{
			// Without a texture, touchZone keeps its default empty rect, so no touch ever lands
			// inside it.
			if (gui.texture)									// If a texture has been assigned, then use the rect from the gui as our touchZone 
			{
				touchZone = defaultRect;							// Set the touchZone to the same location as the gui rect
			}
		}
		else
		{
			// Half the rect size, e.g. a 100x100 rect at (20,30) gives an offset of (50,50) and a
			// center of (70,80).
			guiTouchOffset.x = defaultRect.width * 0.5f;			// Otherwise use the rect of the GUI object itself
			guiTouchOffset.y = defaultRect.height * 0.5f;

			guiCenter.x = defaultRect.x + guiTouchOffset.x;		// Store the center position of the default rect to work from later 
			guiCenter.y = defaultRect.y + guiTouchOffset.y;

			guiBoundary.min.x = defaultRect.x - guiTouchOffset.x;// Add boundaries so we remain within our rect
			guiBoundary.max.x = defaultRect.x + guiTouchOffset.x;
			guiBoundary.min.y = defaultRect.y - guiTouchOffset.y;
			guiBoundary.max.y = defaultRect.y + guiTouchOffset.y;
		}
	}


	void Disable()		// Disable all gui elements when the game is over
	{	
		gameObject.SetActive(false);
		// FindObjectsOfType skips inactive objects, so clearing the flag makes the next
		// UpdateInput rebuild the list without this joystick.
		enumeratedJoysticks = false;
	}


	void ResetJoystick()											// Reset the joystick position
	{												// Release the finger control and set the joystick back to the default position
		gui.pixelInset = defaultRect;
		lastFingerId = -1;
		position = Vector2.zero;
		fingerDownPos = Vector2.zero;

		if (touchPad)
		{
			Color color = gui.color;
			color.a = 0.025f;
			gui.color = color;
		}
	}



	bool IsFingerDown()
	{
		return (lastFingerId != -1);
	}

	/// <summary>
	/// Called by another joystick that has just latched this finger, so the finger never drives two
	/// joysticks.
	/// </summary>
	void LatchedFinger(int fingerId)									// Force the gui control to release the finger
	{											// This is used for TapTap situations
		if(lastFingerId == fingerId) ResetJoystick();
	}

	/// <summary>
	/// Expects one call per frame, because the tap window counts down by Time.deltaTime.
	/// </summary>
	public void UpdateInput()
	{
		if (!enumeratedJoysticks)											// In case there are more joysticks then one active in the scene 
		{
			joysticks = FindObjectsOfType(typeof(JoystickBP)) as JoystickBP[];	// Collect all joysticks in the game, so we can relay finger latching messages to them
			enumeratedJoysticks = true;
		}

		int count = Input.touchCount;

		// Once the window has run out, tapCount drops to 0 even while the finger is still held.
		if (tapTimeWindow > 0)												// Adjust the tap time window while it's available
		{
			tapTimeWindow -= Time.deltaTime;
		}
		else
		{
			tapCount = 0;
		}

		if (count == 0)
		{
			ResetJoystick();												// Release control when there are no fingers down at all			
		}
		else
		{
			for(int i = 0;i < count; i++)								// Go through all the touches and process them
			{															// we want to work out the position of this joystick and the number of taps received from this finger
				Touch touch = Input.GetTouch(i);					// Get the touch object from Unity

				bool isInsidePad = false;

				if (touchPad)
				{
					if (touchZone.Contains(touch.position))				// Check if the finger is in the touch zone
						isInsidePad = true;
				}
				else
				{
					if (gui.HitTest(touch.position))					// Check if the finger is in the GUI area (when a gui texture is set)
						isInsidePad = true;
				}

				if(isInsidePad)											// Make sure the finger is inside the pad
				{
					// A different finger entering the pad takes over from the one already latched.
					if(lastFingerId == -1 || lastFingerId != touch.fingerId)
					{
						if (touchPad)
						{
							Color color = gui.color;
							color.a = 0.15f;								// Set the alpha to a highlighted state so we know the touchpad is active
							gui.color = color;

							lastFingerId = touch.fingerId;
							fingerDownPos = touch.position;
							fingerDownTime = Time.time;
						}

						lastFingerId = touch.fingerId;						// Latch the finger if this is a new touch
						// Taps inside the 0.3 s window add up. Later taps do not extend the
						// window, which runs from the first tap only.
						if(tapTimeWindow > 0)
						{
							tapCount ++;
						}
						else
						{
							tapCount = 1;
							tapTimeWindow = tapTimeDelta;
						}

						for(int j = 0;j < joysticks.Length; j++)
						{
							JoystickBP joy = joysticks[j];
							if(joy != null && joy != this) joy.LatchedFinger(touch.fingerId);	// if the finger is latched elsewhere it must be taken off the current joystick!
						}
					}
				}															// only register the finger if we just touched the GUI object

				if(lastFingerId == touch.fingerId)							// Check for the latched finger and then assign position to it
				{
					// Unity's own tap count wins when it is higher.
					if(touch.tapCount > tapCount)
						tapCount = touch.tapCount;						// Make sure the tracked taps tallys with Unity

					if (touchPad)										// This calculation is based of the delta from the first press on the pad (e.g Virtual Thumbstick)
					{
						// Offset from the first press over half the zone, e.g. a 200 px wide zone
						// with the finger 50 px right gives 0.5. The result is clamped to [-1,1].
						position.x = Mathf.Clamp((touch.position.x - fingerDownPos.x) / (touchZone.width / 2), -1, 1);
						position.y = Mathf.Clamp((touch.position.y - fingerDownPos.y) / (touchZone.height / 2), -1, 1);
					}
					else												// This calculation is based of the distance from the center of the gui object (texture)
					{
						// Not clamped here; the magnitude check below limits it. E.g. center 70,
						// offset 50, touch at 95 gives 0.5.
						position.x = (touch.position.x - guiCenter.x) / guiTouchOffset.x;
						position.y = (touch.position.y - guiCenter.y) / guiTouchOffset.y;
					}

					// The position worked out on the final frame is zeroed by the reset.
					if(touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
					{													// check for the finger being lifted off the screen
						ResetJoystick();								// this is what creates the "non-sticky" effect on the joystick
					}
				}

			}															// Now we have position data assigned lets limit the input
		}																// Grab the magnitude from the position so we can use it in our deadzone calculations
		float mag = position.magnitude;
		if (mag < deadZone)												// Test for players finger inside the dead zone
		{
			position = Vector2.zero;									// If so, we don't need to calculate any more (saving us precious clock cycles)
		}
		else if (mag > 1.0f)												// Test for players finger outside the dead zone
		{
			// Scales back onto the unit circle, e.g. (1,1) with magnitude 1.414 becomes
			// (0.707,0.707).
			position = position / mag;
		}
		else if (normalize)
		{
			// Rescales so the dead-zone edge maps to 0 and 1 stays 1, e.g. deadZone 0.2 and
			// magnitude 0.6 give 0.5.
			position = (position / mag) * Mathf.InverseLerp(deadZone, 1, mag);
		}															// Finally perform a normalized calculation so we're giving back a position with clamped/normalized values

		if (!touchPad)
		{
			Rect rect = gui.pixelInset;
			// The inverse of the mapping above. A position of 0 gives x = center - offset =
			// defaultRect.x, so the thumb snaps back.
			rect.x = (position.x - 1) * guiTouchOffset.x + guiCenter.x;
			rect.y = (position.y - 1) * guiTouchOffset.y + guiCenter.y;

			gui.pixelInset = rect;										// Now assign this position to our gui so it can be drawn!
		}
	}

	private class Boundary
	{
		public Vector2 min = Vector2.zero;
		public Vector2 max = Vector2.zero;
	}
}
