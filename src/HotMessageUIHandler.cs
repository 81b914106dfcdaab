/*
 * Shows a message with a sender name by fading in, holding two seconds, then fading out and
 * deactivating. Messages longer than maxCount are cut to maxCount characters plus "..".
 */
using UnityEngine;
using System.Collections;

public class HotMessageUIHandler : MonoBehaviour {
	public int maxCount = 10; 
	
	public UILabel label;
	public UILabel name;
	public TweenAlpha tween;
	
	private void Awake() {
		gameObject.SetActive(false);
	}
	
	public void Show(string message, string name) {
		if(string.IsNullOrEmpty(message)) return;
		gameObject.SetActive(true);
		label.text = message.Length <= maxCount ? message : message.Substring(0, maxCount) + "..";
		this.name.text = name;
		StopAllCoroutines();
		tween.PlayForward();
	}
	
	/// <summary>
	/// Tells the tween's two ends apart by value: after fading in it waits two seconds and
	/// reverses, and after fading out it hides.
	/// </summary>
	public void OnFinishedTween() {
		if(tween.value > 0) {
			StopAllCoroutines();
			StartCoroutine(FadeWithDelay(2));
		} else {
			gameObject.SetActive(false);
		}
	}
	
	private IEnumerator FadeWithDelay(float delay) {
		yield return new WaitForSeconds(delay);
		tween.PlayReverse();
	}
}
