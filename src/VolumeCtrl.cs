/*
 * Drives AudioMixer parameters from values stored in PlayerPrefs, in one of two modes. With
 * loadingMode on, Start applies every name in paramNames from its saved value. Otherwise the
 * component serves a UISlider: it loads paramName into the slider on enable, applies each change,
 * and saves PlayerPrefs on disable. The static fxVolume caches the fxVolume value, reading it from
 * PlayerPrefs on first access.
 */
using UnityEngine;

public class VolumeCtrl : MonoBehaviour {

    public const string FX_VOLUME_NAME = "fxVolume";


    public UnityEngine.Audio.AudioMixer mixer;

    public string paramName;

    public bool loadingMode;

    /// <summary>
    /// Defaults to 1 when nothing is saved, and SetValue keeps it current when that parameter
    /// changes.
    /// </summary>
    public static float fxVolume
    {
        get
        {
            if (!fxLoaded)
            {
                fxLoaded = true;
                fxGlobalVolume = PlayerPrefs.GetFloat( FX_VOLUME_NAME, 1 );
            }
            return fxGlobalVolume;
        }
    }
    static private bool fxLoaded;
    static private float fxGlobalVolume = 1;

    public string[] paramNames;

	// Use this for initialization
    void Start()
    {
        if (loadingMode)
        {
            foreach (var item in paramNames)
            {
                SetValue( item, PlayerPrefs.GetFloat( item, 1 ) );
            }
        }



    }

    void OnEnable()
    {
        if (loadingMode)
            return;
        // Setting the slider and then calling OnValueChanged applies the stored value to the mixer
        // at once.
        GetComponent<UISlider>().value = PlayerPrefs.GetFloat( paramName, 1 );
        OnValueChanged();
    }

    void OnDisable()
    {
        if (loadingMode)
            return;
        PlayerPrefs.Save();
    }

    public void OnValueChanged()
    {
        SetValue( paramName, GetComponent<UISlider>().value );
    }

    void SetValue( string valueName, float value )
    {
        // Turns the 0 to 1 slider value into decibels as 40 times log10. For example, 1 gives 0
        // and 0.1 gives -40, while 0 or below is clamped to 0.001, giving -120.
        mixer.SetFloat( valueName, Mathf.Log10( value <= 0 ? 0.001f : value ) * 40 );
        // OnDisable calls PlayerPrefs.Save to persist this value.
        PlayerPrefs.SetFloat( valueName, value );

        if (FX_VOLUME_NAME == valueName)
        {
            fxLoaded = true;
            fxGlobalVolume = value;
        }
    }
}
