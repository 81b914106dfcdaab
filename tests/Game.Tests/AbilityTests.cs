using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class AbilityTests : EngineTest
{
	// The ability is pressed and released as its HUD button does; after the wind-up it spends rage, starts
	// its cooldown and puts its affectors on the enemy in its circle: a stun (the enemy player is disabled) and a
	// slow, each ending after its time.
	[Fact]
	public void CastWindsUpThenStunsAndSlowsEnemy()
	{
		var stun = CombatScene.AffectorPrefab<AffectorStun>(1f);
		var slow = CombatScene.AffectorPrefab<AffectorSpeedChanger>(2f);
		slow.mode = SpeedModiferMode.Multiply;
		slow.percent = new LevelingInt(50);
		var s = CombatScene.Build(CombatScene.AbilityPrefab(stun, slow));
		Host.RunFrames(2);
		var enemy = s.Enemy(new Vector3(0, 0, 3));
		Host.RunFrames(2);
		float speed = enemy.walkingSpeed;
		var ctrl = s.player.GetComponent<AbilityController>();
		s.localPlayer.rage = 30;

		ctrl.PressedToCast("stomp", true);
		ctrl.PressedToCast("stomp", false);
		ctrl.Cast("stomp");
		Assert.NotNull(ctrl.GetPrecastInfo());
		Host.RunSeconds(0.3f);
		Assert.False(enemy.disabled);
		Assert.True(Host.RunUntil(() => ctrl.GetPrecastInfo() == null, 10));
		Assert.True(enemy.disabled);
		Assert.Equal(speed * 0.5f, enemy.walkingSpeed, 3);
		Assert.Equal(10f, s.localPlayer.rage, 1);
		Assert.True(ctrl.GetAbility("stomp").curCoolDownTime > 4);
		Assert.False(ctrl.CanAffordCast("stomp"));

		Assert.True(Host.RunUntil(() => !enemy.disabled, 30));
		Assert.True(Host.RunUntil(() => enemy.walkingSpeed == speed, 30));
	}

	// The gates of a cast: too little rage casts nothing; a fresh move during the wind-up cancels it with no cost;
	// a finished cast starts the ability's cooldown and the global one, and the ability is ready again when the
	// cooldown ends and the rage is there.
	[Fact]
	public void RageCooldownAndMoveInterruptGates()
	{
		var s = CombatScene.Build(CombatScene.AbilityPrefab());
		Host.RunFrames(2);
		var ctrl = s.player.GetComponent<AbilityController>();
		var ability = ctrl.GetAbility("stomp");

		s.localPlayer.rage = 10;
		ctrl.Cast("stomp");
		Assert.Null(ctrl.GetPrecastInfo());

		s.localPlayer.rage = 30;
		ctrl.Cast("stomp");
		Assert.NotNull(ctrl.GetPrecastInfo());
		Host.RunFrames(2);
		Input.SetAxis("Vertical", 1);
		Host.RunFrames(1);
		Input.SetAxis("Vertical", 0);
		Assert.Null(ctrl.GetPrecastInfo());
		Assert.Equal(30f, s.localPlayer.rage, 1);
		Assert.True(ability.curCoolDownTime <= 0);

		Host.RunSeconds(1.1f);   // past the global cooldown the wind-up started
		s.localPlayer.rage = 30;
		ctrl.Cast("stomp");
		Assert.True(ctrl.GlobalCoolDownTime > 0);
		Assert.True(Host.RunUntil(() => ctrl.GetPrecastInfo() == null, 20));
		Assert.Equal(10f, s.localPlayer.rage, 1);
		s.localPlayer.rage = 30;
		Assert.False(ctrl.CanAffordCast("stomp"));
		Assert.True(Host.RunUntil(() => ctrl.CanAffordCast("stomp"), 200));
		Assert.True(ability.curCoolDownTime <= 0);
	}

	// On a HUD with no move stick, a player who stops walking and casts brakes to a stand during the wind-up (it
	// no longer walks on through it), then casts.
	[Fact]
	public void WindUpWithoutAMoveStickStopsThePlayerThenCasts()
	{
		var s = CombatScene.Build(CombatScene.AbilityPrefab());
		Host.RunFrames(2);
		s.player.GetComponent<PlayerInputController>().movementJoystick = null;
		var ctrl = s.player.GetComponent<AbilityController>();
		s.localPlayer.rage = 30;
		Input.SetAxis("Vertical", 1);
		Host.RunFrames(5);
		Input.SetAxis("Vertical", 0);
		ctrl.Cast("stomp");
		Assert.True(Host.RunUntil(() => ctrl.GetPrecastInfo() == null, 20));
		Assert.Equal(0f, s.player.GetComponent<Rigidbody>().velocity.magnitude, 1);
		Assert.Equal(10f, s.localPlayer.rage, 1);
	}

	// AffectorsReceiver: damage over time hurts by rate x elapsed time until the affector runs out; an affector for
	// enemies is refused from the receiver's own team; a dead unit takes no affector.
	[Fact]
	public void ReceiverAppliesDamageOverTimeAndFiltersTeams()
	{
		var dot = CombatScene.AffectorPrefab<AffectorDamageOverTime>(2f);
		dot.damagePerSecond = 10; dot.frequency = 1;
		var s = CombatScene.Build();
		Host.RunFrames(2);
		var enemy = s.Enemy(new Vector3(5, 0, 0));
		var receiver = s.monster.GetComponent<AffectorsReceiver>();

		var mine = (GameObject)Object.Instantiate(dot.gameObject);
		Assert.True(receiver.AddAffector(mine, s.player));
		Host.RunSeconds(1.2f);
		Assert.Equal(90f, s.monsterHealth.CurrHealth(), 0);
		Host.RunSeconds(1.5f);
		Assert.True(mine == null);
		Assert.InRange(s.monsterHealth.CurrHealth(), 79f, 81f);

		Assert.False(receiver.AddAffector((GameObject)Object.Instantiate(dot.gameObject), enemy.gameObject));
		s.monsterHealth.Kill(s.player);
		Assert.False(receiver.AddAffector((GameObject)Object.Instantiate(dot.gameObject), s.player));
		Host.RunFrames(1);
		Assert.Equal(0f, s.monsterHealth.CurrHealth());
	}
}
