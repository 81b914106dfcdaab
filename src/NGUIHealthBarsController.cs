using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// HUD layer of the health bars over units: one bar per unit, made from a prefab as a child of
/// this object and looked up by the unit's GameObject. Reached through the static This, which is
/// null until the HUD wakes (no HUD in the menu).
/// </summary>
public class NGUIHealthBarsController : MonoBehaviour {
	public GameObject healthBarPrefab;
	public GameObject lightHealthBarPrefab;
	public GameObject playerHealthBarPrefab;
	// Camera that draws the HUD; the bars turn the units' screen points into its world space.
	public Camera uiCamera;

	// Kept after the HUD is destroyed, so units that go with the scene can still remove their bars.
	public static NGUIHealthBarsController This;

	Dictionary<GameObject, NGUIHealthBox> bars = new Dictionary<GameObject, NGUIHealthBox>();

	void Awake() {
		This = this;
	}

	void Start() {
		if (uiCamera == null)
			uiCamera = UICamera.mainCamera;
	}

	/// <summary>
	/// A light bar is the small one (monsters, towers); it falls back to the normal prefab when
	/// none is set. A unit that already has a bar keeps it.
	/// </summary>
	public void AddHealthBar(GameObject unit, bool light) {
		GameObject prefab = light && lightHealthBarPrefab != null ? lightHealthBarPrefab : healthBarPrefab;
		AddBar(unit, prefab);
	}

	public void AddPlayerHelthBar(GameObject unit) {
		AddBar(unit, playerHealthBarPrefab != null ? playerHealthBarPrefab : healthBarPrefab);
	}

	// Safe to call for units without a bar, and after this controller is destroyed.
	public void RemoveHealthBar(GameObject unit) {
		if ((object)unit == null)
			return;
		NGUIHealthBox box;
		if (!bars.TryGetValue(unit, out box))
			return;
		bars.Remove(unit);
		if (box != null)
			NGUITools.Destroy(box.gameObject);
	}

	// Null when the unit has no bar.
	public NGUIHealthBox FindHealthBar(GameObject unit) {
		if ((object)unit == null)
			return null;
		NGUIHealthBox box;
		if (bars.TryGetValue(unit, out box) && box != null)
			return box;
		return null;
	}

	void AddBar(GameObject unit, GameObject prefab) {
		if (unit == null || prefab == null)
			return;
		if (FindHealthBar(unit) != null)
			return;
		GameObject go = NGUITools.AddChild(gameObject, prefab);
		go.name = prefab.name + "-" + unit.name;
		NGUIHealthBox box = go.GetComponent<NGUIHealthBox>();
		box.targetHealth = unit.GetComponent<Health>();
		box.controller = this;
		bars[unit] = box;
		box.UpdateBar();
	}
}
