using UnityEngine;

/// <summary>
/// Touch dispatcher of the match. The static part switches the camera between following the player
/// and the tactic view. The component, on one object of the match scene, watches the first touch
/// (or the left mouse button): a press that starts off the HUD is a press on the game layer, and
/// its begin and end go to the tower build and tower manipulate panels.
/// </summary>
public class TouchCtrl : MonoBehaviour
{
	bool pressed = false;

	/// <summary>
	/// The camera stops following the player, when the level allows the tactic view.
	/// </summary>
	public static void StartTacticCamera()
	{
		if (CameraManager.This == null || !CameraManager.tacticModeAvailable)
			return;
		CameraManager.This.tacticsMode = true;
	}

	public static void EndTacticCamera()
	{
		if (CameraManager.This == null)
			return;
		CameraManager.This.tacticsMode = false;
	}

	void Update()
	{
		bool down = Input.touchCount > 0 || Input.GetMouseButton(0);

		if (down && !pressed)
		{
			// A press on a widget belongs to the HUD.
			if (UICamera.hoveredObject != null)
				return;
			pressed = true;
			GameLayerTouched(true);
		}
		else if (!down && pressed)
		{
			pressed = false;
			GameLayerTouched(false);
		}
	}

	void GameLayerTouched(bool isDown)
	{
		NGUIManipulateTower manipulate = FindObjectOfType(typeof(NGUIManipulateTower)) as NGUIManipulateTower;
		if (manipulate != null)
			manipulate.NGUITouchedGameLayer(isDown);

		NGUIBuildTowers build = FindObjectOfType(typeof(NGUIBuildTowers)) as NGUIBuildTowers;
		if (build != null)
			build.NGUITouchedGameLayer(isDown);
	}
}
