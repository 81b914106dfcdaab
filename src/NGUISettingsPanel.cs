/*
 * Edits SettingsCtrl values through NGUI widgets. OnEnable copies the current settings into each
 * assigned toggle and slider. OnDisable writes them back and calls SaveSettings, which stores them
 * only if some value changed. Unassigned widgets are skipped both ways.
 */
using UnityEngine;

public class NGUISettingsPanel : MonoBehaviour
{
    public UIToggle shadowToggle;
    public UIToggle fogToggle;
    public UIToggle locationDetailsToggle;
    public UIToggle showWeaponRangeToggle;
    public UIToggle showDamageTextToggle;
    public UISlider graphicsQuality;

    void OnEnable()
    {
        if (shadowToggle != null)
            shadowToggle.value = SettingsCtrl.shadowEnabled;

        if (fogToggle != null)
            fogToggle.value = SettingsCtrl.fogEnabled;

        if (locationDetailsToggle != null)
            locationDetailsToggle.value = SettingsCtrl.locationDetailsEnabled;

        if (showWeaponRangeToggle != null)
            showWeaponRangeToggle.value = SettingsCtrl.showWeaponRange;
		
        if (showDamageTextToggle != null)
            showDamageTextToggle.value = SettingsCtrl.showDamageText;

        // The slider runs from 0 to 1 over numberOfSteps positions, so the level maps to level /
        // (steps - 1): with 5 steps, level 2 gives 0.5.
        if (graphicsQuality != null)
            graphicsQuality.value = (float)SettingsCtrl.graphicQuality / ((float)graphicsQuality.numberOfSteps - 1);
    }
    void OnDisable()
    {
        if (shadowToggle != null)
            SettingsCtrl.shadowEnabled = shadowToggle.value;
        
        if (fogToggle != null)
            SettingsCtrl.fogEnabled = fogToggle.value;

        if (locationDetailsToggle != null)
            SettingsCtrl.locationDetailsEnabled = locationDetailsToggle.value;
        
        if (showWeaponRangeToggle != null)
            SettingsCtrl.showWeaponRange = showWeaponRangeToggle.value;

		if (showDamageTextToggle != null)
			SettingsCtrl.showDamageText = showDamageTextToggle.value;

        // Reverse of OnEnable: 0.5 * (5 - 1) = 2. The int cast truncates toward zero.
        if (graphicsQuality != null)
            SettingsCtrl.graphicQuality = (int)(graphicsQuality.value * (graphicsQuality.numberOfSteps - 1));

        SettingsCtrl.SaveSettings();
    }

    public void OnPhotonStats()
    {
        // Toggles the stats window of the PhotonStatsGui on the PhotonNet object, when both exist.
        if (PhotonNet.This != null && PhotonNet.This.GetComponent<PhotonStatsGui>() != null)
            PhotonNet.This.GetComponent<PhotonStatsGui>().statsWindowOn = !PhotonNet.This.GetComponent<PhotonStatsGui>().statsWindowOn;
    }
}
