using UnityEngine;

public class MenuCharacterRotator : MonoBehaviour
{
	public MenuCharacterAnimCtrl charAnimCtrl;
    private bool track = false;

    private Vector3 _lastMousePos;

    void OnPress( bool isPressed )
    {
#if !UNITY_WEBGL
        if( !track && isPressed )
        {
            track = true;
            _lastMousePos = Input.mousePosition;
        }
#endif
    }

    float currentSpeed;

    public float speed = 1.0f;	
	void Update () {
#if !UNITY_WEBGL
        if ( Input.GetMouseButtonUp(0) )
        {
            track = false;
        }

        Mathf.SmoothDamp(currentSpeed, track ? -(Input.mousePosition - _lastMousePos).x : 0.0f, ref currentSpeed, track ? 1.0f : 2.75f);

        _lastMousePos = Input.mousePosition;
		charAnimCtrl.getPlayer.transform.Rotate( Vector3.up, currentSpeed*speed );
#endif
    }
}
