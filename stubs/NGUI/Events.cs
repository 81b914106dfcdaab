// Stand-in for NGUI's EventDelegate, UIButton and UICamera (UI asset not shipped): callbacks, button clicks and colours, events sent by SendMessage.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	Callback mCallback;

	public EventDelegate() { }
	public EventDelegate(Callback call)
	{
		mCallback = call;
		// A script's method is also kept by name, so that a copied object calls its own copy.
		mTarget = call == null ? null : call.Target as MonoBehaviour;
		mMethodName = mTarget == null ? null : call.Method.Name;
	}
	public EventDelegate(MonoBehaviour target, string methodName) { mTarget = target; mMethodName = methodName; }

	public void Execute()
	{
		if (mCallback != null) { mCallback(); return; }
		if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return;
		for (var t = mTarget.GetType(); t != null; t = t.BaseType)
		{
			var m = t.GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			if (m == null) continue;
			try { m.Invoke(mTarget, null); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			return;
		}
		Debug.LogError("EventDelegate: " + mTarget.GetType().Name + " has no method " + mMethodName + "()");
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		foreach (var d in list.ToArray()) if (d != null) d.Execute();
	}
}

public class UIButton : MonoBehaviour
{
	enum State { Normal, Hover, Pressed, Disabled }

	// The object whose widget takes the state colours (and whose sprite the normal sprite); this one when unset.
	public GameObject tweenTarget;
	public Color hover = Color.white;
	public Color pressed = new Color(0.7f, 0.7f, 0.7f, 1f);
	public Color disabledColor = Color.gray;
	public float duration = 0.2f;
	public List<EventDelegate> onClick = new List<EventDelegate>();

	[SerializeField] Color mDefaultColor = Color.white;
	[SerializeField] string mNormalSprite;
	[SerializeField] bool mInitDone;
	State mState = State.Normal;

	// The normal colour, read from the target widget when the button starts.
	public Color defaultColor { get { Init(); return mDefaultColor; } set { Init(); mDefaultColor = value; } }

	public string normalSprite
	{
		get { Init(); return mNormalSprite; }
		set
		{
			Init();
			mNormalSprite = value;
			var sprite = tweenTarget == null ? null : tweenTarget.GetComponent<UISprite>();
			if (sprite != null && mState != State.Disabled) sprite.spriteName = value;
		}
	}

	// Takes clicks: the script is enabled and its collider (when it has one) too.
	public bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			var col = GetComponent<Collider>();
			return col == null || col.enabled;
		}
		set
		{
			if (isEnabled == value) return;
			var col = GetComponent<Collider>();
			if (col != null) col.enabled = value; else enabled = value;
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	void Init()
	{
		if (tweenTarget == null) tweenTarget = gameObject;
		if (mInitDone) return;
		mInitDone = true;
		var widget = tweenTarget.GetComponent<UIWidget>();
		if (widget != null) mDefaultColor = widget.color;
		var sprite = tweenTarget.GetComponent<UISprite>();
		if (sprite != null && string.IsNullOrEmpty(mNormalSprite)) mNormalSprite = sprite.spriteName;
	}

	void Awake() { Init(); }
	void OnEnable() { SetState(isEnabled ? State.Normal : State.Disabled, true); }

	void OnHover(bool isOver) { if (isEnabled) SetState(isOver ? State.Hover : State.Normal, false); }
	void OnPress(bool isPressed) { if (isEnabled) SetState(isPressed ? State.Pressed : State.Normal, false); }
	void OnClick() { if (isEnabled) EventDelegate.Execute(onClick); }

	void SetState(State state, bool instant)
	{
		mState = state;
		UpdateColor(!instant);
		if (state == State.Normal && !string.IsNullOrEmpty(mNormalSprite))
		{
			var sprite = tweenTarget.GetComponent<UISprite>();
			if (sprite != null) sprite.spriteName = mNormalSprite;
		}
	}

	// Gives the target widget the colour of the current state: by a TweenColor, or at once when false.
	public void UpdateColor(bool shouldTween)
	{
		Init();
		Color c = mState == State.Hover ? hover : mState == State.Pressed ? pressed : mState == State.Disabled ? disabledColor : mDefaultColor;
		if (shouldTween) { TweenColor.Begin(tweenTarget, duration, c); return; }
		var tween = tweenTarget.GetComponent<TweenColor>();
		if (tween != null) tween.enabled = false;
		var widget = tweenTarget.GetComponent<UIWidget>();
		if (widget != null) widget.color = c;
	}
}

public class UICamera : MonoBehaviour
{
	public delegate void VectorDelegate(GameObject go, Vector2 delta);

	// Called for every OnDrag that is sent, with the dragged object and the pointer's move in pixels.
	static UICamera() { Host.resetting += () => { onDrag = null; hoveredObject = null; lastHit = new RaycastHit(); lastTouchPosition = Vector2.zero; }; }
	public static VectorDelegate onDrag;
	public static GameObject hoveredObject;
	// The hit on the object the last event went to (its collider, when it has one).
	public static RaycastHit lastHit;
	// Screen position of the pointer at the last press or click.
	public static Vector2 lastTouchPosition;

	public LayerMask eventReceiverMask = -1;
	public float rangeDistance = -1f;

	// The event camera sees every press, on a widget or on the game layer: lastTouchPosition follows the pointer.
	void Update()
	{
		if (Input.touchCount > 0) lastTouchPosition = Input.GetTouch(0).position;
		else if (Input.GetMouseButton(0)) lastTouchPosition = Input.mousePosition;
	}

	public Camera cachedCamera { get { return GetComponent<Camera>(); } }
	// The camera of the first active UICamera.
	public static Camera mainCamera { get { var c = FindObjectOfType<UICamera>(); return c == null ? null : c.cachedCamera; } }

	// Sends an event to an active object as NGUI does: SendMessage, no receiver required.
	// The host's click is Notify(go, "OnPress", true), Notify(go, "OnPress", false), Notify(go, "OnClick", null).
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go == null || !go.activeInHierarchy) return;
		lastHit = new RaycastHit { collider = go.GetComponent<Collider>(), point = go.transform.position };
		if (funcName == "OnPress" || funcName == "OnClick") lastTouchPosition = Input.mousePosition;
		if (funcName == "OnHover") hoveredObject = obj is bool && (bool)obj ? go : hoveredObject == go ? null : hoveredObject;
		else if (funcName == "OnPress" && obj is bool && (bool)obj) hoveredObject = go;
		go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
		if (funcName == "OnDrag" && onDrag != null && obj is Vector2) onDrag(go, (Vector2)obj);
	}
}
