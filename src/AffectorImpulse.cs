/*
 * Pushes the owner with one force at start and stops its controller until EndAf resumes it.
 * impulseDirection is local to the push: it is turned about the up axis to face away from the
 * creator or from the creation position. Contacts with layer-8 colliders after a short grace
 * period zero curentTime.
 */
using UnityEngine;
using System;

public class AffectorImpulse : Affector {
	public enum ImpulseMode {
		FromCreator = 0,
		FromCreationPosition = 100
	}
	public ImpulseMode mode = ImpulseMode.FromCreator;
	public LevelingFloat impulsePower = new LevelingFloat(1);
	public Vector3 impulseDirection;
	protected const float VETO_TIME = 0.5f;

	protected float vetoTime = 0;

	public override void InitLeveling(int playerId) {
		base.InitLeveling(playerId);
		impulsePower.playerId = playerId;
	}
	
	public override void StartAf() {
		base.StartAf();

		_behaviourCtrl.StopCtrl();
		if(!Player.IsPlayer(owner)) {	//player uses freezed nav agent position to calculate impulse vector
			_behaviourCtrl.StopNavAgent();
		}
		
		Vector3 impulseVector = Vector3.zero;
		switch(mode) {
			case ImpulseMode.FromCreator:
				impulseVector = (owner.transform.position - creator.transform.position);
				break;
			case ImpulseMode.FromCreationPosition:
				impulseVector = (owner.transform.position - creationPosition);
				break;
		}

		// Flattening keeps the rotation purely about the up axis.
		impulseVector.y = 0f;
		impulseVector.Normalize();
		// Vector3.Angle is unsigned (0 to 180), so the sign of the cross product's y picks the
		// side. For example, a push along +X gives +90 and a push along -X gives -90.
		float angle = Vector3.Angle(Vector3.forward, impulseVector) * Mathf.Sign(Vector3.Cross(Vector3.forward, impulseVector).y);

		Vector3 nImpulseDirection = Quaternion.AngleAxis(angle, Vector3.up) * impulseDirection;
		_behaviourCtrl.AddForce(nImpulseDirection * impulsePower);

		vetoTime = Time.time + VETO_TIME;
	}
	
	public override void UpdateAf() {
	}
	
	public override void EndAf() {
		if(!Player.IsPlayer(owner)) {
			_behaviourCtrl.ResumeNavAgent();
		}
		_behaviourCtrl.ResumeCtrl();
	}
	
	public override void CollapseWith(Affector af) {
		if (af.time > curentTime)
			curentTime = af.time;

		// af must be an AffectorImpulse. The merged direction sums both directions, each weighted
		// by its own power, while impulsePower itself stays unchanged.
		impulseDirection = 
			impulseDirection * impulsePower +
				(af as AffectorImpulse).impulseDirection * (af as AffectorImpulse).impulsePower;
	}
	
	protected void ProcessColl(Collision col) {
		// For VETO_TIME (0.5 s) after the push, contacts are ignored, so touching ground at the
		// start point does not count.
		if(Time.time < vetoTime) {
			return;
		}
		
		foreach(ContactPoint cnt in col.contacts) {
			if(cnt.otherCollider.gameObject.layer == 8) {
				curentTime = 0;
			}
		}
	}
	
	public override void CollisionEnter(Collision col) {
		base.CollisionEnter(col);
		ProcessColl(col);
	}
	
	public override void CollisionStay(Collision collisionInfo) {
		base.CollisionStay(collisionInfo);
		ProcessColl(collisionInfo);
	}
}
