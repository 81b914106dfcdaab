/*
 * Rotates the object by rotateSpeed every frame while the capture percent keeps changing, and
 * keeps doing so for rotateInertyTime seconds after the last change. Rotation gathered while the
 * bridge is fog-of-war invisible is kept in delayedRotate and applied in one step once it is
 * visible again.
 */
using UnityEngine;

public class AnimCP_BridgeRotate : MonoBehaviour 
{
    public CapturePoint capturePoint;
    public Vector3 rotateSpeed;
    public float rotateInertyTime = 0.2f;

    float _lastCapturePercent;
    float _rotateTime;
    Bridge _bridge;
    Vector3 delayedRotate = Vector3.zero;


    void Start () 
    {
	    _lastCapturePercent = capturePoint.capturedPercent;
        _bridge = capturePoint.GetComponent<Bridge>();
        if (_bridge == null)
        {
            Debug.LogError("NO BRIDGE! " + name);
        }
	}
	

	void Update () 
    {
	    if(capturePoint == null) return;
        if(_lastCapturePercent != capturePoint.capturedPercent)
        {
            _lastCapturePercent = capturePoint.capturedPercent;
            // With the default 0.2, a change seen at time 10 keeps the rotation going until time
            // 10.2.
            _rotateTime = Time.time + rotateInertyTime;
        }
        if(_rotateTime >= Time.time)
        {
            delayedRotate += rotateSpeed;
        }

        if (_bridge.isFogOfWarInvisible)
        {
            return;
        }

        if(delayedRotate.magnitude > 0)
        {
            transform.Rotate(delayedRotate);
            delayedRotate = Vector3.zero;
        }
	}
}
