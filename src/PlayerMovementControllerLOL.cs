using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class PlayerMovementControllerLOL : Photon.MonoBehaviour {
	/**
 		Control Variables
 	**/
	public Vector3	movementDirection;
	public Vector3	movementTarget;
	public Vector3	facingDirection;
	public bool		isEnabled = true;
	public float	walkingSpeed = 5.0f;				//walking speed... DOH!
	public float	walkingSnappyness = 50;				//how fast we should reach our target speed
	public float	turningSmoothing = 0.3f; 			//how fast we should turn to our target

	void Start () 
	{
	}

	void FixedUpdate () 
	{
		
		if(!isEnabled)
        {
            return;
        }

		if(photonView.isMine)
		{
			// The velocity change needed to reach the target speed. Acceleration mode ignores
			// mass, e.g. dv 2 with snappiness 50 pushes at 100.
			Vector3 tv = movementDirection * walkingSpeed;
			Vector3 dv = tv - GetComponent<Rigidbody>().velocity;
			
			// With gravity on, the vertical difference is dropped so falling is left to gravity.
			if(GetComponent<Rigidbody>().useGravity)
			{
				dv.y = 0;
			}
			
			GetComponent<Rigidbody>().AddForce( dv * walkingSnappyness, ForceMode.Acceleration );
		}
		else
		{
			// Zero is treated as no network update received yet.
			if(correctPlayerPos == Vector3.zero)
				return;
			
			// Within 4 units the object eases toward the received pose; farther away it snaps.
			if(Vector3.Distance(correctPlayerPos, transform.position) < 4)
			{
				transform.position = Vector3.Lerp(transform.position, correctPlayerPos, Time.deltaTime * 5);
				transform.rotation = Quaternion.Lerp(transform.rotation, correctPlayerRot, Time.deltaTime * 5);
			}
			else
			{
				transform.position = correctPlayerPos;
				transform.rotation = correctPlayerRot;
			}
		}
	}
	
	private static float AngleAroundAxis(Vector3 dirA, Vector3 dirB, Vector3 axis)
	{
	    dirA = dirA - Vector3.Project(dirA, axis);
	    dirB = dirB - Vector3.Project(dirB, axis);
	    float angle = Vector3.Angle(dirA, dirB);
	    return angle * (Vector3.Dot(axis, Vector3.Cross(dirA, dirB)) < 0 ? -1 : 1);
	}


	private Vector3 correctPlayerPos = Vector3.zero; //We lerp towards this
	private Quaternion correctPlayerRot = Quaternion.identity; //We lerp towards this
	
	/// <summary>
	/// Reads must follow the write order: position, then rotation.
	/// </summary>
	public void OnPhotonSerializeViewImpl(PhotonStream stream, PhotonMessageInfo info) 
	{
		if(stream.isWriting)
		{
			//We own this player: send the others our data
			stream.SendNext(transform.position);
			stream.SendNext(transform.rotation);
		}
		else
		{
			//Network player, receive data
			correctPlayerPos = (Vector3)stream.ReceiveNext();
			correctPlayerRot = (Quaternion)stream.ReceiveNext();
		}
	}
}
