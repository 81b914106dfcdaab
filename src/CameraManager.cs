/*
 * Moves the main camera through a rigidbody proxy. A target position is chosen, either ahead of
 * the local player in player mode or by the static calls. FixedUpdate steers the proxy's velocity
 * toward that target, and the camera eases toward the proxy. Targets pass through LookAt, which
 * keeps the camera's offset and clamps its ground point inside the constraint renderer's bounds.
 * All static members go through the instance stored in This by Awake.
 */
using UnityEngine;

public class CameraManager : MonoBehaviour 
{
	/// <summary>
	/// Set in Awake, so any static member used before that throws a NullReferenceException.
	/// </summary>
	public static CameraManager This;
	public GameObject phontomePrefab;
	private GameObject _myPhontome;
	
	public GameObject playerModeConstrain;
	public GameObject constaint;
	private Vector3 min;
	private Vector3 max;
	
	public static bool playerModeAvailable = true;
	
	private static bool _tacticModeAvailable = true;
	public static bool tacticModeAvailable
	{
		get{return _tacticModeAvailable;}
		// Any assignment, even true, turns tactics mode off. Awake assigns This before setting
		// this, so the call is valid there.
		set
		{
			_tacticModeAvailable = value;
			This.tacticsMode = false;
		}
	}
	[HideInInspector]
	public bool tacticsMode; 
	
	public float moveDirectionOffcet = 3.0f;
	
	public float minSize;
	public float maxSize;
	
	public float minFOV;
	public float maxFOV;
	
	public float followSpeed;
	public float followSpeedWhenTactic; 
	
	[HideInInspector]
	public Vector3 cameraOffset;
	private Vector3 targetPosition; 
	public static Vector3		lastTargetPosition	{ get {return This.targetPosition;} } 
	
	/// <summary>
	/// Sets the target without offset or clamping. In player mode FixedUpdate overwrites the target
	/// every step, so this lasts only in tactics mode or when playerModeAvailable is false.
	/// </summary>
	public static void MoveCameraTo(Vector3 pos)
	{
		This.targetPosition = pos;
	}
	
	public static void LookAtWorldPos(Vector3 pos)
	{
		This.targetPosition = This.LookAt(pos);
	}
	
	public static Vector3 Constraint(Vector3 pos)
	{
		if(This.constaint == null)
		{
			return pos;
		}
		// The horizontal half-extent is scaled by how far the view is turned from the x axis; if
		// forward is perpendicular to x, the dot is 0 and the unscaled size is used.
		float dotH = Mathf.Abs(Vector3.Dot(This.transform.forward, Vector3.right));
		float offsetH = dotH > 0f ? Camera.main.orthographicSize / dotH : Camera.main.orthographicSize;
		// Half-extent along z: for example, size 5 and aspect 1.6 give 8, so with min.z 0 a
		// position at z 3 becomes z 8.
		float offsetV = Camera.main.orthographicSize * Camera.main.aspect;
		
		Vector3 retPos = pos;
		
		if((pos.x - offsetH) < This.min.x)
		{
			retPos.x = This.min.x + offsetH;
		}
		
		// If the area is narrower than twice offsetH, both checks fire and this upper clamp,
		// applied second, wins.
		if((pos.x + offsetH) > This.max.x)
		{
			retPos.x = This.max.x - offsetH;
		}
		
		if ((pos.z - offsetV) < This.min.z)
		{
			retPos.z = This.min.z + offsetV;
		}
		
		if((pos.z + offsetV) > This.max.z)
		{
			retPos.z = This.max.z - offsetV;
		}		
		return retPos;
	}
	
	void Awake()
	{
		This = this;
		playerModeAvailable = true;
		tacticModeAvailable = true;
		cameraOffset = transform.position - Vector3.zero;
		tacticsMode = false;
		this.targetPosition = transform.position;
	}
	
	private Vector3	facingDir	= Vector3.zero;
	private Vector3 curentVelocity = Vector3.zero;
	
	public void Start () 
	{
		if(constaint != null)
		{
			// Bounds are read once in Start, so later moves of the constraint object are not seen.
			min = constaint.GetComponent<Renderer>().bounds.min;
			max = constaint.GetComponent<Renderer>().bounds.max;
		}
		cameraOffset = transform.position - Vector3.zero;
		// The camera snaps onto the player before the proxy is created at the same spot, so it
		// does not glide in from its scene position.
		transform.position = this.LookAt(Player.localPlayer.transform.position);
		if(_myPhontome != null) Destroy(_myPhontome);
		_myPhontome = Instantiate(phontomePrefab, transform.position, Quaternion.identity) as GameObject;
	}
	
	/// <summary>
	/// Casts a ray along the camera's forward direction from at plus the offset onto the y=0 plane,
	/// clamps that hit point, and moves the camera back by the amount of the clamp. For example, a
	/// hit at x 12 clamped to 10 gives pos.x 2, so the result x is at.x + offset.x - 2.
	/// </summary>
	Vector3 LookAt(Vector3 at)
	{
		var plane = new Plane(Vector3.up, Vector3.zero);
		Vector3 targetCross = PlayerInputController.PlaneRayIntersection(plane, new Ray(at + cameraOffset, transform.forward));
		
		Vector3 pos = targetCross - Constraint(targetCross);
		
		return (at + cameraOffset - pos);
	}

	void Update()
	{
	}
	
	void FixedUpdate()
	{
		if (tacticsMode)
		{
			// The player-mode constraint object is active only outside tactics mode.
			if (playerModeConstrain.activeSelf) playerModeConstrain.SetActive(false);
		}
		else
		{
			if (!playerModeConstrain.activeSelf) playerModeConstrain.SetActive(true);
		}

		if(!tacticsMode 
			 		&& playerModeAvailable) 
		{
				Vector3 facingDirection = Vector3.zero;
				
				facingDirection = Player.localPlayer.moveController.facingDirection * moveDirectionOffcet;
							
				// The lead vector is smoothed with a smoothing time of 0.75 seconds, so the camera
				// drifts ahead in the direction the player faces instead of jumping there.
				facingDir = Vector3.SmoothDamp(facingDir, facingDirection, ref curentVelocity, 0.75f);
				
		
				this.targetPosition = LookAt(Player.localPlayer.transform.position + facingDir);					
		}

		float speed = tacticsMode ? followSpeedWhenTactic : followSpeed;
		Vector3 dir = this.targetPosition - _myPhontome.transform.position;
		
		// Velocity is proportional to the remaining distance. For example, distance 2, speed 5 and
		// a step of 1/60 give 2*4*5*(1/60)*60 = 40.
		_myPhontome.GetComponent<Rigidbody>().velocity = dir * 4.0f * speed * Time.deltaTime * 60.0f;
	
		// Each step closes the fraction speed*deltaTime of the gap between the camera and the
		// proxy.
		transform.position = Vector3.Lerp(transform.position,
										_myPhontome.transform.position, speed * Time.deltaTime);
		

	}
	
	/// <summary>
	/// Moves the proxy and the camera at once, keeping the proxy's height; the camera also takes
	/// that height.
	/// </summary>
	public static void TeleportTo(Vector3 pos)
	{
		This.targetPosition = pos;
		This._myPhontome.transform.position = new Vector3(pos.x,
		                                        This._myPhontome.transform.position.y, pos.z);
		This.transform.position = This._myPhontome.transform.position;
	}
	private Vector3 m1;
	private Vector3 m2;
	void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawLine(m1, m2);
	}
}
