// Stand-in for NGUI's UIRoot, UIPanel, UIScrollView, UIDragScrollView, SpringPanel and UIGrid (UI asset not shipped): clip, drag, spring, grid layout.
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public int manualWidth = 1280;
	public int manualHeight = 720;

	// Height of the screen in UI units (the root keeps a fixed height).
	public int activeHeight { get { return manualHeight; } }

	// UI units per screen pixel below this object.
	internal static float UnitsPerPixel(GameObject go)
	{
		var root = NGUITools.FindInParents<UIRoot>(go);
		return root == null || Screen.height <= 0 ? 1f : (float)root.activeHeight / Screen.height;
	}
}

public class UIPanel : MonoBehaviour
{
	// Clip region in this object's local space: centre and size (no clipping while the size is zero).
	// clipOffset moves with the panel's content so that the region stays in place (see MoveBy).
	public Vector2 clipCenter, clipSize, clipOffset;
	[SerializeField] float mAlpha = 1f;

	public float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
	public UIRoot root { get { return NGUITools.FindInParents<UIRoot>(gameObject); } }

	internal bool clips { get { return clipSize.x > 0f && clipSize.y > 0f; } }
	internal Vector2 clipMin { get { return clipCenter + clipOffset - clipSize * 0.5f; } }
	internal Vector2 clipMax { get { return clipCenter + clipOffset + clipSize * 0.5f; } }

	internal bool IsVisible(UIWidget w)
	{
		if (!clips) return true;
		Vector2 min, max;
		w.GetCorners(transform, out min, out max);
		Vector2 a = clipMin, b = clipMax;
		return max.x > a.x && min.x < b.x && max.y > a.y && min.y < b.y;
	}

	// Moves the panel (with its content) in its parent while its clip region stays where it is.
	internal static void MoveBy(GameObject go, Vector3 offset)
	{
		go.transform.localPosition += offset;
		var panel = go.GetComponent<UIPanel>();
		if (panel != null) panel.clipOffset -= new Vector2(offset.x, offset.y);
	}
}

public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Vertical, Unrestricted }
	public delegate void OnDragNotification();

	public Movement movement = Movement.Horizontal;
	public OnDragNotification onDragStarted, onDragFinished, onMomentumMove;

	Vector3 mMomentum;
	bool mPressed, mDragStarted;

	// The last drag step in world space; after release it carries on and fades out.
	public Vector3 currentMomentum { get { return mMomentum; } set { mMomentum = value; } }
	public bool isDragging { get { return mPressed && mDragStarted; } }

	// Bounds are measured from the widgets whenever they are needed, so there is nothing kept to drop.
	public void InvalidateBounds() { }

	public void MoveRelative(Vector3 relative) { UIPanel.MoveBy(gameObject, relative); }

	public void Press(bool pressed)
	{
		if (pressed)
		{
			mMomentum = Vector3.zero;
			mPressed = true;
			mDragStarted = false;
			var spring = GetComponent<SpringPanel>();
			if (spring != null) spring.enabled = false;
			return;
		}
		bool wasDragging = isDragging;
		mPressed = false;
		mDragStarted = false;
		if (wasDragging && onDragFinished != null) onDragFinished();
		if (mMomentum.sqrMagnitude < 0.01f) RestrictWithinBounds(false);
	}

	// A drag step of the pointer in screen pixels (from UIDragScrollView).
	public void Drag(Vector2 delta)
	{
		if (!mPressed || !enabled) return;
		if (!mDragStarted)
		{
			mDragStarted = true;
			if (onDragStarted != null) onDragStarted();
			if (!mPressed) return;
		}
		Vector3 offset = Allowed(delta * UIRoot.UnitsPerPixel(gameObject));
		MoveRelative(offset);
		var parent = transform.parent;
		mMomentum = parent == null ? offset : parent.TransformPoint(offset) - parent.TransformPoint(Vector3.zero);
	}

	void LateUpdate()
	{
		if (mPressed || mMomentum == Vector3.zero) return;
		var parent = transform.parent;
		Vector3 step = parent == null ? mMomentum : parent.InverseTransformPoint(mMomentum) - parent.InverseTransformPoint(Vector3.zero);
		MoveRelative(step);
		mMomentum *= (float)System.Math.Exp(-9f * RealTime.deltaTime);
		if (onMomentumMove != null) onMomentumMove();
		if (mMomentum.sqrMagnitude < 0.01f)
		{
			mMomentum = Vector3.zero;
			var spring = GetComponent<SpringPanel>();
			if (spring == null || !spring.enabled) RestrictWithinBounds(false);
		}
	}

	// Moves the content back inside the clip region (at once, or by a spring); tells whether it had to.
	public bool RestrictWithinBounds(bool instant)
	{
		Vector2 cMin, cMax;
		var panel = GetComponent<UIPanel>();
		if (panel == null || !panel.clips || !ContentBounds(out cMin, out cMax)) return false;
		Vector2 aMin = panel.clipMin, aMax = panel.clipMax;
		var offset = Allowed(new Vector2(Constrain(cMin.x, cMax.x, aMin.x, aMax.x, false), Constrain(cMin.y, cMax.y, aMin.y, aMax.y, true)));
		if (offset.sqrMagnitude < 0.0001f) return false;
		mMomentum = Vector3.zero;
		if (instant) MoveRelative(offset);
		else SpringPanel.Begin(gameObject, transform.localPosition + offset, 13f);
		return true;
	}

	// Puts the content's top left corner at the clip region's top left corner.
	public void ResetPosition()
	{
		Vector2 cMin, cMax;
		var panel = GetComponent<UIPanel>();
		if (panel == null || !panel.clips || !ContentBounds(out cMin, out cMax)) return;
		mMomentum = Vector3.zero;
		MoveRelative(Allowed(new Vector2(panel.clipMin.x - cMin.x, panel.clipMax.y - cMax.y)));
	}

	// Content that fits is aligned to the left (top); larger content may not leave a gap at either edge.
	static float Constrain(float cMin, float cMax, float aMin, float aMax, bool toMax)
	{
		if (cMax - cMin <= aMax - aMin) return toMax ? aMax - cMax : aMin - cMin;
		if (cMin > aMin) return aMin - cMin;
		if (cMax < aMax) return aMax - cMax;
		return 0f;
	}

	Vector3 Allowed(Vector2 v)
	{
		if (movement == Movement.Horizontal) v.y = 0f;
		else if (movement == Movement.Vertical) v.x = 0f;
		return new Vector3(v.x, v.y, 0f);
	}

	bool ContentBounds(out Vector2 min, out Vector2 max)
	{
		min = new Vector2(float.MaxValue, float.MaxValue);
		max = new Vector2(float.MinValue, float.MinValue);
		bool any = false;
		foreach (var w in GetComponentsInChildren<UIWidget>())
		{
			Vector2 a, b;
			w.GetCorners(transform, out a, out b);
			min = new Vector2(Mathf.Min(min.x, a.x), Mathf.Min(min.y, a.y));
			max = new Vector2(Mathf.Max(max.x, b.x), Mathf.Max(max.y, b.y));
			any = true;
		}
		return any;
	}
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	UIScrollView Find()
	{
		if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
		return scrollView;
	}

	void OnPress(bool pressed) { var sv = Find(); if (sv != null && enabled && sv.enabled) sv.Press(pressed); }
	void OnDrag(Vector2 delta) { var sv = Find(); if (sv != null && enabled) sv.Drag(delta); }
}

public class SpringPanel : MonoBehaviour
{
	public Vector3 target;
	public float strength = 10f;

	// Springs the panel on go to a local position; the clip region stays in place as it moves.
	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		var sp = go.GetComponent<SpringPanel>() ?? go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		var sv = go.GetComponent<UIScrollView>();
		if (sv != null) sv.currentMomentum = Vector3.zero;
		return sp;
	}

	void Update()
	{
		Vector3 before = transform.localPosition;
		Vector3 after = Vector3.Lerp(before, target, 1f - (float)System.Math.Exp(-strength * RealTime.deltaTime));
		if ((after - target).sqrMagnitude < 0.0001f) { after = target; enabled = false; }
		UIPanel.MoveBy(gameObject, after - before);
	}
}

public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }
	public delegate void OnReposition();

	public Arrangement arrangement = Arrangement.Horizontal;
	// Cells per row (per column when vertical); 0 = one line.
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	// Set to lay the children out again on the next Update.
	public bool repositionNow;
	public OnReposition onReposition;

	void Start() { Reposition(); }
	void Update() { if (repositionNow) { repositionNow = false; Reposition(); } }

	// The active children in their order.
	public List<Transform> GetChildList()
	{
		var list = new List<Transform>();
		foreach (Transform t in transform) if (t.gameObject.activeSelf) list.Add(t);
		return list;
	}

	public Transform GetChild(int index)
	{
		var list = GetChildList();
		return index >= 0 && index < list.Count ? list[index] : null;
	}

	public void AddChild(Transform t)
	{
		if (t == null) return;
		t.parent = transform;
		ResetPosition(GetChildList());
	}

	// Lays the others out without it; it stays a child until it is moved or destroyed.
	public bool RemoveChild(Transform t)
	{
		var list = GetChildList();
		if (!list.Remove(t)) return false;
		ResetPosition(list);
		return true;
	}

	public void Reposition()
	{
		ResetPosition(GetChildList());
		if (onReposition != null) onReposition();
	}

	void ResetPosition(List<Transform> list)
	{
		for (int i = 0; i < list.Count; i++)
		{
			int along = maxPerLine > 0 ? i % maxPerLine : i;
			int across = maxPerLine > 0 ? i / maxPerLine : 0;
			float z = list[i].localPosition.z;
			list[i].localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * along, -cellHeight * across, z)
				: new Vector3(cellWidth * across, -cellHeight * along, z);
		}
	}
}
