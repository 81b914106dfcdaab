/*
 * Each menu test signs up, builds the settings panels and waits for the private room, then drives
 * the menu by clicks and reads back labels, grid children and active flags. The library test goes
 * through categories, units and news in that order, because opening the news panel is the step
 * that clears the unread marks both there and on the main panel. The header test feeds gold and
 * experience through the reward singletons and the end-of-game call. The read-mark test needs no
 * menu: it sets the title news and PlayerPrefs directly.
 */
using System.Collections.Generic;
using System.Linq;
using PlayFab.ClientModels;
using UnityEngine;
using Xunit;

// Title news with unread marks on the main panel and in the library, the library's categories and units,
// and the main panel's header (name, GD balance, level).
public class NewsLibraryTests : EngineTest
{
	static void Open(string name)
	{
		// The wait below stops after 200 frames without asserting, and one more frame then runs
		// before any test reads the panel.
		Menu.SignUp(name);
		SettingsPanels.Build();
		Host.RunUntil(() => PhotonMatchCtrl.state == PhotonMatchCtrl.State.InPrivateRoom, 200);
		Host.Frame();
	}

	/// <summary>
	/// Names come back in GetChildList order; callers that do not rely on that order sort them
	/// first.
	/// </summary>
	static string[] Names(UIGrid grid)
	{
		return grid.GetChildList().Select(t => t.name).ToArray();
	}

	[Fact]
	public void LibraryShowsCategoriesUnitsAndNewsAndClearsTheUnreadMark()
	{
		Open("alice");
		var panel = MatchGamePanel.This;
		// For a fresh sign-up the header reads 500 for the balance and 1 for the level.
		Assert.Equal(new[] { "alice", "500", "1" }, new[] { panel.userName.text, panel.money.text, panel.levelNumber.text });
		Assert.True(panel.newTitleNewsIndicator.activeSelf);

		MenuPanels.Click(SettingsPanels.libraryButton);
		var library = SettingsPanels.library;
		Assert.True(library.gameObject.activeInHierarchy && library.tutorialPanel.activeSelf && !library.newsPanel.activeSelf);
		Assert.True(library.newTitleNewsIndicator.activeSelf);
		// The first category is selected: its units in name order, stacked by height, the last without its line.
		Assert.Equal(new[] { "1", "2" }, Names(library.categoryGrid));
		// The units are sorted by name before reading, so each y position pairs with its name:
		// each unit sits 200 below the one before.
		var units = library.unitGrid.GetChildList().OrderBy(t => t.name).Select(t => t.GetComponent<LibraryUnit>()).ToArray();
		Assert.Equal(new[] { "Arrow tower", "Cannon" }, units.Select(u => u.nameLabel.text).ToArray());
		Assert.Equal(new[] { 0f, -200f }, units.Select(u => u.transform.localPosition.y).ToArray());
		Assert.True(units[0].showLine && !units[1].showLine);

		MenuPanels.Click(library.categoryGrid.GetChild(1).gameObject);
		Assert.Equal(new[] { "Gunner" }, Names(library.unitGrid));
		Assert.Equal(Color.yellow, library.categoryGrid.GetChild(1).GetComponent<LibraryCategory>().nameLabel.color);
		MenuPanels.Click(library.categoryGrid.GetChild(0).gameObject);
		Assert.Equal(new[] { "a", "b" }, Names(library.unitGrid).OrderBy(n => n).ToArray());
		// Returning to the first category reuses the same LibraryUnit objects rather than building
		// new ones.
		Assert.Same(units[0], library.unitGrid.GetChildList().First(t => t.name == "a").GetComponent<LibraryUnit>());

		MenuPanels.Click(library.newsBtn.gameObject);
		var items = SettingsPanels.news.nesContainer.GetComponentsInChildren<TitleNewsUnit>();
		Assert.Equal(new[] { "Welcome", "Armory open" }, items.Select(n => n.titleLabel.text).ToArray());
		Assert.Equal(new[] { 0f, -200f }, items.Select(n => n.transform.localPosition.y).ToArray());
		Assert.False(library.newTitleNewsIndicator.activeSelf);

		MenuPanels.Click(SettingsPanels.libraryBack);
		Assert.True(MenuScenes.mainPanel.activeSelf && PhotonNetwork.inRoom);
		Assert.False(panel.newTitleNewsIndicator.activeSelf);
	}

	[Fact]
	public void HeaderFollowsTheBalanceAndTheLevelFromExperience()
	{
		Open("alice");
		// Index 0 needs nothing, level 2 needs 100 points and level 3 needs 200.
		Object.FindObjectOfType<LevelingSystem>().levels = new[] { new Level(), new Level { pointsForLevelUp = 100 }, new Level { pointsForLevelUp = 200 } };
		Host.Build(() => MenuScenes.Make("Rewards", null, typeof(PlayerLevelGold), typeof(PlayerLevelPoints)));
		Host.Frame();
		PlayerLevelGold.RegisterGold(40);
		PlayerLevelPoints.RegisterPoints(250);
		PlayFabUserInfoCtrl.OnFinishGame();
		var panel = MatchGamePanel.This;
		// 500 at sign-up plus 40 gold gives 540, polled for up to 20 frames.
		Assert.True(Host.RunUntil(() => panel.money.text == "540", 20));
		// 250 EX: 100 reach level 2, the other 150 fall short of the 200 for level 3.
		Assert.Equal(1, PlayFabUserInfoCtrl.currentLevel);
		// The level label reads one more than currentLevel, and it only shows the new value after
		// a trip into the library and back.
		MenuPanels.Click(SettingsPanels.libraryButton);
		MenuPanels.Click(SettingsPanels.libraryBack);
		Assert.Equal("2", panel.levelNumber.text);
	}

	// Read marks: the last 20 news ids in PlayerPrefs RNews-0..19, newest first; news not among them are unread.
	[Fact]
	public void ReadMarksKeepTheLastTwentyIds()
	{
		PlayFabCtrl.titleNews = new List<TitleNewsItem> { new TitleNewsItem { NewsId = "a" }, new TitleNewsItem { NewsId = "b" } };
		Assert.True(TitleNewsCtrl.HasUnreadedNews());
		TitleNewsCtrl.SetNewsAsReaded();
		Assert.Equal(new[] { "a", "b", "" }, new[] { 0, 1, 2 }.Select(i => PlayerPrefs.GetString("RNews-" + i)).ToArray());
		Assert.False(TitleNewsCtrl.HasUnreadedNews());

		// Filling all twenty slots with old ids drops "a" and "b" from the read marks, so they
		// count as unread again.
		for (int i = 0; i < 20; i++) PlayerPrefs.SetString("RNews-" + i, "old" + i);
		PlayFabCtrl.titleNews.Insert(0, new TitleNewsItem { NewsId = "old19" });
		Assert.True(TitleNewsCtrl.HasUnreadedNews());
		TitleNewsCtrl.SetNewsAsReaded();
		// old19 is both a news id and an old mark, so it is stored once. The three news take slots
		// 0 to 2 and old0 to old16 fill slots 3 to 19, which pushes old17 and old18 out.
		Assert.Equal(new[] { "old19", "a", "b", "old0", "old16" }, new[] { 0, 1, 2, 3, 19 }.Select(i => PlayerPrefs.GetString("RNews-" + i)).ToArray());
		Assert.False(TitleNewsCtrl.HasUnreadedNews());
	}
}
