/*
 * While active, drops damage zones at the owner's position and rotation. It spawns by time, by
 * distance travelled, or both when both flags are set. Collapsing only logs an error.
 */
using UnityEngine;

public class AffectorDamageZoneSpawner : Affector {
	public GameObject damageZonePrefab;
	public bool spawnByFrequency = false;
	public float spawnFrequency = 1f;
	
	public bool spawnByDistance = true;
	public float distance = 5f;
	
	private Vector3 lastSpawnPoint;
	/// <summary>
	/// Starting at -1 makes the first timed spawn happen on the first update.
	/// </summary>
	private float nextSpawnTime = -1;

	public override void StartAf() {
		base.StartAf();
	}
	
	public override void UpdateAf() {
		if (spawnByFrequency) {
			if (nextSpawnTime <= Time.time) {
				DamageZonesController.SpawnZone(damageZonePrefab, owner.transform.position, owner.transform.rotation, owner);
				nextSpawnTime = Time.time + 1f / spawnFrequency;
			}
		}

		if (spawnByDistance) {
			// lastSpawnPoint starts at the zero vector, so the first distance check measures from
			// the world origin.
			if (Vector3.Distance(lastSpawnPoint, owner.transform.position) > distance) {
				DamageZonesController.SpawnZone(damageZonePrefab, owner.transform.position, owner.transform.rotation, owner);
				lastSpawnPoint = owner.transform.position;
			}
		}
	}
	
	public override void EndAf() {
	}
	
	public override void CollapseWith(Affector af) {
		Debug.LogError("Cant Collapse!");
	}
}
