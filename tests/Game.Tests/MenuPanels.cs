/*
 * Builds the menu scene's loadout, armory, shop and skills panels in code and gives tests ways to
 * drive them through NGUI events. Start registers a builder for scene 1 that runs MenuScenes'
 * private MenuScene method and then Build, loads scene 0 and waits for the login panel; Open adds
 * a sign-up and waits for the loadout. Build makes a holder marked as a prefab, under which all
 * button prefabs are made, sets up the scene's leveling and gun controllers, and registers the
 * button prefabs. It then wires each panel's fields, and its buttons to handler methods by name.
 * The static fields are set by Build, so they stay null until scene 1 has been built.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using static MenuScenes;

// The loadout, armory, shop and skills panels as the menu scene holds them, built on the objects of the start's
// scene 1 (MenuScenes), with the button prefabs and skill data the scene gives them.
public static class MenuPanels
{
	/// <summary>
	/// Component handles kept so tests can reach the panels' state directly instead of searching
	/// the hierarchy.
	/// </summary>
	public static SelectEquipment select;
	public static CharacterEquipmentPanel loadout;
	public static ArmoryPanel armory;
	public static ShopPanel shop;
	public static AdjustSkills skills;
	// Main panel buttons, and the panels' own buttons.
	public static GameObject loadoutButton, armoryButton, shopButton, skillsButton;
	/// <summary>
	/// Each is both stored here and, where a panel needs it, assigned to that panel's field, so a
	/// test clicks the same object the panel reacts to.
	/// </summary>
	public static GameObject loadoutBack, armoryBack, armoryToLoadout, craftButton, sellButton, confirmYes, buyButton, skillBuy, skillCancel, skillSaveAndQuit;
	/// <summary>
	/// The same arrays given to SelectEquipment: four common slots, two ability slots and two
	/// talent slots, in index order.
	/// </summary>
	public static GameObject[] commonSlots, abilitySlots, talentSlots;

	/// <summary>
	/// Parent of every button prefab; it is registered with Host.Prefab, so its children serve as
	/// prefabs rather than as live scene objects.
	/// </summary>
	static Transform prefabs;

	// Scene 1 as MenuScenes builds it plus these panels; then scene 0 is loaded as Menu.Start does.
	public static void Start()
	{
		Register();
		// MenuScene is private and static, so it is reached by reflection; the delegate fails to
		// bind if the method is renamed or gains parameters.
		var menuScene = (Action)Delegate.CreateDelegate(typeof(Action), typeof(MenuScenes).GetMethod("MenuScene", BindingFlags.NonPublic | BindingFlags.Static));
		// Build must run after menuScene(): it reads mainPanel and finds the LevelingSystem and
		// GunController that the scene builder creates.
		Host.RegisterScene(1, () => { menuScene(); Build(); });
		Application.LoadLevel(0);
		// Waits at most 100 steps for the login panel; the frame after it lets the panel's own
		// start-up run before a test types into it.
		Host.RunUntil(() => userPanel != null, 100);
		Host.Frame();
	}

	// Starts and signs up (or, with saved credentials, signs in by itself); returns when the room's loadout shows.
	public static void Open(string signUpName = null)
	{
		Start();
		// Without a name nothing is pressed, so the main panel must come from an automatic
		// sign-in; otherwise Outcome returns the alert text and this throws.
		if (signUpName != null) Menu.Press(signUpButton, signUpName, "secret1");
		if (Menu.Outcome() != "main") throw new Exception("login failed: " + userPanel.alertLabel.text);
		// The main panel showing is not enough: the loadout must be active in the hierarchy and
		// its button enabled, which can take up to 300 steps.
		Host.RunUntil(() => loadout.gameObject.activeInHierarchy && loadoutButton.GetComponent<UIButton>().isEnabled, 300);
	}

	/// <summary>
	/// One press, release and click, then a frame so the panels' Update code sees the result.
	/// </summary>
	public static void Click(GameObject go)
	{
		Press(go);
		Host.Frame();
	}

	public static void DoubleClick(GameObject go)
	{
		// Both clicks are delivered before any frame runs, so the handler sees them back to back,
		// as in a double click.
		Press(go);
		Press(go);
		Host.Frame();
	}

	// A full NGUI click (press, release, click), no frame run.
	public static void Press(GameObject go)
	{
		UICamera.Notify(go, "OnPress", true);
		UICamera.Notify(go, "OnPress", false);
		UICamera.Notify(go, "OnClick", null);
	}

	// Presses on a button, moves the pointer up by the given screen pixels and releases it over the target (or nothing).
	public static void Drag(GameObject go, float up, GameObject target)
	{
		// The pointer starts at (640, 200) with the left button held; the press is sent first, so
		// the drag begins on go.
		UnityEngine.Input.mousePosition = new Vector3(640, 200);
		UnityEngine.Input.SetMouseButton(0, true);
		UICamera.Notify(go, "OnPress", true);
		Host.Frame();
		// The move is done in a separate frame from the press, so NGUI sees motion; with up = 150
		// the pointer ends at (640, 350).
		UnityEngine.Input.mousePosition = new Vector3(640, 200 + up);
		Host.Frame();
		UnityEngine.Input.SetMouseButton(0, false);
		// The hovered object is set before the release is sent, so the release is seen over the
		// target; a null target drops onto nothing.
		UICamera.hoveredObject = target;
		UICamera.Notify(go, "OnPress", false);
		Host.Frame();
	}

	// The button of the loadout's list at that place.
	public static GameObject Item(SelectEquipment.Selectable list, int index)
	{
		// The index follows GetChildList's order; an index past its count throws.
		return list.grid.GetChildList()[index].gameObject;
	}

	static void Build()
	{
		var main = mainPanel.GetComponent<MatchGamePanel>();
		var root = mainPanel.transform.parent;
		// Made with no parent, so the prefab holder sits outside the menu panels.
		prefabs = Make("Prefabs", null).transform;
		Host.Prefab(prefabs.gameObject);
		Make("UICamera", root, typeof(Camera), typeof(UICamera));
		Controllers();
		ButtonPrefabs();
		Loadout(main);
		Armory(main);
		Shop(main);
		Skills(main, root);
		// The main panel's four buttons are made last, once every panel they open exists.
		loadoutButton = Button("LoadoutButton", main.transform, main, "OnEquipmentToCommonSlots");
		armoryButton = Button("ArmoryButton", main.transform, main, "OnArmory");
		shopButton = Button("ShopButton", main.transform, main, "OnShop");
		skillsButton = Button("SkillsButton", main.transform, main, "OnSkills");
	}

	// The level table, the skills, and the gun classes' unlock levels, as the scene's controllers hold them.
	static void Controllers()
	{
		var leveling = UnityEngine.Object.FindObjectOfType<LevelingSystem>();
		// Three levels: reaching level 2 takes 100 points and level 3 takes 200; each level grants
		// 1, 1 and 5 action points.
		leveling.levels = new[] { new Level { pointsForLevelUp = 0, actionPoints = 1 }, new Level { pointsForLevelUp = 100, actionPoints = 1 }, new Level { pointsForLevelUp = 200, actionPoints = 5 } };
		// Each btnName equals the id of a SkillButton made in ButtonPrefabs, which links each
		// skill to its button.
		leveling.playerSkills = new[] { Skill("Health", "btn_skill_health", "health"), Skill("Speed", "btn_skill_speed", "speed") };
		leveling.towersSkills = new[] { Skill("TowerDamage", "btn_skill_tower", "towerDamage") };

		// Array.Find returns null when no gun is named "Sword", and the next line then throws; the
		// sword ends up locked with unlock level 1.
		var sword = Array.Find(UnityEngine.Object.FindObjectOfType<GunController>().guns, g => g.name == "Sword");
		sword.level = 1;
		sword.unlocked = false;
	}

	// A skill whose four levels raise one value by 10% each.
	static LevelingParameter Skill(string name, string button, string value)
	{
		// Level n sets the value to 100 + 10·n percent, so level 1 gives 110 and level 4 gives
		// 140.
		Func<int, LevelingParameter.Value[]> level = n => new[] { new LevelingParameter.Value { name = value, percent = 100 + 10 * n } };
		return new LevelingParameter
		{
			name = name, btnName = button, level1 = level(1), level2 = level(2), level3 = level(3), level4 = level(4),
			mainDescription = name + " skill", descriptions = new[] { name + " 1", name + " 2", name + " 3", name + " 4" },
		};
	}

	static void ButtonPrefabs()
	{
		var reg = Make("GameButtonPrefabs", null).AddComponent<GameButtonPrefabs>();
		// Only the bomb needs level 2; the other towers have unlock level 0.
		reg.towers = new[] { TowerButton("Turret", global::Tower.Type.Type_Turret, 0), TowerButton("Rocket", global::Tower.Type.Type_Rocket, 0), TowerButton("Bomb", global::Tower.Type.Type_Bomb, 2), TowerButton("Gum", global::Tower.Type.Type_Gum, 0) };
		// Meteor has unlock level 2; heal and shield are open from the start.
		reg.abilities = new[] { Ability("Heal", 0), Ability("Shield", 0), Ability("Meteor", 2) };
		reg.reinforcements = new[] { Reinforcement("Knights", 0), Reinforcement("Archers", 0) };
		reg.weapons = new[] { Weapon("Machinegun"), Weapon("Shotgun"), Weapon("Sword") };
		reg.skills = new[] { SkillButton("btn_skill_health"), SkillButton("btn_skill_speed"), SkillButton("btn_skill_tower") };
		reg.selection = Prefab("selection_sprite", typeof(UISprite));
	}

	static GameObject Prefab(string name, params Type[] components)
	{
		return Make(name, prefabs, components);
	}

	static T Handler<T>(string name, int unlockLevel) where T : UIHandler
	{
		// Every handler prefab can be clicked (UIButton and BoxCollider) and carries a Lock sprite
		// with a label, which the handler uses for its unlockLevel.
		var go = Prefab(name, typeof(UISprite), typeof(UIButton), typeof(BoxCollider));
		var lockSprite = Make("Lock", go.transform, typeof(UISprite));
		Label("LockLabel", lockSprite.transform);
		var h = go.AddComponent<T>();
		h.unlockLevel = unlockLevel;
		return h;
	}

	static GameObject TowerButton(string name, global::Tower.Type type, int level)
	{
		var h = Handler<TowerUIHandler>("Tower" + name, level);
		h.towerType = type;
		return h.gameObject;
	}

	static GameObject Ability(string id, int level)
	{
		var h = Handler<AbilityUIHandler>("Ability" + id, level);
		h.abilityId = id;
		h.timerLabel = Label("Timer", h.transform);
		h.mainSprite = Make("Main", h.transform, typeof(UISprite)).GetComponent<UISprite>();
		h.backSprite = Make("Back", h.transform, typeof(UISprite)).GetComponent<UISprite>();
		return h.gameObject;
	}

	static GameObject Reinforcement(string id, int level)
	{
		var h = Handler<ReinforcementUIHandler>("Reinforcement" + id, level);
		h.id = id;
		h.cost = Label("Cost", h.transform);
		return h.gameObject;
	}

	static GameObject Weapon(string id)
	{
		var h = Handler<WeaponUIHandler>("Weapon" + id, 0);
		h.gameObject.AddComponent<DescriptionUnit>();
		h.id = id;
		h.perkPos1 = Make("Perk1", h.transform).transform;
		h.perkPos2 = Make("Perk2", h.transform).transform;
		h.starsPos = Make("Stars", h.transform);
		h.sourceBack = Make("SourceBack", h.transform, typeof(UISprite));
		var action = Make("Action", h.transform, typeof(UIButton));
		h.actionButton = action.GetComponent<UIButton>();
		return h.gameObject;
	}

	// A skill button: a talent in the loadout, and a skill to level in the skills panel (a click selects it).
	static GameObject SkillButton(string id)
	{
		var h = Handler<SkillUIHandler>(id, 0);
		h.skillID = id;
		// AdjustSingleSkill sits on the same object as the handler, so the same prefab serves both
		// the loadout and the skills panel.
		var s = h.gameObject.AddComponent<AdjustSingleSkill>();
		s.name = Label("Name", h.transform);
		s.backGround = Make("Background", h.transform, typeof(UISprite), typeof(UIButton));
		// The background tweens itself when pressed, rather than tweening the handler's main
		// sprite.
		s.backGround.GetComponent<UIButton>().tweenTarget = s.backGround;
		s.infoButtonsPrefabs = new[] { Prefab("Info" + id, typeof(UISprite)) };
		// A click on the skill button calls the AdjustSingleSkill's OnSelect, which selects it in
		// the skills panel.
		h.GetComponent<UIButton>().onClick.Add(new EventDelegate(s, "OnSelect"));
		return h.gameObject;
	}

	static GameObject Slot(string name, Transform parent)
	{
		var slot = Make(name, parent);
		// Every slot starts with an "Empty" sprite as its only child.
		Make("Empty", slot.transform, typeof(UISprite));
		return slot;
	}

	static SelectEquipment.Selectable Selectable(string name, Transform parent)
	{
		var rootElement = Make(name, parent);
		var grid = Make("Grid", rootElement.transform).AddComponent<UIGrid>();
		// Items sit two per line, 100 units apart, in the order the grid lists them.
		grid.maxPerLine = 2;
		grid.cellWidth = 100;
		return new SelectEquipment.Selectable { name = name, grid = grid, rootElement = rootElement.transform };
	}

	static GameObject Scroll(string name, Transform parent)
	{
		var go = Make(name, parent, typeof(TweenPosition));
		// The scroll tween lasts 0.25 s and starts disabled, so it moves only when the panel plays
		// it.
		go.GetComponent<TweenPosition>().duration = 0.25f;
		go.GetComponent<TweenPosition>().enabled = false;
		go.AddComponent<PanelHider>();
		return go;
	}

	static TemporaryWarning Warning(string name, Transform parent)
	{
		return Make(name, parent, typeof(UILabel)).AddComponent<TemporaryWarning>();
	}

	static void Loadout(MatchGamePanel main)
	{
		var go = main.equipment;
		var t = go.transform;
		// The equipment object gets a UIPanel before SelectEquipment is added, so the selector and
		// CharacterEquipmentPanel share one panel object.
		go.AddComponent<UIPanel>();
		select = go.AddComponent<SelectEquipment>();
		var list = Make("EquipmentList", t, typeof(UIPanel));
		select.talents = Selectable("Talents", list.transform);
		select.abilities = Selectable("Abilities", list.transform);
		select.towers = Selectable("Towers", list.transform);
		select.reinforcement = Selectable("Reinforcement", list.transform);
		select.weapons = Selectable("Weapons", list.transform);
		select.commingsoonPrefab = Prefab("ComingSoon", typeof(UISprite));
		select.slotCrossPrefab = Prefab("Cross", typeof(UISprite));
		// Slots are assigned to the statics and to the selector in one expression, so both hold
		// the same arrays.
		commonSlots = select.commonSlots = new[] { Slot("Common0", t), Slot("Common1", t), Slot("Common2", t), Slot("Common3", t) };
		abilitySlots = select.abilitySlots = new[] { Slot("Ability0", t), Slot("Ability1", t) };
		talentSlots = select.talentSlots = new[] { Slot("Talent0", t), Slot("Talent1", t) };
		select.scroll_Talents = Scroll("ScrollTalents", list.transform);
		select.scroll_Abilities = Scroll("ScrollAbilities", list.transform);
		select.scroll_Common = Scroll("ScrollCommon", list.transform);
		select.abilityScaleAnchor = Make("AbilityAnchor", t);
		select.commonScaleAnchor = Make("CommonAnchor", t);
		select.talentScaleAnchor = Make("TalentAnchor", t);
		var description = Make("Description", t).AddComponent<EquipmentDescriptionCtrl>();
		description.titleLabel = Label("Title", description.transform);
		description.textLabel = Label("Text", description.transform);
		select.descriptionCtrl = description;
		select.acceptBtn = Button("Accept", t, select, "OnClickAccept");
		select.requiresLevelLabel = Label("RequiresLevel", t);
		select.selectedPos = Make("SelectedPos", t).transform;
		select.fullSlotsWarning = Warning("SlotsFull", t);
		select.alreadySelectedWarning = Warning("AlreadySelected", t);
		// Dragged items are shown on a separate panel made here.
		select.dragPanel = Make("DragPanel", t, typeof(UIPanel)).GetComponent<UIPanel>();

		// CharacterEquipmentPanel wraps the selector and the equipment list panel and owns the
		// Back button.
		loadout = go.AddComponent<CharacterEquipmentPanel>();
		loadout.equip = select;
		loadout.equipmentListPanel = list.GetComponent<UIPanel>();
		loadout.noWeaponWarning = Make("NoWeapon", t, typeof(UILabel));
		loadoutBack = Button("Back", list.transform, loadout, "ClickBack");
		// The list is built while active and hidden only at the end, so it starts closed until the
		// panel opens it.
		list.SetActive(false);
	}

	static GameObject TweenButton(string name, Transform parent, MonoBehaviour target, string method)
	{
		var go = Button(name, parent, target, method);
		go.AddComponent<BoxCollider>();
		// The scale tween starts disabled, so the button's scale changes only when code plays it.
		go.AddComponent<TweenScale>().enabled = false;
		return go;
	}

	static WeaponSliderCtrl Slider(string name, Transform parent)
	{
		var s = Make(name, parent).AddComponent<WeaponSliderCtrl>();
		// The slider component goes on the controller's own object; thumb and labels are its
		// children.
		s.slider = s.gameObject.AddComponent<UISlider>();
		s.thumb = Make("Thumb", s.transform, typeof(UISprite));
		s.minLabel = Label("Min", s.transform);
		s.maxLabel = Label("Max", s.transform);
		s.valueLabel = Label("Value", s.transform);
		return s;
	}

	static void Armory(MatchGamePanel main)
	{
		var t = main.armory.transform;
		armory = main.armory.AddComponent<ArmoryPanel>();
		// The craft machine's screens: one icon slot, with one gun icon name and one sword icon
		// name.
		var screens = Make("CraftMachineScreens", t, typeof(UIPanel)).AddComponent<CraftMachineScrinsPanel>();
		screens.blueScreen = Make("BlueScreen", screens.transform, typeof(UISprite));
		screens.defaultScreen = Make("DefaultScreen", screens.transform, typeof(UISprite));
		screens.sliderIcons = new[] { Make("Icon0", screens.transform, typeof(UISprite)).GetComponent<UISprite>() };
		screens.gunIconNames = new[] { "icon_damage" };
		screens.swordIconNames = new[] { "icon_sword_damage" };
		armory.craftMachineScrinsPanel = screens;
		armory.available2Craft = Make("Available2Craft", t).AddComponent<UIGrid>();
		var scroll = Make("YourGunsScroll", t, typeof(UIPanel), typeof(UIScrollView));
		armory.yourGunsScrollCtrl = scroll.AddComponent<ScrollViewCtrl>();
		armory.yourGuns = Make("YourGuns", scroll.transform).AddComponent<UIGrid>();
		var craft = Make("CraftGunPanel", t).AddComponent<CraftGunPanel>();
		craft.gunNameLabel = Label("GunName", craft.transform);
		craft.priceLabel = Label("Price", craft.transform);
		armory.craftPanel = craft;
		craftButton = TweenButton("Craft", t, armory, "OnCraft");
		// The static keeps the button's object for clicks; the armory gets its UIButton component
		// to enable or disable it.
		armory.craftButton = craftButton.GetComponent<UIButton>();
		sellButton = TweenButton("Sell", t, armory, "OnSell");
		armory.sellButton = sellButton.GetComponent<UIButton>();
		armory.requiresLevelLabel = Label("RequiresLevel", t);
		var money = Make("Money", t).AddComponent<NGUICurrencyDisplay>();
		money.moneyLabel = Label("MO", money.transform);
		money.detailsLabel = Label("GD", money.transform);
		armory.money = money;
		armory.gunName = Label("GunName", t);
		armory.description = Label("Description", t);
		armory.perksLabel = Label("PerksLabel", t);
		armory.perks = Make("Perks", t).AddComponent<UIGrid>();
		armory.damageSlider = Slider("Damage", t);
		armory.clipSizeSlider = Slider("ClipSize", t);
		armory.reloadingSlider = Slider("Reloading", t);
		armory.weaponSpritePos = Make("WeaponSpritePos", t);
		// The confirm window starts inactive; its Yes button calls OnClickYes, and the armory
		// opens the window when it needs confirmation.
		var confirm = Make("Confirm", t).AddComponent<NGUIConfirmWindow>();
		confirm.label = Label("Label", confirm.transform);
		confirmYes = Button("Yes", confirm.transform, confirm, "OnClickYes");
		confirm.gameObject.SetActive(false);
		armory.confirmWindow = confirm;
		var stand = Make("GunStand", t).AddComponent<ArmoryGunRTCtrl>();
		stand.heavyGunPos = Make("Heavy", stand.transform).transform;
		stand.mediumGunPos = Make("Medium", stand.transform).transform;
		stand.shotgunGunPos = Make("Shotgun", stand.transform).transform;
		stand.meeleGunPos = Make("Melee", stand.transform).transform;
		// The gun stand holds one scale tween, on its own object, next to four positions by gun
		// kind.
		stand.scaleTweens = new[] { stand.gameObject.AddComponent<TweenScale>() };
		armory.gunRTCtrl = stand;
		armory.tweenScaleExample = Make("TweenExample", t).AddComponent<TweenScale>();
		armory.tweenScaleExample.enabled = false;
		// Inventory leads from the armory to the loadout; Back calls the armory's ClickBack.
		armoryToLoadout = Button("Inventory", t, armory, "ClickInventory");
		armoryBack = Button("Back", t, armory, "ClickBack");
	}

	static GameObject Product(string id, string currency)
	{
		// Each product is a prefab under the hidden holder, with its id, currency name and a price
		// object with a label.
		var go = Prefab("Product" + id, typeof(UIWidget));
		var h = go.AddComponent<ShopProductUIHandler>();
		h.productId = id;
		h.productCurrencyName = currency;
		h.priceObj = Make("Price", go.transform, typeof(UIWidget));
		Label("PriceLabel", h.priceObj.transform);
		return go;
	}

	static void Shop(MatchGamePanel main)
	{
		var t = main.shop.transform;
		shop = main.shop.AddComponent<ShopPanel>();
		shop.scroll = Make("Scroll", t, typeof(UIPanel), typeof(UIScrollView)).GetComponent<UIScrollView>();
		shop.btnBuyPriceLabel = Label("BuyPrice", t);
		// One Buy button, kept both as the static and as the shop's btnBuy.
		buyButton = shop.btnBuy = Button("Buy", t, shop, "OnBuy");
		shop.progressionSprite = Make("Progress", t, typeof(UISprite));
		shop.menuBtnPremium = Make("TabPremium", t, typeof(UIButton));
		shop.premiumDescription = Make("PremiumDescription", t, typeof(UILabel));
		// The premium and details tabs each list one product priced in "MO"; the money and
		// wardrobe tabs get buttons only.
		shop.premiumPrefabs = new[] { Product("Premium7Days", "MO") };
		shop.menuBtnDetails = Make("TabDetails", t, typeof(UIButton));
		shop.detailPrefabs = new[] { Product("DetailsPack", "MO") };
		shop.menuBtnMoney = Make("TabMoney", t, typeof(UIButton));
		shop.menuBtnWardrobe = Make("TabWardrobe", t, typeof(UIButton));
	}

	static void Skills(MatchGamePanel main, Transform root)
	{
		// The skills panel is made under the UI root, not inside the main panel, and
		// main.skillsPanel points to it.
		var go = Make("Skills", root);
		var t = go.transform;
		skills = go.AddComponent<AdjustSkills>();
		skills.nameLabel = Label("Name", t);
		var scroll = Make("Scroll", t, typeof(UIPanel), typeof(UIScrollView));
		// ScrollViewCtrl gets edges of 0 and -600 for its scroll range.
		scroll.AddComponent<ScrollViewCtrl>().edges = new[] { 0, -600 };
		skills.scrollView = scroll.GetComponent<UIScrollView>();
		skills.gridAbility = Make("PlayerSkills", scroll.transform).AddComponent<UIGrid>();
		skills.gridTower = Make("TowerSkills", scroll.transform).AddComponent<UIGrid>();
		skills.description = Label("Description", t);
		skills.actionPointsNumber = Label("Points", t);
		skills.quitPanel = Make("QuitPanel", t);
		// SaveAndQuit sits in the quit panel, so it is reachable only when that panel is shown.
		skillSaveAndQuit = Button("SaveAndQuit", skills.quitPanel.transform, skills, "SaveAndQuit");
		skills.infoButtonsGrid = Make("InfoButtons", t).AddComponent<UIGrid>();
		skillBuy = Button("Buy", t, skills, "ClickBuy");
		skillCancel = Button("Cancel", t, skills, "ClickCancel");
		// Starts hidden, after its children are built; the main panel's Skills button opens it
		// through OnSkills.
		go.SetActive(false);
		main.skillsPanel = go;
	}
}
