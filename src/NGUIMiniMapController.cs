/*
 * Projects the world X/Z positions of every MinimapObjectShower onto the container widget each
 * frame, mirroring the map for any team other than 0. Awake works out a per-axis scale from two
 * world corner points, and UpdateMapObjects and ResizeMapObjectsByBounds use it. World x runs
 * along the map's vertical axis and world z along its horizontal axis, so the scale factors and
 * sizes are swapped. The static helpers reach the instance through This, which is set in Awake.
 */
using UnityEngine;
using System.Collections.Generic;

public class NGUIMiniMapController : MonoBehaviour {
	public UIWidget 		container;
	public UISprite 		basicMapSprite;
	
	[System.Serializable]
	public class PredefinedSprite {
		public string 		name;
		public UISprite 	sprite;
	};

	
	public List<PredefinedSprite> 	predefinedSprites;
	
	//NEED FOR MAPS WITH UNEQUAL UP-LEFT-RIGHT-DOWN BORDERS
	public Vector2		leftButtomWorldPoint;
	/// <summary>
	/// In both corners, x holds world x and y holds world z, matching how UpdateMapObjects builds
	/// its positions.
	/// </summary>
	public Vector2		RightTopWorldPoint;
	
	float				worldWidth;
	float				worldHeight;
	
	Vector2				scaleFactor;
	
	bool				flipMap = true;
		
	public static NGUIMiniMapController This;
	
	
	public static bool MapIsFliped() {
		return This.flipMap;
	} 
	
	public static GameObject AddChildToMap(GameObject spritePrefab) {
		return NGUITools.AddChild(This.container.gameObject, spritePrefab);
	}
	
	public static void ResizeMapObjectsByBounds(MinimapObjectShower obj) {
		Bounds bounds;
		if(obj.GetComponent<Collider>() != null) {
			bounds = obj.gameObject.GetComponent<Collider>().bounds;
		} else if (obj.GetComponent<Renderer>() != null) {
			bounds = obj.GetComponent<Renderer>().bounds;
		} else {
			Debug.LogError("Cant FIND Bounds in: " + obj.gameObject.ToString());
			return;
		}
		

		// Bounds z sets sprite width and bounds x sets its height, following the swapped axes.
		obj.sprite.width = (int) (bounds.size.z * This.scaleFactor.y);
		obj.sprite.height = (int) (bounds.size.x * This.scaleFactor.x);
	}
	
	public static PredefinedSprite GetPredefinedSprite(string name) {
		for (int i = 0; i < This.predefinedSprites.Count; i++) {
			// Linear search by name that returns the first match; null and a logged error if none
			// matches.
			if (This.predefinedSprites[i].name == name) {
				return This.predefinedSprites[i];
			}
		}
		Debug.LogError("Cant finde predefined sprite: " + name);
		
		return null;
	}
	
	void Awake() {
		This = this;
		
		// Corners (0,0) and (100,200) with a 400×200 container give worldWidth 200, worldHeight
		// 100 and scaleFactor (2, 2).
		worldWidth  = Mathf.Abs(RightTopWorldPoint.y - leftButtomWorldPoint.y);
		worldHeight = Mathf.Abs(RightTopWorldPoint.x - leftButtomWorldPoint.x);
		scaleFactor = new Vector2(container.height / worldHeight, container.width / worldWidth);
	}
	
	void Start() {
		if (Player.localPlayer.teamID != 0) {
			// Start flips the base sprite once, while Update recomputes flipMap every frame.
			basicMapSprite.flip = UIBasicSprite.Flip.Both;
		}
	}
	
	void Update() {
		if (Player.localPlayer.teamID != 0) {
			flipMap = true;
		} else {
			flipMap = false;
		}
		
		UpdateMapObjects();
	}
	
	void UpdateMapObjects() {
		foreach (MinimapObjectShower obj in MinimapObjectShower.allMapObjects) {
			// An object is skipped when SpriteUpdate returns false or when it does not follow its
			// position.
			if (!obj.SpriteUpdate())
				continue;

			if (!obj.updatePosition)
				continue;
			
			Vector2 pos = new Vector2(obj.transform.position.x, obj.transform.position.z);
						
			pos -= leftButtomWorldPoint;

			pos.Scale(scaleFactor);
			
			if (obj.clampPosition) {
				// Keeps x in [-height, 0] and y in [0, width]; x is negated because world x runs
				// downward on the map.
				pos.x = - Mathf.Clamp(-pos.x, 0, container.height);			
				pos.y = Mathf.Clamp(pos.y, 0, container.width);
			}
			
			pos += obj.offcet;
			// Unflipped, world z becomes local x and world x becomes negative local y; flipped
			// mirrors both axes within the container.
			if (flipMap)
				obj.sprite.transform.localPosition = new Vector3(container.width - pos.y, container.height + pos.x);
			else 
				obj.sprite.transform.localPosition = new Vector3(pos.y, -pos.x);
			
			
		}
	}
}
