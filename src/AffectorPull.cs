/*
 * Moves the owner toward the creator or a fixed point on each update while its controls are
 * suspended. disableAllCtrls chooses between stopping the controller and nav agent or only the
 * kinematics, and EndAf undoes the same choice. Rotation is frozen for the whole pull.
 */
using UnityEngine;

public class AffectorPull : Affector {
	public enum PullMode {
		pullToCreator = 0,
		pullToCreatorAlways = 100,
		pullToCreationPosition = 200
	}
	public PullMode mode = PullMode.pullToCreator;
	public float pullingSpeed = 3;
	public bool forcePulling = false;
	public float stopDistance = 0;
	public bool disableAllCtrls = true;
	public Vector3 velocity;
	public bool dontPoolRemotePlayer = true;
	public bool breakWhenReach = true;
	protected Vector3 targetPoint;

	public override void StartAf() {
		base.StartAf();

		if(disableAllCtrls) {
			_behaviourCtrl.StopCtrl();
			_behaviourCtrl.StopNavAgent();
		} else {
			_behaviourCtrl.StopKinematic();
		}

		_behaviourCtrl.ConstraintsFreezeRotation();

		// pullToCreatorAlways leaves targetPoint unset because UpdateAf reads the creator's live
		// position in that mode. pullToCreator fixes the creator's position at start.
		switch(mode) {
			case PullMode.pullToCreator:
				targetPoint = creator.transform.position;
				break;
			case PullMode.pullToCreationPosition:
				targetPoint = creationPosition;
				break;
		}
	}

	public override void UpdateAf() {
		if(curentTime == 0) {
			return;
		}
		if(dontPoolRemotePlayer && Player.IsPlayer(owner)) {
			Player pl = owner.GetComponent<Player>();
			// When dontPoolRemotePlayer is set, remote players other than the local one are not
			// moved.
			if(pl.remotePlayer && !pl.unit.IsLocalPlayer) {
				return;
			}
		}

		Vector3 impulseVector;
		if(mode == PullMode.pullToCreatorAlways) {
			impulseVector = (owner.transform.position - creator.transform.position);
		} else {
			impulseVector = (owner.transform.position - targetPoint);
		}
		
		// Distance is checked before the vector is flattened, so height difference counts toward
		// stopDistance.
		if(impulseVector.magnitude <= stopDistance) {
			if(breakWhenReach)
				curentTime = 0;
			return;
		}

		impulseVector.y = 0f;
		impulseVector.Normalize();
		float angle = Vector3.Angle(Vector3.forward, impulseVector) * Mathf.Sign(Vector3.Cross(Vector3.forward, impulseVector).y);

		
		if(forcePulling) {
			// velocity acts as a local direction turned by the yaw of the owner-minus-target
			// vector. Only its direction is used, scaled by pullingSpeed. That vector points away
			// from the target, so the sign of velocity decides the pull direction.
			_behaviourCtrl.velocity = Quaternion.AngleAxis(angle, Vector3.up) * velocity.normalized * pullingSpeed;
		} else {
			_behaviourCtrl.AddForce(Quaternion.AngleAxis(angle, Vector3.up) * velocity.normalized * pullingSpeed);
		}
	}

	public override void EndAf() {
		_behaviourCtrl.ConstraintsUnfreezeRotation();
		if(disableAllCtrls) {
			_behaviourCtrl.ResumeNavAgent();
			_behaviourCtrl.ResumeCtrl();
		} else {
			_behaviourCtrl.ResumeKinematic();
		}
	}
	
	
	public override void CollapseWith(Affector af) {
		if (af.time > curentTime)
			curentTime = af.time;

		// The merged velocity is the vector sum clamped to the longer input length. For example,
		// (3,0,0) and (0,0,4) sum to length 5, which is clamped to 4. Stop distance and speed
		// become averages.
		float resSpeed = (af as AffectorPull).velocity.magnitude;
		if(velocity.magnitude > resSpeed) {
			resSpeed = velocity.magnitude;
		}
		velocity = Vector3.ClampMagnitude(
			velocity + (af as AffectorPull).velocity,
			resSpeed);

		stopDistance = (stopDistance + (af as AffectorPull).stopDistance) / 2f;
		pullingSpeed = (pullingSpeed + (af as AffectorPull).pullingSpeed) / 2f;
	}
}
