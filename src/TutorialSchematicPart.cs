/*
 * Forwards OnPlayed, with its own GameObject, to the nearest TutorialSchematicCtrl on this object
 * or a parent.
 */
using UnityEngine;

public class TutorialSchematicPart : MonoBehaviour
{
    public void OnPlayed()
    {
        GetComponentInParent<TutorialSchematicCtrl>().OnPlayed(gameObject);
    }
}
