/*
 * Drives one AI unit by choosing among its AIState components by priority and sharing that choice
 * over the network through AIManager RPCs. On the master client, MasterUpdate enters the best
 * state that can enter and broadcasts its type name with a rising index. Other clients store the
 * received state in syncState through RPCChangeState and switch to it in Advance. Stop, freeze and
 * invisibility requests are nested through counters. Forces queued in a frame are merged in
 * LateUpdate and applied in FixedUpdate, and speed, damage and incoming-damage modifiers are kept
 * as percentage lists that are recomputed on every change.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class AIEnemy : BehaviourCtrl
					 , AIController
                     , IInvisible
{
	/// <summary>
	/// Holds every AIState on this object, sorted ascending by priority, so MasterUpdate scans it
	/// from the end to try higher priorities first.
	/// </summary>
	private AIState[] states;
	/// <summary>
	/// Null when no state is entered; StopCtrl, StopAttack, OnLeave and the non-master branch of
	/// Advance all clear it.
	/// </summary>
	private AIState current;
	public AIState initialState;
	/// <summary>
	/// Set by RPCChangeState to the state whose type name arrived; it is null when the name was
	/// "null" or matched no state.
	/// </summary>
	private AIState syncState;
	private Quaternion syncRot;
	[HideInInspector]
	public int teamId;
	[HideInInspector]
	public int playerId;
	[HideInInspector]
	public int uniqueId = -1;
	[HideInInspector]
	public Health health;
	[HideInInspector]
	public UnitBase unit;
	[HideInInspector]
	public bool syncTransoform = false;

	/// <summary>
	/// Child rigidbodies without the root one; StopKinematic and ResumeKinematic switch them
	/// together with the root.
	/// </summary>
	List<Rigidbody> subrigids = new List<Rigidbody>();

	private float speedToRestore;
	
	Navigator navigator;

	/// <summary>
	/// Each counter records nested stop or freeze calls, and the effect is undone only when the
	/// matching resumes bring it back to zero, so two stops need two resumes.
	/// </summary>
	private int _stopAttackCounter;
    private int _StopCtrlCounter;
	private int _ConstraintsFreezeAllCounter;
	private int _ConstraintsFreezeRotationCounter;
	private int _StopNavAgentCounter;
	private int _StopKiematicCounter;

    private float _basicSpeed;
    /// <summary>
    /// When false, SetSpeed has overridden the agent speed, so modifier changes are recorded but
    /// not applied until ResetSpeed.
    /// </summary>
    private bool _speedIsReseted = true;
    private List<int> _additionalSpeedModifers = new List<int>();
    private List<int> _multiplySpeedModifers = new List<int>();

    private List<int> _additionalDamageModifers = new List<int>();
    private List<int> _multiplyDamageModifers = new List<int>();

    private List<int> _additionalIncomingDamageModifers = new List<int>();
    private List<int> _multiplyIncomingDamageModifers = new List<int>();

    protected MoveNearPlayerState moveNearPlayerState;
	/// <summary>
	/// Incremented for every outgoing RPCChangeState; receivers drop any message whose index is
	/// lower than the last one seen, so a late message cannot roll back a newer state.
	/// </summary>
	protected int changeStateIndexer;


	/// <summary>
	/// Velocity changes queued by AddForce since the last LateUpdate, which merges them into
	/// _resultForces.
	/// </summary>
	private List<Vector3> forcesOnFrame = new List<Vector3>();
	private Vector3 _resultForces = Vector3.zero;

    /// <summary>
    /// Nesting depth of MakeInvisible(true) calls; the unit counts as invisible while it is above
    /// zero.
    /// </summary>
    private int _invisibleCounter = 0;
    private bool _fogOfWarInvisible = false;
    
    public AIState GetCurentState()
	{
        return current;
	}

	public Vector3 targetPosition
	{
		// Write-only; the value is dropped before Start has looked up navigator, or when there is
		// no Navigator.
		set
		{
			if (navigator == null)
			{
				return;
			}
			navigator.targetPosition = value;
		}
	}

	public override int id
	{
		get { return uniqueId; }
	}

	public override int type
	{
		get { return AIEnemy.Type; }
	}

    public static int Type
    {
        get { return ( int )BehaviourManager.BehaviourType.AIEnemy; }
    }

    public static bool IsOwnedByPlayer(GameObject go, Player player)
	{
		// Returns false when no AIEnemy is found on, under or above go; player must be non-null
		// once one is found.
		AIEnemy ai = FindAIEnemy(go);

		if (ai == null)
		{
			return false;
		}

		return ai.playerId == player.playerId;
	}

	public static bool IsTeammate(GameObject go, int team)
	{
		AIEnemy ai = FindAIEnemy(go);

		if (ai == null)
		{
			return false;
		}

		return ai.teamId == team;
	}

	public static bool IsAI(GameObject go)
	{
		return FindAIEnemy(go) != null;
	}

	public static AIEnemy FindAIEnemy(GameObject inGO)
	{
		// Searches the object itself, then its children, then each ancestor upward, and returns
		// the first match, so a child collider of a unit still resolves to that unit's AIEnemy.
		if (null == inGO)
		{
            return null;
		}
        
        AIEnemy ai = inGO.GetComponent(typeof(AIEnemy)) as AIEnemy;
        if (ai == null)
        {
            ai = inGO.GetComponentInChildren(typeof(AIEnemy)) as AIEnemy;
        }

		if (ai == null)
		{
			GameObject p = inGO;
			while (p.transform.parent != null)
			{
				p = p.transform.parent.gameObject;
				ai = p.GetComponent(typeof(AIEnemy)) as AIEnemy;
				if (ai != null)
				{
					break;
				}
			}
		}

		return ai;
	}

	private void OnEnable()
	{
        // Looked up on every enable; Start subscribes to health's events and the incoming-damage
        // methods write to it, so it must be found.
        health = Health.FindHealth(gameObject);
        unit = UnitBase.Find(gameObject);
    }

	
	private void Start()
	{
		moveNearPlayerState = GetComponent<MoveNearPlayerState>();

        // The obstacle stays off while the NavMeshAgent moves the unit; StopNavAgent swaps the
        // two.
        NavMeshObstacle no = GetComponent<NavMeshObstacle>();
        if (no != null)
		{
            no.enabled = false;
        }

        // Every body starts kinematic so the agent, not physics, moves the unit; the root body is
        // found here too but is kept out of subrigids.
        Rigidbody[] rigids = GetComponentsInChildren<Rigidbody>();
		foreach (Rigidbody r in rigids)
		{
			r.isKinematic = true;
			if (r == GetComponent<Rigidbody>())
			{
				continue;
			}
			subrigids.Add(r);
		}
		// This call leaves the rotation-freeze counter at one, so later nested unfreezes still
		// keep rotation frozen.
		ConstraintsFreezeRotation();

		navigator = GetComponent<Navigator>();

        // The configured agent speed becomes the base that CalculateSpeed scales, so a
        // NavMeshAgent is required.
        _basicSpeed = GetComponent<NavMeshAgent>().speed;

        AttackAgent a = GetComponent<AttackAgent>();
		if (a != null)
		{
			a.Init();
		}

        syncTransoform = false;
        states = GetComponents<AIState>();

		health.onDamage += OnDamage;
		health.onDeathDelegat += OnDeath;

        // Sorting before the first MasterUpdate lets its backward scan meet the highest priorities
        // first; states are disabled until a state is entered.
        SortStates();

        // инициализация всех стейтов
        for (int i = 0; i < states.Length; ++i)
		{
			states[i].BaseInit();
			states[i].Init();
			states[i].enabled = false;
		}

		// The master picks a state at once, while other clients start from initialState until an
		// RPCChangeState arrives.
		if (PhotonNetwork.isMasterClient)
		{
			MasterUpdate();
		}
		else
		{
			syncState = initialState;
		}

		AIManager.DispatchFor(this);

        ChangeColorByTeam();
    }

    private void ChangeColorByTeam()
    {
        // Particle renderers, objects named "shadow" and renderers on the fog-of-war mask layer
        // keep their colours; any other material with _HueShift gets the team and player shift.
        float shift = Player.GetColorShift(teamId, playerId);
        Renderer[] myRenders = GetComponentsInChildren<Renderer>();
        
        if (myRenders != null)
        {
            foreach (Renderer renderer in myRenders)
            {
                if (renderer.GetComponent<ParticleSystem>() != null || renderer.name == "shadow" || renderer.sortingLayerName == "FogOfWarMask")
                {
                    continue;
                }

                if (renderer.material.HasProperty("_HueShift"))
                {
                    renderer.material.SetFloat("_HueShift", shift);
                }
                foreach (Material mat in renderer.materials)
                {
                    if (mat.HasProperty("_HueShift"))
                    {
                        mat.SetFloat("_HueShift", shift);
                    }
                }
            }
        }
    }

    // сортировка стейтов по приоритету, потом порядку в наборе компонентов
    protected void SortStates()
    {
        // Bubble sort that swaps only on a strictly greater priority, so equal priorities keep
        // their component order; for example [3a, 1, 3b] becomes [1, 3a, 3b].
        for (int i = 0; i < states.Length - 1; ++i)
        {
            for (int j = 0; j < states.Length - i - 1; ++j)
            {
                if (states[j].priority > states[j + 1].priority)
                {
                    AIState tmp = states[j];
                    states[j] = states[j + 1];
                    states[j + 1] = tmp;
                }
            }
        }
    }

    private void OnDeath(GameObject killer, GameObject self, bool isSynchDeath = false)
	{
    }

	private void OnDamage(GameObject who, float healthDmg, Hashtable custom)
	{
        // Every state is told who hit the unit, whether or not it is the current one.
        for (int i = 0; i < states.Length; ++i)
		{
			states[i].GotDamageFrom(who);
		}
	}

	public override void StopCtrl()
	{
		// While the counter is above zero, MasterUpdate and the non-master branch of Advance pick
		// no state; ResumeCtrl re-enters nothing itself, and the next Advance chooses again.
		_StopCtrlCounter++;
        if (current != null)
		{
			current.PreLeave();
			current.Leave();
			current = null;
		}
        // "null" matches no state type name, so receivers set syncState to null and leave their
        // state on their next Advance.
        AIManager.ReliableRPC("RPCChangeState", uniqueId, new object[] { "null", ++changeStateIndexer });
    }

	public override void ResumeCtrl()
	{
		if (_StopCtrlCounter <= 0)
		{
			Debug.Log("Mamafaka Alert!");
		}
		else
		{
			_StopCtrlCounter--;
		}
	}

	public override bool CtrlIsStoped
	{
		get
		{
			return _StopCtrlCounter > 0;
		}
	}

	public int GetStopCtrlCounter()
	{
		return _StopCtrlCounter;
	}


	public override void StopAttack()
	{
		// Unlike StopCtrl, this does not block MasterUpdate, so the master may enter a state again
		// on its next Advance while the AttackAgent stays disabled.
		_stopAttackCounter++;

		AttackAgent a = GetComponent(typeof(AttackAgent)) as AttackAgent;
		if (a != null)
		{
			a.disabled = true;
		}

        if (current != null)
        {
            current.PreLeave();
            current.Leave();
            current = null;
        }

        AIManager.ReliableRPC("RPCChangeState", uniqueId, new object[] { "null", ++changeStateIndexer });
    }

	public override void ResumeAttack()
	{
        // An unmatched resume logs a message and leaves the counter at zero; the agent is
        // re-enabled only when the last stop is released.
        if (_stopAttackCounter <= 0)
		{
			Debug.Log("Mamafaka Alert!");
		}
		else
		{
			_stopAttackCounter--;
		}

		if (_stopAttackCounter == 0)
		{
			AttackAgent a = GetComponent(typeof(AttackAgent)) as AttackAgent;
			if (a != null)
			{
				a.disabled = false;
			}
		}
	}

	public override bool AttackIsStoped
	{
		get
		{
			return _stopAttackCounter > 0;
		}
	}

	public bool IsStoppedAttack()
	{
		return _stopAttackCounter > 0;
	}

	public bool IsStoppedNavAgent()
	{
		return _StopNavAgentCounter > 0;
	}

	public override void StopNavAgent()
	{
		// Swaps the agent for an obstacle and makes the bodies non-kinematic so physics can move
		// the unit; both components must exist, and a ResumeNavAgent is owed for the nested
		// StopKinematic.
		_StopNavAgentCounter++;
        GetComponent<NavMeshAgent>().enabled = false;
        GetComponent<NavMeshObstacle>().enabled = true;
        StopKinematic();
	}

	public override void ResumeNavAgent()
	{
		if (_StopNavAgentCounter <= 0)
		{
			Debug.Log ("Mamafaka Alert!");
		}
		_StopNavAgentCounter--;

		// The agent comes back only when the last stop is released, while ResumeKinematic is
		// called on every resume to match StopNavAgent's StopKinematic.
		if (_StopNavAgentCounter == 0)
		{
			if (GetComponent<Rigidbody>().velocity.magnitude > 0)
			{
				// Assigning through the property also clears queued forces, so FixedUpdate does
				// not keep pushing a body that is going back under agent control.
				velocity = Vector3.zero;
			}
            GetComponent<NavMeshObstacle>().enabled = false;
            GetComponent <NavMeshAgent>().enabled = true;
        }
		ResumeKinematic();
	}

	public override void StopKinematic()
	{
		_StopKiematicCounter++;
		GetComponent<Rigidbody>().isKinematic = false;
		foreach (Rigidbody r in subrigids)
		{
			if (r == null)
			{
				continue;
			}
			r.isKinematic = false;
		}
	}

	public override void ResumeKinematic()
	{if (_StopKiematicCounter <= 0)
		{
			Debug.Log ("Mamafaka Alert!");
		}
		_StopKiematicCounter--;

		if (_StopKiematicCounter == 0)
		{
			GetComponent<Rigidbody>().isKinematic = true;
			foreach (Rigidbody r in subrigids)
			{
				if (r == null)
				{
					continue;
				}
				r.isKinematic = true;
			}
		}
	}

	public override void ConstraintsFreezeAll()
	{
		_ConstraintsFreezeAllCounter++;
		// A full freeze overrides any rotation freeze while its counter is above zero.
		GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
	}

	public override void ConstraintsUnfreezeAll()
	{
		if (_ConstraintsFreezeAllCounter <= 0)
		{
			Debug.Log ("Mamafaka Alert!");
		}
		else
		{
			_ConstraintsFreezeAllCounter--;
		}

		if (_ConstraintsFreezeAllCounter == 0)
		{
            // Once the last full freeze is released, the constraint falls back to FreezeRotation
            // if any rotation freeze is still held, and otherwise to None.
            if (_ConstraintsFreezeRotationCounter > 0)
            {
                GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation;
            }
            else
            {
                GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
            }
        }
	}

	public override void ConstraintsFreezeRotation()
	{
		_ConstraintsFreezeRotationCounter++;
		// A full freeze is never loosened here; ConstraintsUnfreezeAll reapplies FreezeRotation
		// later if this counter is still above zero.
		if (_ConstraintsFreezeAllCounter == 0)
		{
            GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation;
		}
	}

	public override void ConstraintsUnfreezeRotation()
	{
		if (_ConstraintsFreezeRotationCounter <= 0)
		{
			Debug.Log ("Mamafaka Alert!");
		}
		else
		{
			_ConstraintsFreezeRotationCounter--;
		}
		
		if (_ConstraintsFreezeRotationCounter == 0 && _ConstraintsFreezeAllCounter == 0)
		{
			GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
		}
	}


	public override void LookAt(Vector3 dir)
	{
		navigator.LookAt(dir);
	}

	public override void AddForce(Vector3 velocityChange)
	{
		// Only queues the change; LateUpdate combines the queue and FixedUpdate applies the
		// result.
		forcesOnFrame.Add(velocityChange);
	}

	void LateUpdate()
	{
		// Sums the frame's velocity changes, then caps the sum at the largest projection of any
		// single change onto it, so parallel pushes do not stack. For example, (5,0,0) twice sums
		// to (10,0,0) and is capped at 5, while (5,0,0) with (0,5,0) gives (2.5,2.5,0). An empty
		// queue yields zero.
		_resultForces = Vector3.zero;
		foreach (Vector3 v in forcesOnFrame)
		{
			_resultForces += v;
		}
		
		float maxMagnitude = 0;
		foreach(Vector3 v in forcesOnFrame)
		{
			float mag = Vector3.Project(v, _resultForces).magnitude;
			if (mag > maxMagnitude)
			{
				maxMagnitude = mag;
			}
		}
		_resultForces = Vector3.ClampMagnitude(_resultForces, maxMagnitude);

		forcesOnFrame.Clear();
	}

	void FixedUpdate()
	{
		// A VelocityChange of target minus current velocity sets the body's velocity to
		// _resultForces regardless of mass; the value is reused on every physics step until the
		// next LateUpdate.
		if (_resultForces.magnitude > 0)
		{
            GetComponent<Rigidbody>().AddForce(_resultForces - GetComponent<Rigidbody>().velocity, ForceMode.VelocityChange);
		}
	}

    public override Vector3 velocity
    {
        get 
        {
            return GetComponent<Rigidbody>().velocity;
        }
        set 
        {
            forcesOnFrame.Clear();
            _resultForces = Vector3.zero;
            GetComponent<Rigidbody>().velocity = value;
        }
    }

    // скорость
    public override void AddSpeedModifer(int percent, SpeedModiferMode mode)
    {
        // Modifiers are stored as raw percentages; duplicates are allowed, and a removal must pass
        // the same value and mode and drops one copy.
        switch(mode)
        {
            case SpeedModiferMode.Add:
                _additionalSpeedModifers.Add(percent);
                break;
            case SpeedModiferMode.Multiply:
                _multiplySpeedModifers.Add(percent);
                break;
        }
        if (_speedIsReseted)
        {
            GetComponent<NavMeshAgent>().speed = CalculateSpeed();
        }
    }
    public override void RemoveSpeedModifer(int percent, SpeedModiferMode mode)
    {
        switch (mode)
        {
            case SpeedModiferMode.Add:
                if (!_additionalSpeedModifers.Remove(percent))
                {
                    Debug.Log ("Mamafaka Alert!");
                }
                break;
            case SpeedModiferMode.Multiply:
                if (!_multiplySpeedModifers.Remove(percent))
                {
                    Debug.Log ("Mamafaka Alert!");
                }
                break;
        }
        if (_speedIsReseted)
        {
            GetComponent<NavMeshAgent>().speed = CalculateSpeed();
        }
    }
    public override void SetSpeed(float newSpeed)
    {
        _speedIsReseted = false;
        // Overrides the agent speed until ResetSpeed; modifier changes meanwhile only update the
        // lists.
        GetComponent<NavMeshAgent>().speed = newSpeed;
    }
    public override void ResetSpeed()
    {
        _speedIsReseted = true;
        GetComponent<NavMeshAgent>().speed = CalculateSpeed();
    }
    protected float CalculateSpeed()
    {
        // Add modifiers are summed onto 100 and each Multiply modifier scales by m/100. For
        // example, base 4 with Add +20 and -10 gives bonus 110, and Multiply 50 gives mult 0.5, so
        // the speed is 4 × 1.1 × 0.5 = 2.2. A bonus or product at or below zero yields 0.
        int bonus = 100;
        foreach (int m in _additionalSpeedModifers)
        {
            bonus += m;
        }
        if (bonus <= 0)
        {
            return 0;
        }

        float mult = 1;
        foreach(int m in _multiplySpeedModifers)
        {
            mult *= (float)m / 100f;
        }
        if (mult <= 0)
        {
            return 0;
        }

        return _basicSpeed * ((float)bonus / 100f) * mult;
    }

    // поврежденние
    public override void AddDamageModifer(int percent, DamageModiferMode mode)
    {
        switch (mode)
        {
            case DamageModiferMode.Add:
                _additionalDamageModifers.Add(percent);
                break;
            case DamageModiferMode.Multiply:
                _multiplyDamageModifers.Add(percent);
                break;
        }

        AttackAgent a = GetComponent(typeof(AttackAgent)) as AttackAgent;
        if (a != null)
        {
            // The AttackAgent receives the recomputed factor after every change; with no agent,
            // the lists still change.
            a.SetDamageModifier(CalculateDamageMultiplier());
        }
    }
    public override void RemoveDamageModifer(int percent, DamageModiferMode mode)
    {
        switch (mode)
        {
            case DamageModiferMode.Add:
                if (!_additionalDamageModifers.Remove(percent))
                {
                    Debug.Log ("Mamafaka Alert!");
                }
                break;
            case DamageModiferMode.Multiply:
                if (!_multiplyDamageModifers.Remove(percent))
                {
                    Debug.Log ("Mamafaka Alert!");
                }
                break;
        }

        AttackAgent a = GetComponent(typeof(AttackAgent)) as AttackAgent;
        if (a != null)
        {
           a.SetDamageModifier(CalculateDamageMultiplier());
        }
    }
    protected float CalculateDamageMultiplier()
    {
        // Uses the same formula as CalculateSpeed without a base value; for example, Add 50 with
        // Multiply 200 gives 1.5 × 2 = 3.
        int bonus = 100;
        foreach (int m in _additionalDamageModifers)
        {
            bonus += m;
        }
        if (bonus <= 0)
        {
            return 0;
        }

        float mult = 1;
        foreach (int m in _multiplyDamageModifers)
        {
            mult *= (float)m / 100f;
        }
        if (mult <= 0)
        {
            return 0;
        }

        return (float)bonus / 100f * mult;
    }

    // получаемый урон
    public override void AddIncomingDamageModifer(int percent, DamageModiferMode mode)
    {
        switch (mode)
        {
            case DamageModiferMode.Add:
                _additionalIncomingDamageModifers.Add(percent);
                break;
            case DamageModiferMode.Multiply:
                _multiplyIncomingDamageModifers.Add(percent);
                break;
        }
        // Pushed into health on every change, so health must already be set by OnEnable.
        health.onDamageMultiplier = CalculateIncomingDamageMultiplier();
    }
    public override void RemoveIncomingDamageModifer(int percent, DamageModiferMode mode)
    {
        switch (mode)
        {
            case DamageModiferMode.Add:
                if (!_additionalIncomingDamageModifers.Remove(percent))
                {
                    Debug.Log ("Mamafaka Alert!");
                }
                break;
            case DamageModiferMode.Multiply:
                if (!_multiplyIncomingDamageModifers.Remove(percent))
                {
                    Debug.Log ("Mamafaka Alert!");
                }
                break;
        }
        health.onDamageMultiplier = CalculateIncomingDamageMultiplier();
    }
    protected float CalculateIncomingDamageMultiplier()
    {
        int bonus = 100;
        foreach (int m in _additionalIncomingDamageModifers)
        {
            bonus += m;
        }
        if (bonus <= 0)
        {
            return 0;
        }

        float mult = 1;
        foreach (int m in _multiplyIncomingDamageModifers)
        {
            mult *= (float)m / 100f;
        }
        if (mult <= 0)
        {
            return 0;
        }

        return (float)bonus / 100f * mult;
    }

    // синхронизация
    private void MasterUpdate()
	{
		if (_StopCtrlCounter > 0)
		{
			return;
		}

		if (states == null)
		{
			return;
		}

		// A single locked state freezes the current choice for the whole update.
		foreach(AIState s in states)
		{
			if (s.IsLocked())
			{
				return;
			}
		}

		// Scans from the highest priority down and stops at the current state, so only a
		// higher-priority state can take over. If its Enter fails, current becomes null and lower
		// states are still tried.
		for (int i = states.Length - 1; i >= 0; --i)
		{
			if (states[i] == current)
			{
				break;
			}

			bool canEnter = states[i].CanEnter();
			if (canEnter)
			{
				if (current == null)
				{
					current = states[i];
					if (!current.Enter(this))
					{
						current = null;
					}
				}

				if (current != null && current.priority < states[i].priority)
				{
					current.Leave();
					current = states[i];
					if (!current.Enter(this))
					{
						current = null;
					}
				}

				if (current != null)
				{
                    // Broadcast only when a state was entered in this pass; an unchanged current
                    // breaks out of the loop above without sending.
                    AIManager.ReliableRPC("RPCChangeState", uniqueId, new object[] { current.GetType().ToString(), ++changeStateIndexer });
                    break;
				}
			}
		}
	}

	void RPCChangeState(object[] parameters)
	{
		string state = parameters[0] as string;
        int curInd = (int)parameters[1];
        // Equal indexes are accepted; for example, after index 7, a message with 6 is dropped
        // while 7 or 8 is applied. The state is matched by full type name.
        if (curInd < changeStateIndexer)
        {
            return;
        }
        changeStateIndexer = curInd;
        
        syncState = null;

		if (states != null)
		{
			for (int i = 0; i < states.Length; ++i)
			{
				if (states[i].GetType().ToString().Equals(state))
				{
					syncState = states[i];
					break;
				}
			}
		}
	}

	public void Advance()
	{
		if (moveNearPlayerState != null)
		{
			// A true result means priorities changed, so the order must be rebuilt before the
			// master scans it.
			if (moveNearPlayerState.UpdateFarPriority ())
			{	// состояния должны быть заново отсортированы по приоритету
				SortStates();
			}
		}

		// таймер мастера - синхронизация, выбор состояния
		if (PhotonNetwork.isMasterClient)
		{
			MasterUpdate();
		}
		else
		{
			// если сам себя не стопнул
			if (_StopCtrlCounter == 0)
			{
				if (syncState != null)
				{
					// если синхронное состояние не текущее
					if (current != syncState)
					{
                        // If entering syncState fails, current still points to the state that was
                        // just left, and that state is re-entered so the unit keeps it.
                        AIState last = current;
                        // выходим из текущего состояния
   						if (current != null)
						{
                            current.PreLeave();
						}

						if (current != null)
						{
							current.Leave();
						}

						// назначаем синхронное состояние текущим
						if (syncState.Enter(this))
						{
                            current = syncState;
						}
                        else if (last != null)
                        {
                            last.Enter(this);
                        }
					}
				}
				else
				{
					if (current != null)
                    {
                        current.PreLeave();
						current.Leave();
						current = null;
					}
				}
			}
		}
	}

    public void MakeInvisible(bool invisible, bool ignoreCounter = false)
    {
        // Each invisible call refreshes visibility, but a visible call refreshes only when the
        // count reaches zero, or at once when ignoreCounter clears all nesting; the count is reset
        // to zero in both of those cases.
        if (invisible)
        {
            _invisibleCounter++;
            UpdateVisibility();
        }
        else
        {
            _invisibleCounter--;
            if (_invisibleCounter <= 0 || ignoreCounter)
            {
                _invisibleCounter = 0;
                UpdateVisibility();
            }
        }
    }

	public bool isInvisible
	{
		get
		{
            return _invisibleCounter > 0;
		}
	}
	
	public void MakeFogOfWarInvisible(bool invisible)
	{
        _fogOfWarInvisible = invisible;
        UpdateVisibility();
	}

	public bool isFogOfWarInvisible
	{
		get
		{
            return _fogOfWarInvisible;
		}
	}
	
	private void UpdateVisibility()
	{
        // Either source of invisibility hides the unit; both branches need a MinimapObjectShower
        // in the children and a non-null NGUIHealthBarsController.This.
        if (isInvisible || isFogOfWarInvisible)
        {
            if (GetComponent<FogOfWarFader>() != null)
            {
                GetComponent<FogOfWarFader>().fade = true;
            }
            NGUIHealthBox box = NGUIHealthBarsController.This.FindHealthBar(gameObject);
            if (box != null)
            {
                box.gameObject.SetActive(false);
            }
            GetComponentInChildren<MinimapObjectShower>().sprite.enabled = false;

            IInvisibleChild[] childs = GetComponentsInChildren<IInvisibleChild>(true);
            if (childs != null)
            {
                foreach (IInvisibleChild child in childs)
                {
                    child.MakeInvisible(true);
                }
            }
        }
        else
        {
            if (GetComponent<FogOfWarFader>() != null)
            {
                GetComponent<FogOfWarFader>().fade = false;
            }
            NGUIHealthBox box = NGUIHealthBarsController.This.FindHealthBar(gameObject);
            if (box != null)
            {
                box.gameObject.SetActive(true);
            }
            GetComponentInChildren<MinimapObjectShower>().sprite.enabled = true;

            IInvisibleChild[] childs = GetComponentsInChildren<IInvisibleChild>(true);
            if (childs != null)
            {
                foreach (IInvisibleChild child in childs)
                {
                    child.MakeInvisible(false);
                }
            }
        }
	}

	public void ForceSynch()
	{
        // Sends "null" first and then, if a state is entered, calls its Synch and sends its name
        // with the next index, so the latest message receivers keep names the master's current
        // state.
        AIManager.ReliableRPC("RPCChangeState", uniqueId, new object[] { "null", ++changeStateIndexer });
        if (current != null)
		{
			current.Synch();
            AIManager.ReliableRPC("RPCChangeState", uniqueId, new object[] { current.GetType().ToString(), ++changeStateIndexer });
        }
	}

	public void OnLeave(AIState state)
	{
		// Only the state that is current can clear it, so a call from a state that is no longer
		// current is ignored.
		if (state == current)
		{
			current = null;
		}
	}
}
