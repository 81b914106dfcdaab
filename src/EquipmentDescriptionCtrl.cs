using UnityEngine;

/// <summary>
/// Description box of the loadout screen: shows the title and text of the focused button's
/// DescriptionUnit, and hides itself when nothing (or nothing with a description) is focused.
/// </summary>
public class EquipmentDescriptionCtrl : MonoBehaviour {
	public UILabel titleLabel;
	public UILabel textLabel;
	// What shows and hides; this object when unset.
	public GameObject content;

	public void SetBtn(GameObject btn) {
		DescriptionUnit unit = btn != null ? btn.GetComponent<DescriptionUnit>() : null;
		GameObject shown = content != null ? content : gameObject;
		if (unit == null) {
			shown.SetActive(false);
			return;
		}
		if (titleLabel != null)
			titleLabel.text = unit.title;
		if (textLabel != null)
			textLabel.text = unit.text;
		shown.SetActive(true);
	}
}
