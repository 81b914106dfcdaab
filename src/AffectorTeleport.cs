/*
 * At start, moves a local player owner to one of three places: its team's respawn point, a fixed
 * world position, or a navmesh point ahead of it. Non-player owners log an error, and players that
 * are not local are skipped.
 */
using UnityEngine;

public class AffectorTeleport : Affector {
	public enum TeleportType {
		ToSpawnPoint = 1,
		ToWorldPosition = 100,
		ToOffset = 200
	}
	public TeleportType teleportationType;
	public Vector3 worldPosition;
	public Vector3 offsetPosition;
	public int countOfSteps = 5;
	public float navSearchRadius = 3f;

	public override void StartAf() {
		base.StartAf();
		if(!Player.IsPlayer(owner)) {
			Debug.LogError("Can't teleport - is not player: " + owner);
			return;
		}
		if(!Player.IsLocalPlayer(owner)) {	//at the moment for local players only
			return;
		}
		switch(teleportationType) {
			case TeleportType.ToSpawnPoint:
				owner.transform.position = 
					GameManager.GetRespawnPosition(Health.FindHealth(owner).teamId);
				break;
			case TeleportType.ToWorldPosition:
				owner.transform.position = worldPosition;
				break;
			case TeleportType.ToOffset:
				// The 0.1 lift puts the owner just above the sampled navmesh point.
				owner.transform.position = FindOffsetPosition(offsetPosition) + new Vector3(0f, 0.1f, 0f);
				break;
		}
	}

	/// <summary>
	/// Uses only the offset's length. It probes along the owner's forward from the full distance
	/// back toward the owner in countOfSteps equal steps; length 10 with 5 steps probes 10, 8, 6, 4
	/// and 2 ahead. A probe succeeds when its navmesh hit lies within navSearchRadius horizontally.
	/// When two consecutive probes succeed at least half a step apart, it samples midway between
	/// them and returns that hit. Otherwise it returns the owner's own position.
	/// </summary>
	private Vector3 FindOffsetPosition(Vector3 targetPos) {

		NavMeshHit navHit1, navHit2;
		navHit1 = new NavMeshHit();
		navHit2 = new NavMeshHit();

		float step = targetPos.magnitude / (float)countOfSteps;
		int prevSucceedStep = -1;
		Vector3 prevSucceedPos = Vector3.zero;
		for(int i = 0; i < countOfSteps; ++i) {
			Vector3 nextPos = owner.transform.position + owner.transform.forward * (step * (countOfSteps - i));
			if(NavMesh.SamplePosition(nextPos, out navHit1, navSearchRadius * 2, -1)) {
				Vector3 dist = navHit1.position - nextPos;
				dist.y = 0f;
				if(dist.magnitude <= navSearchRadius) {
					if(prevSucceedStep >= 0 && (i - prevSucceedStep <= 1)) {	//pos between nextPos and prevNextPos
						float radius = (nextPos - prevSucceedPos).magnitude;
						if(radius >= step / 2f) {
							Vector3 targetSearchPos = (nextPos + prevSucceedPos) / 2f;
							if(NavMesh.SamplePosition(targetSearchPos, out navHit2, radius / 2f, -1)) {
								return navHit2.position;
							}
						}
					}
					prevSucceedStep = i;
					prevSucceedPos = navHit1.position;
				}
			}
		}
		return owner.transform.position;
	}

	public override void UpdateAf() {
		
	}
	
	public override void EndAf() {
	}

	public override void CollapseWith(Affector af) {
	}
}
