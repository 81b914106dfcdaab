/*
 * Every frame, including in the editor, pushes fillAmount onto the sprite, clamped to the range 0
 * to 1.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(UIWidget))]
public class NGUIAnimatedFill : MonoBehaviour {
	private UISprite sprite;
	[Range(0,1)]
	public float fillAmount=1;
	void Awake() {
		sprite=GetComponent<UISprite>();
	}
	void Update() {
		sprite.fillAmount=Mathf.Clamp01(fillAmount);
	}
}
