using UnityEngine;
using Xunit;

// Job 7: the skills panel (AdjustSkills / AdjustSingleSkill) spends skill points on the LevelingSystem's player and
// tower skills. Nothing in the game grants skill points (PlayFabUserInfoCtrl.points is only ever spent), so the
// tests grant them.
public class SkillsTests : EngineTest
{
	static AdjustSkills skills { get { return MenuPanels.skills; } }

	static void OpenSkills(string user, int points)
	{
		MenuPanels.Open(user);
		PlayFabUserInfoCtrl.points = points;
		MenuPanels.Click(MenuPanels.skillsButton);
	}

	[Fact]
	public void PointsBuyPlayerAndTowerSkillLevels()
	{
		OpenSkills("gina", 2);
		Assert.False(MenuScenes.mainPanel.activeSelf);
		Assert.Equal("2", skills.actionPointsNumber.text);
		Assert.Equal("Health", skills.nameLabel.text);

		MenuPanels.Click(MenuPanels.skillBuy);
		MenuPanels.Click(skills.gridTower.GetChild(0).gameObject);
		Assert.Equal("TowerDamage", skills.nameLabel.text);
		MenuPanels.Click(MenuPanels.skillBuy);
		Assert.Equal("0", skills.actionPointsNumber.text);
		Assert.Equal(1, LevelingSystem.players[0].currentLevel);
		Assert.Equal(1, LevelingSystem.towers[0].currentLevel);
		Assert.Equal(1.1f, LevelingSystem.GetProgress("health", 0), 3);
		Assert.Equal(1.1f, LevelingSystem.GetProgress("towerDamage", 0), 3);

		MenuPanels.Click(MenuPanels.skillCancel);
		Assert.True(skills.quitPanel.activeSelf);
		MenuPanels.Click(MenuPanels.skillSaveAndQuit);
		Assert.True(MenuScenes.mainPanel.activeSelf);
		Assert.False(skills.gameObject.activeSelf);
		Assert.DoesNotContain(Host.log, l => l.StartsWith("Exception"));
	}

	// A level costs one point; without points or past the fourth level nothing is bought; nothing bought, cancel quits.
	[Fact]
	public void SpendingStopsAtNoPointsAndAtTheTopLevel()
	{
		OpenSkills("hank", 0);
		MenuPanels.Click(MenuPanels.skillBuy);
		Assert.Equal(0, LevelingSystem.players[0].currentLevel);
		MenuPanels.Click(MenuPanels.skillCancel);
		Assert.False(skills.quitPanel.activeSelf);
		Assert.True(MenuScenes.mainPanel.activeSelf);

		PlayFabUserInfoCtrl.points = 6;
		MenuPanels.Click(MenuPanels.skillsButton);
		MenuPanels.Click(skills.gridAbility.GetChild(1).gameObject);
		for (int i = 0; i < 5; i++) MenuPanels.Click(MenuPanels.skillBuy);
		Assert.Equal(4, LevelingSystem.players[1].currentLevel);
		Assert.Equal("2", skills.actionPointsNumber.text);
		Assert.Equal(1.4f, LevelingSystem.GetProgress("speed", 0), 3);
		Assert.Equal(1f, LevelingSystem.GetProgress("health", 0), 3);
	}
}
