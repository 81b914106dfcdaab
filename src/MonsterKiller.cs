/*
 * Keeps a per-team victory point counter that ends the game when it reaches zero. Every instance
 * registers in a static list. On the master client, AddPoints queues changes, and a coroutine run
 * by one instance applies them in batches and sends the new values to other clients through the
 * SetMonsterCounter RPC. Enemy units entering the trigger change the counter directly, are killed,
 * and raise a missed-unit count that drains points every tickTime.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MonsterKiller : Photon.MonoBehaviour
{
	
	public int team = 0;

	public int VictoryPointsLeft = 20;

	[HideInInspector] public int initialPointCount;

	/// <summary>
	/// Only the first instance to wake starts the send coroutine, so a single loop serves all
	/// counters.
	/// </summary>
	private static MonsterKiller currentSender;

	public float rpcPeriod = 0.5f;
	private bool sending = true;

	private static List<MonsterKiller> allCounters = new List<MonsterKiller>();

	private static bool gameFinished = false;

	public int lowPointCount = 200;
    public AudioClip lowPointSoundMy;
    public AudioClip lowPointSoundEnemy;

    public float tickTime = 5;
    /// <summary>
    /// Each tick the counter gets pointsPerMissUnit times missingUnits: with the defaults and 3
    /// missed units, that is -3 every 5 seconds.
    /// </summary>
    public int pointsPerMissUnit = -1;
    /// <summary>
    /// A value of -1 keeps ticking off until WhenAllInited sets the first tick time.
    /// </summary>
    private float _nextTickTime = -1;

    private int missingUnits = 0;

    public AudioClip[] missMyMonsterSounds;
    public AudioClip[] missEnemyMonsterSounds;

    private int missMyMonsterSounds_counter = 0;
    private int missEnemyMonsterSounds_counter = 0;

    public static MonsterKiller Find(int team)
	{
		foreach(var mk in allCounters)
		{
			if(mk.team == team)
				return mk;
		}

		return null;
	}

	public static MonsterKiller Find(string name)
	{
		foreach(var mk in allCounters)
		{
			if(mk.name == name)
				return mk;
		}

		return null;
	}

	private struct PointChange
	{
		public int points;
		public int team;
		public PointChange(int points, int team)
		{
			this.points = points;
			this.team = team;
		}
	}

	/// <summary>
	/// A shared queue that AddPoints fills only on the master client and ProcessPointsChanges
	/// empties.
	/// </summary>
	static List<PointChange> pointChanges = new List<PointChange>();

	public static void AddPoints(int points, int team)
	{
		if(!PhotonNetwork.isMasterClient)
			return;

		if(points == 0)
			return;

		pointChanges.Add(new PointChange(points, team));
	}

	

	public static Dictionary<string, object> SaveAll()
	{
		var ret = new Dictionary<string, object>();
		
		foreach(var mk in allCounters)
		{
			ret[mk.name] = mk.VictoryPointsLeft;
		}

		return ret;
	}

	public static void LoadAll(Dictionary<string, object> data)
	{
		foreach(var mk in data)
		{
			var cur = Find(mk.Key);
			if(cur == null)
			{
				Debug.LogError("can't find mk : " + mk.Key);
				continue;
			}

			// Values come back as object and are cast straight to int, so entries must hold ints,
			// as SaveAll writes them.
			cur.SetMonsterCounter((int)mk.Value);
		}
	}

	private IEnumerator SendCoroutine(float period)
	{
		while(sending)
		{
			yield return new WaitForSeconds(period);
			ProcessPointsChanges();
		}
	}

	private void ProcessPointsChanges()
	{
		if(pointChanges.Count <= 0)
			return;
		
		var changed = new List<MonsterKiller>();
		
		// Each change applies to every counter of its team. The changed list holds each counter
		// once, so each counter gets one RPC with its final value; for example, two -1 changes on
		// a counter at 20 send a single 18.
		foreach(var pch in pointChanges)
		{
			foreach(var counter in allCounters)
			{
				if(counter.team == pch.team)
				{
					counter.SetMonsterCounter(counter.VictoryPointsLeft + pch.points);
					if(changed.IndexOf(counter) < 0)
						changed.Add(counter);
				}
			}
		}
		
		pointChanges.Clear();
		
		foreach(var counter in changed)
		{
			counter.photonView.RPC("SetMonsterCounter", PhotonTargets.Others, counter.VictoryPointsLeft);
		}
	}

	void Awake()
	{
		initialPointCount = VictoryPointsLeft;
		allCounters.Add(this);

		// The static flags are reset whenever a counter wakes, so a new match starts unfinished
		// and can play the low-point sound again.
		gameFinished = false;

		if(currentSender == null)
		{
			// запускаем корутину
			StartCoroutine(SendCoroutine(rpcPeriod));

			currentSender = this;
		}

        _lowPointSoundPlayed = false;
    }

	// Use this for initialization
	void Start ()
	{
        if(PhotonNet.isPlayingSingle)
            WhenAllInited();
    }

	void OnDestroy()
	{
		allCounters.Remove(this);
	}

    private static bool _lowPointSoundPlayed = false;
	
	void WhenAllInited()
	{
        _nextTickTime = Time.time + tickTime;
    }
	
	// Update is called once per frame
	void Update ()
    {
		// On the master client, F12 sets this counter to 9999 on every client.
		if(PhotonNetwork.isMasterClient && Input.GetKeyDown(KeyCode.F12))
		{
			photonView.RPC("SetMonsterCounter", PhotonTargets.Others, 9999);
			SetMonsterCounter(9999);
		}

        if (_nextTickTime > 0 && Time.time >= _nextTickTime)
        {
            _nextTickTime = Time.time + tickTime;
            AddPoints(pointsPerMissUnit*missingUnits, team);
        }
    }
	
	void OnTriggerEnter(Collider other)
	{
		if(!PhotonNetwork.isMasterClient)
			return;

		if(WaveController.FindEnemy(other.gameObject) != null)
		{
			var enemy = Health.FindHealth(other.gameObject);
			if(enemy == null)
				return;
			
			// Enemies of another team, or with no team (-1), count. The change is both sent and
			// applied locally, because the RPC targets only the other clients.
			if(enemy.teamId != this.team || enemy.teamId == -1)
            {
                photonView.RPC("SetMonsterCounter", PhotonTargets.Others, VictoryPointsLeft + enemy.victoryPoints);
                SetMonsterCounter(VictoryPointsLeft + enemy.victoryPoints);

                missingUnits++;
                photonView.RPC("UnitMissed", PhotonTargets.Others, missingUnits);

				enemy.Kill(gameObject, false);

                ShowMessage(team);
                photonView.RPC("ShowMessage", PhotonTargets.Others, team);
            }
		}
	}

	[PunRPC]
    void UnitMissed(int missingUnitsCount)
    {
        missingUnits = missingUnitsCount;
    }

    [PunRPC]
    void ShowMessage(int team)
    {
        NGUIMonsterBrakeCtrl.ShowMonster(team);
        if (team == Player.localPlayer.teamID)
        {
            if (!GuiSoundsController.ChanelIsPlaying(GuiSoundsController.Chanel.SpeechOther))
            {
                GuiSoundsController.PlayClip(missMyMonsterSounds[missMyMonsterSounds_counter], GuiSoundsController.Chanel.SpeechOther, true, true);
                // Clips cycle in order: with three clips the index goes 0, 1, 2, 0. When the
                // channel is busy, nothing plays and the index stays where it is.
                missMyMonsterSounds_counter = (missMyMonsterSounds_counter + 1) % missMyMonsterSounds.Length;
            }
        }
        else if (!GuiSoundsController.ChanelIsPlaying(GuiSoundsController.Chanel.SpeechOther))
        {
            GuiSoundsController.PlayClip(missEnemyMonsterSounds[missEnemyMonsterSounds_counter], GuiSoundsController.Chanel.SpeechOther, true, true);
            missEnemyMonsterSounds_counter = (missEnemyMonsterSounds_counter + 1) % missEnemyMonsterSounds.Length;
        }
    }

    [PunRPC]
	void SetMonsterCounter(int count)
	{
		if(gameFinished)
			return;

		// In the tutorial the counter never drops below 500, so it cannot end the game.
		if(GameState.activeState == GameState.State.Tutorial)
		{
			count = Mathf.Clamp(count, 500, int.MaxValue);
		}
		
		if(count <= 0)
		{
			bool victory = (Player.localPlayer.teamID == team);

			Player.localPlayer.win = !victory;
			// the last drop may overshoot: no fewer than none are left
			VictoryPointsLeft = count = 0;
			FinishGameCtrl.FinishThisGame(victory);
			gameFinished = true;
		}

        // The low-point cue plays once per match across all counters, and only on a drop into the
        // range 1 to lowPointCount-1. Afterwards both lowPointCount and the static flag block it.
        if (!_lowPointSoundPlayed)
        {
            if (count < VictoryPointsLeft && count < lowPointCount && count > 0)
            {
                if (team == Player.localPlayer.teamID)
                {
                    GuiSoundsController.PlayClip(lowPointSoundMy, GuiSoundsController.Chanel.SpeechCommentator, false, false);
                }
                else
                {
                    GuiSoundsController.PlayClip(lowPointSoundEnemy, GuiSoundsController.Chanel.SpeechCommentator, false, false);
                }
                lowPointCount = int.MinValue;
                _lowPointSoundPlayed = true;
            }
        }
        VictoryPointsLeft = count;
	}
}
