/*
 * Applies named sets of affector prefabs from one object to another and mirrors each application
 * to the other Photon clients. ApplyAffectorTo finds the set by name, rolls its chance, checks
 * that both objects carry a BehaviourCtrl, instantiates the prefabs locally, then sends ids and
 * types by RPC. Each receiver looks the objects up again and instantiates the same prefabs. The
 * static members work through the instance stored in Awake.
 */
using UnityEngine;

public class GunAffectorsController : Photon.MonoBehaviour
{
    [System.Serializable]
    public class GunAffectors
    {
        public string name;
        public float chance;

        public GameObject[] affectorPrefabs;
    }

    public GunAffectors[] gunAffectorsList;
    protected static GunAffectorsController This;

    public static bool ApplyAffectorTo(string gunAffectorName, GameObject owner, GameObject target, Vector3 creationPosition, float chanceMultiplyer = 1f)
    {
        GunAffectors affector = GetGunAffector(gunAffectorName);
        if (affector == null)
            return false;

        // A larger multiplier makes success rarer: with chance 0.3 and multiplier 2, only rolls up
        // to 0.15 pass.
        if (Random.Range(0f, 1f) * chanceMultiplyer > affector.chance)
            return false;

        BehaviourCtrl ownerBehaviourCtrl = owner.GetComponentInChildren(typeof(BehaviourCtrl)) as BehaviourCtrl;
        if (ownerBehaviourCtrl == null)
            return false;

        BehaviourCtrl targetBehaviourCtrl = target.GetComponentInChildren(typeof(BehaviourCtrl)) as BehaviourCtrl;
        if (targetBehaviourCtrl == null)
            return false;

        foreach (GameObject afPrefab in affector.affectorPrefabs)
        {
            This.AddGunAffectorTo(afPrefab, owner, target, creationPosition);
        }

        // Photon RPC arguments cannot carry GameObject references, so ids and types are sent for
        // receivers to resolve.
        This.photonView.RPC("RPCApplyAffectorTo", PhotonTargets.Others, gunAffectorName, ownerBehaviourCtrl.id, ownerBehaviourCtrl.type, targetBehaviourCtrl.id, targetBehaviourCtrl.type, creationPosition);

        return true;
    }
    
    [PunRPC]
    public void RPCApplyAffectorTo(string gunAffectorName, int ownerId, int ownerType, int targetId, int targetType, Vector3 creationPosition)
    {
        GunAffectors affector = GetGunAffector(gunAffectorName);
        if (affector == null)
            return;

        GameObject owner = BehaviourCtrl.Find(ownerId, ownerType);
        GameObject target = BehaviourCtrl.Find(targetId, targetType);
        if(owner == null || target == null)
            return;

        foreach (GameObject afPrefab in affector.affectorPrefabs)
        {
            AddGunAffectorTo(afPrefab, owner, target, creationPosition);
         }
    }
    
    bool AddGunAffectorTo(GameObject afPrefab, GameObject owner, GameObject target, Vector3 creationPosition)
    {
        AffectorsReceiver affReceiver = target.GetComponentInChildren<AffectorsReceiver>();
        if (affReceiver == null)
            return false;

        GameObject af = GameObject.Instantiate(afPrefab) as GameObject;
        Affector affector = af.GetComponent<Affector>();
        affector.creationPosition = creationPosition;

        // The prefab is instantiated before the cast, and only a non-negative cast result counts
        // as success.
        return AbilityController.CastAffector(affReceiver, affector, owner) >= 0;
    }

    public static GunAffectors GetGunAffector(string name)
    {
        // Returns null without logging before Awake has run; an unknown name logs an error.
        if (This == null)
            return null;

        foreach (GunAffectors ga in This.gunAffectorsList)
        {
            if (ga.name == name)
                return ga;
        }

        Debug.LogError("Can't find gun affector: " + name);

        return null;
    }

    void Awake()
    {
        This = this;
    }
}
