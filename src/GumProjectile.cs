/*
 * A gum projectile that lives for one frame. Start takes an unflattened direction from the shooter
 * towards the destination. The first Update visits every wave enemy. For each, it computes a
 * normalised direction and looks for an AIEnemy in its children, logging when one is found. The
 * projectile then destroys itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class GumProjectile : ProjectileBasic
{
	public float angle;
	private Vector3 dir;
	public float maxDist;
	public float slowdownFactor = 2f;
    public float slowdownTime = 3f;

	public override void Explode()
	{
		base.Explode();
	}

	protected override void Start()
	{
		base.Start();
		dir = destination - who.transform.position;
		
		dir.Normalize();
	}

	void Update()
	{
		List<Wave> waves = WaveController.GetWaves();
		
		foreach(Wave wave in waves)
		{
			List<Wave.Enemy> enemies = wave.GetEnemies();
			foreach (Wave.Enemy enemy in enemies)
			{
				Vector3 targetDir = enemy.go.transform.position - who.transform.position;
				
				targetDir.Normalize();
				AIEnemy aiEnemy = enemy.go.GetComponentInChildren<AIEnemy>();
				if(null != aiEnemy)
				{
					Debug.Log("Mamafaka Alert!");
				}
			}
		}
		Spawner.Destroy(gameObject);
	}
}
