using System.Linq;
using UnityEngine;
using Xunit;

// Money ticks, gold mine, money per damage, kill rewards, talents, bonuses, reinforcements.
public class EconomyTests : EngineTest
{
	// A team 1 monster worth 15 money, 3 gold and 10 points to its killer; 2 money and 1 point per 50 damage.
	static Health Monster(string name, Vector3 at, int id)
	{
		Health health = null;
		Host.Build(() =>
		{
			var go = MatchScene.Go(name);
			go.transform.position = at;
			go.AddComponent<PhotonView>();
			go.AddComponent<SphereCollider>();
			go.AddComponent<StaticBehaviourCtrl>().innerId = id;
			health = go.AddComponent<Health>();
			health.myGroup = GroupCtrl.Group.Monster;
			health.drawHealth = false;
			health.playDeathSound = false;
			health.killMoneyAward = 15;
			health.killLvlGold = 3;
			health.killLvlPointsByPlayer = 10;
			var mpd = go.AddComponent<MoneyPerDamage>();
			mpd.moneyAward = 2;
			mpd.lvlPoints = 1;
			mpd.damageToAward = 50;
		});
		Host.RunFrames(1);
		UnitBase.Find(health.gameObject).InitOther(1);
		return health;
	}

	[Fact]
	public void MatchEconomyPaysTicksMinesDamageKillsAndBonusTalents()
	{
		var s = EconomyScene.Start("rich");
		s.LoadMatch();

		// Money ticks: 5 every 2 s.
		int m = s.money.curMoneyCount;
		Host.RunSeconds(2f);
		Assert.Equal(m + 5, s.money.curMoneyCount);

		// Damage and a kill by the local player.
		var monster = Monster("Goblin", new Vector3(5, 0, 0), 7);
		var playerUnit = UnitBase.Find(s.playerGo);
		m = s.money.curMoneyCount;
		UnitBase.Find(monster.gameObject).Damage(60f, playerUnit);
		UnitBase.Find(monster.gameObject).Damage(60f, playerUnit);
		Host.RunFrames(1);
		Assert.True(monster.IsDead());
		Assert.Equal(m + 2 + 2 + 15, s.money.curMoneyCount);
		Assert.Equal(1 + 1 + 10, PlayerLevelPoints.accumulatedPoints);
		Assert.Equal(3, PlayerLevelGold.accumulatedGold);
		Assert.Equal(1, InGameStatisticCtrl.localPlayerStatistic.kills_Monsters);

		// A gold mine on a point team 0 captured pays 10 a second (money ticks off from here).
		s.money.moneyPerTick = 0;
		var mine = MatchScene.Go("GoldMine").AddComponent<GoldMine>();
		mine.goaldPerTick = 10;
		mine.tickFrequency = 1;
		var policy = mine.gameObject.AddComponent<ActiveGoldMineOnCaptured>();
		policy.goldMines = new[] { mine };
		Host.RunFrames(1);
		m = s.money.curMoneyCount;
		policy.OnPointCaptured(0);
		Host.RunSeconds(2.5f);
		Assert.Equal(m + 20, s.money.curMoneyCount);

		// Bonuses spawn where the player stands: each pick raises the cooldown talent's level.
		Host.Build(() =>
		{
			var bonus = Host.Prefab(MatchScene.Go("Bonus_Cooldown"));
			var col = bonus.AddComponent<SphereCollider>();
			col.isTrigger = true;
			bonus.AddComponent<Bonus>().talent = Talent.TalentType.T_AbilityCooldown;
			var bns = MatchScene.Viewed<BonusNetSync>("Bonuses", 20);
			var point = MatchScene.Go("BonusPoint", bns.gameObject, s.playerGo.transform.position);
			bns.bonusPrefabs = new[] { bonus };
			bns.spawnPoints = new[] { point.transform };
			bns.spawnPeriod = 3;
		});
		var ability = s.playerGo.GetComponentInChildren<Ability>();
		var talents = s.playerGo.GetComponent<TalentsManager>();
		Assert.True(Host.RunUntil(() => talents.GetTalentLevel(Talent.TalentType.T_AbilityCooldown) == 1, 100));
		Assert.Equal(0.8f, ability.cooldownFactor);
		Assert.True(Host.RunUntil(() => talents.GetTalentLevel(Talent.TalentType.T_AbilityCooldown) == 2, 100));
		Assert.Equal(0.6f, ability.cooldownFactor);

	}

	// Only the local player's kill pays, and a unit pays once however often it is killed.
	[Fact]
	public void KillRewardGoesOnceAndOnlyToTheLocalPlayer()
	{
		var s = EconomyScene.Start("hunter");
		s.LoadMatch();
		s.money.moneyPerTick = 0;
		int m = s.money.curMoneyCount;

		var stranger = MatchScene.Go("Stranger");
		Monster("Orc", new Vector3(5, 0, 0), 7).Kill(stranger);
		Assert.Equal(m, s.money.curMoneyCount);
		Assert.Equal(0, PlayerLevelPoints.accumulatedPoints);

		var goblin = Monster("Goblin", new Vector3(-5, 0, 0), 8);
		goblin.Kill(s.playerGo);
		goblin.Kill(s.playerGo);
		Assert.Equal(m + 15, s.money.curMoneyCount);
		Assert.Equal(10, PlayerLevelPoints.accumulatedPoints);
		Assert.Equal(3, PlayerLevelGold.accumulatedGold);
	}
}
