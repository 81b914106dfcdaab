/*
 * Tracks the gold earned in the current match through a static reference to the most recently
 * started instance; every static method does nothing when no instance exists. OnFinishGame adds
 * the win or loss amount once per instance, and later calls are ignored.
 */
using UnityEngine;

public class PlayerLevelGold : MonoBehaviour {
	
	public int winGold = 200;
	public int lostGold = 50;
	
	static PlayerLevelGold This;
	
	int lastAddedGold = 0;
	int activeGold = 0;
	public static int accumulatedGold {
		get {
			if(This == null)
				return 0;
			return This.activeGold;
		}
	}

	bool finished = false;
	void Start () {
		This = this;
		finished = false;
		lastAddedGold = 0;
		activeGold = 0;
	}

	public static void OnFinishGame(bool lost) {
		if (This == null)
			return;

		if (This.finished)
			return;
		// Set before awarding, so a second finish call returns early.
		This.finished = true;


		if (lost) {
			RegisterGold(This.lostGold);
		} else {
			RegisterGold(This.winGold);
		}
	}

	public static void RegisterGold(int gold) {
        if (This == null)
            return;
		This.lastAddedGold = gold;
		This.activeGold += gold;
	}
}
