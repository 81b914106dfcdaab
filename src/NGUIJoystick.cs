using UnityEngine;

/// <summary>
/// On-screen stick. NGUI sends OnPress and OnDrag to this object; the axes are the drag offset
/// from where the press began over radius (-1..1), back to zero on release.
/// </summary>
public class NGUIJoystick : MonoBehaviour {
	// Drag distance in screen pixels that gives a full axis.
	public float radius = 80f;
	// Optional knob moved with the drag.
	public Transform thumb;

	[HideInInspector]
	public bool pressed;
	[HideInInspector]
	public float joyStickPosX;
	[HideInInspector]
	public float joyStickPosY;

	Vector2 offset;

	void OnPress(bool isPressed) {
		pressed = isPressed;
		offset = Vector2.zero;
		Apply();
	}

	void OnDrag(Vector2 delta) {
		if (!pressed)
			return;
		offset += delta;
		if (offset.magnitude > radius)
			offset = offset.normalized * radius;
		Apply();
	}

	// A hidden stick gets no release.
	void OnDisable() {
		OnPress(false);
	}

	void Apply() {
		joyStickPosX = radius > 0 ? offset.x / radius : 0;
		joyStickPosY = radius > 0 ? offset.y / radius : 0;
		if (thumb != null) {
			// Pixels to HUD units: the root keeps a fixed height.
			UIRoot root = GetComponentInParent<UIRoot>();
			float unitsPerPixel = root != null && Screen.height > 0 ? (float)root.activeHeight / Screen.height : 1f;
			thumb.localPosition = new Vector3(offset.x * unitsPerPixel, offset.y * unitsPerPixel, 0);
		}
	}
}
