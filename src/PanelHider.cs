/*
 * Hides or shows a panel by playing its TweenPosition forward or in reverse, using the tween
 * duration captured in Awake.
 */
using UnityEngine;

public class PanelHider : MonoBehaviour
{
    bool _hide;
    private float duration;
	private UIPanel panel;

    bool first = true;

    public void Show(bool value)
    {
		_hide = !value;
        var tw= GetComponent<TweenPosition>();
        tw.enabled = true;
        if (first)
        {
          tw.duration = 0;
        }
        else
        {
          tw.duration = duration;
        }
        // The first call snaps into place with zero duration. Later shows wait one tween duration
        // before moving, while hides start at once.
        tw.delay = _hide ? 0 : duration;
		if (_hide) {
			tw.PlayForward();
		} else {
			tw.PlayReverse();
		}
        first = false;
    }

	
	void Awake()
	{
        panel = gameObject.GetComponent<UIPanel>();
        gameObject.GetComponent<TweenPosition>().SetOnFinished(OnFinished);
        duration = gameObject.GetComponent<TweenPosition>().duration;
    }

	void OnFinished()
	{
	}
}
