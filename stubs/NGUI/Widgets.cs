// Stand-in for NGUI's UIWidget, UISprite, UITexture and UILabel (UI asset not shipped): size, colour, sprite, fill and text; nothing is drawn.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth;
	[SerializeField] protected Pivot mPivot = Pivot.Center;

	public Color color { get { return mColor; } set { mColor = value; } }
	public float alpha { get { return mColor.a; } set { mColor.a = value; } }
	public int width { get { return mWidth; } set { mWidth = Mathf.Max(0, value); } }
	public int height { get { return mHeight; } set { mHeight = Mathf.Max(0, value); } }
	public int depth { get { return mDepth; } set { mDepth = value; } }
	// Sets the pivot without moving the widget.
	public Pivot rawPivot { get { return mPivot; } set { mPivot = value; } }

	// Nothing is drawn, so there is no geometry to rebuild.
	public void MarkAsChanged() { }

	// Shown: active, enabled, not faded out, and inside its panel's clip region.
	public bool isVisible
	{
		get
		{
			if (!isActiveAndEnabled) return false;
			var panel = GetComponentInParent<UIPanel>();
			if (mColor.a * (panel != null ? panel.alpha : 1f) <= 0.001f) return false;
			return panel == null || panel.IsVisible(this);
		}
	}

	// The widget's rectangle in the local space of another transform.
	internal void GetCorners(Transform space, out Vector2 min, out Vector2 max)
	{
		int p = (int)mPivot;
		float px = (p % 3) * 0.5f, py = 1f - (p / 3) * 0.5f;
		float x0 = -px * mWidth, y0 = -py * mHeight;
		min = new Vector2(float.MaxValue, float.MaxValue);
		max = new Vector2(float.MinValue, float.MinValue);
		for (int i = 0; i < 4; i++)
		{
			var corner = new Vector3(x0 + (i % 2) * mWidth, y0 + (i / 2) * mHeight, 0f);
			Vector3 v = space.InverseTransformPoint(transform.TransformPoint(corner));
			min = new Vector2(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y));
			max = new Vector2(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y));
		}
	}
}

public class UIBasicSprite : UIWidget
{
	public enum Flip { Nothing, Horizontally, Vertically, Both }

	[SerializeField] protected Flip mFlip = Flip.Nothing;
	[SerializeField] protected float mFillAmount = 1f;

	public Flip flip { get { return mFlip; } set { mFlip = value; } }
	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}

public class UISprite : UIBasicSprite
{
	[SerializeField] string mSpriteName;

	public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
}

public class UITexture : UIBasicSprite
{
	[SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);

	public Rect uvRect { get { return mRect; } set { mRect = value; } }
}

public class UILabel : UIWidget
{
	[SerializeField] string mText = "";
	[SerializeField] int mFontSize = 16;

	public string text { get { return mText; } set { mText = value ?? ""; } }
	public int fontSize { get { return mFontSize; } set { mFontSize = Mathf.Max(0, value); } }
	// The size the text is drawn at; no text is laid out here, so it is never shrunk to fit.
	public int finalFontSize { get { return mFontSize; } }
}
