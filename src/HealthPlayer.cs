/*
 * Player-specific health: every death path (local damage, remote death, direct health set) ends
 * with Player.Respawn, and damage or health updates are ignored while the player is respawning.
 * Incoming damage also grants rage through the onDamage callback. The money paid for killing this
 * player grows with its team's victory-point lead.
 */
using UnityEngine;
using System.Collections;

class HealthPlayer : Health
{
	public float rageAvardByIncomingDamage;
	public float killMoneyPerVPDifference = 0.1f;
	
	/// <summary>
	/// Registers the player health bar and subscribes the rage handler before Init fills health.
	/// </summary>
	void Start()
	{		
		if(NGUIHealthBarsController.This != null)
			NGUIHealthBarsController.This.AddPlayerHelthBar(gameObject);
		
		onDamage += RageByIncomingDamage;
		Init();
	}
	
	void OnDestroy()
	{
		if(NGUIHealthBarsController.This != null)
			NGUIHealthBarsController.This.RemoveHealthBar(gameObject);
	}
	
	public override void OnDamage(float healthDmg, UnitBase who, System.Collections.Hashtable custom)
	{
		if(IsRespawning())
			return;

		base.OnDamage(healthDmg,who,custom);
		if(IsDead())
			GetComponent<Player>().Respawn();
	}
	
	void RageByIncomingDamage(GameObject who, float healthDmg, System.Collections.Hashtable custom)
	{
		if(rageAvardByIncomingDamage>0)
			GetComponent<Player>().rage += rageAvardByIncomingDamage*healthDmg;
	}
	
	bool IsRespawning()
	{
		Player player = GetComponent<Player>();
		if(player == null)
			return false;
		
		return player.IsRespawning();
	}

	[PunRPC]
	public override void OnSetHealth(float h)
	{
		if(IsRespawning())
			return;
		
		base.OnSetHealth(h);
		// Dead is recomputed from the new value, so a positive update also clears it.
		dead = currentHealth <= 0;
		
		if(IsDead())
			GetComponent<Player>().Respawn();
	}
	
	
	/// <summary>
	/// Example: a base award of 20, with this team at 30 points left and the other at 10, and 0.1
	/// per point, gives 20 + 2 = 22. Using 1-teamId assumes team ids 0 and 1.
	/// </summary>
	protected override int GetMoneyAward ()
	{
		int awardMoney = base.GetMoneyAward();
		
		MonsterKiller moKiller = MonsterKiller.Find(teamId);
		MonsterKiller otherMoKiller = MonsterKiller.Find(1-teamId);
		
		if(moKiller.VictoryPointsLeft > otherMoKiller.VictoryPointsLeft)
		{
			awardMoney+=(int)((moKiller.VictoryPointsLeft-otherMoKiller.VictoryPointsLeft)*killMoneyPerVPDifference);
		}

		return awardMoney;
	}

	public override void SetHealth(float h, bool synch)
	{
		base.SetHealth(h, synch);
		dead = currentHealth <= 0;
		if(IsDead())
			GetComponent<Player>().Respawn();
	}

	public override void HandleRemoteDeath(UnitBase from, string toUniqueName)
	{
		if(IsRespawning())
			return;
		
		base.HandleRemoteDeath(from, toUniqueName);
		
		// Respawn is called even when the base call returned early for an already dead unit or a
		// name mismatch.
		GetComponent<Player>().Respawn();
	}
	
	protected override void HandleDeath(UnitBase who)
	{
		if(IsRespawning())
			return;
		
		base.HandleDeath(who);
		
		GetComponent<Player>().Respawn();
	}

}
