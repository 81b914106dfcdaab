/*
 * A physical projectile that travels straight at `speed` to its destination and is removed on
 * arrival. On collision it damages each struck unit that the shooter may damage. Contacts with the
 * same object inside one collision are counted once. Any contact other than the shooter spawns the
 * impact effect and ends the projectile.
 */
using System.Collections.Generic;
using UnityEngine;

public class Projectile : ProjectileBasic
{
	public GameObject explosionEffect;

	public override void Explode()
	{
		base.Explode();
	}

	void OnCollisionEnter(Collision collision)
	{
		UnitBase sourceUnit = UnitBase.Find(who);

		bool addImpact = false;
		List<GameObject> hs = new List<GameObject>();
		foreach(ContactPoint c in collision.contacts)
		{
			GameObject toDamage = c.otherCollider.gameObject;
            if (toDamage == who)
                continue;

            // Find returns the matching object or null, and Unity's object-to-bool conversion
            // treats null as false. Only damaged objects are recorded, so this removes repeat
            // damage, not repeat contacts.
            if (hs.Find(delegate(GameObject obj) {
                return toDamage == obj;
            }))
            {
                continue;
            }

            // Set for any non-shooter contact, so walls and other objects without a unit still end
            // the projectile.
            addImpact = true;

            UnitBase unit = UnitBase.Find(c.otherCollider.gameObject);
			if (unit != null && unit.CanDamageFrom(sourceUnit))
			{
				hs.Add(c.otherCollider.gameObject);
				// `custom` is passed by reference into the damage calculation, so the same
				// possibly-updated table is handed to Damage.
				if (unit.Damage(CalculateDamage(unit.health, ref custom), who, custom))
				{
					ApplyAffectorsTo(unit.gameObject);
                    PlayHitSound(unit);
                }
			}
		}

		if(addImpact)
		{
			if (explosionEffect != null)
			{
				Spawner.Spawn(explosionEffect, transform.position, new Quaternion(0f, 0f, 0f, 0f));
			}
            
			Spawner.Destroy(gameObject);
		}
    }

    void Update()
    {
        Vector3 destDist = destination - GetComponent<Rigidbody>().position;
        // The distance is measured before moving, so arrival is detected on the frame after the
        // projectile lands.
        float dist = destDist.magnitude;

        destDist.Normalize();

        // The step is capped at the remaining distance to avoid overshooting. With speed 10 and a
        // 0.02 s frame the step is 0.2, but at 0.15 away it moves only 0.15.
        GetComponent<Rigidbody>().MovePosition(GetComponent<Rigidbody>().position + destDist * Mathf.Min(speed * Time.deltaTime, dist));
        if(dist < 0.1f)
            Spawner.Destroy(gameObject);
    }
}
