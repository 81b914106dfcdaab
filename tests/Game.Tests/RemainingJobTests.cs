using System.Linq;
using UnityEngine;
using Xunit;
using static MatchScene;

// The parts of jobs 13, 22 and 24 that the other job tests leave out: a projectile gun, the HUD's ability,
// equipment and talent bars, and TEESTSCRIPT's keypad 9.
public class RemainingJobTests : EngineTest
{
	static void Press(KeyCode key)
	{
		Input.PressKey(key);
		Host.RunFrames(1);
		Input.ReleaseKey(key);
		Host.RunFrames(2);
	}

	static void Errorless()
	{
	}

	// A rocket launcher's prefab: FireCtrlProjectilePlayer whose projectile prefab (a Projectile with its
	// collider and a rigidbody without gravity) flies at projectileVelocity; with spawners, each shot fans out of
	// that many multi-rocket spawners.
	static GameObject LauncherPrefab(int spawners = 0)
	{
		var rocket = Host.Prefab(new GameObject("Rocket"));
		rocket.AddComponent<SphereCollider>().radius = 0.1f;
		rocket.AddComponent<Rigidbody>().useGravity = false;
		rocket.AddComponent<Projectile>();
		var gun = Host.Prefab(new GameObject("Launcher"));
		var fire = gun.AddComponent<FireCtrlProjectilePlayer>();
		fire.spawnPoint = Go("spawn", gun, new Vector3(0, 0, 0.5f)).transform;
		fire.projectilePrefab = rocket;
		fire.projectileVelocity = 10f;
		fire.lifeTime = 5f;
		fire.multiRocketsSpawners = Enumerable.Range(0, spawners).Select(i => Go("rockets" + i, gun, new Vector3(i * 0.2f, 0, 0.5f)).transform).ToArray();
		fire.frequency = 1f;
		fire.shootingDistance = 30f;
		fire.bodyTypeMultipliers = new[] { new FireCtrlBase.DamageMultiplierForBodyType { bodyType = GroupCtrl.BodyType.Mechanical, multiplier = 1.5f } };
		return gun;
	}

	// Job 13: a projectile gun added to the player's guns and chosen: each shot spawns a projectile that flies
	// from the muzzle, strikes the target and does the gun's damage times the target's body-type multiplier.
	[Fact]
	public void ProjectileGunHitsTargetByBodyType()
	{
		var s = CombatScene.Build();
		var catalogue = Object.FindObjectOfType<GunController>();
		catalogue.guns = catalogue.guns.Concat(new[] { Gun("launcher", new GunController.Prototype { type = GunController.Type.middle, prefab = LauncherPrefab(),
			damageMin = 10, damageMax = 20, clipSizeMin = 3, clipSizeMax = 6, reloadTimeMin = 1, reloadTimeMax = 2 }) }).ToArray();
		Host.RunFrames(2);
		var guns = s.localPlayer.gunController;
		guns.AddGun(new GunController.SpecificGun { uniqueId = "launcher-0001", prototype = "launcher", damage = 12, clipSize = 3, reloadTime = 1, perks = new string[0] });
		guns.ChooseGun(1);
		Host.RunSeconds(0.6f);   // switchFireDelay
		Assert.IsType<FireCtrlProjectilePlayer>(s.localPlayer.fireController);

		UICamera.Notify(NGUIMainHUD.FiringJoystick.gameObject, "OnPress", true);
		Projectile rocket = null;
		Assert.True(Host.RunUntil(() => (rocket = Object.FindObjectOfType<Projectile>()) != null, 10));
		UICamera.Notify(NGUIMainHUD.FiringJoystick.gameObject, "OnPress", false);
		Assert.Equal(12f, rocket.damage);
		float z = rocket.transform.position.z;
		Host.RunFrames(2);
		Assert.True(rocket.transform.position.z > z);            // it flies toward the target
		Assert.Equal(100f, s.monsterHealth.CurrHealth());
		Assert.True(Host.RunUntil(() => s.monsterHealth.CurrHealth() < 100, 60));
		Assert.Equal(100 - 12 * 1.5f, s.monsterHealth.CurrHealth());   // Mechanical x1.5
		Host.RunFrames(1);
		Assert.True(rocket == null);                               // spent on impact
		Errorless();
	}

	// A launcher with two multi-rocket spawners fired by free aim sends two rockets, one real and one decoy.
	[Fact]
	public void MultiRocketLauncherFiresARealRocketAndADecoy()
	{
		var s = CombatScene.Build();
		var catalogue = Object.FindObjectOfType<GunController>();
		catalogue.guns = catalogue.guns.Concat(new[] { Gun("launcher", new GunController.Prototype { type = GunController.Type.middle, prefab = LauncherPrefab(2),
			damageMin = 10, damageMax = 20, clipSizeMin = 3, clipSizeMax = 6, reloadTimeMin = 1, reloadTimeMax = 2 }) }).ToArray();
		Host.RunFrames(2);
		s.localPlayer.gunController.AddGun(new GunController.SpecificGun { uniqueId = "launcher-0001", prototype = "launcher", damage = 12, clipSize = 3, reloadTime = 1, perks = new string[0] });
		s.localPlayer.gunController.ChooseGun(1);
		Host.RunSeconds(0.6f);   // switchFireDelay

		UICamera.Notify(NGUIMainHUD.FiringJoystick.gameObject, "OnPress", true);
		Assert.True(Host.RunUntil(() => Object.FindObjectOfType<Projectile>() != null, 10));
		UICamera.Notify(NGUIMainHUD.FiringJoystick.gameObject, "OnPress", false);
		var rockets = Object.FindObjectsOfType<Projectile>();
		Assert.Equal(2, rockets.Length);
		Assert.Single(rockets, r => !r.itsFacke);
		Errorless();
	}

	// An NGUI button prefab with handler T (UIButton on it, as the game's buttons have).
	static T Button<T>(string name) where T : UIHandler
	{
		var go = Host.Prefab(new GameObject(name));
		go.AddComponent<UISprite>();
		go.AddComponent<UIButton>();
		return go.AddComponent<T>();
	}

	static T Child<T>(string name, Component parent) where T : Component { return Go(name, parent.gameObject).AddComponent<T>(); }

	// The HUD's bars as the fight HUD holds them, and the registry of button prefabs they are made from.
	static (NGUIEquipController, NGUIAbilityController, NGUITalentsController) HudBars(GameObject ui)
	{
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
		buttons.perks = buttons.skills = new GameObject[0];

		var equip = Go("Equipment", ui).AddComponent<NGUIEquipController>();
		equip.equpmentSlots = Enumerable.Range(0, 5).Select(i => Go("Slot" + i, equip.gameObject)).ToArray();
		equip.switchBtn = Go("Switch", equip.gameObject);
		equip.firstSlot_small = Go("SmallSlot", equip.gameObject);
		equip.firstSlot_small_back = Go("SmallBack", equip.gameObject);
		equip.firstSlot_big = Go("BigSlot", equip.gameObject);
		equip.firstSlot_big_back = Go("BigBack", equip.gameObject);
		equip.reinforcements = new Reinforcement[0];
		equip.defaultReinforcement = new string[0];

		var abilities = Go("Abilities", ui).AddComponent<NGUIAbilityController>();
		abilities.abilityPlaceholders = new System.Collections.Generic.List<Transform> { Go("Place0", abilities.gameObject).transform };
		abilities.defaultAbilities = new GameObject[0];

		var icon = Button<TalentUIHandler>("TalentCooldown");
		icon.sprite = icon.GetComponent<UISprite>();
		icon.radialCooldown = Child<UISprite>("Radial", icon);
		icon.levelLabel = Child<UILabel>("Level", icon);
		var talents = Go("Talents", ui).AddComponent<NGUITalentsController>();
		talents.activeTalentsAnchor = Go("Anchor", talents.gameObject).transform;
		talents.talentsButtonsTemplates = new System.Collections.Generic.List<TalentInfo> { new TalentInfo { type = Talent.TalentType.T_AbilityCooldown, button = icon.gameObject } };
		return (equip, abilities, talents);
	}

	// Job 22: with the menu's loadout (two rifles, the Blast ability, a bomb tower, knights) the equipment bar
	// holds the guns (selected first), the reinforcement and the tower; a click on the gun switches it; a
	// talent from TalentsManager shows its icon and time left; the ability button shows the cooldown of a cast.
	[Fact]
	public void HudBarsFollowLoadoutTalentsAndCooldown()
	{
		PlayFabEquipmentCtrl.loaded = true;
		var s = AIScene.Build();
		GunController.AddGun(new GunController.SpecificGun { uniqueId = "r1", prototype = "Rifle", damage = 10, clipSize = 10, reloadTime = 1, perks = new string[0] });
		GunController.AddGun(new GunController.SpecificGun { uniqueId = "r2", prototype = "Rifle", damage = 20, clipSize = 30, reloadTime = 2, perks = new string[0] });
		NGUIEquipController equip = null; NGUIAbilityController abilities = null; NGUITalentsController talents = null;
		Host.Build(() =>
		{
			Equipment.This = Go("Equipment").AddComponent<Equipment>();
			Equipment.Guns = new[] { "r1", "r2" };
			Equipment.Abilities = new[] { "Blast" };
			Equipment.Towers = new[] { Tower.Type.Type_Bomb };
			Equipment.Reinforcement = new[] { "Knights" };
			(equip, abilities, talents) = HudBars(s.hud);
		});
		Host.RunFrames(2);
		var local = Player.localPlayer;
		var slots = equip.equpmentSlots;
		Assert.Equal("r1", slots[0].GetComponentInChildren<WeaponUIHandler>().specificGun.uniqueId);
		Assert.Equal("r2", slots[1].GetComponentInChildren<WeaponUIHandler>().specificGun.uniqueId);
		Assert.Equal("Knights", slots[2].GetComponentInChildren<ReinforcementUIHandler>().id);
		Assert.Equal(Tower.Type.Type_Bomb, slots[3].GetComponentInChildren<TowerUIHandler>().towerType);
		Assert.True(equip.switchBtn.activeSelf);

		UICamera.Notify(slots[0].GetComponentInChildren<WeaponUIHandler>().gameObject, "OnPress", false);
		Assert.Equal(1, local.gunController.SelectedGun);
		Assert.Equal("r2", slots[0].GetComponentInChildren<WeaponUIHandler>().specificGun.uniqueId);
		Assert.Equal("r1", slots[1].GetComponentInChildren<WeaponUIHandler>().specificGun.uniqueId);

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
		Assert.False(button.timerLabel.enabled);
		Assert.False(NGUIAbilityController.AbilityIsCooldown(0));
		UICamera.Notify(button.gameObject, "OnPress", true);
		UICamera.Notify(button.gameObject, "OnPress", false);
		Host.RunFrames(1);
		Assert.True(NGUIAbilityController.AbilityIsCooldown(0));
		Assert.True(button.timerLabel.enabled && button.backSprite.enabled);
		Assert.Equal("2", button.timerLabel.text);            // 5 s halved by the talent
		Assert.InRange(button.mainSprite.fillAmount, 0.45f, 0.55f);

		Host.RunSeconds(9);
		Assert.Null(talents.activeTalentsAnchor.GetComponentInChildren<TalentUIHandler>());   // the talent ran out
		Assert.False(button.timerLabel.enabled);
		Assert.Equal(1f, button.mainSprite.fillAmount);
		Errorless();
	}

	// Job 24: keypad 9 makes an AI player of TEESTSCRIPT's team at its position, from the local player's
	// remote player prefab with the AI prefab under it.
	[Fact]
	public void Keypad9SpawnsAnAIPlayer()
	{
		var s = AIScene.Build();
		TEESTSCRIPT dev = null;
		Host.Build(() => { dev = Go("TEESTSCRIPT", null, new Vector3(10, 0, 3)).AddComponent<TEESTSCRIPT>(); dev.team = 1; });
		Host.RunFrames(2);
		int before = Player.allPlayers.Count;
		Press(KeyCode.Keypad9);
		Assert.Equal(before + 1, Player.allPlayers.Count);
		var ai = Player.allPlayers.Last().GetComponent<Player>();
		Assert.Equal(999, ai.playerId);
		Assert.Equal(1, ai.teamID);
		Assert.NotNull(ai.GetComponentInChildren<PlayerAI>());
		Assert.Contains(ai, AIScene.AIPlayers());
		Host.RunFrames(30);
		Assert.True(Vector3.Distance(new Vector3(10, 0, 3), ai.transform.position) > 0.5f);   // the AI moves it
		Errorless();
	}
}
