using System.Linq;
using UnityEngine;
using Xunit;

public class HudTests : EngineTest
{
	// Job 22: during a match with AI players the HUD follows the state: a bar over every player (fill = health,
	// the local player's rage bar = rage), minimap markers by team and place, floating damage texts, the
	// scheduled warning, the match and respawn timers and the ammo label.
	[Fact]
	public void HudFollowsTheMatch()
	{
		var s = AIScene.Build();
		s.warnings.predifinedMessages.Add(new NGUIIngameWarningsCtrl.PredefinedMessage { sessionMessageTime = 1, messageTime = 2, text = "Monsters come" });
		s.StartMatch();
		var local = Player.localPlayer;
		local.enableAutoFiring = false;
		var ais = AIScene.AIPlayers();

		foreach (var go in Player.allPlayers)
			Assert.NotNull(s.bars.FindHealthBar(go));
		var localBar = (NGUIHealthBoxPlayer)s.bars.FindHealthBar(local.gameObject);
		local.rage = 25;
		Host.RunFrames(1);
		Assert.Equal(0.5f, localBar.rageSprite.fillAmount, 3);

		var marker = local.GetComponent<MinimapObjectShower>().sprite;
		Assert.Equal(Color.green, marker.color);
		Assert.Equal(Color.cyan, ais.First(a => a.teamID == 0).GetComponent<MinimapObjectShower>().sprite.color);
		var enemy = ais.First(a => a.teamID == 1);
		var enemyMarker = enemy.GetComponent<MinimapObjectShower>().sprite;
		Assert.Equal(Color.red, enemyMarker.color);
		// World z runs along the map's x (200 px for 100 m from z = -50), world x down its y (from x = 50).
		Assert.Equal((local.transform.position.z + 50) * 2, marker.transform.localPosition.x, 1);
		Assert.Equal((50 - local.transform.position.x) * 2, marker.transform.localPosition.y, 1);

		Assert.True(Host.RunUntil(() => s.warnings.GetComponentsInChildren<UILabel>().Any(l => l.text == "Monsters come"), 40));
		Assert.True(Host.RunUntil(() => s.warnings.GetComponentsInChildren<UILabel>().Length == 0, 100));

		var hurt = ais.FirstOrDefault();
		Assert.True(Host.RunUntil(() => (hurt = ais.FirstOrDefault(a => a.health.CurrHealth() < a.health.currentMaxHealth && !a.IsRespawning())) != null, 800));
		var box = s.bars.FindHealthBar(hurt.gameObject);
		Host.RunFrames(1);
		Assert.Equal(hurt.health.CurrHealth() / hurt.health.currentMaxHealth, box.healthSprite.fillAmount, 3);

		var ammo = Object.FindObjectOfType<NGUIWeaponController>().gunLabel;
		Assert.Equal(local.fireController.AmmoInfo(), ammo.text);
		var timer = Object.FindObjectOfType<TimerVisualController>().GetComponent<UILabel>();
		int sec = Mathf.FloorToInt(TimeCtrl.time - Time.deltaTime);
		Assert.Equal(sec / 60 + " : " + (sec % 60).ToString("00"), timer.text);

		// Damage the local player deals in sight floats up as text; the victim's bar drops with it.
		local.unit.Damage(10, enemy.gameObject);
		Host.RunFrames(1);
		Assert.Equal((local.health.currentMaxHealth - 10) / local.health.currentMaxHealth, localBar.healthSprite.fillAmount, 3);
		hurt.transform.position = local.transform.position + new Vector3(3, 0, 0);
		Host.RunFrames(1);
		hurt.unit.Damage(7, local.gameObject);
		Assert.Contains(NGUIEventTextController.This.GetComponentsInChildren<UILabel>(), l => l.text == "-7");

		local.unit.Damage(1000, enemy.gameObject);
		Host.RunFrames(1);
		var respawn = Object.FindObjectOfType<RespawnTimeVisualCtrl>().GetComponent<UILabel>();
		Assert.True(respawn.enabled);
		Assert.StartsWith("0 : 0", respawn.text);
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
			tower.spriteTemplate = Player.localPlayer.GetComponent<MinimapObjectShower>().spriteTemplate;
		});
		Host.RunFrames(3);
		Assert.True(tower.sprite.enabled);
		Assert.Equal(new Vector3(120, 80, 0), tower.sprite.transform.localPosition);
	}
}
