using UnityEngine;

/// <summary>
/// One stat of the armory screen. With useEdgeValue the slider's ends are min and max and the
/// thumb sits at the value between them; without it the bar shows value / max (a class shows
/// its whole range with the value at max). The flags are read on each Set call.
/// </summary>
public class WeaponSliderCtrl : MonoBehaviour {
	public UISlider slider;
	public GameObject thumb;
	public UILabel minLabel;
	public UILabel maxLabel;
	public UILabel valueLabel;

	public bool showMinMax;
	public bool showThumb;
	public bool useEdgeValue;

	float minValue;
	float maxValue;
	float currentValue;

	public void SetMinMaxValue(float min, float max) {
		minValue = min;
		maxValue = max;
		if (minLabel != null)
			minLabel.text = min.ToString("0.#");
		if (maxLabel != null)
			maxLabel.text = max.ToString("0.#");
		Apply();
	}

	public void SetValue(float value) {
		currentValue = value;
		if (valueLabel != null)
			valueLabel.text = value.ToString("0.#");
		Apply();
	}

	void Apply() {
		if (minLabel != null)
			minLabel.gameObject.SetActive(showMinMax);
		if (maxLabel != null)
			maxLabel.gameObject.SetActive(showMinMax);
		if (thumb != null)
			thumb.SetActive(showThumb);
		if (valueLabel != null)
			valueLabel.gameObject.SetActive(showThumb);
		if (slider == null)
			return;
		if (useEdgeValue)
			slider.value = maxValue != minValue ? (currentValue - minValue) / (maxValue - minValue) : 1f;
		else
			slider.value = maxValue != 0 ? currentValue / maxValue : 0f;
	}
}
