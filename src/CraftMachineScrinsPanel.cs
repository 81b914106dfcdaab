using UnityEngine;

/// <summary>
/// Screens of the craft machine in the armory: the blue screen for an owned gun or the default
/// one for a gun class (set ShowBlueScreen before Show), faded in and out; the stat icons switch
/// between gun and sword stats. The bool of Show and Hide means at once, without the fade.
/// </summary>
public class CraftMachineScrinsPanel : MonoBehaviour {
	public GameObject blueScreen;
	public GameObject defaultScreen;
	public float fadeTime = 0.3f;

	// Damage, clip size, reloading time icons; for a sword: damage, stamina, regeneration time.
	public UISprite[] sliderIcons;
	public string[] gunIconNames;
	public string[] swordIconNames;

	[HideInInspector]
	public bool ShowBlueScreen;

	public void Show(bool instant) {
		if (blueScreen != null)
			blueScreen.SetActive(ShowBlueScreen);
		if (defaultScreen != null)
			defaultScreen.SetActive(!ShowBlueScreen);
		TweenAlpha.Begin(gameObject, instant ? 0f : fadeTime, 1f);
	}

	public void Hide(bool instant) {
		TweenAlpha.Begin(gameObject, instant ? 0f : fadeTime, 0f);
	}

	public void SetSliderIcons(bool isSword) {
		string[] names = isSword ? swordIconNames : gunIconNames;
		if (sliderIcons == null || names == null)
			return;
		for (int i = 0; i < sliderIcons.Length && i < names.Length; i++)
			sliderIcons[i].spriteName = names[i];
	}
}
