/*
 * Moves and turns a networked player. On the owning client, Update calls _FixedUpdate, which turns
 * movementDirection and walkingSpeed into forces passed to PlayerBehaviourController.AddForce,
 * then turns rotationBone toward facingDirection. On other clients, state received in
 * OnPhotonSerializeViewImpl drives SyncPos and the facing. Walking speed is written by
 * PlayerBehaviourController; base speed changes go back through its SetBasikSpeed so modifiers are
 * reapplied.
 */
using UnityEngine;

public class PlayerMovementController : Photon.MonoBehaviour, ILevelingContainer {
	
	public Transform rotationBone;
	[HideInInspector]
	public Vector3 movementDirection;
	[HideInInspector]
	public Vector3 facingDirection;
	[HideInInspector]
	public GameObject targetFacing;
	public LevelingFloat baseWalkingSpeed = new LevelingFloat(5.0f);
	protected float _walkingSpeed = 5.0f;

	public float rotationSpeed = 10.0f;
	public float walkingSnappyness = 50.0f;
	public float turningSmoothing = .3f;

	Vector3 correctPlayerPos = Vector3.zero;
	Quaternion correctPlayerRot = Quaternion.identity;
	Vector3 correctVelocity = Vector3.zero;
	Vector3 correctFacingDir = Vector3.zero;

	public float facingAndForwardAngle {
		get {
			return AngleAroundAxis(transform.forward, facingDirection, Vector3.up);
		}
	}

	public float walkingSpeed {
		get {
			return _walkingSpeed;
		}
	}
    public void SetWalkingSpeed(float value) {
        _walkingSpeed = value;
    }

	public void SetBaseWalkingSpeed(float value) {
		baseWalkingSpeed.baseValue = value;
		GetComponent<PlayerBehaviourController>().SetBasikSpeed((float)baseWalkingSpeed);
	}

	
	bool _playerDisabled = false;
	public bool playerDisabled {
		get {
			return _playerDisabled;
		}
		set {
			_playerDisabled = value;
			if(_playerDisabled) {
				GetComponent<Rigidbody>().velocity = Vector3.zero;
			}
		}
	}
	
	public void InitLeveling(int playerId = 0) {
		UnitBase unitBase = UnitBase.Find(this.gameObject);
		baseWalkingSpeed.playerId = unitBase.playerId;
	}

	/// <summary>
	/// Removes each direction's component along the axis, takes the unsigned angle, and signs it
	/// with the cross product. Example: forward (0,0,1) to right (1,0,0) around up gives 90, and
	/// the cross product (0,1,0) points along up, so the result is +90.
	/// </summary>
	public static float AngleAroundAxis (Vector3 dirA, Vector3 dirB, Vector3 axis) 
	{
		dirA = dirA - Vector3.Project(dirA, axis);
		dirB = dirB - Vector3.Project(dirB, axis);
		
		float angle = Vector3.Angle (dirA, dirB);

		return angle * (Vector3.Dot(axis, Vector3.Cross(dirA, dirB)) < 0 ? -1 : 1);
	}

	public void LookAt(Vector3 dir) {
		facingDirection = dir;


        // A direction within about 10 degrees of straight up has almost no horizontal part, so no
        // turn is attempted.
        if (dir.normalized.y > 0.985f)
            return;

		float angle = AngleAroundAxis(transform.forward, facingDirection, Vector3.up);
		// Turns the full angle at once, while Update turns only a fraction each frame.
		rotationBone.Rotate(new Vector3(0, angle, 0), Space.World);
	}
	
	void Start () {
		movementDirection = Vector2.zero;
		facingDirection = transform.forward;
		InitLeveling(0);
	}
	
	void OnDisable() {
		GetComponent<Rigidbody>().velocity = Vector3.zero;
	}
	
	/// <summary>
	/// A zero position means no network state has arrived yet. Within 4 units the received velocity
	/// is used, and beyond 1 unit the position is also pulled in at a rate rising from 0 at 1 unit
	/// to full at 4; farther away it snaps. Example: distance 2.5 gives t = 1.5 / 3 = 0.5.
	/// </summary>
	void SyncPos() {
		if(correctPlayerPos == Vector3.zero) {
			GetComponent<Rigidbody>().velocity = Vector3.zero;
			return;
		}
		
		float INTERPOLATION_BACK_TIME = 1.0f;
		float spawnSpeedDistance = 4;
		float spawnSpeedValue = 5;
		
		float dist = Vector3.Distance(correctPlayerPos, transform.position);
		if(dist < spawnSpeedDistance) {
			GetComponent<Rigidbody>().velocity = correctVelocity;
			if(dist > INTERPOLATION_BACK_TIME) {
				float t = (dist - 1) / (spawnSpeedDistance - INTERPOLATION_BACK_TIME);
				transform.position = Vector3.Lerp(transform.position, correctPlayerPos, Time.deltaTime * Mathf.Clamp01(t) * spawnSpeedValue);
			}
		} else {
			transform.position = correctPlayerPos;
	 		transform.rotation = correctPlayerRot;
		}
	}

	float _currentLerpSpeed = 0;
	/// <summary>
	/// While moving, speed eases toward walkingSpeed. Without input, braking opposes horizontal
	/// velocity: 0.9 above walking speed, 0.3 above 0.1, and all of what remains below that.
	/// Braking points against the velocity, so PlayerBehaviourController adds it as a plain
	/// velocity change.
	/// </summary>
	void _FixedUpdate() {
		if (playerDisabled) {
			if(!photonView.isMine)
				SyncPos();
			return;
		}

		if (photonView.isMine) {
			if(movementDirection.magnitude > 0) {
                _currentLerpSpeed = Mathf.Lerp(_currentLerpSpeed, walkingSpeed, Time.deltaTime * 10);
                GetComponent<PlayerBehaviourController>().AddForce(movementDirection * _currentLerpSpeed);
			} else {
				Vector3 horition_veclocity = GetComponent<Rigidbody>().velocity;
				horition_veclocity.y = 0;
				
				if(horition_veclocity.magnitude > 0.1f) {
					if(horition_veclocity.magnitude > walkingSpeed)
						GetComponent<PlayerBehaviourController>().AddForce(horition_veclocity.normalized * -0.9f);
					else
						GetComponent<PlayerBehaviourController>().AddForce(horition_veclocity.normalized * -0.3f);
				} else {
					GetComponent<PlayerBehaviourController>().AddForce(horition_veclocity * -1f);
				}
                // Restarting movement resumes from the current horizontal speed, capped at walking
                // speed.
                _currentLerpSpeed = Mathf.Clamp(horition_veclocity.magnitude, 0, walkingSpeed);
            }
		} else {
			SyncPos();
		}
	}
	
	void Update () {
		// Runs once per rendered frame, not per physics step.
		_FixedUpdate();

		if (playerDisabled) {
			return;
		}
		
		Vector3 updatedFacingDirection;
		if(photonView.isMine) {
			updatedFacingDirection = facingDirection;
		} else {
			if(targetFacing != null) {
				// Remote players face the centre of their target's collider instead of the
				// received direction.
				updatedFacingDirection = targetFacing.GetComponentInChildren<Collider>().bounds.center - GetComponent<Collider>().bounds.center;
				updatedFacingDirection.Normalize();
			} else {
				updatedFacingDirection = correctFacingDir;
			}
		}

		if(!updatedFacingDirection.Equals(Vector3.zero)) {
            if (updatedFacingDirection.normalized.y > 0.985f)
                return;

		    float angle = AngleAroundAxis (transform.forward, updatedFacingDirection, Vector3.up);
		    rotationBone.Rotate(new Vector3(0, angle * rotationSpeed * Time.deltaTime, 0), Space.World);
		}
	}

	public void OnPhotonSerializeViewImpl(PhotonStream stream, PhotonMessageInfo info) {
		
		if(stream.isWriting) {
			// This is our player
			
			// Send data to clients
			stream.SendNext(this.transform.position);
			// The write order must match the read order in the else branch.
			stream.SendNext(this.transform.rotation);
			stream.SendNext(this.GetComponent<Rigidbody>().velocity);
			stream.SendNext(this.facingDirection);
		} else {
			// Recieve data from our player
			correctPlayerPos = (Vector3)stream.ReceiveNext();
			correctPlayerRot = (Quaternion)stream.ReceiveNext();
			correctVelocity = (Vector3)stream.ReceiveNext();
			correctFacingDir = (Vector3)stream.ReceiveNext();
		}
	}

}
