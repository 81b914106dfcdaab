/*
 * A rocket that re-aims at its destination every frame and explodes on arrival or on trigger
 * contact. Explode damages every unit within damageRadius that the shooter may damage, applies
 * affectors and hit sounds, and shows the blast effect unless the rocket is hidden. It then
 * destroys the rocket. Contact with something that has no Health explodes the rocket only when
 * explodeOnHealthOnly is false.
 */
using System;
using UnityEngine;

public class RocketProjectile : ProjectileBasic
{
    public bool explodeOnHealthOnly;
	public float damageRadius = 5f;
	public GameObject explosionEffect;

	private Vector3 direction;

	protected override void Start()
	{
		base.Start();
		direction = destination - GetComponent<Rigidbody>().position;
		direction.Normalize();
        
        transform.rotation = Quaternion.LookRotation(direction);
    }

	protected override void OnDestroy()
	{
		base.OnDestroy();
		DestroyFx();
	}

	private void DestroyFx()
	{
		// Same detach-and-stop as the base trail release, in the opposite order. Whichever runs
		// first unparents the trail, so later calls find nothing to do.
		if (null != _trailFx && _trailFx.transform.parent == transform)
		{
			_trailFx.GetComponent<ParticleSystem>().Stop();
			_trailFx.transform.parent = null;
		}
	}

	public override void Explode()
	{
		base.Explode();

		UnitBase ownerDamage = UnitBase.Find(who);

		// Area damage is dealt only when the shooter has a UnitBase.
		if (ownerDamage != null)
		{
			FireCtrlBase.DoDamage((target) => {
				// Distance is full 3D, not flattened, so height counts toward damageRadius.
				var distanceOffer = (transform.position - target.transform.position).magnitude;
				if (distanceOffer < damageRadius && target.CanDamageFrom (ownerDamage) && target.Damage (CalculateDamage (target.health, ref custom), ownerDamage, custom)) {
					ApplyAffectorsTo (target.gameObject);
					PlayHitSound (target);
				}
			}, true, true, true, true);
		}

		// The effect is suppressed under either kind of invisibility, so a hidden rocket's blast
		// is not revealed.
		if(explosionEffect != null && !isInvisible && !isFogOfWarInvisible)
		{
			Spawner.Spawn(explosionEffect, transform.position, new Quaternion(0f, 0f, 0f, 0f));
		}
		

		DestroyFx();
		
		Spawner.Destroy(gameObject);
	}

	void OnTriggerEnter(Collider other)
	{
		if (other.gameObject == who)
			return;
		
		Health health = Health.FindHealth(other.gameObject);
        if (health == null)
        {
            if (!explodeOnHealthOnly)
            {
                Explode();
            }
            return;
        }

		// Objects with Health explode the rocket only when they can be targeted from it, so
		// non-targetable units pass through.
		if (health.CanTargetingFrom(this))
		{
			Explode();
		}
	}

	void Update()
	{
		direction = destination - GetComponent<Rigidbody>().position;
		direction.Normalize();
		
		transform.rotation = Quaternion.LookRotation(direction);
		
		float span   = speed * Time.deltaTime;
		float distTo = Vector3.Distance(destination, GetComponent<Rigidbody>().position);
		
		// With speed 20 and a 0.05 s frame the step is 1, so at 0.6 away the rocket moves the last
		// 0.6 and explodes on the same frame.
		if (distTo < span)
		{
			GetComponent<Rigidbody>().MovePosition(GetComponent<Rigidbody>().position + direction * distTo);
			Explode();
		}
		else
		{
			GetComponent<Rigidbody>().MovePosition(GetComponent<Rigidbody>().position + direction * span);
		}
	}
}
