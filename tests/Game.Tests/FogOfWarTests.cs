using System.Linq;
using UnityEngine;
using Xunit;

public class FogOfWarTests : EngineTest
{
	static bool Shown(Component c) { return c.GetComponentsInChildren<Renderer>().All(r => r.enabled); }
	static bool Hidden(Component c) { return c.GetComponentsInChildren<Renderer>().All(r => !r.enabled); }

	// An enemy player, tower, bridge and projectile are hidden outside the local team's vision and shown
	// inside it.
	[Fact]
	public void EnemyUnitsTowersBridgesAndShotsShowOnlyInsideTheTeamsVision()
	{
		var s = AIScene.Build();
		BridgeInvisibleCtrl bridge = null;
		Host.Build(() =>
		{
			bridge = new GameObject("Bridge").AddComponent<BridgeInvisibleCtrl>();
			bridge.saveInFog = false;
			bridge.gameObject.AddComponent<FogOfWarUnit>().radius = 2;
			var deck = new GameObject("deck"); deck.transform.parent = bridge.transform; deck.AddComponent<MeshRenderer>();
		});
		Host.RunFrames(2);
		var local = Player.localPlayer;
		var enemy = AIScene.Remote(new Vector3(0, 0, -5), 1, 5);
		var tower = TowersController.AIBuiltTower(Tower.Type.Type_Bomb, new Vector3(20, 0, 5), 5, 1).tower;
		Host.RunFrames(30);
		Assert.True(enemy.isFogOfWarInvisible);
		Assert.True(Hidden(enemy));
		Assert.True(tower.isFogOfWarInvisible);
		Assert.True(Hidden(tower));
		Assert.True(Hidden(bridge));
		Assert.True(Shown(local));

		// A shot from the fog towards the local player: hidden until it flies into sight.
		var fire = enemy.fireController;
		Vector3 from = enemy.transform.position + Vector3.up, dir = (local.transform.position + Vector3.up - from).normalized;
		fire.MakeShot(from, Quaternion.LookRotation(dir), Vector3.Distance(from, local.transform.position), dir);
		var shot = Object.FindObjectsOfType<Bullet>().Single();
		Host.RunFrames(1);
		Assert.True(shot.isFogOfWarInvisible);
		Assert.True(Hidden(shot));
		Assert.True(Host.RunUntil(() => Shown(shot), 60));
		Assert.True(Vector3.Distance(shot.transform.position, local.transform.position) < 12);

		// The local player walks up to the bridge: the bridge and the enemy come into sight, the far tower not.
		local.transform.position = new Vector3(0, 0, 2);
		Host.RunFrames(30);
		Assert.False(enemy.isFogOfWarInvisible);
		Assert.True(Shown(enemy));
		Assert.True(Shown(bridge));
		Assert.True(Hidden(tower));
	}

	// A sound on a unit that is in the fog from its first frame is muted, and gets its volume back once seen.
	[Fact]
	public void ASoundInTheFogFromTheStartIsMutedUntilSeen()
	{
		AIScene.Build();
		AudioSource source = null;
		Host.Build(() =>
		{
			var bridge = new GameObject("Bridge").AddComponent<BridgeInvisibleCtrl>();
			bridge.saveInFog = false;
			bridge.gameObject.AddComponent<FogOfWarUnit>().radius = 2;
			source = bridge.gameObject.AddComponent<AudioSource>();
			source.volume = 0.8f;
			bridge.gameObject.AddComponent<FogOfWarSound>();
		});
		Host.RunFrames(2);
		Assert.Equal(0f, source.volume);
		Player.localPlayer.transform.position = new Vector3(0, 0, 2);
		Host.RunFrames(30);
		Assert.Equal(0.8f, source.volume);
	}

	// Vision is the union of the local team's circles (2D distance below the circle's radius plus the unit's)
	// and planes (bounds widened by the unit's radius); another team's sources do not count.
	[Fact]
	public void VisionComesFromTheLocalTeamsCirclesAndPlanes()
	{
		var s = AIScene.Build();
		Host.RunFrames(2);
		FogOfWarPlaneVision plane = null;
		FogOfWarCircleVision foreign = null;
		Host.Build(() =>
		{
			plane = new GameObject("plane").AddComponent<FogOfWarPlaneVision>();
			plane.gameObject.AddComponent<MeshRenderer>();
			plane.transform.position = new Vector3(30, 0, 0); plane.transform.localScale = new Vector3(10, 2, 10);
			foreign = new GameObject("foreign").AddComponent<FogOfWarCircleVision>();
			foreign.team = 1; foreign.visibleRadius = 50; foreign.transform.position = new Vector3(0, 0, 30);
		});
		Host.RunFrames(1);
		// The local player (-40, 0, 0) sees 10 around.
		Assert.True(FogOfWarUnit.IsVisible(new Vector3(-31, 5, 0), 0));
		Assert.False(FogOfWarUnit.IsVisible(new Vector3(-29, 0, 0), 0));
		Assert.True(FogOfWarUnit.IsVisible(new Vector3(-29, 0, 0), 1.5f));
		Assert.True(FogOfWarUnit.IsVisible(new Vector3(34, 0, 4), 0));
		Assert.False(FogOfWarUnit.IsVisible(new Vector3(37, 0, 0), 1));
		Assert.True(FogOfWarUnit.IsVisible(new Vector3(37, 0, 0), 3));
		Assert.False(FogOfWarUnit.IsVisible(new Vector3(0, 0, 30), 0));
		Assert.DoesNotContain(FogOfWarCircleVision.Circles, c => c == foreign);
		plane.SetTeam(1);
		Assert.False(FogOfWarUnit.IsVisible(new Vector3(30, 0, 0), 0));
	}

	// An invisibility effect hides the player from the other team (health bar and minimap marker go), while
	// its own team keeps both; it shows again when the effect ends.
	[Fact]
	public void InvisibilityHidesAPlayerFromTheOtherTeamOnly()
	{
		var s = AIScene.Build();
		Host.RunFrames(2);
		var enemy = AIScene.Remote(new Vector3(-35, 0, 0), 1, 5);
		var mate = AIScene.Remote(new Vector3(-35, 0, 3), 0, 6);
		Host.RunFrames(3);
		var enemyBar = s.bars.FindHealthBar(enemy.gameObject);
		var mateBar = s.bars.FindHealthBar(mate.gameObject);
		Assert.True(enemyBar.gameObject.activeSelf && mateBar.gameObject.activeSelf);

		enemy.MakeInvisible(true);
		mate.MakeInvisible(true);
		Host.RunFrames(30);
		Assert.False(enemyBar.gameObject.activeSelf);
		Assert.False(enemy.GetComponent<MinimapObjectShower>().sprite.gameObject.activeSelf);
		Assert.True(Hidden(enemy));
		Assert.True(mateBar.gameObject.activeSelf);
		Assert.True(mate.GetComponent<MinimapObjectShower>().sprite.gameObject.activeSelf);

		enemy.MakeInvisible(false);
		Host.RunFrames(30);
		Assert.True(enemyBar.gameObject.activeSelf);
		Assert.True(Shown(enemy));
	}
}
