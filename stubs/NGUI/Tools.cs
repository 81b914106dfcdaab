// Stand-in for NGUI's NGUITools and RealTime helpers (UI asset not shipped).
using UnityEngine;

public static class NGUITools
{
	// A copy of the prefab under the parent, at its origin, on the parent's layer.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		var go = Object.Instantiate(prefab);
		if (parent != null)
		{
			var t = go.transform;
			t.SetParent(parent.transform, false);
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	// Destroys at the end of the frame; a GameObject leaves its parent at once, so layouts stop counting it.
	public static void Destroy(Object obj)
	{
		if (obj == null) return;
		var go = obj as GameObject;
		if (go != null) go.transform.parent = null;
		Object.Destroy(obj);
	}

	public static bool GetActive(this GameObject go) { return go != null && go.activeInHierarchy; }

	// The nearest T on go or above it, active or not.
	internal static T FindInParents<T>(GameObject go) where T : Component
	{
		for (var t = go == null ? null : go.transform; t != null; t = t.parent)
		{
			var c = t.GetComponent<T>();
			if (c != null) return c;
		}
		return null;
	}
}

// Engine time that game pauses (Time.timeScale) do not slow.
public static class RealTime
{
	public static float time { get { return Time.unscaledTime; } }
	public static float deltaTime { get { return Time.unscaledDeltaTime; } }
}
