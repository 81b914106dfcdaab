/*
 * Exercises the loadout menu through MenuPanels clicks, double clicks and drags on
 * SelectEquipment's item lists and the commonSlots row. Results are read back from select's
 * getters, from Equipment and from PlayFab user data. The first test saves a loadout, then resets
 * the host onto the same data folder and reopens the menu without a name, so the saved login and
 * the loadout must both come back. The second test checks how slot limits, repeated picks and
 * level locks refuse a pick, and how dragging and clicking on slots change the selection.
 */
using System.Collections.Generic;
using System.Linq;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using Xunit;

// The loadout (CharacterEquipmentPanel / SelectEquipment) puts items into slots; Equipment saves them to
// PlayFab user data and the next login loads the same loadout.
public class LoadoutTests : EngineTest
{
	/// <summary>
	/// Shorthand for the menu's SelectEquipment.
	/// </summary>
	static SelectEquipment select { get { return MenuPanels.select; } }

	[Fact]
	public void PickedLoadoutIsSavedAndTheNextLoginLoadsIt()
	{
		MenuPanels.Open("alice");
		// A gun comes from the armory: craft one and go from there to the loadout's common slots.
		MenuPanels.Click(MenuPanels.armoryButton);
		MenuPanels.Click(MenuPanels.craftButton);
		// The wait ends when exactly one owned gun exists and crafting has finished; only then is
		// gunId read.
		Host.RunUntil(() => GunController.ownedGuns.Count == 1 && !MenuPanels.armory.craftPanel.IsCrafting, 100);
		MenuPanels.Click(MenuPanels.armoryToLoadout);
		string gunId = GunController.ownedGuns[0].uniqueId;

		// A double click puts an item straight into a slot; the next two lines show the other
		// path, a single click followed by the accept button.
		MenuPanels.DoubleClick(MenuPanels.Item(select.weapons, 0));
		MenuPanels.Click(MenuPanels.Item(select.towers, 0));
		MenuPanels.Click(select.acceptBtn);
		// Dragging the rocket with no target slot still equips it, since Equipment.Towers ends up
		// as turret then rocket.
		MenuPanels.Drag(MenuPanels.Item(select.towers, 1), 200, null);
		MenuPanels.DoubleClick(MenuPanels.Item(select.reinforcement, 0));
		// The abilities and talents lists are scrolled to before their items are picked; ability
		// index 1 is the one later read back as Shield.
		select.ScrollToAbility();
		MenuPanels.DoubleClick(MenuPanels.Item(select.abilities, 1));
		select.ScrollToTalents();
		MenuPanels.DoubleClick(MenuPanels.Item(select.talents, 0));
		Assert.Equal("Knights", MenuPanels.commonSlots[3].GetComponentInChildren<ReinforcementUIHandler>().id);
		Assert.False(MenuPanels.commonSlots[0].transform.Find("Empty").gameObject.activeSelf);

		// Leaving the loadout is what fills Equipment and writes the PlayFab user data checked
		// next.
		MenuPanels.Click(MenuPanels.loadoutBack);
		Assert.Equal(new[] { Tower.Type.Type_Turret, Tower.Type.Type_Rocket }, Equipment.Towers);
		Dictionary<string, UserDataRecord> data = null;
		PlayFabClientAPI.GetUserData(new GetUserDataRequest(), r => data = r.Data, PlayFabCtrl.onError);
		Host.RunUntil(() => data != null, 10);
		// The tower count is stored as a string, and towers1 holds the second tower's type name.
		Assert.Equal("2", data["towerssCount"].Value);
		Assert.Equal("Type_Rocket", data["towers1"].Value);
		Assert.Equal(gunId, data["guns0"].Value);

		Host.Reset();
		// Keeping dataPath on the same folder lets the saved credentials sign in again when the
		// menu opens without a name.
		Host.dataPath = dataFolder;
		MenuPanels.Open();
		Assert.Equal(new[] { Tower.Type.Type_Turret, Tower.Type.Type_Rocket }, Equipment.Towers);
		Assert.Equal(new[] { Tower.Type.Type_Turret, Tower.Type.Type_Rocket }, select.GetSelectedTowers());
		Assert.Equal(new[] { gunId }, select.GetSelectedWeapons());
		Assert.Equal(new[] { "Knights" }, select.GetSelectedReinforcement());
		Assert.Equal(new[] { "Shield" }, select.GetSelectedAbilities());
		Assert.Equal(new[] { "btn_skill_health" }, select.GetSelectedTalents());
		// Picking items leaves the player at level 1.
		Assert.Equal(1, LevelingSystem.players[0].currentLevel);
	}

	// Slot limits, repeated picks and level locks refuse a pick; a drag onto a slot swaps it, a click on it frees it.
	[Fact]
	public void PicksKeepToSlotsLevelsAndSwaps()
	{
		MenuPanels.Open("bob");
		MenuPanels.Click(MenuPanels.loadoutButton);
		GameObject turret = MenuPanels.Item(select.towers, 0), rocket = MenuPanels.Item(select.towers, 1), gum = MenuPanels.Item(select.towers, 2), bomb = MenuPanels.Item(select.towers, 3);
		GameObject knights = MenuPanels.Item(select.reinforcement, 0), archers = MenuPanels.Item(select.reinforcement, 1);
		// Turret, rocket, gum and knights fill the four common slots.
		foreach (var item in new[] { turret, rocket, gum, knights }) MenuPanels.DoubleClick(item);

		MenuPanels.DoubleClick(archers);
		// With every slot full, archers are refused with the full-slots warning.
		Assert.True(select.fullSlotsWarning.gameObject.activeSelf);
		Assert.DoesNotContain("Archers", select.GetSelectedReinforcement());
		MenuPanels.DoubleClick(turret);
		Assert.True(select.alreadySelectedWarning.gameObject.activeSelf);

		// Bomb needs level 3 (unlockLevel 2); the player is at the first level.
		MenuPanels.Click(bomb);
		// The locked bomb hides the accept button and shows the level it needs.
		Assert.False(select.acceptBtn.activeSelf);
		Assert.Equal("Requires\nlevel 3", select.requiresLevelLabel.text);
		var turretCopy = MenuPanels.commonSlots[0].GetComponentInChildren<TowerUIHandler>().gameObject;
		// Dragging the locked bomb onto the turret's slot changes nothing: the towers stay the
		// same.
		MenuPanels.Drag(bomb, 200, turretCopy);
		Assert.Equal(new[] { Tower.Type.Type_Turret, Tower.Type.Type_Rocket, Tower.Type.Type_Gum }, select.GetSelectedTowers());

		// Dragging archers onto the turret's slot swaps them: the turret leaves and archers come
		// first in the reinforcements.
		MenuPanels.Drag(archers, 200, turretCopy);
		Assert.Equal(new[] { Tower.Type.Type_Rocket, Tower.Type.Type_Gum }, select.GetSelectedTowers());
		Assert.Equal(new[] { "Archers", "Knights" }, select.GetSelectedReinforcement());

		MenuPanels.Click(MenuPanels.commonSlots[1].GetComponentInChildren<TowerUIHandler>().gameObject);
		// Clicking the rocket's slot frees it, leaving gum as the only tower.
		Assert.Equal(new[] { Tower.Type.Type_Gum }, select.GetSelectedTowers());
		// The slots close up after a removal: knights move from slot 3 to slot 2, and the last
		// slot shows Empty.
		Assert.Equal("Knights", MenuPanels.commonSlots[2].GetComponentInChildren<ReinforcementUIHandler>().id);
		Assert.True(MenuPanels.commonSlots[3].transform.Find("Empty").gameObject.activeSelf);
	}
}
