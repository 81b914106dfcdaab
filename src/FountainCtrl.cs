/*
 * Applies area effects on a fixed period: every `frequency` seconds it runs each named gun
 * affector on each wave enemy and each player within `radius` of its position. Every instance
 * takes an increasing id in Awake and joins a static list, which FindFountain searches and Clear
 * resets. The ITarget group and team members read and write the public fields, and the damage and
 * targeting checks are passed to GroupCtrl. The BehaviourCtrl control, movement and modifier
 * overrides do nothing, so stopping, moving, freezing or modifying it has no effect and its
 * velocity reads as zero.
 */
using UnityEngine;
using System.Collections.Generic;

public class FountainCtrl : BehaviourCtrl, ITarget
{
	public GroupCtrl.Group myGroup;
	public int myTeam;
	public float frequency;
	public string[] gunAffectorNames;
	
	public float radius = 5;
	public bool debugDrawing;
	public Color debugColor = new Color(0, 1, 0, 0.25f);
	
	/// <summary>
	/// Stays -1 until Awake assigns the next value from lastUniqueId.
	/// </summary>
	[HideInInspector]public int uniqueId = -1;
	
	protected static int lastUniqueId = 0;
	/// <summary>
	/// Shared by all fountains until Clear runs; Clear replaces the list and restarts the counter,
	/// so ids start again at 0.
	/// </summary>
	protected static List<FountainCtrl> allFountains = new List<FountainCtrl>();

	public GroupCtrl.Group group
	{
		get { return myGroup;  }
		set { myGroup = value; }
	}
	public int teamId
	{
		get {  return myTeam; }
		set { myTeam = value; }
	}

	public bool CanDamageFrom(ITarget itarget)
	{
		return GroupCtrl.CanDamageFrom(this, itarget);
	}

	public bool CanTargetingFrom(ITarget itarget)
	{
		return GroupCtrl.CanTargetingFrom(this, itarget);
	}
	
	/// <summary>
	/// Linear search that returns the first registered fountain whose id matches, or null when none
	/// does.
	/// </summary>
	public static GameObject FindFountain(int id)
	{
		foreach (FountainCtrl f in allFountains)
		{
			if (f.id == id)
			{
				return f.gameObject;
			}
		}
		
		return null;
	}
	
	public static void Clear()
	{
		lastUniqueId = 0;
		allFountains = new List<FountainCtrl>();
	}
	
	public override int id
	{
		get { return uniqueId; }
	}
	
	public override int type
	{
		get { return Type; }
	}
	public static int Type
	{
		get { return ( int )BehaviourManager.BehaviourType.Fountain; }
	}

	public override void StopCtrl() {}
	public override void ResumeCtrl() {}
	public override bool CtrlIsStoped { get { return false; } }
	public override void StopAttack() {}
	public override void ResumeAttack() {}
	public override bool AttackIsStoped { get { return false; } }
	public override void StopNavAgent() {}
	public override void ResumeNavAgent() { }
	public override void StopKinematic() {}
	public override void ResumeKinematic() {}
	public override void ConstraintsFreezeAll() {}
	public override void ConstraintsUnfreezeAll() {}
	public override void ConstraintsFreezeRotation() {}
	public override void ConstraintsUnfreezeRotation() {}
	public override void LookAt(Vector3 dir) {}
	public override void AddForce(Vector3 velocityChange) {}
	public override Vector3 velocity
	{
		get { return Vector3.zero; }
		set {}
	}
	public override void AddSpeedModifer(int percent, SpeedModiferMode mode) {}
	public override void RemoveSpeedModifer(int percent, SpeedModiferMode mode) {}
	public override void AddDamageModifer(int percent, DamageModiferMode mode) {}
	public override void RemoveDamageModifer(int percent, DamageModiferMode mode) {}
	public override void AddIncomingDamageModifer(int percent, DamageModiferMode mode) {}
	public override void RemoveIncomingDamageModifer(int percent, DamageModiferMode mode) {}
	public override void SetSpeed(float newSpeed) {}
	public override void ResetSpeed() {}
	
	void OnDrawGizmos()
	{
		if (debugDrawing)
		{
			Gizmos.color = debugColor;
			Gizmos.DrawSphere(transform.position, radius);
		}
	}
	
	/// <summary>
	/// Post-increment, so the first fountain after a Clear gets id 0 and the next gets 1.
	/// </summary>
	void Awake()
	{
		uniqueId = lastUniqueId++;
		allFountains.Add(this);
	}
	
	void Update()
	{
		MasterUpdate();
	}
	
	/// <summary>
	/// Starts at -1 so the first Update casts at once.
	/// </summary>
	float nextCastTime = -1;
	/// <summary>
	/// Enemies and players are handled alike, with no team check here; any filtering is left to the
	/// affectors. Example of the schedule: with frequency 2 and nextCastTime 10, a cast at time
	/// 10.1 sets the next cast to 12, but a cast at time 15 gives 12, which is behind, so the next
	/// cast moves to 17.
	/// </summary>
	void MasterUpdate()
	{
		if (Time.time < nextCastTime)
		{
			return;
		}
		// The next cast time advances from the previous one, not from Time.time. If the time is
		// behind by several periods, the schedule restarts from Time.time. With frequency 0 it
		// casts every frame.
		nextCastTime += frequency;
		if (nextCastTime < Time.time)
		{
			nextCastTime = Time.time + frequency;
		}
		
		Vector3 mypos = transform.position;
		
		List<Wave> waves = WaveController.GetWaves();
		foreach (Wave wave in waves)
		{
			List<Wave.Enemy> enemies = wave.GetEnemies();
			foreach (Wave.Enemy enemy in enemies)
			{
				// Full 3D distance, with the boundary included, so a target exactly `radius` away
				// is affected.
				if (Vector3.Distance(mypos, enemy.go.transform.position) <= radius)
				{
					// The affectors go to the object that holds the Health found for the enemy,
					// which may not be enemy.go itself.
					Health health = Health.FindHealth(enemy.go);
					ApplyAffectorsTo(health.gameObject);
				}
			}
		}
		
		foreach (GameObject player in Player.allPlayers)
		{
			if (Vector3.Distance(mypos, player.transform.position) <= radius)
			{
				Health thealth = Health.FindHealth(player);
				ApplyAffectorsTo(thealth.gameObject);
			}
		}
	}
	
	/// <summary>
	/// Runs every named affector in array order, with this fountain as the source and its position
	/// as the origin. A null or empty name array applies nothing.
	/// </summary>
	protected void ApplyAffectorsTo(GameObject target)
	{
		if (gunAffectorNames != null && gunAffectorNames.Length > 0)
		{
			foreach (string affectorName in gunAffectorNames)
			{
				GunAffectorsController.ApplyAffectorTo(affectorName, gameObject, target, transform.position, 1);
			}
		}
	}
}
