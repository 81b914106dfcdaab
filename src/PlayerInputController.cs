/*
 * Turns keyboard, mouse and on-screen joystick input into camera-relative movement and firing
 * directions flattened onto the horizontal plane. Start binds the HUD joysticks and builds the
 * camera yaw basis with updateMovementSpace. Callers run UpdateMovement and UpdateFiring, which
 * rewrite movementDirection, firingDirection and isFiring for other components to read. One-shot
 * flags suppress movement or firing until the matching input has been released.
 */
using UnityEngine;

public class PlayerInputController : Photon.MonoBehaviour {		
	
	public NGUIJoystick movementJoystick;
	public NGUIJoystick firingJoystick;
	Quaternion screenMovementSpace;
	Vector3 screenMovementForward;
	Vector3 screenMovementRight;
	Plane playerMovementPlane;
	[HideInInspector]
	public Vector3 movementDirection;
	[HideInInspector]
	public Vector3 firingDirection;
	[HideInInspector]
	public bool isFiring;
	public float cursorPlaneHeight = .5f;
	/// <summary>
	/// Static, so turning mouse firing off affects every instance.
	/// </summary>
	public static bool considerMouse = true;
	private bool enableMovement = true;
	[HideInInspector]
	public bool isMoving {
		get {
			return !(movementDirection.magnitude == 0);
		}
	}
	[HideInInspector]
	public bool hasMoveInput {
		get {
			// Raw axes drop to zero as soon as keys are released, unlike the smoothed axes used in
			// UpdateMovement.
			return Input.GetAxisRaw("Horizontal") != 0 || Input.GetAxisRaw("Vertical") != 0 || (movementJoystick != null && (movementJoystick.joyStickPosX != 0 || movementJoystick.joyStickPosY != 0));
		}
	}
    public bool hasFireInput {
        get {
            // The firing joystick may be null. The movement joystick in hasMoveInput is also
            // checked for null.
            return (firingJoystick != null && firingJoystick.pressed) || (considerMouse && Input.GetMouseButton(0));
        }
    }

	bool _disableMoveInputOnce = false;
    bool _disableFireInputOnce = false;
	public bool disableMoveInputOnce {
		get {
			return _disableMoveInputOnce;
		}
		set {
			_disableMoveInputOnce = value;
		}
	}

    public bool hasFireInputDisableOnce {
        get {
            return _disableFireInputOnce;
        }
    }
    public void DisableFireInputOnce() {
        _disableFireInputOnce = true;
    }
    /// <summary>
    /// The hit result of Raycast is ignored, so a ray that misses still yields the point at
    /// whatever distance Raycast reported.
    /// </summary>
    public static Vector3 PlaneRayIntersection(Plane plane, Ray ray) {
	    float dist;
	    plane.Raycast(ray, out dist);
	    return ray.GetPoint(dist);
	}
	
	public static Vector3 ScreenPointToWorldPointOnPlane(Vector3 screenPoint, Plane plane, Camera camera) {
		// Set up a ray corresponding to the screen position
		Ray ray = camera.ScreenPointToRay(screenPoint);
		
		// Find out where the ray intersects with the plane
		return PlaneRayIntersection(plane, ray);
	}
	
	private void EnableMovement(bool enable) {
		enableMovement = enable;
	}
	
	private void Start () {
		enableMovement = true;
		movementJoystick = NGUIMainHUD.MovementJoystick;
        firingJoystick = NGUIMainHUD.FiringJoystick;
		updateMovementSpace();
		isFiring = false;
		movementDirection = Vector3.forward;
		firingDirection = Vector3.forward;
		// Plane sits cursorPlaneHeight above the player; UpdateFiring moves it to the current
		// position before each mouse aim.
		playerMovementPlane = new Plane(transform.up, transform.position + transform.up * cursorPlaneHeight);
	}
	
	/// <summary>
	/// Only the camera's yaw is used, so pitch does not tilt movement; this must be called again if
	/// the camera turns.
	/// </summary>
	public void updateMovementSpace() {
		screenMovementSpace = Quaternion.Euler(0, Camera.main.transform.eulerAngles.y, 0);
		screenMovementForward = screenMovementSpace * Vector3.forward;
		screenMovementRight = screenMovementSpace * Vector3.right;
	}
	
	public void UpdateMovement() {
		
		// While the flag is set, movement stays zero; on the first call with no input the flag
		// clears and input axes are reset so smoothed key values do not carry over.
		if (_disableMoveInputOnce) {
			if (!hasMoveInput)
			{
				_disableMoveInputOnce = false;
            	Input.ResetInputAxes();
			}
			movementDirection = Vector3.zero;
			return;
		}
		
		if (!enableMovement) {
			movementDirection = Vector3.zero;
			return;
		}
		
		
		Vector2 movementAxis = Vector2.zero;
		
		if (movementJoystick != null) {
			if (movementJoystick.pressed) {
				movementAxis = new Vector2(movementJoystick.joyStickPosX, movementJoystick.joyStickPosY);
			}
		}
		
		float keyHorizontal = Input.GetAxis("Horizontal");
		float keyVertical = Input.GetAxis("Vertical");
		
		// A pressed key overrides that joystick axis only. Example: joystick (0.5, 0.8) with
		// horizontal key -1 gives (-1, 0.8).
		if (keyHorizontal != 0) {
			movementAxis.x = keyHorizontal;
		}
		
		if (keyVertical != 0) {
			movementAxis.y = keyVertical;
		}
		
		Vector3 finalMovement = movementAxis.x * screenMovementRight + movementAxis.y * screenMovementForward;
		finalMovement.y = 0;
		// Normalizing keeps only the direction, so how far the stick is pushed is lost.
		finalMovement.Normalize();
		movementDirection = finalMovement;
	}
	
	public void UpdateFiring() {

        // Firing stays off until fire input is released once.
        if (_disableFireInputOnce) {
            if (!hasFireInput)
            {
                _disableFireInputOnce = false;
            }
            firingDirection = Vector3.zero;
            isFiring = false;
            return;
        }
        bool fire = false;
		
		Vector2 firingAxis = Vector2.zero;
		
		if (firingJoystick != null) {
			fire = firingJoystick.pressed;
			// Position is read even when the joystick is not pressed; only the fire flag depends
			// on pressed.
			firingAxis = new Vector2(firingJoystick.joyStickPosX, firingJoystick.joyStickPosY);
			firingAxis.Normalize();
		}

		Vector3 finalFire = firingAxis.x * screenMovementRight + firingAxis.y * screenMovementForward;
        // Mouse aiming replaces the joystick direction. With an upward normal, distance -(y + h)
        // puts the plane at height y + h; a player at y 0 with h 0.5 aims on the plane y = 0.5.
        if (considerMouse && Input.GetMouseButton(0))
        {
            fire = true;
            playerMovementPlane.normal = transform.up;
            playerMovementPlane.distance = -(transform.position.y + cursorPlaneHeight);
            Vector3 cursorLocation = ScreenPointToWorldPointOnPlane(Input.mousePosition, playerMovementPlane, Camera.main);
            Vector3 dir = (cursorLocation - transform.position);
            finalFire = dir;
        }

		finalFire.y = 0;
		finalFire.Normalize();
		firingDirection = finalFire;
		isFiring = fire;
	}
}
