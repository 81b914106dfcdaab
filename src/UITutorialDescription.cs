/*
 * Positions a tutorial text bubble on screen over a tracked transform or a fixed world point. It
 * converts screen pixels to the UI root's height scale and then adds a pixel offset. SetText
 * resizes the background to the label's size plus padding.
 */
using System;
using UnityEngine;

public class UITutorialDescription : MonoBehaviour {
    [Serializable]
    public enum Orientation : int
    {
        leftTop = 0,
        rightTop = 100
    }
	
	public UISprite backSprite;
	
	public Vector2 backSpriteAddSize;
	
	public UILabel label;
	
	bool trackWorldPos;
	
	Vector3 _worldPos;
	
	Transform targetTransform;

    Vector3 pixelOffcet;
	
	UIRoot root;

    Orientation currentOrientation;
	
	/// <summary>
	/// Only rightTop changes the layout: it mirrors the sprite and moves the label to the other
	/// side. The leftTop case leaves the current layout as it is.
	/// </summary>
	public void SetOrientation(Orientation or) {
        if (this.currentOrientation == or)
        {
            return;
        }

		this.currentOrientation = or ;
		
		switch(or) {
		case Orientation.leftTop:
			//do nothing
			break;
			
		case Orientation.rightTop:
			this.backSprite.rawPivot = UIWidget.Pivot.TopRight;
            this.backSprite.flip = UIBasicSprite.Flip.Horizontally;
			this.label.rawPivot = UIWidget.Pivot.TopRight;			
			Vector3 pos = this.label.transform.localPosition;
            pos.x = -pos.x;
			this.label.transform.localPosition = pos;
			break;
		}
	}
	
	public void SetText(string text) {
		this.label.text = text;
		
		this.backSprite.height = (int)(this.label.height + this.backSpriteAddSize.y);
		this.backSprite.width = (int)(this.label.width + this.backSpriteAddSize.x);
	}

    public void SetPixelOffcet(Vector3 offcet)
    {
        this.pixelOffcet = offcet;
        this.UpdatePos();
    }
	
	public void SetWorldPosition(Vector3 pos) {
		this.trackWorldPos = true;
		
		this._worldPos = pos;
		
		this.UpdatePos();
	}
	
	public void TrackPlayer() {
        this.targetTransform = Player.localPlayer.health.drawingHelatPosition != null ? Player.localPlayer.health.drawingHelatPosition : Player.localPlayer.transform;
	}
	
	void Update() {
		this.UpdatePos();
	}
	
	void UpdatePos() {
		Vector3 worldPos;
		
		// A tracked transform takes priority over a set world position. With neither set, the
		// position is left unchanged.
		if(this.targetTransform != null) {
			worldPos = this.targetTransform.position;
		} else if(this.trackWorldPos) {
			worldPos = this._worldPos;
		} else {
			return;
		}
		
		Vector3 screenPos = Camera.main.WorldToScreenPoint(worldPos);
		
		// Scales screen pixels to UI units. For example, manualHeight 720 on a 1080-pixel screen
		// gives 0.667, so point (960, 540) becomes (640, 360) before the offset is added. The
		// depth from WorldToScreenPoint is scaled and kept as well.
		float koefToRoot = (float)NGUITutorialCtrl.uiRoot.manualHeight / (float)Screen.height;
		screenPos *= koefToRoot;
        screenPos += this.pixelOffcet;
		
		this.transform.localPosition = screenPos;
	}
}
