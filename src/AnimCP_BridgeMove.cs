/*
 * Slides the object from its start position along moveDistance in step with the capture point's
 * captured percent, skipping updates while the bridge is hidden by fog of war.
 */
using UnityEngine;

public class AnimCP_BridgeMove : MonoBehaviour 
{
    public Vector3 moveDistance;
    public CapturePoint capturePoint;
    Vector3 startPosition;
    Bridge _bridge;


	void Start () 
    {
        startPosition = transform.position;
        _bridge = capturePoint.GetComponent<Bridge>();
        if (_bridge == null)
        {
            Debug.LogError("NO BRIDGE! " + name);
        }
	}


	void Update () 
    {
        if (capturePoint == null) return;
        if(_bridge.isFogOfWarInvisible) return;
        // The position is absolute, so it catches up at once after a hidden stretch; 50 percent
        // with moveDistance (0,-2,0) puts it 1 unit below the start.
        transform.position = startPosition + moveDistance * (capturePoint.capturedPercent / 100.0f);
	}
}
