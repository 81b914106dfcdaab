/*
 * Launches a rigidbody on a ballistic arc toward destination, then on its first contact with
 * anything but the shooter damages the units it touched and removes itself. Start sets the
 * velocity once, and OnCollisionEnter handles every contact point of the collision in one pass.
 */
using System.Collections.Generic;
using UnityEngine;

public class BallisticProjectile : ProjectileBasic {
	public float damage = 0;
	public float time = 0; //время полета;
	public GameObject explosionEffect;


	public override void Explode() {
		base.Explode();
	}

	void OnCollisionEnter(Collision collision) {
		bool hit = false;
		List<GameObject> hitObjects = new List<GameObject>();
		foreach (ContactPoint contact in collision.contacts) {
			GameObject go = contact.otherCollider.gameObject;
			if (go == who) {
				continue;
			} 
			if (hitObjects.Find(obj => go == obj)) {
				continue;
			}

			// Any contact other than the shooter counts as a hit, even one with no unit, so the
			// projectile is destroyed there.
			hit = true;
			var myUnit = UnitBase.Find(who);
			var target = UnitBase.Find(contact.otherCollider.gameObject);
			if (target != null && target.CanDamageFrom(myUnit)) {
				hitObjects.Add(contact.otherCollider.gameObject);
				if (target.Damage(damage, myUnit, null)) {
					ApplyAffectorsTo(target.gameObject);
					PlayHitSound(target, 0f);
				}
			}
		}

		if (hit){
			if (explosionEffect && !isInvisible && !isFogOfWarInvisible) Spawner.Spawn(explosionEffect, transform.position, new Quaternion(0, 0, 0, 0));
			Spawner.Destroy(gameObject);
		}
	}

	void Start() {
		// Solves destination = position + v*time + 0.5*g*time² for v. For example, a displacement
		// of (10,0,0), time 2 and gravity (0,-9.81,0) give v = (5,9.81,0).
		var velocity = (destination - GetComponent<Rigidbody>().position - time * time * Physics.gravity * 0.5f) / time;
		GetComponent<Rigidbody>().velocity = velocity;
	}
}
