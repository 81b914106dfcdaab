using UnityEngine;

/// <summary>
/// Mutes its AudioSource while the fog of war hides the object and restores the volume from Awake
/// when it is shown again.
/// </summary>
public class FogOfWarSound : MonoBehaviour
{
    private AudioSource source;

    private bool fogOfVarInvisible = false;
    private float SavedVolume = 1f;

    void Awake()
    {
        source = this.gameObject.GetComponent<AudioSource>();

        // The volume in Awake is the one restored, so later volume changes on the source are lost
        // after a hide.
        SavedVolume = source.volume;

        FogOfWarUnit fow = FogOfWarUnit.Find(this.gameObject);
        if (fow != null)
        {
            fow.onFogOfWarInvisible += OnFogOfWarInvisible;
        }
    }

    private void OnFogOfWarInvisible(bool invisible)
    {
        // Repeated events with the same state are ignored, so the saved volume is only applied on
        // a real change.
        if (invisible == fogOfVarInvisible)
            return;

        fogOfVarInvisible = invisible;

        if (source == null)
            return;

        if (invisible)
        {
            source.volume = 0f;
        }
        else
        {
            source.volume = SavedVolume;
        }
    }


}
