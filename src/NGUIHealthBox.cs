using UnityEngine;

/// <summary>
/// One health bar: the fill follows the unit's health and the bar stays over the unit's
/// drawingHelatPosition (or heightOverUnit above it) on screen.
/// </summary>
public class NGUIHealthBox : MonoBehaviour {
	public UISprite healthSprite;
	public float heightOverUnit = 2f;

	[HideInInspector]
	public Health targetHealth;
	[HideInInspector]
	public NGUIHealthBarsController controller;

	protected virtual void LateUpdate() {
		UpdateBar();
	}

	public virtual void UpdateBar() {
		if (targetHealth == null)
			return;
		if (healthSprite != null) {
			float max = targetHealth.currentMaxHealth;
			healthSprite.fillAmount = max > 0 ? targetHealth.CurrHealth() / max : 0;
		}
		FollowUnit();
	}

	// Unit's point -> main camera's screen -> HUD camera's world; the bar keeps its HUD depth.
	void FollowUnit() {
		Camera cam = Camera.main;
		Camera uiCam = controller != null ? controller.uiCamera : null;
		if (cam == null || uiCam == null)
			return;
		Vector3 worldPos = targetHealth.drawingHelatPosition != null ?
			targetHealth.drawingHelatPosition.position :
			targetHealth.transform.position + Vector3.up * heightOverUnit;
		Vector3 screen = cam.WorldToScreenPoint(worldPos);
		screen.z = 0;
		transform.position = uiCam.ScreenToWorldPoint(screen);
		Vector3 local = transform.localPosition;
		local.z = 0;
		transform.localPosition = local;
	}
}
