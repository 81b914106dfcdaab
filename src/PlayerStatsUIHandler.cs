/*
 * Fills one row of end-of-game statistics labels from a PlayerStatistic. Every label gets one team
 * color: t0Color for team 0, and t1Color for any other value.
 */
using UnityEngine;

public class PlayerStatsUIHandler : MonoBehaviour
{
	public Color t0Color;
	public Color t1Color;
	
	public UILabel name;
	public UILabel killsPlayers;
	public UILabel killsReinforcemetns;
	public UILabel killsMonsters;
	public UILabel killsTowers;
	public UILabel death;

	public void Load(InGameStatisticCtrl.PlayerStatistic stat)
	{
		name.text = stat.name;
		killsPlayers.text = stat.kills_Players.ToString();
		killsReinforcemetns.text = stat.kills_Reinforcements.ToString();
		killsMonsters.text = stat.kills_Monsters.ToString();
		killsTowers.text = stat.kills_Towers.ToString();
		death.text = stat.deathCount.ToString();
		
		Color c = (stat.team == 0 ? t0Color : t1Color);
		name.color = c;
		killsPlayers.color = c;
		killsReinforcemetns.color = c;
		killsMonsters.color = c;
		killsTowers.color = c;
		death.color = c;
	}
}
