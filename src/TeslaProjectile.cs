/*
 * Beam projectile: once delay has counted down, it draws a two-point line from the owner's spawn
 * point to the target's collider center until time runs out. On the first frame the owner can
 * damage the target, the target takes one hit; a successful hit applies affectors and plays a
 * sound, and an optional hit effect spawns facing back toward the spawn point.
 */
using UnityEngine;
using System;

public class TeslaProjectile : ProjectileBasic {

	public float time;
	public float delay;

	private UnitBase ownerUnit;
	private FireCtrlProjectile fireCtrl;
	public LineRenderer lineRenderer;
	public GameObject hitFxPrefab;
	/// <summary>
	/// Cleared before the hit, so the beam damages only once however long it lasts.
	/// </summary>
	protected bool damageFlag = true;

	public override void Explode ()
	{
		base.Explode ();
	}

	protected override void Start ()
	{
		base.Start ();

		lineRenderer.SetVertexCount (2);
		ownerUnit = UnitBase.Find (who);
		// Update reads fireCtrl.spawnPoint every frame, so the owner must carry a
		// FireCtrlProjectile.
		fireCtrl = ownerUnit.GetComponent <FireCtrlProjectile> ();
	}

	void Update ()
	{
		// A lost target or shooter, or used-up time, removes the beam.
		if (target == null || who == null || time < 0f )
		{
			Spawner.Destroy( gameObject );
			return;
		}

		if (delay > 0f) 
		{
			delay -= Time.deltaTime;
			return;
		}
		else
			if (!lineRenderer.gameObject.activeSelf)
				lineRenderer.gameObject.SetActive (true);

		// Update tesla
		UnitBase unit = UnitBase.Find (target);
		Vector3 direction = target.transform.position - transform.position;
		direction.Normalize();

		lineRenderer.SetPosition (0, fireCtrl.spawnPoint.position);
		if(unit != null)
			lineRenderer.SetPosition (1, unit.collider.bounds.center);

		time -= Time.deltaTime;

		if (target != null && damageFlag) 
		if (unit != null )
		if (unit.CanDamageFrom (ownerUnit)) 
		{
			damageFlag = false;
			if (unit.Damage (CalculateDamage (unit.health, ref custom), who, custom)) 
			{
				ApplyAffectorsTo (unit.gameObject);
				PlayHitSound (unit, 0f);
			}

			if (hitFxPrefab != null) 
			{
				Vector3 spawnPosition = unit.collider.bounds.center;
				GameObject spawned = Spawner.Spawn (hitFxPrefab, spawnPosition, Quaternion.LookRotation (fireCtrl.spawnPoint.position - spawnPosition));
			}
		}
	}
}
