// Stand-in for NGUI's tweens (UI asset not shipped): from -> to over duration seconds of engine time after delay, then onFinished.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public float duration = 1f;
	public float delay;
	public bool ignoreTimeScale = true;
	// Shapes the progress (null = even).
	public AnimationCurve animationCurve;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	[SerializeField] float mFactor;
	[SerializeField] float mDirection = 1f;
	bool mStarted;
	float mStartTime;

	// Progress from 0 (from) to 1 (to).
	public float tweenFactor { get { return mFactor; } set { mFactor = Mathf.Clamp01(value); } }

	public void PlayForward() { Play(true); }
	public void PlayReverse() { Play(false); }
	// Runs from where it is toward `to` (forward) or `from`; the delay counts again.
	public void Play(bool forward)
	{
		mDirection = forward ? 1f : -1f;
		mStarted = false;
		enabled = true;
	}

	// Replaces what runs when the tween ends.
	public void SetOnFinished(EventDelegate.Callback del)
	{
		onFinished.Clear();
		onFinished.Add(new EventDelegate(del));
	}

	void Update()
	{
		float time = ignoreTimeScale ? RealTime.time : Time.time;
		float delta = ignoreTimeScale ? RealTime.deltaTime : Time.deltaTime;
		if (!mStarted) { mStarted = true; mStartTime = time + delay; }
		if (time < mStartTime) return;
		mFactor += (duration > 0f ? delta / duration : 1f) * mDirection;
		bool done = mDirection > 0f ? mFactor >= 1f - 1e-4f : mFactor <= 1e-4f;
		if (done) mFactor = mDirection > 0f ? 1f : 0f;
		Sample(mFactor);
		if (done)
		{
			enabled = false;
			EventDelegate.Execute(onFinished);
		}
	}

	protected void Sample(float factor) { OnUpdate(animationCurve != null ? animationCurve.Evaluate(factor) : factor); }
	protected abstract void OnUpdate(float factor);

	// Gets or adds the tween on go and starts it from 0; a duration of 0 or less sets the end value at once.
	protected static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>() ?? go.AddComponent<T>();
		comp.duration = duration;
		comp.delay = 0f;
		comp.animationCurve = null;
		comp.mFactor = 0f;
		comp.mDirection = 1f;
		comp.mStarted = false;
		comp.enabled = true;
		return comp;
	}
	protected static T Finish<T>(T comp) where T : UITweener
	{
		if (comp.duration > 0f) return comp;
		comp.mFactor = 1f;
		comp.Sample(1f);
		comp.enabled = false;
		return comp;
	}
}

// Fades the widget on its object (or its panel, or else the first widget below it).
public class TweenAlpha : UITweener
{
	public float from = 1f, to = 1f;

	public float value
	{
		get
		{
			var panel = GetComponent<UIPanel>();
			var widget = Widget();
			return widget != null ? widget.alpha : panel != null ? panel.alpha : 1f;
		}
		set
		{
			var widget = Widget();
			if (widget != null) widget.alpha = value;
			else { var panel = GetComponent<UIPanel>(); if (panel != null) panel.alpha = value; }
		}
	}

	UIWidget Widget()
	{
		var widget = GetComponent<UIWidget>();
		if (widget == null && GetComponent<UIPanel>() == null) widget = GetComponentInChildren<UIWidget>();
		return widget;
	}

	protected override void OnUpdate(float f) { value = Mathf.Lerp(from, to, f); }

	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		var comp = Begin<TweenAlpha>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;
		return Finish(comp);
	}
}

// Colours the widget on its object (or the first widget below it).
public class TweenColor : UITweener
{
	public Color from = Color.white, to = Color.white;

	UIWidget Widget() { return GetComponent<UIWidget>() ?? GetComponentInChildren<UIWidget>(); }
	public Color value
	{
		get { var w = Widget(); return w != null ? w.color : Color.white; }
		set { var w = Widget(); if (w != null) w.color = value; }
	}

	protected override void OnUpdate(float f) { value = Color.Lerp(from, to, f); }

	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		var comp = Begin<TweenColor>(go, duration);
		comp.from = comp.value;
		comp.to = color;
		return Finish(comp);
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one, to = Vector3.one;

	public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

	protected override void OnUpdate(float f) { value = from + (to - from) * f; }

	public void SetStartToCurrentValue() { from = value; }
	public void SetEndToCurrentValue() { to = value; }

	public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
	{
		var comp = Begin<TweenScale>(go, duration);
		comp.from = comp.value;
		comp.to = scale;
		return Finish(comp);
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from, to;

	public Vector3 value { get { return transform.localPosition; } set { transform.localPosition = value; } }

	protected override void OnUpdate(float f) { value = from + (to - from) * f; }
}
