/*
 * Holds the named affector groups and registered zone prefabs. Its static helpers reach them
 * through the instance stored in This at Start. ApplyAffectorTo rolls the group's chance, casts
 * each affector prefab locally, then tells other clients by RPC to cast the same group without
 * rolling again.
 */
using UnityEngine;

public class DamageZonesController : Photon.MonoBehaviour {
	[System.Serializable]
	public class ZoneAffectors {
		public string name;
		public float chance;
		public GameObject[] affectorPrefabs;
	}
	public ZoneAffectors[] zoneAffectorsList;
	public GameObject[] zonePrefabsList;

	protected static DamageZonesController This;

	public static bool SpawnZone(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner) {
		// Only prefabs listed in zonePrefabsList are instantiated; any other prefab returns false
		// and spawns nothing.
		foreach (GameObject zonePrefab in This.zonePrefabsList) {
			if (zonePrefab == prefab) {
				object r_ = Object.Instantiate(zonePrefab, position, rotation);
				GameObject r = r_ as GameObject;
				DamageZone dZone = r.GetComponent<DamageZone>();
				if (dZone != null) {
					dZone.owner = owner;
					// Done right after Instantiate, before the zone's Start reads its leveled
					// lifetime.
					dZone.InitLeveling(UnitBase.Find(owner).playerId);
				}
				return true;
			}
		}
		return false;
	}

	public static long[] ApplyAffectorTo(string zoneAffectorName, GameObject owner, GameObject target, Vector3 creationPosition) {
		ZoneAffectors za = This.GetZoneAffector(zoneAffectorName);
		if (za == null) {
			return null;
		}
		// Random.Range with floats can return 1, so a chance of 1 or more always passes. A chance
		// of 0.3 passes about three times in ten, and 0 passes only on an exact 0.
		if (Random.Range(0f, 1f) > za.chance) {
			return null;
		}
		BehaviourCtrl ownerBc = owner.GetComponentInChildren(typeof(BehaviourCtrl)) as BehaviourCtrl;
		if (ownerBc == null) {
			return null;
		}
		var targetBc = target.GetComponentInChildren(typeof(BehaviourCtrl)) as BehaviourCtrl;
		if (targetBc == null) {
			return null;
		}
		// Ids line up with affectorPrefabs; a target with no AffectorsReceiver yields -1 in that
		// slot.
		long[] afIds = new long[za.affectorPrefabs.Length];
		for (int i = 0; i < za.affectorPrefabs.Length; i++) {
			afIds[i] = This.AddZoneAffectorTo(za.affectorPrefabs[i], owner, target, creationPosition);
		}
		// Owner and target are sent as BehaviourCtrl id and type and are resolved back with
		// BehaviourCtrl.Find on the receiving side.
		This.photonView.RPC("RPCApplyAffectorTo", PhotonTargets.Others, zoneAffectorName, ownerBc.id, ownerBc.type, targetBc.id, targetBc.type, creationPosition);
		return afIds;
	}

	[PunRPC]
	public void RPCApplyAffectorTo(string gunAffectorName, int ownerId, int ownerType, int targetId, int targetType, Vector3 creationPosition) {
		ZoneAffectors am = GetZoneAffector(gunAffectorName);
		if (am == null) {
			return;
		}
		GameObject owner = BehaviourCtrl.Find(ownerId, ownerType);
		GameObject target = BehaviourCtrl.Find(targetId, targetType);
		if (owner == null || target == null) {
			return;
		}
		foreach (GameObject prefab in am.affectorPrefabs) {
			AddZoneAffectorTo(prefab, owner, target, creationPosition);
		}
	}

	private long AddZoneAffectorTo(GameObject afPrefab, GameObject owner, GameObject target, Vector3 creationPosition) {
		AffectorsReceiver receiver = target.GetComponentInChildren<AffectorsReceiver>();
		if (receiver == null) {
			return -1;
		}
		GameObject obj = Object.Instantiate(afPrefab);
		Affector af = obj.GetComponent<Affector>();
		af.creationPosition = creationPosition;
		return AbilityController.CastAffector(receiver, af, owner);
	}

	protected ZoneAffectors GetZoneAffector(string name) {
		foreach (ZoneAffectors ga in zoneAffectorsList) {
			if (ga.name == name) {
				return ga;
			}
		}
		Debug.LogError("Can't find gun affector: " + name);
		return null;
	}

	void Start() {
		This = this;
	}
	void Update() {

	}
}
