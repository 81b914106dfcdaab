/*
 * Tracks level points earned in the current match through a static reference to the most recently
 * started instance. OnFinishGame awards win or loss points once, plus a bonus for each victory
 * point the local player's team has lost; didLevelUp compares the current level with the level
 * captured at Start.
 */
using UnityEngine;

class PlayerLevelPoints : MonoBehaviour {
	
	public int lostPoints;
	public int winPoints;
    public float pointsPerLosedVictoryPoint;
	public static bool didLevelUp {
		get {
			if(This == null)
				return false;
			
			return PlayFabUserInfoCtrl.currentLevel > This.levelOnStart;
		}
	}
	public int minPointsCount = 50;
	public int maxPointsCount = 400;

    static PlayerLevelPoints This;
	
	int activePoints = 0;
	public static int accumulatedPoints {
		get {
			if(This == null)
				return 0;
			return This.activePoints;
		}
	}
	/// <summary>
	/// Holds int.MaxValue until the first points are registered.
	/// </summary>
	int lastAddedPoints = int.MaxValue;

	bool finished = false;
	int levelOnStart = 0;
	void Start () {
		This = this;
		activePoints = 0;
		lastAddedPoints = int.MaxValue;
		finished = false;
		levelOnStart = PlayFabUserInfoCtrl.currentLevel;
	}
	public static void OnFinishGame(bool lost) {
		if (This == null)
			return;

		if (This.finished)
			return;
		This.finished = true;
		if (lost) {
            RegisterPoints(This.lostPoints);
		} else {
            RegisterPoints(This.winPoints);
		}

        // Requires a local player whose team can be found.
        MonsterKiller currentTeam = MonsterKiller.Find(Player.localPlayer.teamID);
        var losedVictoryPoints = currentTeam.initialPointCount - currentTeam.VictoryPointsLeft;
        // Example: initial count 10, 7 left, so 3 lost; at 2.5 per point that is 7.5, which the
        // cast truncates to 7.
        RegisterPoints((int)(losedVictoryPoints * This.pointsPerLosedVictoryPoint));
    }

	public static void RegisterPoints(int points) {
        if (This == null)
            return;
		This.lastAddedPoints = points;
		This.activePoints += points;
	}
}
