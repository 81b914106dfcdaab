// Stand-in for the SplineController asset script (not shipped): flies its object along the root's child points.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves the object through the children of the spline root, taken in name order ("1", "2", "3"...),
/// on a Catmull-Rom curve in Duration seconds, facing along the motion. Starts when the root is set.
/// </summary>
public class SplineController : MonoBehaviour
{
	public float Duration = 10f;
	public bool debugDraw;

	List<Vector3> points = new List<Vector3>();
	float elapsed;

	public void SetSplineRoot(GameObject root)
	{
		var children = new List<Transform>();
		foreach (Transform c in root.transform) children.Add(c);
		children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		points.Clear();
		foreach (var c in children) points.Add(c.position);
		elapsed = 0f;
	}

	void Update()
	{
		if (points.Count == 0) return;
		elapsed += Time.deltaTime;
		float t = Duration > 0f ? Mathf.Clamp01(elapsed / Duration) : 1f;
		Vector3 last = transform.position;
		Vector3 next = PointAt(t);
		transform.position = next;
		if ((next - last).sqrMagnitude > 1e-8f)
			transform.rotation = Quaternion.LookRotation(next - last);
		if (debugDraw)
			for (int i = 1; i <= 20; i++) Debug.DrawLine(PointAt((i - 1) / 20f), PointAt(i / 20f), Color.yellow);
		if (t >= 1f) points.Clear();
	}

	/// <summary>Position at t in [0,1]; each segment between two points takes an equal share.</summary>
	Vector3 PointAt(float t)
	{
		int segments = points.Count - 1;
		if (segments == 0) return points[0];
		float f = t * segments;
		int i = Mathf.Min((int)f, segments - 1);
		float u = f - i;
		Vector3 p0 = points[Mathf.Max(i - 1, 0)], p1 = points[i], p2 = points[i + 1], p3 = points[Mathf.Min(i + 2, segments)];
		return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u) + (3f * p1 - p0 - 3f * p2 + p3) * (u * u * u));
	}
}
