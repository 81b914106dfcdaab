/*
 * Every frame, including in the editor, copies the color field onto the widget, so animating the
 * field drives the widget.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(UIWidget))]
public class NGUIAnimatedColor : MonoBehaviour {
	private UIWidget sprite;
	public Color color=Color.white;
	void Awake() {
		sprite=GetComponent<UIWidget>();
	}
	void Update() {
		sprite.color=color;
	}
}
