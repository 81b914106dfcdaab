/*
 * Keeps the camera looking at this object's position every frame.
 */
using UnityEngine;

public class TutorialCameraAnchor : MonoBehaviour
{

	void Update ()
	{
		CameraManager.LookAtWorldPos(transform.position);
	}
	

}
