using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static MatchScene;

public class GunTests : EngineTest
{
	static void Fire(bool on) { UICamera.Notify(NGUIMainHUD.FiringJoystick.gameObject, "OnPress", on); }

	// The player's gun comes from the equipped loadout; holding fire spends the clip, reloads from the
	// reserve and kills the target, each hit doing the gun's damage times the target's body-type multiplier.
	[Fact]
	public void PlayerFiresLoadoutGunReloadsAndKillsTarget()
	{
		var s = CombatScene.Build();
		Host.RunFrames(2);
		var fire = s.localPlayer.fireController;
		Assert.Equal(CombatScene.GunId, s.localPlayer.gunController.GetGun().gunSpecification.uniqueId);
		Assert.Equal(3, fire.magazineBulletCount);

		Fire(true);
		Assert.True(Host.RunUntil(() => fire.magazineBulletCount == 0, 40));
		Assert.Equal(100 - 3 * 15f, s.monsterHealth.CurrHealth());   // 10 damage x 1.5 for Mechanical
		Assert.True(Host.RunUntil(() => fire.IsReloading(), 20));
		Assert.True(Host.RunUntil(() => s.monsterHealth.IsDead(), 200));
		Assert.Equal(60 - 6, fire.bulletCount);   // two reloads of 3 from the reserve
		Host.RunFrames(2);
		Assert.True(s.monster == null);            // Walls removes the dead unit
	}

	// Switching to the second equipped gun (a sword) holds fire for switchFireDelay; then each swing hits the unit
	// in the sector ahead.
	[Fact]
	public void SwitchToSwordAndSwing()
	{
		var s = CombatScene.Build(CombatScene.Rifle(), CombatScene.Sword());
		s.monster.transform.position = new Vector3(0, 0, 1.5f);
		Host.RunFrames(2);
		s.localPlayer.gunController.ChooseNextGun();
		var melee = Assert.IsType<FireCtrlMelee>(s.localPlayer.fireController);
		Assert.Equal(1, s.localPlayer.gunController.SelectedGun);
		Fire(true);
		Host.RunSeconds(0.4f);
		Assert.Equal(100f, s.monsterHealth.CurrHealth());
		Assert.True(Host.RunUntil(() => s.monsterHealth.CurrHealth() < 100, 20));
		Assert.Equal(100 - 20f, s.monsterHealth.CurrHealth());
		s.localPlayer.gunController.ChooseNextGun();
		Assert.IsType<FireCtrl>(s.localPlayer.fireController);
		Assert.False(melee.gameObject.activeSelf);
	}

	// A gun's crit perk gives its fire controller a critical strike when the gun is spawned.
	[Fact]
	public void CritPerkDoublesHits()
	{
		var s = CombatScene.Build(CombatScene.Rifle("crit"));
		Host.RunFrames(2);
		Fire(true);
		Assert.True(Host.RunUntil(() => s.monsterHealth.CurrHealth() < 100, 20));
		Assert.Equal(100 - 10 * 1.5f * 2, s.monsterHealth.CurrHealth());
	}

	// After an hour of play a gun found or given at random is still made, also of a class whose only perk has
	// a weight of 3.
	[Fact]
	public void RandomGunsAreMadeAfterAnHourWithAWeightedPerk()
	{
		CombatScene.Build();
		Host.RunFrames(2);
		Time.time = 3600f;
		System.Array.Find(GunController.gunClasses, g => g.name == "rifle").availablePerks = new[] { new GunController.StringProbability { name = "crit", chance = 3 } };
		for (int i = 0; i < 30; i++)
			Assert.Equal("rifle", GunController.RandomizeGun("rifle").prototype);
	}

	// A shot that passes through the player's own tower does not make later shots pass through an enemy tower:
	// the enemy tower in the line of fire takes them and spares the monster behind it.
	[Fact]
	public void ShotThroughOwnTowerDoesNotPassEnemyTowersLater()
	{
		var s = CombatScene.Build();
		Host.RunFrames(2);
		Health Tower(int team)
		{
			GameObject t = null;
			Host.Build(() =>
			{
				t = CombatScene.Monster(new Vector3(0, 0, 5), GroupCtrl.BodyType.Mechanical, 100);
				t.layer = LayerMask.NameToLayer("Tower");
				t.GetComponent<Health>().myGroup = GroupCtrl.Group.Tower;
				t.GetComponent<StaticBehaviourCtrl>().innerId = 8 + team;
				t.AddComponent<Tower>();
			});
			UnitBase.Find(t).InitOther(team);
			return t.GetComponent<Health>();
		}
		var own = Tower(0);
		Fire(true);
		Assert.True(Host.RunUntil(() => s.monsterHealth.CurrHealth() < 100, 20));
		Fire(false);
		Assert.Equal(100f, own.CurrHealth());
		Object.Destroy(own.gameObject);
		var enemy = Tower(1);
		Host.Frame();   // the old tower goes and the new one's health starts full
		float monster = s.monsterHealth.CurrHealth();
		Fire(true);
		Assert.True(Host.RunUntil(() => enemy.CurrHealth() < 100, 20));
		Assert.Equal(monster, s.monsterHealth.CurrHealth());
	}

	// FireCtrlBase.CalculateDamage: every matching body-type entry multiplies; the best rolled critical applies
	// once and marks custom; a critical already marked is not rolled again; heal factors add up in custom.
	[Fact]
	public void DamageByBodyTypeAndCriticals()
	{
		Health mech = null, bio = null;
		Host.Build(() =>
		{
			mech = new GameObject("mech").AddComponent<Health>(); mech.bodyType = GroupCtrl.BodyType.Mechanical;
			bio = new GameObject("bio").AddComponent<Health>(); bio.bodyType = GroupCtrl.BodyType.Biological;
		});
		var mults = new[]
		{
			new FireCtrlBase.DamageMultiplierForBodyType { bodyType = GroupCtrl.BodyType.Mechanical, multiplier = 1.5f },
			new FireCtrlBase.DamageMultiplierForBodyType { bodyType = GroupCtrl.BodyType.Mechanical, multiplier = 2f },
		};
		Hashtable custom = null;
		Assert.Equal(60f, FireCtrlBase.CalculateDamage(mech, ref custom, 20, mults));
		Assert.Equal(20f, FireCtrlBase.CalculateDamage(bio, ref custom, 20, mults));
		Assert.Equal(20f, FireCtrlBase.CalculateDamage(null, ref custom, 20, mults));
		Assert.Null(custom);

		var crits = new List<AffectorCriticalStrikes.CriticalStricke>
		{
			new AffectorCriticalStrikes.CriticalStricke(1f, 2f),
			new AffectorCriticalStrikes.CriticalStricke(1f, 3f),
			new AffectorCriticalStrikes.CriticalStricke(0f, 10f),
		};
		Assert.Equal(60f, FireCtrlBase.CalculateDamage(bio, ref custom, 20, mults, crits));
		Assert.True((bool)custom["critical"]);
		Assert.Equal(20f, FireCtrlBase.CalculateDamage(bio, ref custom, 20, mults, crits));

		custom = new Hashtable { { "healstrike", 0.5f } };
		FireCtrlBase.CalculateDamage(bio, ref custom, 20, mults, null, new List<float> { 0.25f, 0.25f });
		Assert.Equal(1f, (float)custom["healstrike"]);
	}

	// The clip rules of FireCtrlBase: a reload fills the clip from what the reserve holds, a partly spent clip
	// reloads by itself after autoReloadingDelay, firing with rounds left cancels a reload, and no reserve means
	// no reload.
	[Fact]
	public void ClipAndReload()
	{
		var s = CombatScene.Build();
		Host.RunFrames(2);
		var fire = s.localPlayer.fireController;
		fire.magazineBulletCount = 1;
		fire.bulletCount = 1;
		fire.InstantReload();
		Assert.Equal(2, fire.magazineBulletCount);
		Assert.Equal(0, fire.bulletCount);
		fire.Reload();
		Assert.False(fire.IsReloading());

		fire.bulletCount = 10;
		fire.autoReloadingDelay = 0.5f;
		Host.RunSeconds(0.6f);
		Assert.True(fire.IsReloading());
		fire.reloadingSpeedFactor = 2f;   // a 1 s reload takes 0.5 s
		Assert.True(Host.RunUntil(() => !fire.IsReloading(), 12));
		Assert.Equal(3, fire.magazineBulletCount);
		Assert.Equal(9, fire.bulletCount);

		fire.magazineBulletCount = 2;
		fire.Reload();
		Fire(true);
		Host.RunFrames(2);
		Assert.False(fire.IsReloading());
		Assert.True(fire.magazineBulletCount < 2);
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

	// The combat scene with a launcher (that many spawners) added to the gun catalogue and the player's guns, chosen
	// (damage 12).
	static CombatScene LauncherScene(int spawners = 0)
	{
		var s = CombatScene.Build();
		var catalogue = Object.FindObjectOfType<GunController>();
		catalogue.guns = catalogue.guns.Concat(new[] { Gun("launcher", new GunController.Prototype { type = GunController.Type.middle, prefab = LauncherPrefab(spawners),
			damageMin = 10, damageMax = 20, clipSizeMin = 3, clipSizeMax = 6, reloadTimeMin = 1, reloadTimeMax = 2 }) }).ToArray();
		Host.RunFrames(2);
		var guns = s.localPlayer.gunController;
		guns.AddGun(new GunController.SpecificGun { uniqueId = "launcher-0001", prototype = "launcher", damage = 12, clipSize = 3, reloadTime = 1, perks = new string[0] });
		guns.ChooseGun(1);
		Host.RunSeconds(0.6f);   // switchFireDelay
		return s;
	}

	// A projectile gun added to the player's guns and chosen: each shot spawns a projectile that flies
	// from the muzzle, strikes the target and does the gun's damage times the target's body-type multiplier.
	[Fact]
	public void ProjectileGunHitsTargetByBodyType()
	{
		var s = LauncherScene();
		Assert.IsType<FireCtrlProjectilePlayer>(s.localPlayer.fireController);

		Fire(true);
		Projectile rocket = null;
		Assert.True(Host.RunUntil(() => (rocket = Object.FindObjectOfType<Projectile>()) != null, 10));
		Fire(false);
		Assert.Equal(12f, rocket.damage);
		float z = rocket.transform.position.z;
		Host.RunFrames(2);
		Assert.True(rocket.transform.position.z > z);            // it flies toward the target
		Assert.Equal(100f, s.monsterHealth.CurrHealth());
		Assert.True(Host.RunUntil(() => s.monsterHealth.CurrHealth() < 100, 60));
		Assert.Equal(100 - 12 * 1.5f, s.monsterHealth.CurrHealth());   // Mechanical x1.5
		Host.RunFrames(1);
		Assert.True(rocket == null);                               // spent on impact
	}

	// A launcher with two multi-rocket spawners fired by free aim sends two rockets, one real and one decoy.
	[Fact]
	public void MultiRocketLauncherFiresARealRocketAndADecoy()
	{
		LauncherScene(2);

		Fire(true);
		Assert.True(Host.RunUntil(() => Object.FindObjectOfType<Projectile>() != null, 10));
		Fire(false);
		var rockets = Object.FindObjectsOfType<Projectile>();
		Assert.Equal(2, rockets.Length);
		Assert.Single(rockets, r => !r.itsFacke);
	}
}
