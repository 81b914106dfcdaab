using System.Linq;
using UnityEngine;
using Xunit;

public class TowerTests : EngineTest
{
	// A turret dragged from its button onto a free node is bought and builds; tapped, it is upgraded to
	// the next rank for that rank's price, and once the cancel window is over it is sold for its payback.
	[Fact]
	public void TurretIsBuiltUpgradedAndSoldThroughTheHud()
	{
		var s = TowerScene.Build();
		s.Drag(Vector3.zero);

		var built = TowersController.towers.Single();
		Assert.Equal(TowerScene.StartMoney - TowerScene.TurretPrice, s.money.GetCurMoneyCount());
		Assert.True(Vector3.Distance(new Vector3(0, 0.1f, 0), built.towerShell.transform.position) < 0.01f);
		Assert.Same(built, built.towerNode.taken);
		Assert.Equal(1 * 10000, built.tower.uniqueId);
		Assert.Same(built.towerShell, TowersController.FindTower(built.tower.uniqueId));
		Assert.True(built.tower.isStoped);
		Host.RunSeconds(1.1f);
		Assert.False(built.tower.isStoped);

		s.Tap(built.towerShell.transform.position + Vector3.up);
		Assert.True(NGUIManipulateTower.IsShown());
		Assert.Equal("50", GameObject.Find("Upgrade(Clone)").transform.Find("Label").GetComponent<UILabel>().text);
		Assert.True(s.Click("Upgrade"));
		Assert.Equal(1, built.tower.upgradeRank);
		Assert.Equal(TowerScene.StartMoney - TowerScene.TurretPrice - TowerScene.TurretUpgradePrice, s.money.GetCurMoneyCount());
		Assert.Single(built.towerShell.GetComponentsInChildren<Tower>());

		s.Tap(built.towerShell.transform.position + Vector3.up);
		Assert.NotNull(GameObject.Find("Cancel(Clone)"));
		Host.RunSeconds(5.1f);
		Assert.Null(GameObject.Find("Cancel(Clone)"));
		Assert.Equal("25", GameObject.Find("Sell(Clone)").transform.Find("Label").GetComponent<UILabel>().text);
		Assert.True(s.Click("Sell"));
		Assert.Equal(TowerScene.StartMoney - TowerScene.TurretPrice - TowerScene.TurretUpgradePrice + 25, s.money.GetCurMoneyCount());
		Assert.Empty(TowersController.towers);
		Assert.Null(built.towerNode.taken);
		Assert.True(built.towerShell == null);
	}

	// A cancel inside cancelTime gives the full price back; buying stops when the money is short or the player
	// has towerMaxCount towers of the type, and the button shows it.
	[Fact]
	public void CancelRefundsThePriceAndBuyingNeedsMoneyAndAFreeCount()
	{
		var s = TowerScene.Build();
		s.Drag(Vector3.zero);
		s.Tap(Vector3.up);
		Assert.True(s.Click("Cancel"));
		Assert.Equal(TowerScene.StartMoney, s.money.GetCurMoneyCount());
		Assert.Empty(TowersController.towers);

		s.money.curMoneyCount = TowerScene.TurretPrice - 1;
		s.Drag(Vector3.zero);
		Assert.Empty(TowersController.towers);
		Assert.Equal(TowerScene.TurretPrice - 1, s.money.GetCurMoneyCount());
		Assert.False(s.dragButton.GetComponent<UIButton>().isEnabled);

		s.money.curMoneyCount = 1000;
		foreach (float x in new[] { -4f, -2f, 0f, 2f })
			s.Drag(new Vector3(x, 0, 0));
		Assert.Equal(3, TowersController.GetCountByType(Tower.Type.Type_Turret));
		Assert.Equal(1000 - 3 * TowerScene.TurretPrice, s.money.GetCurMoneyCount());
	}

	// Money that runs short while the turret is dragged or the upgrade panel is open buys nothing: the drop
	// leaves no shell behind and the tower keeps its rank and its place.
	[Fact]
	public void MoneyShortAtTheDropOrUpgradeBuysNothing()
	{
		var s = TowerScene.Build();
		Input.mousePosition = s.Screen(Vector3.zero);
		UICamera.Notify(s.dragButton.gameObject, "OnPress", true);
		UICamera.Notify(s.dragButton.gameObject, "OnDrag", new Vector2(5, 5));
		Host.Frame();
		s.money.curMoneyCount = TowerScene.TurretPrice - 1;
		UICamera.Notify(s.dragButton.gameObject, "OnPress", false);
		Host.Frame();
		Assert.Empty(TowersController.towers);
		Assert.Equal(TowerScene.TurretPrice - 1, s.money.GetCurMoneyCount());
		Assert.Null(GameObject.Find("tower_shell"));

		s.money.curMoneyCount = TowerScene.StartMoney;
		s.Drag(new Vector3(2, 0, 0));
		var built = TowersController.towers.Single();
		var at = built.towerShell.transform.position;
		s.Tap(at + Vector3.up);
		s.money.curMoneyCount = TowerScene.TurretUpgradePrice - 1;
		Assert.True(s.Click("Upgrade"));
		Assert.Equal(0, built.tower.upgradeRank);
		Assert.Equal(at, built.towerShell.transform.position);
	}

	// A node or seed point holds one tower: a drop on a taken node builds nothing, a drop near the seed point
	// builds on it, an AI builds only on a free node of its team's layer, and a dead tower frees its place.
	[Fact]
	public void APlaceHoldsOneTowerUntilItDies()
	{
		var s = TowerScene.Build();
		s.money.curMoneyCount = 1000;
		s.Drag(Vector3.zero);
		s.Drag(new Vector3(0.5f, 0, 0.5f));
		Assert.Single(TowersController.towers);
		Assert.Null(TowersController.AIBuiltTower(Tower.Type.Type_Turret, Vector3.zero, 5, 0));
		Assert.Null(TowersController.AIBuiltTower(Tower.Type.Type_Turret, new Vector3(2, 0, 0), 5, 1));
		var ai = TowersController.AIBuiltTower(Tower.Type.Type_Turret, new Vector3(2, 0, 0), 5, 0);
		Assert.NotNull(ai);
		Assert.Equal(1000 - TowerScene.TurretPrice, s.money.GetCurMoneyCount());

		s.Drag(s.seed.transform.position + new Vector3(1, 0, 0));
		var onSeed = TowersController.towers.Last();
		Assert.Same(onSeed, TowersController.seeds[0].taken);
		Assert.Equal(s.seed.transform.position, onSeed.towerShell.transform.position);

		var first = TowersController.towers[0];
		Host.RunSeconds(1.1f);
		first.towerHealth.Kill();
		Host.RunFrames(2);
		Assert.Null(first.towerNode.taken);
		Assert.DoesNotContain(first, TowersController.towers);
		s.Drag(Vector3.zero);
		Assert.NotNull(first.towerNode.taken);
	}

	// A new damage bonus for the built towers replaces the one before it.
	[Fact]
	public void ATowerDamageBonusReplacesThePreviousOne()
	{
		var s = TowerScene.Build();
		s.Drag(Vector3.zero);
		TowersController.SetDamageModifier(50);
		TowersController.SetDamageModifier(50);
		Assert.Equal(1.5f, TowersController.towers.Single().tower.fireCtrl.damageMultiplier);
	}

	// The turret on the master takes the nearest enemies in range that it can see, as many as concurrentTargetsNumber,
	// and its gun hits them: not a nearer one behind a wall, one out of range or one of its own team.
	[Fact]
	public void TurretShootsTheNearestVisibleEnemiesInRange()
	{
		var s = TowerScene.Build();
		s.Drag(Vector3.zero);
		var turret = TowersController.towers.Single().tower;
		turret.concurrentTargetsNumber = 2;
		var wave = new Wave();
		WaveController.AddWave(wave);
		var hidden = s.Monster(new Vector3(-4, 0, 0), wave);
		var near = s.Monster(new Vector3(0, 0, 6), wave);
		var farther = s.Monster(new Vector3(7, 0, 0), wave);
		var farthest = s.Monster(new Vector3(0, 0, -8), wave);
		var outOfRange = s.Monster(new Vector3(11, 0, 0), wave);
		var friend = s.Monster(new Vector3(0, 0, 2), wave);
		UnitBase.Find(friend).InitOther(0);
		var wall = new GameObject("Wall");
		wall.transform.position = new Vector3(-2, 1, 0);
		wall.transform.localScale = new Vector3(0.2f, 3, 3);
		wall.AddComponent<BoxCollider>();

		Host.RunSeconds(3);
		float Health(GameObject m) { return UnitBase.Find(m).health.CurrHealth(); }
		Assert.True(turret.fireCtrl.IsFiring());
		Assert.True(Health(near) < 100);
		Assert.True(Health(farther) < 100);
		Assert.Equal(100, Health(farthest));
		Assert.Equal(100, Health(hidden));
		Assert.Equal(100, Health(outOfRange));
		Assert.Equal(100, Health(friend));
	}

	// The hero's ability sets bombs ahead of him, buying each; past maxTowersCount it blows up the oldest. A bomb
	// arms when an enemy steps in, then hits around it, less with distance, and its place is freed.
	[Fact]
	public void AbilityBombsAreSetAndExplodeOnEnemies()
	{
		var s = TowerScene.Build();
		var ability = new GameObject("Mines").AddComponent<AffectorTowerCreate>();
		ability.towerType = Tower.Type.Type_Bomb;
		ability.buildOffceet = new Vector3(0, 0, 3);
		ability.maxTowersCount = 2;
		ability.owner = s.player.gameObject;
		foreach (float x in new[] { -30f, -20f, -10f })
		{
			s.player.transform.position = new Vector3(x, 0, -20);
			ability.StartAf();
			Host.RunFrames(1);
		}
		Assert.Equal(new[] { -20f, -10f }, TowersController.towers.Select(t => t.towerShell.transform.position.x));
		Assert.Equal(new Vector3(-10, 0, -17), TowersController.towers[1].towerShell.transform.position);
		Assert.Equal(TowerScene.StartMoney - 3 * TowerScene.BombPrice, s.money.GetCurMoneyCount());

		Host.RunSeconds(0.6f);
		var wave = new Wave();
		WaveController.AddWave(wave);
		var stepsIn = s.Monster(new Vector3(-9, 0, -17), wave);
		var aside = s.Monster(new Vector3(-10, 0, -14.2f), wave);
		var away = s.Monster(new Vector3(-6, 0, -17), wave);
		Host.RunSeconds(1);
		float Health(GameObject m) { return UnitBase.Find(m).health.CurrHealth(); }
		Assert.Equal(50 - 40 / 3f, 100 - Health(stepsIn), 2);
		Assert.Equal(50 - 40 * 2.8f / 3f, 100 - Health(aside), 2);
		Assert.Equal(100, Health(away));
		Assert.Equal(-20, TowersController.towers.Single().towerShell.transform.position.x);
	}
}
