/*
 * Builds the menu's settings and library panels as game objects with their components, and exposes
 * each piece as a static field that tests click and read. Controllers puts the start-up
 * SettingsCtrl and VolumeCtrl on one object and then advances a frame. Build then fills
 * MatchGamePanel.This's settings and library objects and adds its buttons and a confirm window.
 * The mixer field ties the two together: the loading VolumeCtrl and both volume sliders use one
 * mixer and the same two parameter names. Every call reassigns the statics, so they hold the
 * objects of the latest build.
 */
using UnityEngine;
using UnityEngine.Audio;
using static MenuScenes;

// The settings, library and news panels as the menu scene holds them, built on the objects of the start's scene 1
// (MenuScenes) once the main panel is open: the panels sit beside the main panel under the UI root, closed.
public static class SettingsPanels
{
	public static FrontendSettingsPanel settings;
	public static NGUISettingsPanel toggles;
	public static UISlider fxVolume, musicVolume;
	public static LibraryPanel library;
	public static TitleNewsCtrl news;
	public static NGUIConfirmWindow confirm;
	public static GameObject settingsButton, libraryButton, backButton, logOutButton, confirmYes, libraryBack;
	public static AudioMixer mixer;

	// The controllers a scene starts with: SettingsCtrl loading the saved options, VolumeCtrl applying the saved volumes.
	public static void Controllers()
	{
		// A new mixer on each call, so after a restart the loaded volumes land on the mixer that
		// tests then read through this field.
		mixer = new AudioMixer();
		Host.Build(() =>
		{
			var go = Make("Settings", null, typeof(SettingsCtrl), typeof(VolumeCtrl));
			go.GetComponent<SettingsCtrl>().loadSettings = true;
			var volume = go.GetComponent<VolumeCtrl>();
			volume.loadingMode = true;
			volume.mixer = mixer;
			// These are the same two names the sliders use in Settings, so the values the sliders
			// save are the ones loaded here.
			volume.paramNames = new[] { VolumeCtrl.FX_VOLUME_NAME, "musicVolume" };
		});
		// Advances a frame so that the controllers built above get to run before the method
		// returns.
		Host.Frame();
	}

	// Adds the panels to the open main panel (MatchGamePanel.This).
	public static void Build()
	{
		// The mixer from an earlier Controllers call is kept, so the sliders and the loading
		// controller act on one mixer. Without that call, a new mixer is made here.
		if (mixer == null) mixer = new AudioMixer();
		Host.Build(() =>
		{
			var panel = MatchGamePanel.This;
			// The confirm window goes under the main panel's parent, so it sits beside the panels
			// rather than inside the main panel.
			var root = mainPanel.transform.parent;
			settingsButton = Button("SettingsButton", panel.transform, panel, "OnSettings");
			libraryButton = Button("LibraryButton", panel.transform, panel, "OnLibrary");
			panel.userPanel = userPanel;
			confirm = Make("Confirm", root, typeof(NGUIConfirmWindow)).GetComponent<NGUIConfirmWindow>();
			confirm.label = Label("Text", confirm.transform);
			confirmYes = Button("Yes", confirm.transform, confirm, "OnClickYes");
			// The window starts inactive; clicking log out is what shows it.
			confirm.gameObject.SetActive(false);
			panel.confirmWindow = confirm;
			// The panel's settingsPanel and libraryPanel objects must already exist, because
			// components are added onto them rather than created.
			Settings(panel.settingsPanel);
			Library(panel.libraryPanel);
		});
	}

	static void Settings(GameObject go)
	{
		settings = go.AddComponent<FrontendSettingsPanel>();
		toggles = go.AddComponent<NGUISettingsPanel>();
		toggles.shadowToggle = Make("Shadow", go.transform, typeof(UIToggle)).GetComponent<UIToggle>();
		toggles.fogToggle = Make("Fog", go.transform, typeof(UIToggle)).GetComponent<UIToggle>();
		toggles.locationDetailsToggle = Make("Details", go.transform, typeof(UIToggle)).GetComponent<UIToggle>();
		toggles.showWeaponRangeToggle = Make("WeaponRange", go.transform, typeof(UIToggle)).GetComponent<UIToggle>();
		toggles.showDamageTextToggle = Make("DamageText", go.transform, typeof(UIToggle)).GetComponent<UIToggle>();
		toggles.graphicsQuality = Make("Quality", go.transform, typeof(UISlider)).GetComponent<UISlider>();
		// One slider step per quality level name, so each step of the slider matches one level.
		toggles.graphicsQuality.numberOfSteps = QualitySettings.names.Length;
		fxVolume = Volume("FxVolume", go.transform, VolumeCtrl.FX_VOLUME_NAME);
		musicVolume = Volume("MusicVolume", go.transform, "musicVolume");
		backButton = Button("Back", go.transform, settings, "OnBack");
		logOutButton = Button("LogOut", go.transform, settings, "OnLogOut");
	}

	/// <summary>
	/// Each slider gets its own VolumeCtrl on the shared mixer. The onChange delegate calls
	/// OnValueChanged, so moving the slider sets that mixer parameter.
	/// </summary>
	static UISlider Volume(string name, Transform parent, string param)
	{
		var slider = Make(name, parent, typeof(UISlider)).GetComponent<UISlider>();
		var volume = slider.gameObject.AddComponent<VolumeCtrl>();
		volume.mixer = mixer;
		volume.paramName = param;
		slider.onChange.Add(new EventDelegate(volume, "OnValueChanged"));
		return slider;
	}

	// The library: category and unit grids filled from its LibraryData, tutorial/glossary/news tabs, the news list.
	static void Library(GameObject go)
	{
		library = go.AddComponent<LibraryPanel>();
		library.categoryGrid = Make("Categories", go.transform, typeof(UIGrid)).GetComponent<UIGrid>();
		library.unitScrollView = Make("Units", go.transform, typeof(UIPanel), typeof(UIScrollView)).GetComponent<UIScrollView>();
		library.unitGrid = Make("Grid", library.unitScrollView.transform, typeof(UIGrid)).GetComponent<UIGrid>();
		// Row prefabs that the panel copies for each category and each unit it lists.
		library.categoryPrefab = CategoryRow();
		library.unitPrefab = UnitRow();
		library.libraryData = go.AddComponent<LibraryData>();
		// Within Towers the units are listed in reverse of their sorting names ("b" before "a"),
		// and Gunner has a null sorting name.
		library.libraryData.categories = new[]
		{
			Category("Towers", "1", Unit("Cannon", "b"), Unit("Arrow tower", "a")),
			Category("Heroes", "2", Unit("Gunner", null)),
		};
		library.tutorialPanel = Make("Tutorial", go.transform);
		library.glossaryPanel = Make("Glossary", go.transform);
		library.newsPanel = Make("News", go.transform);
		// The tab buttons are returned as GameObjects, so their UIButton is fetched for the
		// panel's fields.
		library.tutorialBtn = Button("TutorialTab", go.transform, library, "OnTutorial").GetComponent<UIButton>();
		library.glossaryBtn = Button("GlossaryTab", go.transform, library, "OnGlossary").GetComponent<UIButton>();
		library.newsBtn = Button("NewsTab", go.transform, library, "OnNews").GetComponent<UIButton>();
		library.newTitleNewsIndicator = Make("NewsIndicator", go.transform);
		libraryBack = Button("Back", go.transform, library, "OnBack");

		news = library.newsPanel.AddComponent<TitleNewsCtrl>();
		news.nesContainer = Make("Container", library.newsPanel.transform);
		// The item is made with no parent and kept as a prefab, so it stays outside the panel
		// until TitleNewsCtrl copies it.
		news.newsPrefab = Host.Prefab(Make("NewsItem", null, typeof(TitleNewsUnit)));
		var item = news.newsPrefab.GetComponent<TitleNewsUnit>();
		item.titleLabel = Label("Title", item.transform);
		item.dataLabel = Label("Body", item.transform);
		item.back = Make("Back", item.transform, typeof(UISprite)).GetComponent<UISprite>();
	}

	static GameObject CategoryRow()
	{
		var row = Host.Prefab(Make("CategoryRow", null, typeof(UIButton), typeof(LibraryCategory)));
		var cat = row.GetComponent<LibraryCategory>();
		cat.nameLabel = Label("Name", row.transform);
		// The button tweens the row's Back sprite rather than the row itself.
		row.GetComponent<UIButton>().tweenTarget = Make("Back", row.transform, typeof(UISprite));
		cat.selectedColor = Color.yellow;
		cat.unselectedColor = Color.white;
		// A click on a row calls its LibraryCategory's OnClickCategory, which is how a category
		// gets selected.
		row.GetComponent<UIButton>().onClick.Add(new EventDelegate(cat, "OnClickCategory"));
		return row;
	}

	static GameObject UnitRow()
	{
		var row = Host.Prefab(Make("UnitRow", null, typeof(LibraryUnit)));
		var unit = row.GetComponent<LibraryUnit>();
		unit.nameLabel = Label("Name", row.transform);
		unit.descriptionLabel = Label("Description", row.transform);
		unit.imagePos = Make("Image", row.transform).transform;
		unit.imagePos_sub = Make("ImageSub", row.transform).transform;
		unit.subcategory = Make("Sub", row.transform, typeof(UISprite)).GetComponent<UISprite>();
		unit.line = Make("Line", row.transform);
		return row;
	}

	static LibraryPanel.LibraryCategorySpecification Category(string name, string sorting, params LibraryPanel.LibraryUnitSpecification[] units)
	{
		return new LibraryPanel.LibraryCategorySpecification { name = name, sortingName = sorting, units = units };
	}

	static LibraryPanel.LibraryUnitSpecification Unit(string name, string sorting)
	{
		// The description is derived from the name; for example, Unit("Cannon", "b") gets the
		// description "Cannon rules".
		return new LibraryPanel.LibraryUnitSpecification { name = name, sortingName = sorting, description = name + " rules" };
	}
}
