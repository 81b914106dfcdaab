/*
 * Keeps graphics and display options in static fields, behind properties that mark the settings
 * dirty only when a value really changes. LoadSettings reads them from PlayerPrefs. SaveSettings
 * writes them all only when something changed, then applies the pending quality level. The quality
 * getter reads the live QualitySettings level, while its setter only records a pending level for
 * the next SaveSettings. Start loads when loadSettings is set, keeps the screen awake and sets the
 * target frame rate.
 */
using UnityEngine;

public class SettingsCtrl : MonoBehaviour
{
    public const int TARGET_FPS = 60;

    /// <summary>
    /// PlayerPrefs keys; renaming one loses any values saved under the old key.
    /// </summary>
    public const string SHADOW_ENABLED = "shadowEnabled";
    public const string FOG_ENABLED = "fogEnabled";
    public const string LOCATION_DETAILS_ENABLED = "locationDetailsEnabled";
    public const string SHOW_WEAPON_RANGE_ENABLED = "ShowweaponRangeEnabled";
    public const string SHOW_DAMAGE_TEXT_ENABLED = "ShowDamageTextEnabled";
    public const string GRAPHIC_QUALITY = "graphicQuality";

    private static bool _shadowEnabled = true;
    private static bool _fogEnabled = true;
    private static bool _locationDetailsEnabled = true;
    private static bool _showWeaponRange = true;
    private static bool _showDamageText = true;
    private static int  _graphicQuality = 0;

    public bool loadSettings = false;

    /// <summary>
    /// Dirty flag, set by any setter that changes a value and cleared by SaveSettings.
    /// </summary>
    private static bool settingsChanged = false;

    public static bool shadowEnabled 
    {
        get 
        {
            return _shadowEnabled;
        }
        set
        {
            if (_shadowEnabled == value)
                return;

            _shadowEnabled = value;
            settingsChanged = true;
        }
    }

    public static bool fogEnabled
    {
        get
        {
            return _fogEnabled;
        }
        set
        {
            if (_fogEnabled == value)
                return;

            _fogEnabled = value;
            settingsChanged = true;
        }
    }

    public static bool locationDetailsEnabled
    {
        get
        {
            return _locationDetailsEnabled;
        }
        set
        {
            if (_locationDetailsEnabled == value)
                return;

            _locationDetailsEnabled = value;
            settingsChanged = true;
        }
    }
    
    public static bool showWeaponRange
    {
        get
        {
            return _showWeaponRange;
        }
        set
        {
            if (_showWeaponRange == value)
                return;

            _showWeaponRange = value;
            settingsChanged = true;
        }
    }

	public static bool showDamageText
	{
		get
		{
			return _showDamageText;
		}
		set
		{
			if (_showDamageText == value)
				return;
			
			_showDamageText = value;
			settingsChanged = true;
		}
	}

    /// <summary>
    /// Example: at live level 3, setting 1 stores _graphicQuality = 1 and marks the settings dirty,
    /// but the getter still returns 3 until SaveSettings applies 1. The setter returns early only
    /// when both the live and the pending level already equal the value.
    /// </summary>
    public static int graphicQuality
    {
        get
        {
            return QualitySettings.GetQualityLevel();
        }
        set
        {
            if (QualitySettings.GetQualityLevel() == value && _graphicQuality == value)
                return;

            _graphicQuality = value;
            settingsChanged = true;
        }
    }

    void Start()
    {
        if (loadSettings)
            LoadSettings();
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.targetFrameRate = TARGET_FPS;
    }

    public static void LoadSettings()
    {
        // Stored ints become bools, with nonzero as true, and missing keys default to enabled.
        _shadowEnabled              = System.Convert.ToBoolean(PlayerPrefs.GetInt(SHADOW_ENABLED, 1));
        _fogEnabled                 = System.Convert.ToBoolean(PlayerPrefs.GetInt(FOG_ENABLED, 1));
        _locationDetailsEnabled     = System.Convert.ToBoolean(PlayerPrefs.GetInt(LOCATION_DETAILS_ENABLED, 1));
        _showWeaponRange            = System.Convert.ToBoolean(PlayerPrefs.GetInt(SHOW_WEAPON_RANGE_ENABLED, 1));
		_showDamageText            = System.Convert.ToBoolean(PlayerPrefs.GetInt(SHOW_DAMAGE_TEXT_ENABLED, 1));
		// Without a saved level, the default is the second-highest quality level: with 6 named
		// levels, index 4.
		_graphicQuality             = PlayerPrefs.GetInt(GRAPHIC_QUALITY, QualitySettings.names.Length - 2);
		// Loading does not set the dirty flag, so loaded values are not written back until a
		// setter changes one.
		if (_graphicQuality != graphicQuality)
		{
            QualitySettings.SetQualityLevel(_graphicQuality, true);
		}
    }

    public static void SaveSettings()
    {
        if (!settingsChanged)
            return;

        PlayerPrefs.SetInt(SHADOW_ENABLED, shadowEnabled ? 1 : 0);
        PlayerPrefs.SetInt(FOG_ENABLED, fogEnabled ? 1 : 0);
        PlayerPrefs.SetInt(LOCATION_DETAILS_ENABLED, locationDetailsEnabled ? 1 : 0);
        PlayerPrefs.SetInt(SHOW_WEAPON_RANGE_ENABLED, showWeaponRange ? 1 : 0);
        PlayerPrefs.SetInt(SHOW_DAMAGE_TEXT_ENABLED, showDamageText ? 1 : 0);
        PlayerPrefs.SetInt(GRAPHIC_QUALITY, _graphicQuality);
        PlayerPrefs.Save();

        settingsChanged = false;

		// Applies a pending quality level after saving; passing true also applies expensive
		// changes such as anti-aliasing.
		if (_graphicQuality != graphicQuality)
		{
			QualitySettings.SetQualityLevel(_graphicQuality, true);
		}
    }
}
