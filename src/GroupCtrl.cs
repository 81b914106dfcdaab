using UnityEngine;

/// <summary>
/// Component form of ITarget that hands its hit and targeting checks to GroupCtrl.
/// </summary>
public class Group : MonoBehaviour, ITarget {
	public GroupCtrl.Group myGroup = GroupCtrl.Group.Default;
	public int myTeamId;

    public GroupCtrl.Group group { get { return myGroup; } set{myGroup = value;} }
    public int teamId { get { return myTeamId; } set { myTeamId = value; } }

    public bool CanDamageFrom(ITarget itarget)
    {
        return GroupCtrl.CanDamageFrom(this, itarget);
    }

    public bool CanTargetingFrom(ITarget itarget)
    {
        return GroupCtrl.CanTargetingFrom(this, itarget);
    }
}

public class GroupCtrl : MonoBehaviour
{
	//--------------
	// Static members:
	
	public static GroupCtrl groupCtrl; // static Instance
		
	/// <summary>
	/// True when the attacker itarget may damage myItarget; the rule list is looked up by the
	/// attacker's group and must list the victim's group.
	/// </summary>
	public static bool CanDamageFrom(ITarget myItarget, ITarget itarget)
	{
		GroupContact group = groupCtrl.GetCanDamageGroup(itarget.group);
		// An attacker group with no rule entry can hit anything on another team.
		if (group == null) // it's a neutral either casus belli
            return myItarget.teamId != itarget.teamId;

		foreach (GroupContact.GroupDetail enemyGroup in group.enemyGroups)
		{
			// Enemies rules apply only across teams and Teammates rules only within a team; Both
			// matches either.
			if (enemyGroup.team == AffectTeam.Enemies && myItarget.teamId == itarget.teamId)
				continue;

			if (enemyGroup.team == AffectTeam.Teammates && myItarget.teamId != itarget.teamId)
				continue;
			
			if (enemyGroup.group == myItarget.group)
				return true;
		}
		return false;
	}
	
	/// <summary>
	/// Same matching as CanDamageFrom, but against the canTargetGroups list.
	/// </summary>
	public static bool CanTargetingFrom(ITarget myItarget, ITarget itarget)
	{
		GroupContact group = groupCtrl.GetCanTargetGroups(itarget.group);
		if (group == null) // it's a neutral either casus belli
            return myItarget.teamId != itarget.teamId; // it's a neutral either casus belli
		
		foreach (GroupContact.GroupDetail enemyGroup in group.enemyGroups)
		{
			if (enemyGroup.team == AffectTeam.Enemies && myItarget.teamId == itarget.teamId)
				continue;

			if (enemyGroup.team == AffectTeam.Teammates && myItarget.teamId != itarget.teamId)
				continue;
			
			if (enemyGroup.group == myItarget.group)
				return true;
		}
		return false;
	}
	
	//--------------
	// Unity members:

	void Start()
	{
        // The static checks use this instance, so calls made before Start will hit a null
        // reference.
        groupCtrl = this;
	}
			
	//--------------
	// Methods

	public GroupContact GetCanDamageGroup(Group group)
	{
		foreach (GroupContact element in canDamageGroups)
		{
			if (element.group == group)
				return element;
		}
		return null; // it's a neutral
	}
	
	public GroupContact GetCanTargetGroups(Group group)
	{
		foreach (GroupContact element in canTargetGroups)
		{
			if (element.group == group)
				return element;
		}
		return null; // it's a neutral
	}
	
	/// <summary>
	/// Looks for ITarget on the object and its children first, then walks up the parents and
	/// returns the nearest one found.
	/// </summary>
	public static ITarget FindITarget(GameObject inGO)
	{
		if (inGO == null) // could happen on network reinstantiate, just skip it
			return null;
		ITarget itarget = inGO.GetComponentInChildren(typeof(ITarget)) as ITarget; // could be a bit more than once
		
		if (itarget == null)
		{
			GameObject go = inGO;
			while (go.transform.parent != null)
			{
				go = go.transform.parent.gameObject;
				Component comp = go.GetComponent(typeof(ITarget));
				itarget = comp as ITarget;
				if (itarget != null)
					break;
			}
		}

        return itarget;
	}
	
	//--------------
	// Types

	public enum Group {
		Default,
		
		Player				= 100, // applayed to behaviours
		PlayerInvisible		= 101, // applayed to colliders

		Monster				= 200, // applayed to behaviours
		Monster_invisible_forTower = 201, // applayed to colliders
		MonsterDefender				= 202, // applayed to behaviours 
		MonsterRabbit				= 203, // applayed to behaviours
        MonsterFly					= 204, // applayed to behaviours

		Tower				= 300, // applayed to behaviours
		Spikes				= 301, // applayed to behaviours
		Tower_Antiair				= 302, // applayed to behaviours

		Mines				= 400, // applayed to behaviours

		Reinforcement		= 500, // applayed to behaviours
        ReinforcementScout = 501, // applayed to behaviours

		Wall				= 600, // applayed to behaviours

        Projectile				= 700, // applayed to behaviours

		All					= 1000, // any group
	}

	public enum BodyType
	{
		None			= 0,
		Biological		= 100,
		Mechanical		= 200,
        Building = 300,
	}
	
	public enum AffectTeam
	{
		Teammates,
		Enemies,
		Both,
	}
	
	// this field PREPERED to inherit from GroupContact to describe m4m clearly
	[System.Serializable]
	public class GroupContact
	{
		[System.Serializable]
		public class GroupDetail
		{
			public Group group;
			public AffectTeam	team = AffectTeam.Enemies;
		}
		public Group group;
		public GroupDetail[] enemyGroups;
	}
	
	public GroupContact[] canDamageGroups;
	public GroupContact[] canTargetGroups;
}
