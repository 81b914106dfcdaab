/*
 * A boomerang that flies out to its destination and then homes back to a point fixed relative to
 * the shooter. It is removed when it gets back. Each object can be hit at most twice per throw.
 * The first contact deals full damage and the second deals damage scaled by secondDamageMultiply;
 * later contacts are ignored.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProjectileBumerang : ProjectileBasic
{
	private bool moveToBack = false;
	private Vector3 direction = Vector3.zero;
	public GameObject collideEffect;
	public LevelingFloat bumerangDamage;
	public LevelingFloat secondDamageMultiply;
	
	/// <summary>
	/// Objects hit once; a second contact moves them to secondDamage.
	/// </summary>
	private List<GameObject> firstDamage = new List<GameObject>();
	private List<GameObject> secondDamage = new List<GameObject>();
	
	/// <summary>
	/// Offset of the spawn point from the shooter, used so the return leg aims at the same relative
	/// spot as the shooter moves.
	/// </summary>
	private Vector3 startOffset;
	
	private Rigidbody rigid;

	public override void Explode()
	{
		base.Explode();
	}

	public override void InitLeveling(int playerId)
	{
		base.InitLeveling(playerId);
		
		// Both leveled values receive the owning player's id.
		bumerangDamage.playerId = playerId;
		secondDamageMultiply.playerId = playerId;
	}
	
	protected override void Start()
	{
		base.Start();
		
		// The leveled damage is read once here into `damage` for the whole flight.
		damage = bumerangDamage;
		
		rigid = GetComponent<Rigidbody>();
		direction = destination - rigid.position;
		direction.Normalize();

		transform.rotation = Quaternion.LookRotation(direction);
		
		startOffset = rigid.position - who.transform.position;
		
		// With a lifetime set, speed is derived so the outward leg takes that long. For example,
		// 12 units over 2 s gives speed 6, and the return uses the same speed.
		if(lifeTime > 0f)
		{
			Vector3 flySpeed = (destination - rigid.position) / lifeTime;
			speed = flySpeed.magnitude;
		}
	}

	private void ProcessTarget(GameObject go)
	{
		float damage0 = damage;
		// An object already in secondDamage has used up both hits.
		if(secondDamage.IndexOf(go) >= 0)
			return;
		
		if(firstDamage.IndexOf(go) >= 0)
		{
			// A first hit of 50 with a multiplier of 0.5 makes the second hit 25.
			damage0 = damage * secondDamageMultiply;
			secondDamage.Add(go);
		}
		else
		{
			firstDamage.Add(go);
		}

        UnitBase source = UnitBase.Find(who);
        UnitBase target = UnitBase.Find(go);
        // The object is recorded before this check, so a contact that deals no damage still uses
        // one of its two hits.
        if (source != null)
		{
			if (target.CanDamageFrom(source))
            {
				target.Damage(damage0, source);
                PlayHitSound(target);
            }
		}
		
		// The collide effect plays on every counted contact, whether or not damage was dealt.
		if(collideEffect != null)
		{
			Spawner.Spawn(collideEffect, transform.position, new Quaternion(0f, 0f, 0f, 0f));
		}
	}

	void OnTriggerEnter(Collider other)
	{
		if (other.gameObject == who)
			return;
		
		Health health = Health.FindHealth(other.gameObject);
		if (health == null)
			return;
		
		if (health.CanTargetingFrom(this))
		{
			ProcessTarget(other.gameObject);
		}
	}

	void Update()
	{
		if(moveToBack)
		{
			// On the return leg the destination is recomputed each frame from the shooter's
			// current position.
			destination = who.transform.position + startOffset;
		}

		direction = (destination - rigid.position).normalized;
		transform.rotation = Quaternion.LookRotation(direction);

		float span   = speed * Time.deltaTime;
		float distTo = Vector3.Distance(destination, rigid.position);

		rigid.MovePosition(rigid.position + direction * (span < distTo ? span : distTo));

		float dist = Vector3.Distance(destination, rigid.position);
		// Within 0.4 units of the target point, the outward leg switches to returning, and the
		// return leg ends the projectile.
		if(dist < 0.4f)
		{
			if(moveToBack)
			{
				Spawner.Destroy(gameObject);
			}
			else
			{
				moveToBack = true;
			}
		}
	}
}
