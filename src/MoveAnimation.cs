/*
 * Movement clip data: Init flattens the authored velocity to the horizontal plane and caches its
 * magnitude and horizontal angle.
 */
using UnityEngine;

[System.Serializable]
public class MoveAnimation 
{
	public AnimationClip  clip;
	public Vector3		  velocity;
	
	[HideInInspector]
	public float		  weight;
	[HideInInspector]
	public bool			  currentBest;
	[HideInInspector]
	public float		  speed;
	[HideInInspector]
	public float		  angle;

	
	
	public void Init()
	{
		velocity.y = 0;
		speed = velocity.magnitude;
        angle = MathFS.HorizontalAngle(velocity);
	}
}
