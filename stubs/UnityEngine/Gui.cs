// Stand-in for Unity's immediate-mode GUI, GUI elements and Gizmos (engine not rebuilt): drawing is a no-op;
// elements keep what is set; buttons answer from the stand-in's mouse.
namespace UnityEngine
{
	public class GUIContent
	{
		public string text = "";
		public GUIContent(string text) { this.text = text; }
	}

	public static class GUI
	{
		// GUI coordinates run from the top left of the screen.
		static Vector2 MouseInGui { get { return new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y); } }
		// True while the left mouse button is held over the button.
		public static bool RepeatButton(Rect position, GUIContent content) { return Input.GetMouseButton(0) && position.Contains(MouseInGui); }
		public static void DrawTexture(Rect position, Texture image) { }
		public static void BeginGroup(Rect position) { }
		public static void EndGroup() { }
	}

	public static class GUIUtility
	{
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint) { }
	}

	// Screen rectangle: the transform's x, y as a viewport point plus pixelInset, grown by the scale times the screen.
	public class GUITexture : Behaviour
	{
		public Texture texture;
		public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		public Rect pixelInset;

		public Rect GetScreenRect()
		{
			Vector3 p = transform.position, s = transform.localScale;
			float w = s.x * Screen.width, h = s.y * Screen.height;
			return new Rect(p.x * Screen.width - w * 0.5f + pixelInset.x, p.y * Screen.height - h * 0.5f + pixelInset.y, w + pixelInset.width, h + pixelInset.height);
		}
		public bool HitTest(Vector3 screenPosition) { return enabled && gameObject.activeInHierarchy && GetScreenRect().Contains(screenPosition); }
	}

	public class GUIText : Behaviour
	{
		public string text = "";
	}

	public static class Gizmos
	{
		public static Color color;
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
	}
}
