/*
 * Shared unit component. Awake caches the unit's own Health, every Health in the hierarchy, its
 * behaviour controller, a radius and a collider. One of the Init methods then sets the ownership
 * flags and team, and passes the player id to every leveling component below. Damage and heal
 * calls go through ShouldApplyDamage, which uses both units' ownership flags to decide whether
 * this client applies the change. Static helpers find a GameObject's unit by searching down and
 * then up the hierarchy.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class UnitBase : MonoBehaviour 
{
    private Health _health;
    public Health health
    {
        get
        {
            return this._health;
        }
    }

    private Health[] _allHealth;
    public Health[] allHealth
    {
        get{ return this._allHealth; }
    }

    private BehaviourCtrl _behCtrl;
    public BehaviourCtrl ctrl {
        get {
            return this._behCtrl;
        }
    }

    [HideInInspector]
    public Data data;

    private float _radius;
    private Collider _collider;
    public Collider collider
    {
        get
        {
            return _collider;
        }
    }

    public int teamId {
        get {
            // Forwards to the cached Health, so it needs Awake to have found a Health on this same
            // object.
            return this.health.teamId;
        }
    }

    public int playerId
    {
        get
        {
            return this.data.playerId;
        }
    }

    public bool IsLocalPlayer
    {
        get
        {
            return this.data.isLocalPlayer;
        }
    }

    public bool IsPlayer
    {
        get
        {
            return this.data.isPlayer;
        }
    }

    public bool IsPersonal
    {
        get
        {
            return this.data.isPersonal;
        }
    }

    public bool IsLocalPersonal
    {
        get
        {
            return this.data.isLocalPersonal;
        }
    }

    public float radius
    {
        get { return _radius; }
    }

    /// <summary>
    /// A player or personal unit's death is handled by the local client that owns it. Any other
    /// unit's death is handled by the master client.
    /// </summary>
    public bool ownMyDeath
    {
        get
        {
            if (data.isPlayer || data.isPersonal)
            {
                return IsLocalPlayer || IsLocalPersonal;
            }
            else
            {
                return Player.isMasterPlayer;
            }
        }
    }

    /// <summary>
    /// For a local personal unit, the local player's id and team are used and the arguments are
    /// ignored. Otherwise the arguments apply. Each Init sets all four flags, so no earlier
    /// combination remains.
    /// </summary>
    public void InitPersonal(bool local, int team, int playerId)
    {
        data.isPlayer = false;
        data.isLocalPlayer = false;
        data.isPersonal = true;
        data.isLocalPersonal = local;
        data.playerId = local ? Player.localPlayer.playerId : playerId;
        health.teamId = local ? Player.localPlayer.teamID : team;

        InitLevelings();
    }

    public void InitLocalPlayer(int team)
    {
        data.isPlayer = true;
        data.isLocalPlayer = true;
        data.isPersonal = false;
        data.isLocalPersonal = false;
        data.playerId = Player.localPlayer.playerId;
        health.teamId = team;

        InitLevelings();
    }

    public void InitPlayer(int team, int playerId)
    {
        data.isPlayer = true;
        data.isLocalPlayer = false;
        data.isPersonal = false;
        data.isLocalPersonal = false;
        data.playerId = playerId;
        health.teamId = team;

        InitLevelings();
    }

    public void InitOther(int team)
    {
        data.isPlayer = false;
        data.isLocalPlayer = false;
        data.isPersonal = false;
        data.isLocalPersonal = false;
        // Minus one marks a unit with no player, and InitLevelings passes it on unchanged.
        data.playerId = -1;
        health.teamId = team;

        InitLevelings();
    }

    /// <summary>
    /// Reads data.playerId, so it must run after the Init methods have set it.
    /// </summary>
    private void InitLevelings()
    {
        foreach (var comp in GetComponentsInChildren(typeof(ILevelingContainer)))
        {
            (comp as ILevelingContainer).InitLeveling(data.playerId);
        }
    }

    /// <summary>
    /// Ownership flags used by damage decisions. Being a struct, it is passed by value, for example
    /// as fromData in one of the Damage overloads.
    /// </summary>
    public struct Data
    {
        public bool isLocalPlayer;
        public bool isPlayer;
        public bool isPersonal;
        public bool isLocalPersonal;
		public int playerId;
    }

    public static bool ShouldApplyDamage(UnitBase doDamage, UnitBase receiveDamage)
    {
        return ShouldApplyDamage(doDamage.data, receiveDamage.data);
    }

    /// <summary>
    /// The checks run in order. A non-player hitting a remote player, or damage from a remote
    /// player, is refused. Damage from the local player, or a non-player hitting the local player,
    /// is applied. A remote personal source, or a remote personal target hit by a plain unit, is
    /// refused. A local personal source hitting a non-player, or a local personal target hit by a
    /// non-player, is applied. Anything else falls to the master client; for example, two plain
    /// units reach that last case.
    /// </summary>
    public static bool ShouldApplyDamage(UnitBase.Data doDamage, UnitBase.Data receiveDamage)
    {
        if ((!doDamage.isPlayer && receiveDamage.isPlayer && !receiveDamage.isLocalPlayer) || (doDamage.isPlayer && !doDamage.isLocalPlayer))
        {
            return false;
        }
        if (doDamage.isLocalPlayer || (receiveDamage.isLocalPlayer && !doDamage.isPlayer))
        {
            return true;
        }
        else if ((doDamage.isPersonal && !doDamage.isLocalPersonal) || (receiveDamage.isPersonal && !receiveDamage.isLocalPersonal && !doDamage.isPlayer && !doDamage.isPersonal))
        {
            return false;
        }
        else if ((doDamage.isLocalPersonal && !receiveDamage.isPlayer) || (receiveDamage.isLocalPersonal && !doDamage.isPlayer))
        {
            return true;
        }
        else
        {
            return Player.isMasterPlayer;
        }
    }

    /// <summary>
    /// Healing uses the same ownership rules as damage.
    /// </summary>
    public static bool ShouldHeal(UnitBase from, UnitBase to)
    {
        return ShouldApplyDamage(from.data, to.data);
    }
	
	/// <summary>
	/// Climbs to the root and returns the UnitBase components in the whole hierarchy. Null input
	/// returns null.
	/// </summary>
	public static UnitBase[] FindAll(GameObject obj)
    {
		if(obj == null) {
			return null;
		}
		
		GameObject parent = obj;
		
		while(parent.transform.parent != null) {
			parent = parent.transform.parent.gameObject;
		}
		
		return parent.GetComponentsInChildren<UnitBase>();
    }

    /// <summary>
    /// Checks the object and its children first, then each ancestor's own components in turn, and
    /// returns the nearest match or null.
    /// </summary>
    public static UnitBase Find(GameObject obj)
    {
		if(obj == null) {
			return null;
		}

        UnitBase unit = obj.GetComponentInChildren(typeof(UnitBase)) as UnitBase;
        if (unit == null)
        {
            GameObject parent = obj;
            while (parent.transform.parent != null)
            {
                parent = parent.transform.parent.gameObject;
                unit = parent.GetComponent(typeof(UnitBase)) as UnitBase;
                if (unit != null)
                {
                    break;
                }
            }
        }

        return unit;
    }

    private void Awake()
    {
        // Health must sit on this same object. allHealth includes it along with any Health in the
        // children.
        _health = GetComponent(typeof(Health)) as Health;
        _allHealth = GetComponentsInChildren<Health>();
        _behCtrl = BehaviourCtrl.FindCtrl(gameObject);
        _radius = CalculateRadius();
        _collider = FindCollider();
    }

    /// <summary>
    /// Counting goes to every Health in the hierarchy, while Damage and Heal affect only the main
    /// Health.
    /// </summary>
    public void CountDamage(float damage, UnitBase from, Hashtable custom, string uniqueName)
    {
        foreach (Health health in allHealth)
        {
            health.CountDamage(damage, from, custom, uniqueName);
        }
    }

    public void CountHeal(float heal, UnitBase from, Hashtable custom, string uniqueName)
    {
        foreach (Health health in allHealth)
        {
            health.CountHeal(heal, from, custom, uniqueName);
        }
    }

    /// <summary>
    /// Ownership is decided from fromData instead of from.data, while from is still passed to
    /// Health. Returns true only when the damage was forwarded.
    /// </summary>
    public bool Damage(float damage, UnitBase from, UnitBase.Data fromData, Hashtable custom = null)
    {
        if (ShouldApplyDamage(fromData, data))
        {
            health.OnDamage(damage, from, custom);
            return true;
        }
        return false;
    }

    public bool Damage(float damage, UnitBase from, Hashtable custom = null)
    {
        if (ShouldApplyDamage(from.data, data))
        {
            health.OnDamage(damage, from, custom);
            return true;
        }
        return false;
    }

    public void Heal(float heal, UnitBase from, Hashtable custom = null)
    {
        if (ShouldHeal(from, this))
        {
            health.Heal(heal, from, custom);
        }
    }

    /// <summary>
    /// Resolves the unit that owns the source object. If none is found, it logs and still calls the
    /// UnitBase overload.
    /// </summary>
    public bool Damage(float damage, GameObject from, Hashtable custom = null)
    {
        UnitBase unit = UnitBase.Find(from);
        if (unit == null)
        {
            Debug.LogError("No unit in object [" + @from.name + "]");
        }
        return Damage(damage, unit, custom);
    }

    public void Heal(float damage, GameObject from)
    {
        UnitBase unit = UnitBase.Find(from);
        if (unit == null)
        {
            Debug.LogError("No unit in object [" + @from.name + "]");
        }
        Heal(damage, unit);
    }

    public void RestoreHealth()
    {
        health.SetHealth(health.health, true);
    }

    public void SetHealth(float h)
    {
        health.SetHealth(h, true);
    }

    public bool CanTargetingFrom(UnitBase unit)
    {
        return health.CanTargetingFrom(unit.health);
    }

    /// <summary>
    /// A null health or a null source logs and returns false.
    /// </summary>
    public bool CanDamageFrom(UnitBase unit)
    {
        if (health == null || unit == null)
        {
            Debug.LogError("Some empty unit: " + unit + " my health " + health + " obj:" + this.gameObject);
            return false;
        }
        return health.CanDamageFrom(unit.health);
    }

    /// <summary>
    /// Uses a sphere or capsule radius first. For any other collider it uses half the smaller of
    /// the world-space bounds width and height; for example, a box 2 wide and 4 tall gives 1. With
    /// no collider it returns 0.
    /// </summary>
    protected float CalculateRadius()
    {
        SphereCollider sphereCollider = GetComponent<SphereCollider>();
        if (sphereCollider != null)
        {
            return sphereCollider.radius;
        }
        CapsuleCollider capsuleCollider = GetComponent<CapsuleCollider>();
        if (capsuleCollider != null)
        {
            return capsuleCollider.radius;
        }
        if (GetComponent<Collider>() != null)
        {
            return (GetComponent<Collider>().bounds.size.x < GetComponent<Collider>().bounds.size.y) ? GetComponent<Collider>().bounds.size.x / 2 : GetComponent<Collider>().bounds.size.y / 2;
        }
        return 0;
    }

    /// <summary>
    /// The same down-then-up search as Find, but for colliders.
    /// </summary>
    protected Collider FindCollider()
    {
        Collider result = gameObject.GetComponentInChildren(typeof(Collider)) as Collider;

        if (result == null)
        {
            GameObject parent = gameObject;
            while (parent.transform.parent != null)
            {
                parent = parent.transform.parent.gameObject;
                result = parent.GetComponent(typeof(Collider)) as Collider;
                if(result != null) {
                    break;
                }
            }
        }

        return result;
    }
}
