/*
 * Keeps a stacking, time-limited multiplier that AffectorsReceiver multiplies into the duration of
 * a matching affector.
 */
using UnityEngine;

[System.Serializable]
public class AffectorResistance
{
    public string affectorUniqueName;
    public TextAsset affectorScript;
    public float  defaultValue = 1f;
    public float  scaleValue = 0.66f;
    public float scaleDuration = 5f;

    float curentScale = 1f;
    float scaleEndTime = -1f;

    /// <summary>
    /// While calls keep coming within scaleDuration, each modifying call multiplies by scaleValue
    /// (1, then 0.66, then 0.4356); after that window it resets to defaultValue.
    /// </summary>
    public float GetScale(bool modify = true)
    {
        if (Time.time >= scaleEndTime)
            curentScale = defaultValue;
        else if(modify)
            curentScale *= scaleValue;

        if(modify)
        scaleEndTime = Time.time + scaleDuration;

        return curentScale;

       
    }

}
