/*
 * Shows one win or lose background for the team and fills two player rows. All four backgrounds
 * are first turned off, then one is turned on; team 0 uses the t0 pair, and any other value uses
 * the t1 pair.
 */
using UnityEngine;

public class TeamStatsUIHandler : MonoBehaviour
{
	public PlayerStatsUIHandler player1Handler;
	public PlayerStatsUIHandler player2Handler;
	
	public GameObject winBackt0;
	public GameObject loserBackt0;
	public GameObject winBackt1;
	public GameObject loserBackt1;

	public void LoadPlayers(bool teamWin, int team, InGameStatisticCtrl.PlayerStatistic statPlayer1, InGameStatisticCtrl.PlayerStatistic statPlayer2)
	{
		winBackt0.SetActive(false);
		loserBackt0.SetActive(false);
		winBackt1.SetActive(false);
		loserBackt1.SetActive(false);
		
		if(teamWin)
		{
			if(team == 0)
				winBackt0.SetActive(true);
			else
				winBackt1.SetActive(true);
		}
		
		else
		{
			if(team == 0)
				loserBackt0.SetActive(true);
			else
				loserBackt1.SetActive(true);
		}
		
		// A null statistic hides that row's object instead of filling it.
		if(statPlayer1 != null)
			player1Handler.Load(statPlayer1);
		else
			player1Handler.gameObject.SetActive(false);
			
		if(statPlayer2 != null)
			player2Handler.Load(statPlayer2);
		else
			player2Handler.gameObject.SetActive(false);
	}
}
