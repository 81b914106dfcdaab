using UnityEngine;
using Xunit;

// The skills panel (AdjustSkills / AdjustSingleSkill) spends skill points on the LevelingSystem's player and
// tower skills. Each level the player reaches (the menu's level table, EX from PlayFab) gives its points once.
public class SkillsTests : EngineTest
{
	static AdjustSkills skills { get { return MenuPanels.skills; } }

	// A match reward as FinishGameCtrl hands it to PlayFab (finishGame), then back to the menu.
	static void Reward(int points)
	{
		Host.Build(() => MenuScenes.Make("Rewards", null, typeof(PlayerLevelGold), typeof(PlayerLevelPoints)));
		Host.Frame();
		PlayerLevelPoints.RegisterPoints(points);
		PlayFabUserInfoCtrl.OnFinishGame();
		Host.RunFrames(5);
	}

	[Fact]
	public void PointsOfTheLevelsReachedBuyPlayerAndTowerSkillLevels()
	{
		MenuPanels.Open("gina");
		MenuPanels.Click(MenuPanels.skillsButton);
		Assert.False(MenuScenes.mainPanel.activeSelf);
		Assert.Equal("1", skills.actionPointsNumber.text);
		Assert.Equal("Health", skills.nameLabel.text);
		MenuPanels.Click(MenuPanels.skillBuy);
		Assert.Equal("0", skills.actionPointsNumber.text);
		MenuPanels.Click(MenuPanels.skillCancel);
		MenuPanels.Click(MenuPanels.skillSaveAndQuit);

		// 100 EX reach level 2 and its point.
		Reward(100);
		MenuPanels.Click(MenuPanels.skillsButton);
		Assert.Equal("1", skills.actionPointsNumber.text);
		MenuPanels.Click(skills.gridTower.GetChild(0).gameObject);
		Assert.Equal("TowerDamage", skills.nameLabel.text);
		MenuPanels.Click(MenuPanels.skillBuy);
		Assert.Equal("0", skills.actionPointsNumber.text);
		Assert.Equal(1, LevelingSystem.players[0].currentLevel);
		Assert.Equal(1, LevelingSystem.towers[0].currentLevel);
		Assert.Equal(1.1f, LevelingSystem.GetProgress("health", 0), 3);
		Assert.Equal(1.1f, LevelingSystem.GetProgress("towerDamage", 0), 3);
		// The levels bought count for the stats of player 0, the local player offline.
		Assert.Equal(110f, new LevelingFloat(100f) { name = "health", playerId = 0 }.value, 3);
		Assert.Equal(110, new LevelingInt(100) { name = "towerDamage", playerId = 0 }.value);

		MenuPanels.Click(MenuPanels.skillCancel);
		Assert.True(skills.quitPanel.activeSelf);
		MenuPanels.Click(MenuPanels.skillSaveAndQuit);
		Assert.True(MenuScenes.mainPanel.activeSelf);
		Assert.False(skills.gameObject.activeSelf);
	}

	// A recalculation at the same level and a sign-in again give nothing twice; another account starts from its own levels.
	[Fact]
	public void ALevelGivesItsPointsOncePerAccount()
	{
		MenuPanels.Open("gina");
		Reward(100);
		Reward(0);
		Assert.Equal(2, PlayFabUserInfoCtrl.points);
		Host.Reset();
		Host.dataPath = dataFolder;
		MenuPanels.Open();
		Assert.Equal(2, PlayFabUserInfoCtrl.points);

		PlayerPrefs.DeleteAll();
		Host.Reset();
		Host.dataPath = dataFolder;
		MenuPanels.Open("hank");
		Assert.Equal(1, PlayFabUserInfoCtrl.points);
	}

	// A level costs one point; without points or past the fourth level nothing is bought; nothing bought, cancel quits.
	[Fact]
	public void SpendingStopsAtNoPointsAndAtTheTopLevel()
	{
		MenuPanels.Open("hank");
		MenuPanels.Click(MenuPanels.skillsButton);
		MenuPanels.Click(skills.gridAbility.GetChild(1).gameObject);
		MenuPanels.Click(MenuPanels.skillBuy);
		MenuPanels.Click(MenuPanels.skillBuy);
		Assert.Equal(1, LevelingSystem.players[1].currentLevel);
		MenuPanels.Click(MenuPanels.skillCancel);
		MenuPanels.Click(MenuPanels.skillSaveAndQuit);
		MenuPanels.Click(MenuPanels.skillsButton);
		MenuPanels.Click(MenuPanels.skillCancel);
		Assert.False(skills.quitPanel.activeSelf);
		Assert.True(MenuScenes.mainPanel.activeSelf);

		// 300 EX reach level 3: 1 + 5 more points.
		Reward(300);
		MenuPanels.Click(MenuPanels.skillsButton);
		MenuPanels.Click(skills.gridAbility.GetChild(1).gameObject);
		for (int i = 0; i < 5; i++) MenuPanels.Click(MenuPanels.skillBuy);
		Assert.Equal(4, LevelingSystem.players[1].currentLevel);
		Assert.Equal("3", skills.actionPointsNumber.text);
		Assert.Equal(1.4f, LevelingSystem.GetProgress("speed", 0), 3);
		Assert.Equal(1f, LevelingSystem.GetProgress("health", 0), 3);
	}
}
