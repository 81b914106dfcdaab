/*
 * Player version of the projectile weapon: at the fire rate it fires once, without target checks,
 * toward the first shot point raised one unit. With no shot points it aims at one unit above the
 * world origin, and distance is always shootingDistance.
 */
using UnityEngine;
using System;

public class FireCtrlProjectilePlayer : FireCtrlProjectile
{
	public override void UpdateImpl ()
	{
		if (disabled)
			return;

		if (!firing)
			return;

		if (Time.time > lastFireTime + 1.0f / frequency) {
			lastFireTime = Time.time;
			magazineBulletCount --;

			Quaternion rotation;
			rotation = new Quaternion();
			
			float distToTarget = shootingDistance;
			
			Vector3 dir = Vector3.zero;
			Vector3 hitPoint = Vector3.zero;
			if (shotPoints.Count > 0)
				hitPoint = shotPoints[0];

			hitPoint.y += 1.0f;
			dir = hitPoint - spawnPoint.position;
			dir.Normalize();
			Vector3 sideVector = Vector3.Cross(dir, Vector3.up);
			sideVector.Normalize();
			Vector3 normal = Vector3.Cross(sideVector, dir);
			normal.Normalize();
			rotation.SetLookRotation(dir, normal);

			MakeShot(spawnPoint.position, rotation, distToTarget, dir);
		}
	}
}
