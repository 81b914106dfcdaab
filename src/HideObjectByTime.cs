/*
 * Deactivates the object once the game clock reaches gameTime, and at gameTime plus the offset
 * plays a GUI sound and spawns an effect once. Example: gameTime 30 with offset -2 gives the
 * effect at 28 and hides the object at 30. With a positive offset the object is hidden first and
 * Update stops, so the effect never plays.
 */
using UnityEngine;

public class HideObjectByTime : MonoBehaviour 
{
    public float gameTime;
    public float fxAndSoundTimeOffcet;
    public AudioClip guiSound;

    public GameObject fxPrefab;
    public Transform fxPosition;


    bool needFxAndSound = true;


	void Update () 
    {
        float gametime = TimeCtrl.time;
        if (needFxAndSound && gameTime + fxAndSoundTimeOffcet <= gametime)
        {
            if (guiSound != null)
            {
                GuiSoundsController.PlayClip(guiSound, GuiSoundsController.Chanel.Main);
            }

            if (fxPrefab != null)
            {
                if (fxPosition == null)
                {
                    fxPosition = transform;
                }
                Instantiate(fxPrefab, fxPosition.position, fxPosition.rotation);
            }

            needFxAndSound = false;
        }

        if(gameTime <= gametime)
        {
            gameObject.SetActive(false);
        }
	}
}
