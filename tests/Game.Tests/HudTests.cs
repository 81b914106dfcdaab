/*
 * Tests the match HUD on scenes built by AIScene and MatchScene's shared parts, stepping frames
 * with Host and reading the HUD's widgets after each change. The first test starts an AI match and
 * follows health and rage bars, minimap colours and positions, a scheduled warning, the match
 * timer, the ammo label, floating damage text and the respawn label. The second checks where a
 * tower marker placed in the scene lands on the minimap. The third makes the equipment, ability
 * and talent bars from a registry of button prefabs (HudBars) after the loadout is set on
 * Equipment, then checks slot order, gun switching, a talent's countdown and an ability cooldown
 * that the talent shortens.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static MatchScene;

public class HudTests : EngineTest
{
	// During a match with AI players the HUD follows the state: a bar over every player (fill = health,
	// the local player's rage bar = rage), minimap markers by team and place, floating damage texts, the
	// scheduled warning, the match and respawn timers and the ammo label.
	[Fact]
	public void HudFollowsTheMatch()
	{
		var s = AIScene.Build();
		// Added before StartMatch; its text is what the two waits below look for, first to appear
		// and then for every warning label to be gone.
		s.warnings.predifinedMessages.Add(new NGUIIngameWarningsCtrl.PredefinedMessage { sessionMessageTime = 1, messageTime = 2, text = "Monsters come" });
		s.StartMatch();
		var local = Player.localPlayer;
		// Auto-firing is off so the local player fires only when this test makes it.
		local.enableAutoFiring = false;
		var ais = AIScene.AIPlayers();

		foreach (var go in Player.allPlayers)
			Assert.NotNull(s.bars.FindHealthBar(go));
		var localBar = (NGUIHealthBoxPlayer)s.bars.FindHealthBar(local.gameObject);
		// A fill of 0.5 for rage 25 means the rage bar is full at 50; the frame lets the bar read
		// the new value.
		local.rage = 25;
		Host.RunFrames(1);
		Assert.Equal(0.5f, localBar.rageSprite.fillAmount, 3);

		var marker = local.GetComponent<MinimapObjectShower>().sprite;
		// Marker colours: green for the local player, cyan for a teammate, red for an enemy.
		Assert.Equal(Color.green, marker.color);
		Assert.Equal(Color.cyan, ais.First(a => a.teamID == 0).GetComponent<MinimapObjectShower>().sprite.color);
		var enemy = ais.First(a => a.teamID == 1);
		var enemyMarker = enemy.GetComponent<MinimapObjectShower>().sprite;
		Assert.Equal(Color.red, enemyMarker.color);
		// World z runs along the map's x (200 px for 100 m from z = -50), world x down its y (from x = 50).
		Assert.Equal((local.transform.position.z + 50) * 2, marker.transform.localPosition.x, 1);
		// For example a player at x = -20 gives y = (50 + 20) * 2 = 140.
		Assert.Equal((50 - local.transform.position.x) * 2, marker.transform.localPosition.y, 1);

		Assert.True(Host.RunUntil(() => s.warnings.GetComponentsInChildren<UILabel>().Any(l => l.text == "Monsters come"), 40));
		Assert.True(Host.RunUntil(() => s.warnings.GetComponentsInChildren<UILabel>().Length == 0, 100));

		var hurt = ais.FirstOrDefault();
		// Waits for any AI hurt by the fighting, skipping one that is respawning, since a dead
		// player's bar is hidden as the end of this test shows.
		Assert.True(Host.RunUntil(() => (hurt = ais.FirstOrDefault(a => a.health.CurrHealth() < a.health.currentMaxHealth && !a.IsRespawning())) != null, 800));
		var box = s.bars.FindHealthBar(hurt.gameObject);
		Host.RunFrames(1);
		Assert.Equal(hurt.health.CurrHealth() / hurt.health.currentMaxHealth, box.healthSprite.fillAmount, 3);

		var ammo = Object.FindObjectOfType<NGUIWeaponController>().gunLabel;
		Assert.Equal(local.fireController.AmmoInfo(), ammo.text);
		var timer = Object.FindObjectOfType<TimerVisualController>().GetComponent<UILabel>();
		// The timer text was made on the previous frame, so the time is taken back by one frame's
		// delta; 75 s reads "1 : 15".
		int sec = Mathf.FloorToInt(TimeCtrl.time - Time.deltaTime);
		Assert.Equal(sec / 60 + " : " + (sec % 60).ToString("00"), timer.text);

		// Damage the local player deals in sight floats up as text; the victim's bar drops with it.
		local.unit.Damage(10, enemy.gameObject);
		Host.RunFrames(1);
		Assert.Equal((local.health.currentMaxHealth - 10) / local.health.currentMaxHealth, localBar.healthSprite.fillAmount, 3);
		// The hurt AI is moved 3 m from the local player so the damage below counts as dealt in
		// sight; the frame lets the move register.
		hurt.transform.position = local.transform.position + new Vector3(3, 0, 0);
		Host.RunFrames(1);
		hurt.unit.Damage(7, local.gameObject);
		// Checked with no frame run, so the "-7" text exists as soon as Damage returns.
		Assert.Contains(NGUIEventTextController.This.GetComponentsInChildren<UILabel>(), l => l.text == "-7");

		// Far more than a full bar, so the local player dies and the respawn timer starts.
		local.unit.Damage(1000, enemy.gameObject);
		Host.RunFrames(1);
		var respawn = Object.FindObjectOfType<RespawnTimeVisualCtrl>().GetComponent<UILabel>();
		Assert.True(respawn.enabled);
		// Holds only while the respawn wait is under ten seconds.
		Assert.StartsWith("0 : 0", respawn.text);
		// The dead player's bar is hidden.
		Assert.False(localBar.gameObject.activeSelf);
	}

	// A tower marker with no built-tower record (a tower placed in the scene) is shown on the minimap at its place.
	[Fact]
	public void MinimapShowsATowerMarkerWithNoBuiltTowerRecord()
	{
		var s = AIScene.Build();
		s.StartMatch();
		MinimapObjectShower tower = null;
		Host.Build(() =>
		{
			tower = new GameObject("LoneTower").AddComponent<MinimapObjectShower>();
			tower.transform.position = new Vector3(10, 0, 10);
			tower.type = MinimapObjectShower.minimapObjetType.tower;
			// Borrows the local player's sprite template, since the lone tower has none of its
			// own.
			tower.spriteTemplate = Player.localPlayer.GetComponent<MinimapObjectShower>().spriteTemplate;
		});
		// Frames for the marker to make and place its sprite.
		Host.RunFrames(3);
		Assert.True(tower.sprite.enabled);
		// World (10, 0, 10) maps to x = (10 + 50) * 2 = 120 and y = (50 - 10) * 2 = 80.
		Assert.Equal(new Vector3(120, 80, 0), tower.sprite.transform.localPosition);
	}

	// An NGUI button prefab with handler T (UIButton on it, as the game's buttons have).
	static T Button<T>(string name) where T : UIHandler
	{
		var go = Host.Prefab(new GameObject(name));
		go.AddComponent<UISprite>();
		go.AddComponent<UIButton>();
		return go.AddComponent<T>();
	}

	/// <summary>
	/// A new child object of parent, named name, carrying a new T.
	/// </summary>
	static T Child<T>(string name, Component parent) where T : Component { return Go(name, parent.gameObject).AddComponent<T>(); }

	// The HUD's bars as the fight HUD holds them, and the registry of button prefabs they are made from.
	static (NGUIEquipController, NGUIAbilityController, NGUITalentsController) HudBars(GameObject ui)
	{
		// The registry the bars take their buttons from, one prefab per id: Blast, the bomb tower,
		// Knights and Rifle.
		var buttons = Go("GameButtonPrefabs").AddComponent<GameButtonPrefabs>();
		buttons.selection = Host.Prefab(new GameObject("selection_sprite"));
		buttons.selection.AddComponent<UISprite>();
		var ability = Button<AbilityUIHandler>("AbilityBlast");
		ability.abilityId = "Blast";
		ability.timerLabel = Child<UILabel>("Timer", ability);
		ability.mainSprite = Child<UISprite>("Main", ability);
		ability.backSprite = Child<UISprite>("Back", ability);
		var tower = Button<TowerUIHandler>("TowerBomb");
		tower.towerType = Tower.Type.Type_Bomb;
		// No spawn points, so the tower and reinforcement buttons carry no placement targets.
		tower.spawnedPoints = new GameObject[0];
		Child<UILabel>("Price", tower);
		var reinf = Button<ReinforcementUIHandler>("ReinforcementKnights");
		reinf.id = "Knights";
		reinf.cost = Child<UILabel>("Cost", reinf);
		reinf.spawnedPoints = new GameObject[0];
		var weapon = Button<WeaponUIHandler>("WeaponRifle");
		weapon.id = "Rifle";
		weapon.gameObject.AddComponent<DescriptionUnit>();
		weapon.perkPos1 = Go("Perk1", weapon.gameObject).transform;
		weapon.perkPos2 = Go("Perk2", weapon.gameObject).transform;
		weapon.starsPos = Go("Stars", weapon.gameObject);
		buttons.abilities = new[] { ability.gameObject };
		buttons.aditionalAbilities = new GameObject[0];
		buttons.towers = new[] { tower.gameObject };
		buttons.reinforcements = new[] { reinf.gameObject };
		buttons.weapons = new[] { weapon.gameObject };
		// Perks and skills share one empty array.
		buttons.perks = buttons.skills = new GameObject[0];

		var equip = Go("Equipment", ui).AddComponent<NGUIEquipController>();
		// Five slots; the loadout below fills the first four: two guns, the reinforcement and the
		// tower.
		equip.equpmentSlots = Enumerable.Range(0, 5).Select(i => Go("Slot" + i, equip.gameObject)).ToArray();
		equip.switchBtn = Go("Switch", equip.gameObject);
		equip.firstSlot_small = Go("SmallSlot", equip.gameObject);
		equip.firstSlot_small_back = Go("SmallBack", equip.gameObject);
		equip.firstSlot_big = Go("BigSlot", equip.gameObject);
		equip.firstSlot_big_back = Go("BigBack", equip.gameObject);
		equip.reinforcements = new Reinforcement[0];
		equip.defaultReinforcement = new string[0];

		var abilities = Go("Abilities", ui).AddComponent<NGUIAbilityController>();
		// One placeholder, enough for the loadout's single ability.
		abilities.abilityPlaceholders = new System.Collections.Generic.List<Transform> { Go("Place0", abilities.gameObject).transform };
		abilities.defaultAbilities = new GameObject[0];

		var icon = Button<TalentUIHandler>("TalentCooldown");
		icon.sprite = icon.GetComponent<UISprite>();
		icon.radialCooldown = Child<UISprite>("Radial", icon);
		icon.levelLabel = Child<UILabel>("Level", icon);
		var talents = Go("Talents", ui).AddComponent<NGUITalentsController>();
		talents.activeTalentsAnchor = Go("Anchor", talents.gameObject).transform;
		// The template that maps the cooldown talent to its icon button.
		talents.talentsButtonsTemplates = new System.Collections.Generic.List<TalentInfo> { new TalentInfo { type = Talent.TalentType.T_AbilityCooldown, button = icon.gameObject } };
		return (equip, abilities, talents);
	}

	// With the menu's loadout (two rifles, the Blast ability, a bomb tower, knights) the equipment bar
	// holds the guns (selected first), the reinforcement and the tower; a click on the gun switches it; a
	// talent from TalentsManager shows its icon and time left; the ability button shows the cooldown of a cast.
	[Fact]
	public void HudBarsFollowLoadoutTalentsAndCooldown()
	{
		PlayFabEquipmentCtrl.loaded = true;
		var s = AIScene.Build();
		// Two catalogue guns with their own ids; the loadout lists r1 before r2, which sets the
		// slot order checked below.
		GunController.AddGun(new GunController.SpecificGun { uniqueId = "r1", prototype = "Rifle", damage = 10, clipSize = 10, reloadTime = 1, perks = new string[0] });
		GunController.AddGun(new GunController.SpecificGun { uniqueId = "r2", prototype = "Rifle", damage = 20, clipSize = 30, reloadTime = 2, perks = new string[0] });
		NGUIEquipController equip = null; NGUIAbilityController abilities = null; NGUITalentsController talents = null;
		Host.Build(() =>
		{
			// Set inside the same build and before HudBars, so the loadout is in place when the
			// bars fill their slots.
			Equipment.This = Go("Equipment").AddComponent<Equipment>();
			Equipment.Guns = new[] { "r1", "r2" };
			Equipment.Abilities = new[] { "Blast" };
			Equipment.Towers = new[] { Tower.Type.Type_Bomb };
			Equipment.Reinforcement = new[] { "Knights" };
			(equip, abilities, talents) = HudBars(s.hud);
		});
		// Two frames for the bars to start and lay out their buttons.
		Host.RunFrames(2);
		var local = Player.localPlayer;
		var slots = equip.equpmentSlots;
		Assert.Equal("r1", slots[0].GetComponentInChildren<WeaponUIHandler>().specificGun.uniqueId);
		Assert.Equal("r2", slots[1].GetComponentInChildren<WeaponUIHandler>().specificGun.uniqueId);
		Assert.Equal("Knights", slots[2].GetComponentInChildren<ReinforcementUIHandler>().id);
		Assert.Equal(Tower.Type.Type_Bomb, slots[3].GetComponentInChildren<TowerUIHandler>().towerType);
		Assert.True(equip.switchBtn.activeSelf);

		// Releasing the selected gun's button chooses the other gun and swaps the two gun slots.
		UICamera.Notify(slots[0].GetComponentInChildren<WeaponUIHandler>().gameObject, "OnPress", false);
		Assert.Equal(1, local.gunController.SelectedGun);
		Assert.Equal("r2", slots[0].GetComponentInChildren<WeaponUIHandler>().specificGun.uniqueId);
		Assert.Equal("r1", slots[1].GetComponentInChildren<WeaponUIHandler>().specificGun.uniqueId);

		// A cooldown talent lasting 10 s that halves ability cooldowns; its prefab is registered
		// with the player's TalentsManager before AddTalent asks for it.
		var talentPrefab = Host.Prefab(new GameObject("CooldownTalent")).AddComponent<TalentAbilityCooldownFactor>();
		talentPrefab.lifeTime = 10; talentPrefab.cooldownFactors = new[] { 0.5f };
		var manager = local.GetComponent<TalentsManager>();
		manager.talentPrefabs = new[] { new TalentsManager.TalentPrefab { type = Talent.TalentType.T_AbilityCooldown, prefab = talentPrefab.gameObject } };
		manager.AddTalent(Talent.TalentType.T_AbilityCooldown);
		Host.RunSeconds(1);
		var talentIcon = talents.activeTalentsAnchor.GetComponentInChildren<TalentUIHandler>();
		Assert.NotNull(talentIcon);
		Assert.InRange(talentIcon.radialCooldown.fillAmount, 0.85f, 0.95f);   // 9 s of 10 left

		var button = abilities.abilityPlaceholders[0].GetComponentInChildren<AbilityUIHandler>();
		Assert.Equal("Blast", button.abilityId);
		// Before any cast the timer is hidden and slot 0 is not cooling down.
		Assert.False(button.timerLabel.enabled);
		Assert.False(NGUIAbilityController.AbilityIsCooldown(0));
		// A press and a release cast the ability.
		UICamera.Notify(button.gameObject, "OnPress", true);
		UICamera.Notify(button.gameObject, "OnPress", false);
		Host.RunFrames(1);
		Assert.True(NGUIAbilityController.AbilityIsCooldown(0));
		Assert.True(button.timerLabel.enabled && button.backSprite.enabled);
		Assert.Equal("2", button.timerLabel.text);            // 5 s halved by the talent
		// About half filled, as the 5 s cooldown shortened by the talent is only partly spent.
		Assert.InRange(button.mainSprite.fillAmount, 0.45f, 0.55f);

		// Ten seconds in all since the talent began, so both the talent and the shortened cooldown
		// have run out.
		Host.RunSeconds(9);
		Assert.Null(talents.activeTalentsAnchor.GetComponentInChildren<TalentUIHandler>());   // the talent ran out
		Assert.False(button.timerLabel.enabled);
		Assert.Equal(1f, button.mainSprite.fillAmount);
	}
}
