/*
 * Per-affector animation settings. A receiver matches an entry to an affector by uniqueName or
 * script asset name, sets the clip's speed and layer once in Init, then calls PlayAnim on each add
 * and StopAnim on each removal.
 */
using UnityEngine;

[System.Serializable]
public class AffectorVisualOptions
{
    public string affectorUniqueName;
    public TextAsset affectorScript;
    public AnimationClip animClip;
    public float animSpeed = 1f;
    public int animLayer = 10;
    public GameObject affectorIcon;

    protected AffectorsReceiver _afReceiver;
    /// <summary>
    /// Counts the overlapping affectors that share this entry; the clip stops only when the last of
    /// them ends, so one removal does not cut off another's animation.
    /// </summary>
    protected int _animPlayCounter;
    public void Init(AffectorsReceiver afReceiver)
    {
        _afReceiver = afReceiver;
        if (animClip != null)
        {
            _afReceiver.anim[animClip.name].speed = animSpeed;
            _afReceiver.anim[animClip.name].layer = animLayer;
        }
    }

    public void PlayAnim()
    {
        _animPlayCounter++;
        if (animClip != null)
        {
            _afReceiver.anim.CrossFade(animClip.name);
        }
    }

    public void StopAnim()
    {
        _animPlayCounter--;
        if (_animPlayCounter > 0) return;
        if (_animPlayCounter < 0)
            Debug.Log("Mamafaka Alert! affectorUniqueName: " + affectorUniqueName + " affectorScript: " +
                      affectorScript.name + " gameObject:" + _afReceiver.gameObject);
        if (animClip != null)
        {
            _afReceiver.anim.Stop(animClip.name);
        }
	}
}


public class AffectorsVisualController : MonoBehaviour {


	
}
