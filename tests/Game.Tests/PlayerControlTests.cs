using System.Linq;
using UnityEngine;
using Xunit;

// Keys and the move stick move the local player, the camera follows it, the tactic camera switches,
// and at zero health the player dies and respawns at its team spawn after the respawn time.
public class PlayerControlTests : EngineTest
{

	[Fact]
	public void KeysAndStickMoveThePlayerAndTheCameraFollows()
	{
		MatchScene.Start(0, 0, false);
		var player = Player.localPlayer.transform;
		var camera = CameraManager.This.transform;
		Vector3 p0 = player.position, c0 = camera.position;

		// Right arrow: the player walks along +x (the camera looks along +z) and the camera comes after it.
		Input.SetAxis("Horizontal", 1);
		Host.RunSeconds(1);
		Input.SetAxis("Horizontal", 0);
		Host.RunSeconds(1);
		Assert.True(player.position.x - p0.x > 1.5f, "moved " + (player.position - p0));
		Assert.InRange(player.position.z - p0.z, -0.1f, 0.1f);
		Assert.True(camera.position.x - c0.x > 1f, "camera moved " + (camera.position - c0));

		// The move stick pushed up: the player walks along +z.
		Vector3 p1 = player.position;
		UICamera.Notify(MatchScene.movementJoystick.gameObject, "OnPress", true);
		UICamera.Notify(MatchScene.movementJoystick.gameObject, "OnDrag", new Vector2(0, 200));
		Host.RunSeconds(1);
		UICamera.Notify(MatchScene.movementJoystick.gameObject, "OnPress", false);
		Assert.True(player.position.z - p1.z > 1.5f, "moved " + (player.position - p1));

		// The fire stick pushed: the player's rifle shoots (a clip of 10).
		UICamera.Notify(MatchScene.firingJoystick.gameObject, "OnPress", true);
		UICamera.Notify(MatchScene.firingJoystick.gameObject, "OnDrag", new Vector2(0, 200));
		Host.RunSeconds(0.5f);
		UICamera.Notify(MatchScene.firingJoystick.gameObject, "OnPress", false);
		Assert.True(Player.localPlayer.fireController.magazineBulletCount < 10);

		// The tactic camera stops following; moving ends it.
		Host.RunSeconds(1);
		TouchCtrl.StartTacticCamera();
		Host.RunFrames(1);
		Assert.True(CameraManager.This.tacticsMode);
		Assert.False(CameraManager.This.playerModeConstrain.activeSelf);
		Input.SetAxis("Vertical", 1);
		Host.RunFrames(1);
		Input.SetAxis("Vertical", 0);
		Assert.False(CameraManager.This.tacticsMode);
	}

	[Fact]
	public void PlayerDiesAtZeroHealthAndRespawnsAtItsSpawnAfterTheRespawnTime()
	{
		MatchScene.Start(1, 0, false);
		var player = Player.localPlayer;
		Input.SetAxis("Vertical", -1);
		Host.RunSeconds(1);
		Input.SetAxis("Vertical", 0);
		Assert.True(Vector3.Distance(player.transform.position, MatchScene.team1Spawns[0]) > 1.5f);

		player.health.OnDamage(1000, null, null);
		Assert.True(player.IsRespawning());
		Assert.True(CameraManager.This.tacticsMode);
		// 5 s, plus up to 10 s over the first 100 s of the match.
		float expected = 5f + 10f * TimeCtrl.time / 100f;
		Assert.Equal(expected, player.currRespawnTime, 2);

		Host.RunSeconds(expected - 0.2f);
		Assert.True(player.IsRespawning());
		Host.RunSeconds(0.4f);
		Assert.False(player.IsRespawning());
		Assert.Equal(MatchScene.team1Spawns[0], player.transform.position);
		Assert.Equal(player.health.currentMaxHealth, player.health.CurrHealth());
		Assert.False(player.health.IsDead());
		Assert.False(CameraManager.This.tacticsMode);
	}

	// With the map's bounds set, the camera looking straight along +z still shows the player (it no longer flies off).
	[Fact]
	public void CameraWithBoundsLookingAlongZFollowsThePlayer()
	{
		MatchScene.Start(0, 0, false);
		var camera = CameraManager.This;
		var bounds = new GameObject("Bounds");
		bounds.AddComponent<MeshRenderer>().bounds = new Bounds(Vector3.zero, new Vector3(200, 1, 200));
		camera.constaint = bounds;
		camera.transform.position = new Vector3(0, 20, -10);
		camera.Start();
		Host.RunSeconds(1);
		Assert.InRange(camera.transform.position.x, Player.localPlayer.transform.position.x - 1f, Player.localPlayer.transform.position.x + 1f);
	}
}
