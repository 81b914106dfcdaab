/*
 * Shows a teacher message that types out on unscaled time, so it keeps moving while the game is
 * paused or slowed. SetText fades the message in, and once the duration passes it fades out and
 * the component disables itself.
 */
using UnityEngine;

public class UITeacherHandler : MonoBehaviour {
	public float textShowSpeed = 50f;

	public Color notCompleteColor = Color.black;
	public Color completeColor = Color.green;

	public UILabel label;
		
	string text;
	
	bool textShowing;
	
	float textShowingStartTime;
	
	int savedFontSize;
	
	float hideTime;
	
	public void SetText(string text, float duration) {
		// Restores the original font size, lays out the full text, then fixes the size the label
		// reports for it, so the typed-out text keeps one size as it grows.
		this.label.fontSize = this.savedFontSize;
		this.label.text = text;
		this.label.fontSize = this.label.finalFontSize;
		
		this.enabled = true;
		
		TweenAlpha.Begin(this.gameObject, 0.5f, 1f);
		
		this.text = text;
		this.label.text = string.Empty;
		
		this.textShowing = true;
		this.textShowingStartTime = Time.unscaledTime;
		
		this.hideTime = Time.unscaledTime + duration;
	}
	
	void Awake() {
		this.savedFontSize = this.label.fontSize;
	}
	
	void Update() {
		this.UpdateTextShow();
		this.UpdateHide();
	}
	
	protected void UpdateTextShow() {
		if(!this.textShowing) {
			return;
		}
		
		float dTime = Time.unscaledTime - this.textShowingStartTime;
		
		int showCount = Mathf.Clamp((int)(this.textShowSpeed * dTime), 0, this.text.Length);
		
		if(showCount >= this.text.Length) {
			this.textShowing = false;
		}
		
		this.label.text = this.text.Substring(0, showCount);
	}
	
	void UpdateHide() {
		if(Time.unscaledTime >= this.hideTime) {
			TweenAlpha.Begin(this.gameObject, 1f, 0f);
			
			// Disabling the component stops Update, so the fade-out starts only once. SetText
			// enables the component again.
			this.enabled = false;
		}
	}
}
