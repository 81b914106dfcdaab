/*
 * Show makes a widget fully opaque for showingTime seconds, then fades its alpha linearly to zero
 * over hideTime and deactivates it; Awake hides it at first.
 */
using UnityEngine;

public class TemporaryWarning : MonoBehaviour {

	public float showingTime = 3f;
	public float hideTime = 1f;

	UIWidget widget;
	bool showing = false;
	float _startTime = 0;

	public void Show()
	{
		showing = true;
		_startTime = Time.time;
		gameObject.SetActive(true);
		widget.alpha = 1;
	}

	void Awake()
	{
		widget = GetComponent<UIWidget>();
		gameObject.SetActive(false);
	}

	// Update is called once per frame
	void Update () {
		if (!showing) {
			return;
		}

		float curTime = Time.time - _startTime;

		if (curTime >= showingTime + hideTime) {
			showing = false;
			gameObject.SetActive(false);
			return;
		}

		if (curTime >= showingTime) {
			// Example: with showingTime 3 and hideTime 1, alpha is 0.75 at 3.25 s.
			widget.alpha = 1 - (curTime - showingTime) / hideTime;
			return;
		}
	}
}
