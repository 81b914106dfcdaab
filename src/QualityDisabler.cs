/*
 * Removes an object at Start when its chosen quality setting is off. When the setting is on, or
 * the type is None, only this component is destroyed. The check therefore runs once, and later
 * setting changes have no effect.
 */
using UnityEngine;

public class QualityDisabler : MonoBehaviour
{
    public enum Type
    {
        None = 0,
        Shadow = 10,
        Fog = 20,
        LocationDetail = 30
    }

    public Type type;

    void Start()
    {
        switch(type)
        {
            case Type.Shadow:
                BasicDisable(SettingsCtrl.shadowEnabled);
                break;
            case Type.Fog:
                BasicDisable(SettingsCtrl.fogEnabled);
                break;
            case Type.LocationDetail:
                BasicDisable(SettingsCtrl.locationDetailsEnabled);
                break;
            default:
                Destroy(this);
                break;
        }
    }

    /// <summary>
    /// True keeps the object and drops only this component; false destroys the whole GameObject.
    /// </summary>
    private void BasicDisable(bool value)
    {
        if (value)
            Destroy(this);
        else
            Destroy(gameObject);
    }
}
