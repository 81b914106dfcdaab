/*
 * Tracks hit points for a networked unit and turns damage, heals and deaths into callbacks,
 * rewards, effects and network messages. Local hits go through OnDamage, which scales them, fires
 * callbacks, grants rage and forwards them via HealthSync. Hits counted elsewhere arrive through
 * CountDamage. Both go to HandleDeath if this unit's UnitBase owns its death, otherwise to
 * LocalHandleDeath, which defers to the master. SendOnDeath runs the death delegate and, for
 * non-synchronised deaths, awards money and points once, spawns effects, plays a sound and records
 * the kill. Awake adds the UnitBase and picks uniqueName, which filters remote messages; Start
 * then calls Init to fill health.
 */
using UnityEngine;
using System.Collections;

public class Health : Photon.MonoBehaviour, ITarget 
{	
	public GroupCtrl.BodyType bodyType;
	public GroupCtrl.Group myGroup;
	public GroupCtrl.Group group 
	{
		get
		{
			return myGroup; 
		}
		set
		{
			myGroup = value;
		}
	}
	
	private int _teamId; 
	public int teamId 
	{ 
		get 
		{
			return _teamId; 
		}
		set 
		{ 
			_teamId = value; 
		}
	}

	public bool CanDamageFrom(ITarget itarget) 
	{
		return GroupCtrl.CanDamageFrom(this,itarget);
	}
	public bool CanTargetingFrom(ITarget itarget)
	{
		return GroupCtrl.CanTargetingFrom(this,itarget);
	}

	public GameObject deathEffect;
	public Transform deathEffectPosition;
	public GameObject lowHealthEffect;
	private GameObject _lowHealthEffect;
	public Transform lowHealthEffectPosition;
	public float lowHealthPercent = 0.33f;

	public AudioClip[] specialDeathSound;
	public bool playDeathSound = true;
	
	public Transform drawingHelatPosition;
	public bool drawHealth = true;
	public bool drawLightHealthBar = true;

	// Level
	public float rageAward;
	public int killMoneyAward;	
	public GameObject moneyFxPrefab;
	public int killLvlGold;
	public int killLvlPointsByPlayer = 10;
	public int killLvlPointsByTower = 10;
	public int killLvlPointsBySupport = 10;
	public int lvlPointsKilledByOthers;
	public int victoryPoints = 10;
	
	/// <summary>
	/// This is extra max health on top of the leveled base. Lowering it clamps current health at
	/// once. Example: base 100 plus 50 gives max 150 with current 140; setting it to 20 gives max
	/// 120, so current drops to 120.
	/// </summary>
	private float _addHealth;
	public float addHealth
	{
		get { return _addHealth; }
		set
		{
			_addHealth = value;
			if(currentHealth > currentMaxHealth)
				currentHealth = currentMaxHealth;
		}
	}
	public float currentMaxHealth
	{
		get { return health + addHealth; }
	}
	
	public bool IsFullHealed()
	{ return currentHealth >= currentMaxHealth; }
	
	/// <summary>
	/// This blocks OnDamage and CountDamage, but not Kill, SetHealth or remote deaths.
	/// </summary>
	public bool immortal;
	public LevelingFloat health = new LevelingFloat(100);
	protected float currentHealth;
	protected bool dead;
	protected int loaclDeadCounter;
	
	/// <summary>
	/// This is compared with toUniqueName in the remote handlers to ignore messages meant for
	/// another object.
	/// </summary>
	public string uniqueName;
	
	private UnitBase thisUnit;
	
	public UnitBase unitBase { get { return thisUnit; } }
	
	[HideInInspector]
	public bool hidden;
	
	public bool IsDead()
	{
		return dead;
	}

	/// <summary>
	/// Only OnDamage applies this; CountDamage uses the damage value as received.
	/// </summary>
	[HideInInspector]
	public float onDamageMultiplier = 1f;
		
	/// <summary>
	/// It acts only on a real change, so the bar is never added or removed twice in a row.
	/// </summary>
	public void SetDrawHealth(bool value)
	{
		if(value != drawHealth)
		{
			drawHealth = value;
			if(value)
				NGUIHealthBarsController.This.AddHealthBar(gameObject,drawLightHealthBar);
			else
				NGUIHealthBarsController.This.RemoveHealthBar(gameObject);
		}
	}
	
	public delegate void OnDamageDlg(GameObject who,float damage,System.Collections.Hashtable custom);
	public OnDamageDlg onDamage;
	public delegate void OnDeathDlg(GameObject killer,GameObject self,bool isSynchDeath = false);
	public OnDeathDlg onDeathDelegat;
	
	protected virtual int GetMoneyAward()
	{
		return killMoneyAward;
	}

	[HideInInspector]
	public bool bonusAndMoneyFlag = true;
	protected virtual bool CalculateMoneyAndEx(GameObject killer)
	{
		// A null killer returns before the flag is cleared, so a later call that names a killer
		// can still pay out.
		if(!bonusAndMoneyFlag || killer == null)	// Only once
			return false;
	
		bonusAndMoneyFlag = false;
		
		// The killer is walked up to its root so that kills by child objects are credited to the
		// owning root object.
		GameObject bkiller = killer;
		while(bkiller.transform.parent != null)
			bkiller = bkiller.transform.parent.gameObject;
		
		// The checks run in order tower, player, support, so at most one of the three flags is
		// true.
		bool againstByTower = TowersController.IsMineTower(bkiller);
		bool againstByPlayer = !againstByTower && Player.IsLocalPlayer(bkiller);
		bool againstBySupport = !againstByTower && !againstByPlayer && AIEnemy.IsOwnedByPlayer(bkiller,Player.localPlayer);
		
		int moneyAward = 0;
		if(againstByPlayer || againstBySupport || againstByTower)	// Only local player can have kill award
		{
			moneyAward = GetMoneyAward();
			int killLvlPoints = againstByTower ? killLvlPointsByTower : (againstByPlayer ? killLvlPointsByPlayer : killLvlPointsBySupport);
			PlayerLevelPoints.RegisterPoints(killLvlPoints);
			PlayerLevelGold.RegisterGold((againstByPlayer || againstByTower || againstBySupport) ? killLvlGold : 0);
		}
		else
		{
			// For any other killer, a turret of the local team in its hierarchy earns half the
			// award, using integer division (25 becomes 12). No level points or gold are granted
			// in this case.
			Turel turel = killer.GetComponentInChildren<Turel>();
			
			if(turel != null && turel.teamId == Player.localPlayer.teamID)
				moneyAward = GetMoneyAward()/2;
		}
		if(moneyAward>0)
		{
			MoneyController mc = Camera.main.GetComponent<MoneyController>();
			mc.AddMoney(moneyAward);
			// The popup is offset by up to half a unit on each axis from the victim.
			Vector3 fxPos = transform.position+new Vector3(Random.Range(-.5f,.5f),Random.Range(-.5f,.5f),Random.Range(-.5f,.5f));
			NGUIEventTextController.AddText(new NGUIEventTextController.NGUIEventText("+"+moneyAward.ToString(),32,Color.yellow,Vector3.up,3f,0.2f,0.5f,false,0),
			fxPos,false,true);
			
			if(moneyFxPrefab != null)
			{
				GameObject go = Spawner.Spawn(moneyFxPrefab,transform.position,transform.rotation);
			}
		}
		
		// These points are granted whoever the killer was, as long as this object belongs to the
		// local player.
		if(lvlPointsKilledByOthers != 0 && ObjectIdentifier.IsOwnedByLocalPlayer(gameObject)) // For victims portals
			PlayerLevelPoints.RegisterPoints(lvlPointsKilledByOthers);
		return true;
	}
	/// <summary>
	/// The delegate runs for every death. Synchronised deaths stop right after it and skip awards,
	/// effects, sound and statistics.
	/// </summary>
	protected void SendOnDeath(GameObject killer,bool isSynchDeath = false)
	{
		if(onDeathDelegat != null)
			onDeathDelegat(killer,gameObject,isSynchDeath);
		if(isSynchDeath)
			return;

		CalculateMoneyAndEx(killer);
		
		
		IInvisible iinvisible = (IInvisible)GetComponent(typeof(IInvisible));
		if(deathEffect != null)
		{
			// The death effect is suppressed while the object is hidden by fog of war.
			if(iinvisible == null || !iinvisible.isFogOfWarInvisible)
			{
				Transform trans = transform;
				if(deathEffectPosition != null)
					trans = deathEffectPosition;
				Spawner.Spawn(deathEffect,trans.position,trans.rotation);
			}
		}
		
		MeleeAnimation collider = GetComponentInChildren<MeleeAnimation>();
		if (collider != null)
			collider.AnimateDead();
		
		if(playDeathSound)
		{
			// A random special clip is used if any are set; otherwise the default sound for the
			// body type plays.
			if(specialDeathSound != null && specialDeathSound.Length>0)
			{
				DeathSoundsCtrl.PlayDeathSound(transform.position,specialDeathSound[Random.Range(0,specialDeathSound.Length)]);
			}
			else
			{
				DeathSoundsCtrl.PlayDeathSound(transform.position,DeathSoundsCtrl.DeathSoundSource.Default,bodyType);
			}
		}
		
		InGameStatisticCtrl.RegisterKill(this,killer);
	}
	
	/// <summary>
	/// The object and its descendants are searched first, then each ancestor in turn, and the
	/// nearest Health found is returned. Returns null if none is found.
	/// </summary>
	public static Health FindHealth(GameObject inGO)
	{
		if(inGO == null)
			return null;
		
		Health health = (Health)inGO.GetComponentInChildren(typeof(Health));
		
		if(health == null)
		{
			GameObject parent = inGO;
			while(parent.transform.parent != null)
			{
				parent = parent.transform.parent.gameObject;
				health = (Health)parent.GetComponent(typeof(Health));
				if(health != null)
					break;
			}
		}
			
		
		return health;
	}
	
	/// <summary>
	/// Searches from the root of the hierarchy, so every Health under the same root is returned,
	/// including the root's own.
	/// </summary>
	public static Health[] FindAllHealth(GameObject inGO)
	{
		if(inGO == null)
			return null;
		
		GameObject go = inGO;
		while(go.transform.parent != null)
			go = go.transform.parent.gameObject;
		
		return go.GetComponentsInChildren<Health>();
	}
	
	/// <summary>
	/// This must run after Awake, because InitLeveling reads the UnitBase created there. Current
	/// health starts at the full max, including addHealth.
	/// </summary>
	protected virtual void Init()
	{
		InitLeveling();
		currentHealth = currentMaxHealth;
	}
	private void InitLeveling()
	{
		health.playerId = thisUnit.playerId;
	}
	
	private void Start()
	{
        if (drawHealth)
            NGUIHealthBarsController.This.AddHealthBar(gameObject, drawLightHealthBar);
		Init();
	}
	private void Awake()
	{
		// A new UnitBase component is added on every Awake.
		thisUnit = gameObject.AddComponent<UnitBase>();
		
		// Determine uniqueName by object name
		if(string.IsNullOrEmpty(uniqueName))
		{
			if(Player.IsPlayer(gameObject))
			{
				uniqueName = "player";
			}
			else
			{
				// Names longer than five characters are cut to their first four; a name of five or
				// fewer is kept whole.
				if(name.Length>5)
					uniqueName = name.Remove(4);
				else
					uniqueName = name;
			}
		}
	}
	
	void OnDestroy()
	{
		NGUIHealthBarsController.This.RemoveHealthBar(gameObject);
	}
	
	public float CurrHealth()
	{
		return currentHealth;
	}
	
	protected virtual void RPCSetHealth(float h)
	{
		photonView.RPC("OnSetHealth", PhotonTargets.Others, h);
	}
	
	/// <summary>
	/// This sets dead without checking immortal or an earlier death. A non-synchronised kill is
	/// broadcast with the killer's UnitBase, which may be looked up from null.
	/// </summary>
	public void Kill(GameObject killer = null,bool isSynchDeath = false)
	{
		currentHealth = 0;
		dead = true;
		
		SendOnDeath(killer,isSynchDeath);
		
		if(!isSynchDeath) HealthSync.SendDeath(UnitBase.Find(killer),thisUnit,uniqueName);
	}
	
	/// <summary>
	/// Zero amounts and bodies at or below zero health are ignored. The result is clamped to max
	/// and then forwarded through HealthSync. Negative amounts are not rejected.
	/// </summary>
	public void Heal(float amount,UnitBase from,System.Collections.Hashtable custom)
	{
		if(dead)
			return;
		if(amount == 0)
			return;
		
		// Dead body
		if(currentHealth<=0)
			return;
		
		currentHealth += amount;
		if(currentHealth > currentMaxHealth)
			currentHealth = currentMaxHealth;
		
		HealthSync.ApplyHeal(amount,from,thisUnit,custom);
	}
	
	// Used for spawn, prefire etc.
	public virtual void SetHealth(float h,bool synch = true)
	{
		currentHealth = h;
		if(currentMaxHealth < currentHealth)
			currentHealth = currentMaxHealth;
		
		if(synch) RPCSetHealth(h);
	}
	
	public virtual void HandleRemoteDeath(UnitBase from,string toUniqueName)
	{
		try {
			if(dead)
			{
				Debug.LogError("Already dead... strange: "+(gameObject == null ? "LAL" : gameObject.name+" "+uniqueName));
				return;
			}
			
			// An empty target name matches any object.
			if(!string.IsNullOrEmpty(toUniqueName))
				if(uniqueName != toUniqueName)
					return; // For other serial objects such as roll dice
			
			currentHealth = 0;
			dead = true;
	
			SendOnDeath(from == null ? null : from.gameObject);
		}
		catch (System.Exception exc) {
			Debug.LogError(exc.Message+" || "+exc.ToString());
		}
	}
	
	/// <summary>
	/// This applies a heal counted elsewhere, with the same clamping as Heal but without forwarding
	/// it again.
	/// </summary>
	public virtual void CountHeal(float amount,UnitBase who,System.Collections.Hashtable custom,string toUniqueName)
	{
		if(dead)
			return;
		
		// Dead body
		if(currentHealth<=0)
			return;

		if(!string.IsNullOrEmpty(toUniqueName))
		{
			if(uniqueName != toUniqueName)
				return; // For other serial objects such as roll dice
		}
		
		currentHealth += amount;
		if(currentHealth > currentMaxHealth)
			currentHealth = currentMaxHealth;
	}
	
	/// <summary>
	/// This applies damage counted elsewhere, with no multiplier, rage or re-forwarding. Callbacks
	/// and affectors fire only if the unit had health before the hit.
	/// </summary>
	public virtual void CountDamage(float healthDmg,UnitBase who,System.Collections.Hashtable custom,string toUniqueName)
	{
		if(immortal)
			return;
		if(dead)
			return;
		
		if(!string.IsNullOrEmpty(toUniqueName))
		{
			if(uniqueName != toUniqueName)
				return; // For other serial objects such as roll dice
		}
		
		float lastHealth = currentHealth;
		currentHealth -= healthDmg;
		
		if(lastHealth>0)
		{
			if(onDamage != null)
				onDamage(who == null ? null : who.gameObject,healthDmg,custom);
			
			AffectorCriticalStrikes.ProcessCriticalDamage(healthDmg,this,who,custom);
			AffectorHealStrikes.ProcessHeal(healthDmg,this,who,custom);
		}

		// While dead is still false and health is at or below zero, each further hit reaches this
		// point again, which is what advances LocalHandleDeath's counter.
		if(currentHealth <= 0)
		{
			if(thisUnit.ownMyDeath)
				HandleDeath(who);
			else
				LocalHandleDeath(who);
		}
		
		// The low-health effect spawns once, only when a hit crosses the threshold from above.
		// Example: max 150 and 0.33 gives 49.5; going from 60 to 40 spawns it, going from 45 to 30
		// does not. It is parented so it follows the unit.
		if( _lowHealthEffect == null && lastHealth>currentMaxHealth*lowHealthPercent && currentHealth<currentMaxHealth*lowHealthPercent
		   && lowHealthEffect)
		{
			Transform trans = transform;
			if(lowHealthEffectPosition != null)
				trans = lowHealthEffectPosition;
			_lowHealthEffect = Spawner.Spawn(lowHealthEffect,trans.position,trans.rotation);
			_lowHealthEffect.transform.parent = trans;
		}
	}
	/// <summary>
	/// Used when this client owns the unit's death: it marks the unit dead, runs the local death
	/// handling, then broadcasts.
	/// </summary>
	protected virtual void HandleDeath(UnitBase who)
	{
		dead = true;
		
		SendOnDeath(who == null ? null : who.gameObject);
		
		HealthSync.SendDeath(who,thisUnit,uniqueName);
	}
	/// <summary>
	/// The dead flag is not set here. Each call made while health is at or below zero increments
	/// the counter, and every fifth call asks the master to confirm the death.
	/// </summary>
	protected virtual void LocalHandleDeath(UnitBase who)
	{
		loaclDeadCounter++;
		if(loaclDeadCounter>=5) // Wait for 5 frames for master response
		{
			loaclDeadCounter = 0;
			
			HealthSync.CheckDeathOnMaster(who, thisUnit, uniqueName);
		}
	}

	/// <summary>
	/// Aaplying damage from inside
	/// </summary>
	/// <param name="healthDmg">Health damage</param>
	/// <param name="who">Who</param>
	/// <param name="custom">Custom data</param>
	public virtual void OnDamage(float healthDmg,UnitBase who,System.Collections.Hashtable custom)
	{
		if(dead)
			return;
		
		if(healthDmg == 0)
			return;

		// Invulnerable object (as i think it cannot be damaged at all)
		if(immortal)
			return;
		
		float lastHealth = currentHealth;
		// The multiplier is applied before subtraction, so callbacks, affectors, rage and sync all
		// see the scaled value. Example: 20 damage times 1.5 gives 30.
		healthDmg *= onDamageMultiplier;
		currentHealth -= healthDmg;
		
		if(onDamage != null)
			onDamage(who == null ? null : who.gameObject,healthDmg,custom);
		
		AffectorCriticalStrikes.ProcessCriticalDamage(healthDmg,this,who,custom);
		AffectorHealStrikes.ProcessHeal(healthDmg,this,who,custom);
		
		// Rage gained is rageAward times damage times the multiplier from custom. Example: 0.1 ×
		// 30 × 2 = 6. The stored value must be a boxed float for the cast to succeed.
		if(rageAward>0 && who != null && Player.IsPlayer(who.gameObject) && custom != null && custom.ContainsKey(FireCtrlBase.RAGE_AWARD_MULT))
		{
			float rageMult = (float)custom[FireCtrlBase.RAGE_AWARD_MULT];
			who.GetComponent<Player>().rage += rageAward*healthDmg*rageMult;
		}
		
		HealthSync.ApplyDamage(healthDmg,who,thisUnit,custom);

		if(currentHealth <= 0)
		{
			if(thisUnit.ownMyDeath)
			{	
				HandleDeath(who);
			}
			else
			{
				LocalHandleDeath(who);
			}
		}
		
		if( _lowHealthEffect == null && lastHealth>currentMaxHealth*lowHealthPercent && currentHealth<currentMaxHealth*lowHealthPercent
		   && lowHealthEffect)
		{
			Transform trans = transform;
			if(lowHealthEffectPosition != null)
				trans = lowHealthEffectPosition;
			_lowHealthEffect = Spawner.Spawn(lowHealthEffect,trans.position,trans.rotation);
			_lowHealthEffect.transform.parent = trans;
		}
	}
	
	/// <summary>
	/// This receives health from other clients. It clamps the value to max but leaves the dead flag
	/// unchanged.
	/// </summary>
	[PunRPC]
	public virtual void OnSetHealth(float h)
	{
		currentHealth = h;
		if(currentHealth > currentMaxHealth)
			currentHealth = currentMaxHealth;
	}
}
