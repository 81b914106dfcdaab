/*
 * Clears color on the first render only, then depth-only each render so drawing accumulates,
 * unless NoClearAfterStart is set.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class AutoClearRT : MonoBehaviour {
	public bool NoClearAfterStart;
	// Use this for initialization
	void Start () {
		GetComponent<Camera>().clearFlags = CameraClearFlags.SolidColor;
	}
	
	void OnPostRender () {
		if (!NoClearAfterStart) {
			GetComponent<Camera>().clearFlags = CameraClearFlags.Depth;
		}
	}
}
