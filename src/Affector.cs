/*
 * Base for timed effects placed on units. Subclasses supply the start, update, end and merge
 * behaviour, while this class holds group and team filters, collapse and removal rules, sounds and
 * the leveled duration. The duration's player id comes from the creator whenever one is assigned,
 * and otherwise from the unit on this object in Start. StartAf caches the owner's BehaviourCtrl
 * and registers with EffectsSoundCtrl; OnDestroy unregisters.
 */
using UnityEngine;

public abstract class Affector : MonoBehaviour {
    [Tooltip("Если пусто - добавляется к любым группам(ресиверов), если нет - то только к указанным")]
    public GroupCtrl.Group[] addToGroups;
    [Tooltip("Если пусто - добавляется к любым группам(ресиверов), если нет - то не добавляется к указанным")]
    public GroupCtrl.Group[] dontAddToGroups;

    public string uniqueName;
    public LevelingFloat time;
 
    public bool collapseByUniqueName;
    public bool collapseTheSame;
    
    public string[] prohibitingUniqueNames;
    public TextAsset[] prohibitingAffectors;
    
    public string[] removeUniqueNames;
    public TextAsset[] removeAffectors;
 
    public bool interruptCast;
    public bool ignoreResistance;

    [Tooltip("Это негативный эффект или положительный?")]
    public bool isNegativeAf = true;

    [Tooltip("Комманда(своя, вражеская или обе) на которую может быть наложен аффектор")]
    public GroupCtrl.AffectTeam affectTeam = GroupCtrl.AffectTeam.Enemies;

    public AudioClip startSound;
    public AudioClip loopSound;
    
    [HideInInspector]
    public float curentTime;
    
    [HideInInspector]
    public GameObject owner;
    
    private GameObject _creator;
    
    /// <summary>
    /// Assigning a creator re-levels the duration for the creator's player, even when Start already
    /// did so.
    /// </summary>
    public GameObject creator { 
        get{ return _creator; } 
        set {
            _creator = value;

            UnitBase us = UnitBase.Find(_creator);
            if (us != null) {
                InitLeveling(us.playerId);
            }
        }
    }
    [HideInInspector]
    public Vector3 creationPosition;
    
    [HideInInspector]
    public bool remote;
    
    [HideInInspector]
    public long id;
    
    protected BehaviourCtrl _behaviourCtrl;

    private bool _levelingIsInited;
    
    public abstract void UpdateAf();
    public abstract void EndAf();
    
    public abstract void CollapseWith(Affector af);
    
    /// <summary>
    /// Overrides must call this first, since they use the _behaviourCtrl it sets.
    /// </summary>
    public virtual void StartAf(){
        _behaviourCtrl = (BehaviourCtrl)owner.GetComponent(typeof(BehaviourCtrl));

        EffectsSoundCtrl.AddAffector(this);
    }
    
    /// <summary>
    /// Skipped when a creator was already assigned, so the creator's player id wins.
    /// </summary>
    void Start() {
        UnitBase us = UnitBase.Find(gameObject);
        if (!_levelingIsInited && us != null) {
            InitLeveling(us.playerId);
        }
    }

    public virtual void InitLeveling(int playerId) {
        _levelingIsInited = true;
        time.playerId = playerId;
    }

    public virtual void CollisionEnter(Collision col){
    }
    public virtual void CollisionStay(Collision collisionInfo){
    }
    
    void OnDestroy(){
        EffectsSoundCtrl.RemoveAffector(this);
    }
}
