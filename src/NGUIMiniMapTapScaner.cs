/*
 * While the minimap sprite is held down, turns the pointer position into a world point each frame
 * and points the tactic camera there, reversing the minimap's mapping.
 */
using UnityEngine;

public class NGUIMiniMapTapScaner : MonoBehaviour {
	public Camera camera;
	
	bool _isPressed = false;
	
	public void OnClick() {
	}
	
	void OnPress(bool isPressed) {
		_isPressed = isPressed;
		if (_isPressed)
			CameraRepos();

	}
	
	void Update() {
		
		if (_isPressed)
		CameraRepos();
	}
	
	void CameraRepos() {
		
		NGUIMiniMapController miniMap = NGUIMiniMapController.This;
		UISprite mapSprite = GetComponent<UISprite>();
		
		// get the clicked point
		Vector2 screenPos = Input.mousePosition;
		Vector3 worldPos = camera.ScreenToWorldPoint(screenPos);
		Vector3 localPos = transform.worldToLocalMatrix.MultiplyPoint3x4(worldPos);
		
		// Local position divided by sprite size gives fractions clamped to 0..1.
		float percentY = Mathf.Clamp01(localPos.y / mapSprite.height);
		float percentX = Mathf.Clamp01(localPos.x / mapSprite.width);
		
		if (NGUIMiniMapController.MapIsFliped()) {
			// On a flipped map the fractions are mirrored, as NGUIMiniMapController mirrors the
			// sprites.
			percentY = 1.0f - percentY;
			percentX = 1.0f - percentX;
		}
		
		// Interpolates between the corners; percentY becomes world x and percentX becomes world z,
		// so with x from 0 to 100 a fraction of 0.25 gives 25.
		percentY = miniMap.leftButtomWorldPoint.x + (miniMap.RightTopWorldPoint.x - miniMap.leftButtomWorldPoint.x) * percentY;
		percentX = miniMap.leftButtomWorldPoint.y + (miniMap.RightTopWorldPoint.y - miniMap.leftButtomWorldPoint.y) * percentX;
		
		TouchCtrl.StartTacticCamera();
		CameraManager.LookAtWorldPos(new Vector3(percentY, 0, percentX));
	}
}
