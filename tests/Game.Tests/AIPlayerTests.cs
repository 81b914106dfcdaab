using System.Linq;
using UnityEngine;
using Xunit;

public class AIPlayerTests : EngineTest
{
	// GameManager gives the empty slots AI players; each gets a random gun with its stats, walks its
	// net, fights, builds towers at its team's nodes, casts its ability and goes for bonuses.
	[Fact]
	public void AIPlayersArmWalkFightBuildCastAndTakeBonuses()
	{
		var s = AIScene.Build();
		s.StartMatch();
		var ais = AIScene.AIPlayers();
		Assert.Equal(3, ais.Length);
		var proto = GunController.GetGunSetting("Rifle").defaultPrototype;
		foreach (var ai in ais)
		{
			var gun = ai.gunController.GetGun();
			var spec = gun.gunSpecification;
			Assert.InRange(spec.damage, proto.damageMin, proto.damageMax);
			Assert.InRange(spec.clipSize, proto.clipSizeMin, proto.clipSizeMax);
			Assert.InRange(spec.reloadTime, proto.reloadTimeMin, proto.reloadTimeMax);
			Assert.Equal(spec.damage, gun.fireCtrl.damage.baseValue);
			Assert.Equal(spec.clipSize, gun.fireCtrl.magazineVolume.baseValue);
			Assert.Equal(spec.reloadTime, gun.fireCtrl.reloadingTime.baseValue);
			Assert.Same(gun.fireCtrl, ai.fireController);
		}

		var enemy = ais.First(a => a.teamID == 1);
		float startX = enemy.transform.position.x;
		Assert.True(Host.RunUntil(() => enemy.transform.position.x < startX - 5, 400));
		Assert.True(Host.RunUntil(() => Bonus.allBonuses.Count > 0, 100));
		Assert.True(Host.RunUntil(() => Bonus.allBonuses.Count == 0, 400));
		Assert.True(Host.RunUntil(() => ais.Any(a => a.health.CurrHealth() < a.health.currentMaxHealth), 600));
		Assert.True(Host.RunUntil(() => ais.Any(a => a.GetComponent<AbilityController>().Find("Blast").curCoolDownTime > 0), 600));
		Assert.True(Host.RunUntil(() => TowersController.towers.Count >= 2, 1000));
		var built = TowersController.towers.Select(t => t.towerShell.transform.position.x).OrderBy(x => x).ToArray();
		Assert.InRange(built.First(), -22f, -18f);
		Assert.InRange(built.Last(), 18f, 22f);
	}

	// A node of the other team is never a target: the AI neither starts at one nor walks a link to one.
	[Fact]
	public void AIWalksOnlyItsTeamsAndSharedNodes()
	{
		var s = AIScene.Build();
		Host.Build(() =>
		{
			var own = new GameObject("own").AddComponent<PlayerAINet>(); own.netName = "lane"; own.team = 1;
			own.transform.position = new Vector3(20, 0, 20);
			var foreign = new GameObject("foreign").AddComponent<PlayerAINet>(); foreign.netName = "lane"; foreign.team = 0;
			foreign.transform.position = new Vector3(38, 0, 8);
			var shared = new GameObject("shared").AddComponent<PlayerAINet>(); shared.netName = "lane";
			shared.transform.position = new Vector3(0, 0, 20);
			own.links.Add(foreign); own.links.Add(shared);
		});
		s.StartMatch();
		var enemy = AIScene.AIPlayers().First(a => a.teamID == 1);
		enemy.GetComponentInChildren<PlayerAI>().SetAINet(PlayerAINet.GetNet("lane"));
		bool sawForeign = false;
		Assert.True(Host.RunUntil(() =>
		{
			var p = enemy.transform.position;
			sawForeign |= Vector3.Distance(p, new Vector3(38, 0, 8)) < 2;
			return Vector3.Distance(new Vector3(p.x, 0, p.z), new Vector3(0, 0, 20)) < 2;
		}, 1200));
		Assert.False(sawForeign);
	}

	// An AI whose ability list names one ability twice picks what there is and goes on (it no longer hangs the game).
	[Fact]
	public void AIWithARepeatedAbilityNameStillPicksItsAbilities()
	{
		var s = AIScene.Build();
		s.StartMatch();
		var abilities = AIScene.AIPlayers().First().GetComponentInChildren<PlayerAIAbilities>();
		abilities.possibleAbilities = new[] { "Blast", "Blast" };
		Assert.True(System.Threading.Tasks.Task.Run(abilities.SelectRandomAbilities).Wait(5000), "picking abilities never ends");
	}

	// An AI in manual mode that holds its place and is teleported stays where it was put.
	[Fact]
	public void AIHoldingItsPlaceStaysWhereItIsTeleported()
	{
		var s = AIScene.Build();
		s.StartMatch();
		var enemy = AIScene.AIPlayers().First(a => a.teamID == 1);
		var ai = enemy.GetComponentInChildren<PlayerAI>();
		ai.manualMoveMode = true;
		ai.GetMoveCtrl().MoveToPoint(enemy.transform.position, true);
		Host.RunSeconds(1f);
		var at = new Vector3(30, 0, 4);
		ai.GetMoveCtrl().TeleportToPoint(at);
		Host.RunSeconds(3f);
		Assert.True(Vector3.Distance(at, enemy.transform.position) < 1f, "AI at " + enemy.transform.position);
	}
}
