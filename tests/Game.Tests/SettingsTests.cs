using System.Linq;
using UnityEngine;
using Xunit;

// The settings panel changes SettingsCtrl's options and VolumeCtrl's volumes, saves them in PlayerPrefs;
// the next start loads them and QualityDisabler removes what a disabled option does not want; log out returns to login.
public class SettingsTests : EngineTest
{
	// The options are statics of the game: later tests get the defaults back (all on, the stand-in's quality level).
	public override void Dispose()
	{
		PlayerPrefs.DeleteAll();
		SettingsCtrl.LoadSettings();
		QualitySettings.SetQualityLevel(3, true);
		base.Dispose();
	}

	[Fact]
	public void SettingsAreSavedLoggingOutAndLoadedOnTheNextStart()
	{
		Menu.SignUp("alice");
		SettingsPanels.Controllers();
		SettingsPanels.Build();
		Host.RunUntil(() => PhotonMatchCtrl.state == PhotonMatchCtrl.State.InPrivateRoom, 200);
		Host.Frame();

		MenuPanels.Click(SettingsPanels.settingsButton);
		Assert.True(SettingsPanels.settings.gameObject.activeInHierarchy);
		Assert.False(MenuScenes.mainPanel.activeSelf);
		Assert.True(PhotonNetwork.inRoom);
		Assert.True(SettingsPanels.toggles.shadowToggle.value);
		Assert.Equal(0.8f, SettingsPanels.toggles.graphicsQuality.value, 3);

		SettingsPanels.toggles.shadowToggle.value = false;
		SettingsPanels.toggles.fogToggle.value = false;
		SettingsPanels.toggles.graphicsQuality.value = 0.4f;
		SettingsPanels.fxVolume.value = 0.5f;
		MenuPanels.Click(SettingsPanels.logOutButton);
		Assert.True(SettingsPanels.confirm.gameObject.activeSelf);
		MenuPanels.Click(SettingsPanels.confirmYes);

		Assert.True(MenuScenes.userPanel.gameObject.activeSelf);
		Assert.False(MenuScenes.mainPanel.activeSelf || SettingsPanels.settings.gameObject.activeSelf);
		Assert.Equal(0, PlayerPrefs.GetInt(SettingsCtrl.SHADOW_ENABLED, 1));
		Assert.Equal(2, QualitySettings.GetQualityLevel());

		// The next start: a new process holds the defaults (all on); the controllers load the saved options, then a
		// match scene's objects that depend on them start.
		Host.Reset();
		Host.dataPath = dataFolder;
		SettingsCtrl.shadowEnabled = SettingsCtrl.fogEnabled = true;
		QualitySettings.SetQualityLevel(3, true);
		SettingsPanels.Controllers();
		GameObject shadow = null, details = null;
		Host.Build(() => { shadow = Disabler(QualityDisabler.Type.Shadow); details = Disabler(QualityDisabler.Type.LocationDetail); });
		Host.Frame();

		Assert.False(SettingsCtrl.shadowEnabled || SettingsCtrl.fogEnabled);
		Assert.True(SettingsCtrl.locationDetailsEnabled);
		Assert.Equal(2, QualitySettings.GetQualityLevel());
		float db;
		Assert.True(SettingsPanels.mixer.GetFloat(VolumeCtrl.FX_VOLUME_NAME, out db));
		Assert.Equal(-12.04f, db, 2);
		Assert.True(shadow == null);
		Assert.True(details != null && details.GetComponent<QualityDisabler>() == null);
	}

	// Empty prefs load every option on and the second-to-last quality; a save writes every key only after a change.
	[Fact]
	public void SettingsRoundTripThroughPlayerPrefs()
	{
		SettingsCtrl.LoadSettings();
		Assert.True(SettingsCtrl.shadowEnabled && SettingsCtrl.fogEnabled && SettingsCtrl.locationDetailsEnabled && SettingsCtrl.showWeaponRange && SettingsCtrl.showDamageText);
		Assert.Equal(QualitySettings.names.Length - 2, QualitySettings.GetQualityLevel());

		SettingsCtrl.showDamageText = false;
		SettingsCtrl.graphicQuality = 1;
		SettingsCtrl.SaveSettings();
		Assert.Equal(new[] { 0, 1, 1 }, new[] { SettingsCtrl.SHOW_DAMAGE_TEXT_ENABLED, SettingsCtrl.SHOW_WEAPON_RANGE_ENABLED, SettingsCtrl.GRAPHIC_QUALITY }.Select(k => PlayerPrefs.GetInt(k, -1)).ToArray());
		Assert.Equal(1, QualitySettings.GetQualityLevel());

		PlayerPrefs.DeleteKey(SettingsCtrl.FOG_ENABLED);
		SettingsCtrl.showDamageText = false;
		SettingsCtrl.SaveSettings();
		Assert.False(PlayerPrefs.HasKey(SettingsCtrl.FOG_ENABLED));

		PlayerPrefs.SetInt(SettingsCtrl.SHOW_DAMAGE_TEXT_ENABLED, 2);
		QualitySettings.SetQualityLevel(3, true);
		SettingsCtrl.LoadSettings();
		Assert.True(SettingsCtrl.showDamageText);
		Assert.Equal(1, QualitySettings.GetQualityLevel());
	}

	// Only the option of the disabler's own type counts: on keeps the object (the disabler goes), off removes it.
	[Theory]
	[InlineData(QualityDisabler.Type.Shadow, false, false)]
	[InlineData(QualityDisabler.Type.Fog, true, true)]
	[InlineData(QualityDisabler.Type.LocationDetail, false, false)]
	[InlineData(QualityDisabler.Type.None, false, true)]
	public void QualityDisablerFollowsItsOption(QualityDisabler.Type type, bool enabled, bool kept)
	{
		PlayerPrefs.SetInt(SettingsCtrl.SHADOW_ENABLED, (type == QualityDisabler.Type.Shadow) == enabled ? 1 : 0);
		PlayerPrefs.SetInt(SettingsCtrl.FOG_ENABLED, (type == QualityDisabler.Type.Fog) == enabled ? 1 : 0);
		PlayerPrefs.SetInt(SettingsCtrl.LOCATION_DETAILS_ENABLED, (type == QualityDisabler.Type.LocationDetail) == enabled ? 1 : 0);
		SettingsCtrl.LoadSettings();
		GameObject go = null;
		Host.Build(() => go = Disabler(type));
		Host.Frame();
		Assert.Equal(kept, go != null);
		Assert.True(go == null || go.GetComponent<QualityDisabler>() == null);
	}

	// A volume slider at zero is clamped to -120 dB rather than log(0); the fx volume follows at once.
	[Fact]
	public void VolumeAtZeroIsClampedAndSaved()
	{
		var mixer = new UnityEngine.Audio.AudioMixer();
		UISlider slider = null;
		Host.Build(() =>
		{
			slider = new GameObject("FxVolume", typeof(UISlider)).GetComponent<UISlider>();
			var volume = slider.gameObject.AddComponent<VolumeCtrl>();
			volume.mixer = mixer;
			volume.paramName = VolumeCtrl.FX_VOLUME_NAME;
			slider.onChange.Add(new EventDelegate(volume, "OnValueChanged"));
		});
		slider.value = 0;
		float db;
		mixer.GetFloat(VolumeCtrl.FX_VOLUME_NAME, out db);
		Assert.Equal(-120f, db, 3);
		Assert.Equal(0f, PlayerPrefs.GetFloat(VolumeCtrl.FX_VOLUME_NAME, 1));
		Assert.Equal(0f, VolumeCtrl.fxVolume);
	}

	static GameObject Disabler(QualityDisabler.Type type)
	{
		var go = new GameObject(type.ToString());
		go.AddComponent<QualityDisabler>().type = type;
		return go;
	}
}
