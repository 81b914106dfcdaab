/*
 * Keeps the list of active affectors on a unit and decides whether a new one is accepted.
 * AddAffector runs its filters in order (resistance, death, team, group, prohibitions), removes
 * any affectors the newcomer displaces, then either merges it into an existing one or parents it
 * here, notifies listeners, plays visuals and calls StartAf. Update runs UpdateAf and counts
 * curentTime down. RemoveAffector undoes the visuals, calls EndAf and destroys the object. Stops
 * are mirrored to other clients through Photon RPCs.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class AffectorsReceiver : MonoBehaviour
{
    /// <summary>
    /// Called with recive=true, remove=false on add and the reverse on removal; avo is null when no
    /// visual entry matches.
    /// </summary>
    public delegate void OnAffectorChange(bool recive, bool remove, Affector af, AffectorVisualOptions avo);
    public OnAffectorChange onAffectorChange;

    ITarget myGroup;
    [HideInInspector]
    public Animation anim;

    public AffectorResistance[] resistances;
    /// <summary>
    /// Resistances added and removed at runtime, checked after the serialized ones with the same
    /// matching rule.
    /// </summary>
    protected List<AffectorResistance> dynamicAffectorResistance = new List<AffectorResistance>();
    public FXOptionsBank visualOptionsBank;
    protected FXOptionsBank _visualOptionsBankInstance;
    public FXOptionsBank.TypedPosition[] fxPositions;
    public AffectorVisualOptions[] visualOptions;
    protected List<Affector> _activeAffectors = new List<Affector>();

    protected AbilityController _abilityCtrl;
	IInvisible _iinvisible;

    UnitBase _myUnit;

	public bool AddAffector(Affector af, GameObject affectorCreator)
    {
        return AddAffector(af.gameObject, affectorCreator);
    }

    /// <summary>
    /// A counter, not a flag: while it is above zero, every negative affector is rejected on
    /// arrival.
    /// </summary>
    protected int _resistAllNegativeAffectors;

    /// <summary>
    /// Multiplies the scales of every resistance that matches by script type name or uniqueName,
    /// and scales the affector's base time by the result. If two matching entries each return 0.66,
    /// the product 0.4356 turns a base time of 10 into 4.356. Each match also advances that
    /// resistance's own stacking. Returns false and destroys the affector when negatives are
    /// blocked or the product is zero or below.
    /// </summary>
    protected bool ProcessResistance(Affector af)
    {
        if(af.isNegativeAf && _resistAllNegativeAffectors > 0)
        {
            GameObject.Destroy(af.gameObject);
            return false;
        }


        float resultResistCoeff = 1f;

        Type t = af.GetType();
        foreach (var ar in resistances)
        {
            if( (t != null && ar.affectorScript != null && ar.affectorScript.name == t.ToString() )||
                (!string.IsNullOrEmpty(af.uniqueName) && ar.affectorUniqueName == af.uniqueName) )
            {
                resultResistCoeff *= ar.GetScale();
            }
        }

        foreach (var ar in dynamicAffectorResistance)
        {

            if ((t != null && ar.affectorScript != null && ar.affectorScript.name == t.ToString()) ||
                (!string.IsNullOrEmpty(af.uniqueName) && ar.affectorUniqueName == af.uniqueName))
            {
                resultResistCoeff *= ar.GetScale();
            }
        }

        if (resultResistCoeff != 1f)
        {
            if (resultResistCoeff <= 0)
            {
                GameObject.Destroy(af.gameObject);
                return false;
            }
            af.time.baseValue *= resultResistCoeff;
        }
        return true;
    }

    public void AddDynamicResistance(AffectorResistance ar)
    {
        dynamicAffectorResistance.Add(ar);
    }

    public void RemoveDynamicResistance(AffectorResistance ar)
    {
        dynamicAffectorResistance.Remove(ar);
    } 

    public int ResistAllNegativeAffectors
    {
        get { return _resistAllNegativeAffectors; }
        set
        {
            // Clamped so that extra decrements cannot push the count negative; raising it above
            // zero also ends the negative affectors that are already active.
            _resistAllNegativeAffectors = Mathf.Clamp(value, 0, int.MaxValue);

            if(_resistAllNegativeAffectors > 0)
            {
                ClearAllNegativeAffectors();
            }
        }
    }

    /// <summary>
    /// Only zeroes the timers; Update removes these affectors and sends the remote stop on its next
    /// pass.
    /// </summary>
    protected void ClearAllNegativeAffectors()
    {
        foreach (var af in _activeAffectors)
	    {
	        if (af.isNegativeAf)
	        {
                af.curentTime = 0;
	        }
	    }
    }

    /// <summary>
    /// A uniqueName match takes priority; otherwise the first entry whose script asset name equals
    /// the affector's type name is used, or null if there is none.
    /// </summary>
    protected AffectorVisualOptions GetVisualOptions(Affector af)
    {
        
        if (!string.IsNullOrEmpty(af.uniqueName))
        {
            foreach (var server in visualOptions)
                if (server.affectorUniqueName == af.uniqueName)
                {
                    return server;
                }
        }

        Type t = af.GetType();
        if (t == null) return null;
        foreach (var server in visualOptions)
            if (server.affectorScript != null && server.affectorScript.name == t.ToString())
            {
                return server;
            }

        return null;
    }

    protected FXOptionsBank.AffectorOption GetFxOptions(Affector af)
    {
        if (_visualOptionsBankInstance == null) return null;
        return _visualOptionsBankInstance.GetOption(af);
    }

    /// <summary>
    /// Returns true when the affector is added or merged into an existing one. Every rejection
    /// destroys the incoming object. A duplicate id is only logged.
    /// </summary>
    public bool AddAffector(GameObject afObj, GameObject affectorCreator)
    {
		Affector af = afObj.GetComponent<Affector>();

        if (af == null)
		{
			GameObject.Destroy(afObj);
			return false;
		}

        foreach (var act in _activeAffectors)
        {
            if (act.id == af.id)
            {
                Debug.LogError("AFFECTOR ID ALREADY EXIST                     !!!!!!!!!!!!!!!!!!!!!!!!                   ");
            } 
            
        }
		
        // Resistance runs before the death and team checks, so an affector rejected later has
        // still advanced the stacking of the matching resistances.
        if(!af.ignoreResistance && !ProcessResistance (af))
		{
			return false;
		}

        if (_myUnit.health.IsDead())
        {
            GameObject.Destroy(af.gameObject);
            return false;
        }
        
        ITarget affectorCreatorGroup = GroupCtrl.FindITarget(affectorCreator);

		// Affectors meant only for enemies are dropped when creator and receiver share a teamId;
		// those meant only for teammates are dropped when the teamIds differ.
		if(af.affectTeam == GroupCtrl.AffectTeam.Enemies &&
			myGroup.teamId == affectorCreatorGroup.teamId)
		{
			GameObject.Destroy(af.gameObject);
			return false;
		}

		if(af.affectTeam == GroupCtrl.AffectTeam.Teammates &&
			myGroup.teamId != affectorCreatorGroup.teamId)
		{
			GameObject.Destroy(af.gameObject);
			return false;
		}


        foreach (var groupToDontAdd in af.dontAddToGroups)
        {
            if (groupToDontAdd == GroupCtrl.Group.All)
            {
                GameObject.Destroy(af.gameObject);
                return false;
            }

            if (groupToDontAdd == myGroup.group)
            {
                GameObject.Destroy(af.gameObject);
                return false;
            }
        }

        // An empty addToGroups accepts any group; otherwise the receiver's group or Group.All must
        // be listed.
        bool needAdd = false;
        if(af.addToGroups.Length == 0)
        {
            needAdd = true;
        }
        else
        {
            foreach (var groupToAdd in af.addToGroups)
            {
                if (groupToAdd == GroupCtrl.Group.All)
                {
                    needAdd = true;
                }
                
                if(groupToAdd == myGroup.group)
                {
                    needAdd = true;
                }
			}
            
        }

        if(!needAdd)
        {
            GameObject.Destroy(af.gameObject);
            return false;
        }

        // The affector is blocked if any active affector carries a listed uniqueName or a listed
        // script type. Empty names are skipped, so they never match affectors that have no
        // uniqueName.
        foreach (var str in af.prohibitingUniqueNames)
        {
            if (str == null || str == string.Empty) continue;
            foreach (var act in _activeAffectors)
            {
                if (act.uniqueName == str)
                {
                    GameObject.Destroy(af.gameObject);
                    return false;
                }
            }
        }

        foreach (var str in af.prohibitingAffectors)
        {
            foreach (var act in _activeAffectors)
            {
                if (act.GetType().ToString() == str.name)
                {
                    GameObject.Destroy(af.gameObject);
                    return false;
                }
            }
        }

        // Displacement runs before the collapse checks. The index steps back after each successful
        // removal so the element shifted into its slot is not skipped.
        foreach (var str in af.removeUniqueNames)
        {
            if (str == null || str == string.Empty) continue;
            for (int i = 0; i < _activeAffectors.Count; i++)
            {
                if (_activeAffectors[i].uniqueName == str)
                {
                    if(RemoveAffector(_activeAffectors[i]))
                    {
                        i--;
                    }
                }
            }
           
        }

        foreach (var str in af.removeAffectors)
        {
            for (int i = 0; i < _activeAffectors.Count; i++)
            {
                if (_activeAffectors[i].GetType().ToString() == str.name)
                {
                    if(RemoveAffector(_activeAffectors[i]))
                    {
                        i--;
                    }
                }
            }
        }
		
        // These are set before the collapse checks, so the incoming affector already carries them
        // when it is passed to CollapseWith.
        af.owner = this.gameObject;
        af.creator = affectorCreator;
		af.curentTime = af.time;

        // The precast is interrupted even if the affector is then merged into an existing one.
        if (_abilityCtrl != null && af.interruptCast)
        {
            _abilityCtrl.InterruptPrecast(true);
        }
		
        // On a merge the existing affector absorbs the newcomer through CollapseWith, the newcomer
        // is destroyed, and the call still reports success. A uniqueName match is tried before a
        // type match.
        if(af.collapseByUniqueName && FindActiveAffector(af.uniqueName) != null)
        {
            FindActiveAffector(af.uniqueName).CollapseWith(af);
            GameObject.Destroy(af.gameObject);
            return true;
        }

		if(af != null && af.collapseTheSame && FindActiveAffector(af.GetType()) != null)
		{
			FindActiveAffector(af.GetType()).CollapseWith(af);
			GameObject.Destroy(af.gameObject);
			return true;
		}

		
		
		// Parented with a zeroed local transform so the affector object moves with the unit.
		afObj.transform.parent = this.transform;
		afObj.transform.localPosition = Vector3.zero;
		afObj.transform.localRotation = new Quaternion();
        _activeAffectors.Add(af);

        FXOptionsBank.AffectorOption fxOptions = null;
		
        // Visual and listener failures are logged and not rethrown, so StartAf still runs on an
        // affector that is already registered.
        try
        {

            AffectorVisualOptions avo = GetVisualOptions(af);

            if (avo != null)
            {
                avo.PlayAnim();
            }

            if (onAffectorChange != null)
            {
                onAffectorChange(true, false, af, avo);
            }

            fxOptions = GetFxOptions(af);
            if (fxOptions != null)
            {
                // FX are told whether the unit is currently hidden, either invisible or in fog of
                // war; a unit without an IInvisible component counts as visible.
                fxOptions.OnCreation((_iinvisible == null ? false : _iinvisible.isInvisible || _iinvisible.isFogOfWarInvisible),
                    FXOptionsBank.AffectorOption.AffectorFxOptions.CreationTime.BeforeStart);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError(gameObject.name + " AFOError: " + e);
        }


		// FX creation is split into a BeforeStart phase and an AfterStart phase around this call.
		af.StartAf();

        try
        {
            if (fxOptions != null)
            {
                fxOptions.OnCreation((_iinvisible == null ? false : _iinvisible.isInvisible || _iinvisible.isFogOfWarInvisible),
                    FXOptionsBank.AffectorOption.AffectorFxOptions.CreationTime.AfterStart);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError(gameObject.name + " AFOError: " + e);
        }

        return true;
    }

    /// <summary>
    /// Returns the first active affector of exactly this runtime type; subclasses do not match.
    /// </summary>
    protected Affector FindActiveAffector(Type type)
    {
        foreach (var af in _activeAffectors)
        {
            if(af.GetType() == type)
            {
                return af;
            }
        }

        return null;
    }

    protected Affector FindActiveAffector(string uniqueName)
    {
        foreach (var af in _activeAffectors)
        {
            if (af.uniqueName == uniqueName)
            {
                return af;
            }
        }

        return null;
    }

	// Use this for initialization
	void Awake () 
    {
        // Falls back to a child Animation. AffectorVisualOptions.Init below indexes this component
        // for any entry that has a clip.
        anim = GetComponent<Animation>();
        if (anim == null)
            anim = GetComponentInChildren<Animation>();

        foreach (var af in visualOptions)
        {
            af.Init(this);
        }

        // The team and group used by the AddAffector filters come from here.
        myGroup = GroupCtrl.FindITarget(gameObject);

        if(myGroup == null)
        {
            Debug.LogError("Минутка просвещения. Будьте любезны добавить хелсы или другой класс IGrop данному обьекту: " + gameObject);
        }

        Health.FindHealth(gameObject).onDeathDelegat += OnDeath;
        _abilityCtrl = GetComponentInChildren<AbilityController>();
        _iinvisible = GetComponent(typeof(IInvisible)) as IInvisible;

        // Each receiver gets its own copy of the FX bank prefab, parented to it and bound to this
        // unit's fx positions and Animator.
        if(visualOptionsBank != null)
        {
            var bankInst = (GameObject)Instantiate(visualOptionsBank.gameObject, transform.position, Quaternion.identity);
            bankInst.transform.parent = transform;
            _visualOptionsBankInstance = bankInst.GetComponent<FXOptionsBank>();
            _visualOptionsBankInstance.InitAffectors(fxPositions, transform, GetComponentInChildren<Animator>());
        }

        _myUnit = UnitBase.Find(gameObject);
	}

    void Start()
    {

    }
	
    void OnDeath(GameObject killer, GameObject self, bool isSynchDeath = false)
    {
        // Removes from the front until the list is empty; these local removals send no remote
        // stop.
        while (_activeAffectors.Count > 0)
        {
            RemoveAffector(_activeAffectors[0]);
        }
    }

    /// <summary>
    /// Tells other clients to drop the affector with this id. AI units go through AIManager, keyed
    /// by their uniqueId; players go through their PhotonView to the other clients. Nothing is sent
    /// in offline mode or for other kinds of unit.
    /// </summary>
    void RemoteStopAffector(long id)
    {
        if(PhotonNetwork.offlineMode)
        {
            return;
        }

        AIEnemy aiEnemy = GetComponent<AIEnemy>();
        Player player = GetComponent<Player>();

        if(aiEnemy != null)
        {
            AIManager.ReliableRPC("RPCStopAffectorAI", aiEnemy.uniqueId, new object[]{id});
        }
        else if(player != null)
        {
            player.photonView.RPC("RPCStopAffectorPlayer", PhotonTargets.Others, id);
        }
    }

    /// <summary>
    /// Teardown order is BeforeEnd FX, EndAf, stop animation, listener notification, after-end FX,
    /// then destroy. Returns false, with no side effects, when the affector is not in the list;
    /// callers use this to decide whether to step their index back.
    /// </summary>
    protected bool RemoveAffector(Affector af)
    {
        if (_activeAffectors.Remove(af))
        {
            FXOptionsBank.AffectorOption fxOptions = null;
            try
            {
                fxOptions = GetFxOptions(af);
                if (fxOptions != null)
                {
                    fxOptions.OnCreation((_iinvisible == null ? false : _iinvisible.isInvisible || _iinvisible.isFogOfWarInvisible),
                        FXOptionsBank.AffectorOption.AffectorFxOptions.CreationTime.BeforeEnd);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
            }
            af.EndAf();

            try
            {
                AffectorVisualOptions avo = GetVisualOptions(af);
                if (avo != null)
                {
                    avo.StopAnim();
                }

                if (onAffectorChange != null)
                {
                    onAffectorChange(false, true, af, avo);
                }

                if (fxOptions != null )
                {
                    fxOptions.OnAfterEnd((_iinvisible == null ? false : _iinvisible.isInvisible || _iinvisible.isFogOfWarInvisible));
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            GameObject.Destroy(af.gameObject);

            return true;

        }
        return false;
    }


    /// <summary>
    /// Removes locally and also broadcasts the stop; the RPC handlers below remove locally only, so
    /// a received stop is not sent back out.
    /// </summary>
    public bool RemoveAffectorById(long id)
    {
        for (int i = 0; i < _activeAffectors.Count; i++)
        {
            if (_activeAffectors[i].id == id)
            {
                RemoteStopAffector(_activeAffectors[i].id);
                RemoveAffector(_activeAffectors[i]);
                return true;
            }
        }
        return false;

    }
	
	// Update is called once per frame
	void Update () {
        
		// The timer is decremented after UpdateAf, so an affector that zeroes it inside UpdateAf
		// is removed in the same frame. Expiry is broadcast and the index steps back; an exception
		// from one affector is logged and the loop continues.
		for (int i = 0; i < _activeAffectors.Count; i++)
		{
		    try
		    {
		        Affector af = _activeAffectors[i];
		        af.UpdateAf();
		        af.curentTime -= Time.deltaTime;

		        if (af.curentTime <= 0)
		        {
		            RemoteStopAffector(af.id);
		            RemoveAffector(af);
		            i--;
		        }
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		    }

		}
	}

    /// <summary>
    /// Receiving side of the player stop; removes the first affector with a matching id.
    /// </summary>
    [PunRPC]
    void RPCStopAffectorPlayer(long id)
    {
        for (int i = 0; i < _activeAffectors.Count; i++)
        {
            if(_activeAffectors[i].id==id)
            {
                RemoveAffector(_activeAffectors[i]);
                return;
            }
        }
    }

    /// <summary>
    /// AI variant; the id arrives boxed as the first element of the parameter array.
    /// </summary>
    void RPCStopAffectorAI(object[] parameters)
    {
        long id = (long)parameters[0];
        for (int i = 0; i < _activeAffectors.Count; i++)
        {
            if (_activeAffectors[i].id == id)
            {
                RemoveAffector(_activeAffectors[i]);
                return;
            }
        }
    }

	/// <summary>
	/// Collision events are passed to every active affector in list order.
	/// </summary>
	void OnCollisionEnter (Collision col) {
		foreach (var af in _activeAffectors)
		{
            af.CollisionEnter(col);
		}

	}  
	
	void OnCollisionStay (Collision collisionInfo) 
    {
		foreach (var af in _activeAffectors)
		{
            af.CollisionStay(collisionInfo);
		}
	}


}
