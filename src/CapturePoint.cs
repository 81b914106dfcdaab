/*
 * A team capture zone. Each frame, Update checks which living players and tracked AI
 * reinforcements stand inside capturingRadius and reduces them to one team id, -2 for nobody or -1
 * for contested. It then moves capturedPercent toward 100 or 0. Reaching 100 runs OnCaptured and
 * reaching 0 runs OnLost; these recolour the renderers, notify OnPolicyCapturedPolicy components
 * on that team's teamActions object and play announcements. The same transitions go out by name
 * through PhotonSynchCtrl.RPC, so other clients run RPCPointCaptured or RPCPointLost. Static
 * active and removed lists back Get, Find, SaveAll and LoadAll, and Save and Load pack a point's
 * state into a five-slot array.
 */
using UnityEngine;
using System.Collections.Generic;

using PlayerId = System.Int32;
using StandPointIndex = System.Int32;
using ClassTypeId = System.Int32;

public class CapturePoint : MonoBehaviour {

	public enum State {
		Captured = 0,
		Free = 1,
		Lock = 2

	}

	/// <summary>
	/// Pairs a stand point with an owners count and its position in captureStandPoints; index keeps
	/// that original position after GetSortedStandPoints reorders the array, so index lookups stay
	/// valid.
	/// </summary>
	public class StandPointUsage {
		public Transform standPoint;
		public int	owners = 0;
		public int	index = -1;
	}

	public string		uniqueName;
	public Color		t0Color = Color.blue;
	public Color		t1Color = Color.yellow;
	public float		playerCaptureSpeed;					// CAPTURE SPEED setup
	public float		supportCaptureSpeed;				// CAPTURE SPEED setup
	public float		maxCaptureSpeed = 10f;				// CAPTURE SPEED setup
	public float		playerDecaptureSpeed;				// CAPTURE SPEED setup
	public float		supportDecaptureSpeed;				// CAPTURE SPEED setup
	public float		maxDecaptureSpeed = 15f;			// CAPTURE SPEED setup
	public float		selfDecapturingSpeed;				// CAPTURE SPEED setup
	public float		capturingRadius = 4f;				// CAPTURE SPEED setup
	public float		defenceRadius = 11f;				// CAPTURE SPEED setup
	public float		defenceAspect = 0.5f;				// CAPTURE SPEED setup
	public float		defenceSelfAspect = 2f;				// CAPTURE SPEED setup

	public GameObject[]	teamActions;						// triggers on captured \ decaptured
	public Transform[]	captureStandPoints;					// setups points when we need to stil enemy
	/// <summary>
	/// Built in Start from captureStandPoints, so it is null until Start has run.
	/// </summary>
	public StandPointUsage[]	standPointsUsage;

	/// <summary>
	/// Last team passed to OnCaptured; announcements fire only when a capture comes from a
	/// different team than this one.
	/// </summary>
	private int		_lastCapturedTeam = -1;

	/// <summary>
	/// Team whose progress capturedPercent measures, or -1 when no team owns the progress.
	/// </summary>
	public int		whosCurrentProgress = -1;
	/// <summary>
	/// Result of the latest presence scan: a team id, -2 when nobody is inside, -1 when teams are
	/// mixed.
	/// </summary>
	public int		whoShouldCapture = -1;
	/// <summary>
	/// Kept in the range 0 to 100; it is set to exactly 100 on capture, which IsFullyCaptured
	/// relies on.
	/// </summary>
	public float	capturedPercent = 0;
	public State	state = State.Free;
	public string	unlockKey;
	public GameObject	slotKeyPrefab;
	public Transform	slotKeyPos;
	private GameObject	slotKeyObject;
	public AudioClip	capturingSoundLoop;
	public bool			changeVolumeByPercent;
	public bool			playCapturingSoundAllways;
	public AudioClip	capturingSoundEnging;
	public Renderer[]	colorizingRenders;
	public bool		bridgeMode = false;
	public bool		debugDraw = false;
	public bool		showOnMinimap = true;
	public Color	debugColor = new Color(0.5f, 0.5f, 1f, 0.2f);

	public bool		showCaptureWarnings = false;
	public string	t0PointName = "";
	public string	t1PointName = "";
	public AudioClip	youLosePointSound;
	public AudioClip	enemyLosePointSound;
	public AudioClip	youCapturedSound;
	public AudioClip	enemyCapturedSound;
	public AudioClip	pointOnAttackSound;
	[HideInInspector]
	public int			uniqueId;

	private UVStepAnimation				lockerAnim;
	protected bool						_isDefenced = false;
	private bool				fogOfWarInvisible = false;
	private AudioSource			audio;
	private float				_lastAttackTime = 0f;
	private List<AIEnemy>	reinforcement = new List<AIEnemy>();
	/// <summary>
	/// Shared by every point; a point moves between the two lists through RemoveCapturePoint and
	/// RestoreCapturePoint.
	/// </summary>
	static List<CapturePoint>	_allPoints = new List<CapturePoint>();
	static List<CapturePoint>	_removedPoints = new List<CapturePoint>();

	/// <summary>
	/// Searches active points first, then removed ones, so LoadAll can restore removed points too;
	/// if names repeat, the first match wins.
	/// </summary>
	protected static CapturePoint Find(string uniqueName)
	{
		foreach (var point in allPoints)
		{
			if (point.uniqueName == uniqueName)
				return point;
		}
		foreach (var point in removedPoints)
		{
			if (point.uniqueName == uniqueName)
				return point;
		}
		return null;
	}

	public bool IsFullyCaptured()
	{
		return capturedPercent == 100f && state == State.Captured; 
	}

	public bool IsCaptured()
	{
		return state == State.Captured; 
	}

	public bool IsLocked()
	{
		return state == State.Lock; 
	}

	public bool IsCapturedByTeam(int team)
	{
		return IsCaptured() && whosCurrentProgress == team; 
	}

	public int CapturedByTeam()
	{
		return whosCurrentProgress;
	}

	public bool IsCapturing()
	{
		// Strictly between 0 and 100, so both a full point and an empty point count as not
		// capturing; UpdateSounds uses this to switch to the ending clip.
		return capturedPercent > 0 && capturedPercent < 100f; 
	}

	/// <summary>
	/// Only active points are searched, so a removed point returns null here.
	/// </summary>
	public static CapturePoint Get(int id)
	{
		foreach (var point in allPoints) {
			if (point.uniqueId == id)
				return point;
		}
		return null;
	}

	public static List<CapturePoint> allPoints
	{
		get {
			return _allPoints;
		}
	}

	public static List<CapturePoint> removedPoints
	{
		get {
			return _removedPoints;
		}
	}

	/// <summary>
	/// Hooked to Wave.onSpawn in Start; AI units with teamId -1 are never tracked and so never
	/// affect capture or defence.
	/// </summary>
	void OnSpawn(Wave.Enemy enemy, Wave wave)
	{
		if (enemy.aiEnemy.teamId != -1)
			reinforcement.Add(enemy.aiEnemy);
	}

	void OnDeath(GameObject go)
	{
		reinforcement.Remove(go.GetComponent<AIEnemy>());
	}

	void OnDrawGizmos()
	{
		if (debugDraw)
		{
			Gizmos.color = debugColor;
			Gizmos.DrawSphere(transform.position, capturingRadius);
			Gizmos.DrawSphere(transform.position, defenceRadius);
		}
	}

	/// <summary>
	/// oldState is read before the reset, so the warning is only shown when the point was not
	/// already Free.
	/// </summary>
	void OnLost(int lostTeam)
	{
		State oldState = state;
		state = State.Free;
		PaintObjectIn(Color.gray);
		// A team index beyond teamActions skips policy notification but still reaches the warnings
		// below.
		if (lostTeam < teamActions.Length)
		{
			var comps = teamActions[lostTeam].GetComponents<OnPolicyCapturedPolicy>();
			if (comps != null)
			{
				foreach (var comp in comps)
					comp.OnPointLost(lostTeam);
			}
		}
		if (GameState.activeState != GameState.State.Tutorial && showCaptureWarnings) {
			if (lostTeam == 0 || lostTeam == 1) {
				if (oldState != State.Free) {
					var pointName = lostTeam == 0 ? t0PointName : t1PointName;
					var teamName = lostTeam == 0 ? "Blue Team" : "Orange Team";
					NGUIIngameWarningsCtrl.ShowMessage(pointName + " lost by " + teamName + "!", 5f);

					if (Player.localPlayer.teamID != lostTeam) {
						GuiSoundsController.PlayClip(enemyLosePointSound, GuiSoundsController.Chanel.SpeechCommentator, false, false);
					}
					else {
						GuiSoundsController.PlayClip(youLosePointSound, GuiSoundsController.Chanel.SpeechCommentator, false, false);
					}
				}
			}
		}
	}

	void OnCaptured(int capturedTeam)
	{
		state = State.Captured;

		if (capturedTeam == 0)
			PaintObjectIn(t0Color);
		else
		if (capturedTeam == 1)
			PaintObjectIn(t1Color);

		if (capturedTeam < teamActions.Length)
		{
			var comps = teamActions[capturedTeam].GetComponents<OnPolicyCapturedPolicy>();
			foreach (var comp in comps)
				comp.OnPointCaptured(capturedTeam);
		}

		// Announcements only play when ownership changes team, so a repeat capture by the same
		// team stays silent; the voice clip does not depend on showCaptureWarnings or the tutorial
		// check.
		if (_lastCapturedTeam != capturedTeam) {

			if (GameState.activeState != GameState.State.Tutorial && showCaptureWarnings) {
				if (capturedTeam == 0 || capturedTeam == 1) {
					var pointName = capturedTeam == 0 ? t0PointName : t1PointName;
					var teamName = capturedTeam == 0 ? "Blue Team" : "Orange Team";
					NGUIIngameWarningsCtrl.ShowMessage(pointName + " captured by " + teamName + "!", 5f);
				}
			}

			if (Player.localPlayer.teamID != capturedTeam) {
				GuiSoundsController.PlayClip(enemyCapturedSound, GuiSoundsController.Chanel.SpeechCommentator, false, false);
			}
			else {
				GuiSoundsController.PlayClip(youCapturedSound, GuiSoundsController.Chanel.SpeechCommentator, false, false);
			}
		}
		_lastCapturedTeam = capturedTeam;
	} 

	/// <summary>
	/// uniqueId is taken from the count before adding, so the first point to wake gets 0 and the
	/// next gets 1.
	/// </summary>
	void Awake()
	{
		FogOfWarUnit	fog = FogOfWarUnit.Find(gameObject);
		if (fog != null)
			fog.onFogOfWarInvisible += OnFogOfWarInvisible;

		lockerAnim = GetComponentInChildren<UVStepAnimation>();

		uniqueId = _allPoints.Count;
		_allPoints.Add(this);

		audio = GetComponent<AudioSource>();

		PhotonSynchCtrl.AddObject(gameObject, uniqueName);
	}

	void OnDestroy()
	{
		_allPoints.Remove(this);
		_removedPoints.Remove(this);

		PhotonSynchCtrl.RemoveObject(uniqueName);
	}

	/// <summary>
	/// Subscribes to the static Wave events so reinforcement follows AI spawns and deaths.
	/// </summary>
	void Start()
	{
		Wave.onDeath += OnDeath;
		Wave.onSpawn += OnSpawn;

		standPointsUsage = new StandPointUsage[captureStandPoints.Length];
		for (int i = 0; i < standPointsUsage.Length; ++i)
		{
			standPointsUsage[i] = new StandPointUsage();
			standPointsUsage[i].standPoint = captureStandPoints[i];
			standPointsUsage[i].index = i;
			standPointsUsage[i].owners = 0;
		}

		PhotonSynchCtrl.DispatchFor(gameObject, uniqueName);
	}

	/// <summary>
	/// Lock stops Update from changing progress, and keeping the point in removedPoints leaves it
	/// reachable by Find and SaveAll.
	/// </summary>
	public void RemoveCapturePoint() {
		state = CapturePoint.State.Lock;
		_allPoints.Remove(this);
		if (removedPoints.IndexOf(this) < 0) {
			removedPoints.Add(this);
		}
	}

	/// <summary>
	/// State is left as it is, so a removed point stays Locked until Unlock or Load changes it.
	/// </summary>
	public void RestoreCapturePoint() {
		removedPoints.Remove(this);
		if (_allPoints.IndexOf(this) < 0) {
			_allPoints.Add(this);
		}
	}
			
	public StandPointUsage[] GetSortedStandPoints()
	{
		SortStandPointUsage();
		return standPointsUsage;
	}

	/// <summary>
	/// Bubble sort by owners in descending order, done in place on the shared array; the strict
	/// comparison keeps ties in order. Example: owners [0,2,1] become [2,1,0].
	/// </summary>
	protected void SortStandPointUsage()
	{
		var arr = standPointsUsage;
		for (int i = 0; i < arr.Length - 1; ++i)
		{
			for (int j = 0; j < arr.Length - i - 1; ++j)
			{
				if (arr[j].owners < arr[j + 1].owners)
				{
					var tmp = arr[j];
					arr[j] = arr[j + 1];
					arr[j + 1] = tmp;
				}
			}
		}
	}

	/// <summary>
	/// Returns the stored original index, not the current array position, and -1 when the transform
	/// is not found.
	/// </summary>
	public int GetIndexOfStandPoint(Transform standPointTransform)
	{
		foreach (var sp in standPointsUsage)
		{
			if (sp.standPoint == standPointTransform)
				return sp.index;
		}
		return -1;
	}

	public StandPointUsage FindStandPointByIndex(int index)
	{
		foreach (var it in standPointsUsage)
		{
			if (it.index == index)
				return it;
		}
		return null;
	}

	/// <summary>
	/// The renderers are scaled on x and y by the progress, so 40% gives 0.4; a locked point gets
	/// scale 0 whatever capturedPercent holds.
	/// </summary>
	private void PaintObjectIn(Color color)
	{
		if (colorizingRenders == null)
			return;

		float scaleValue = 1f;
		if (!IsLocked()) {
			scaleValue = capturedPercent / 100f;
		}
		else {
			scaleValue = 0f;
		}
		foreach (var render in colorizingRenders) {
			render.material.color = color;
			render.transform.localScale = new Vector3(scaleValue, scaleValue, 1f);
		}
	}

	// ANIMATIONS
	private void AnlockAnimation()
	{
		if (lockerAnim != null) {
			lockerAnim.Play();
		}

		if (slotKeyObject == null && slotKeyPrefab != null) {
			slotKeyObject = Instantiate(slotKeyPrefab, slotKeyPos.position, slotKeyPos.rotation) as GameObject;
			slotKeyObject.transform.parent = slotKeyPos;
			slotKeyObject.transform.localScale = Vector3.one;
		}
	}

	private void UpdateProgress()
	{
		float currentCaptureSpeed = 0;
		float currentDecaptureSpeed = 0;
		var point = transform.position;

		// -2 means no one seen yet. The first living player inside the radius sets the team, and
		// further players of that team add their speeds. A player from another team makes the zone
		// contested (-1) and breaks out, which also skips reinforcements. In bridgeMode every team
		// is accepted and the last one seen wins.
		whoShouldCapture = -2;
		foreach (var player in Player.allPlayers)
		{
			if (Vector3.Distance(player.transform.position, point) >= capturingRadius)
				continue;

			var playerState = player.GetComponent<Player>();
			if (playerState.IsRespawning() || playerState.unit.health.IsDead()) // dead mans can't capture point
				continue;
			
			if (whoShouldCapture == -2 || whoShouldCapture == playerState.teamID || bridgeMode) {
				whoShouldCapture = playerState.teamID;
				currentCaptureSpeed += playerCaptureSpeed;
				currentDecaptureSpeed += playerDecaptureSpeed;
			}
			else if (whoShouldCapture != playerState.teamID) {
				whoShouldCapture = -1;
				break;
			}
		}

		// ReinFORCEMENTS
		if (whoShouldCapture != -1) {
			foreach (var ai in reinforcement)
			{
				if (Vector3.Distance(ai.transform.position, point) >= capturingRadius)
					continue;

				var teamId = ai.teamId;
			
				if (whoShouldCapture == -2 || whoShouldCapture == teamId || bridgeMode) {
					whoShouldCapture = teamId;
					currentCaptureSpeed += supportCaptureSpeed;
					currentDecaptureSpeed += supportDecaptureSpeed;
				}
				else if (whoShouldCapture != teamId) {
					whoShouldCapture = -1;
					break;
				}
			}
		}

		// Example: two team-0 players with playerCaptureSpeed 3 add up to 6, which is under
		// maxCaptureSpeed 10, so 6 is kept.
		currentCaptureSpeed = Mathf.Clamp(currentCaptureSpeed, 0, maxCaptureSpeed);
		currentDecaptureSpeed = Mathf.Clamp(currentDecaptureSpeed, 0, maxDecaptureSpeed);

		// When no team owned the progress and someone is present, that team (or -1 if contested)
		// takes ownership from 0; no progress is added on this frame.
		if (whosCurrentProgress == -1 && whoShouldCapture != -2)
		{
			whosCurrentProgress = whoShouldCapture;
			capturedPercent = 0;
		}
		else if (whoShouldCapture != -1)
		{
			UpdateDefence();

			// An empty zone only decays partial progress; 0 and a full 100 stay put. Example:
			// selfDecapturingSpeed 5, defended with defenceAspect 0.5, one second takes 2.5 off.
			if (whoShouldCapture == -2) {
				if (capturedPercent > 0 && capturedPercent < 100)
				{
					capturedPercent -= selfDecapturingSpeed * Time.deltaTime * (_isDefenced ? defenceAspect : 1f);
					if (capturedPercent <= 0) {
						capturedPercent = 0f;
						if (state == State.Captured) {
							OnLost(whosCurrentProgress);
							PhotonSynchCtrl.RPC("RPCPointLost", uniqueName, whosCurrentProgress, whoShouldCapture);
						}
						whosCurrentProgress = -1;
					}
				}
			}
			else if (whosCurrentProgress != whoShouldCapture && capturedPercent > 0 && !bridgeMode)
			{
				capturedPercent -= currentDecaptureSpeed * Time.deltaTime * (_isDefenced ? defenceAspect : 1f);
				if (capturedPercent <= 0)
				{
					OnLost(whosCurrentProgress);
					PhotonSynchCtrl.RPC("RPCPointLost", uniqueName, whosCurrentProgress, whoShouldCapture);
					capturedPercent = 0;
					whosCurrentProgress = whoShouldCapture;
				}
			}
			else if (whosCurrentProgress == whoShouldCapture || bridgeMode)
			{
				if (capturedPercent < 100f)
				{
					capturedPercent += currentCaptureSpeed * Time.deltaTime * (_isDefenced ? defenceSelfAspect : 1f);
					if (capturedPercent >= 100)
					{
						capturedPercent = 100;
						OnCaptured(whosCurrentProgress);
						PhotonSynchCtrl.RPC("RPCPointCaptured", uniqueName, whosCurrentProgress);
					}
				}
			}
			if (whosCurrentProgress == 0)
				PaintObjectIn(t0Color);
			else
			if (whosCurrentProgress == 1)
				PaintObjectIn(t1Color);
		}
	}

	public bool isDefenced
	{
		get { return _isDefenced; }
	}

	/// <summary>
	/// Only a Captured point outside bridgeMode can be defended. It is defended when a living
	/// player, a tracked AI or a tower of the owning team is within defenceRadius; the first match
	/// returns.
	/// </summary>
	protected void UpdateDefence()
	{
		_isDefenced = false;
		// bridges unsupported yet
		if (state != State.Captured || bridgeMode)
			return;
		var point = transform.position;

		foreach (var player in Player.allPlayers)
		{
			if (Vector3.Distance(player.transform.position, point) >= defenceRadius)
				continue;
			
			var playerState = player.GetComponent<Player>();
			if (playerState.teamID != CapturedByTeam() || playerState.IsRespawning() || playerState.unit.health.IsDead()) // dead mans can't defend point
				continue;
			
			_isDefenced = true;
			return;
		}

		foreach (var ai in reinforcement)
		{
			if (Vector3.Distance(ai.transform.position, point) >= defenceRadius)
				continue;
			if (ai.teamId != CapturedByTeam())
				continue;
			_isDefenced = true;
			return;
		}

		foreach (var tower in TowersController.towers)
		{
			if (Vector3.Distance(tower.tower.transform.position, point) >= defenceRadius)
				continue;
			if (tower.unit.teamId != CapturedByTeam())
				continue;
			_isDefenced = true;
			return;
		}
	}

	/// <summary>
	/// Jumps straight to a full capture for teamId without running the timed progress.
	/// </summary>
	public void TutorCaptureBy(int teamId)
	{
		whosCurrentProgress = teamId;
		whoShouldCapture = teamId;
		capturedPercent = 100;
		OnCaptured(whosCurrentProgress);
		PhotonSynchCtrl.RPC("RPCPointCaptured", uniqueName, whosCurrentProgress);
		if (whosCurrentProgress == 0)
			PaintObjectIn(t0Color);
		else
		if (whosCurrentProgress == 1)
			PaintObjectIn(t1Color);
	}
	
	/// <summary>
	/// A locked point is repainted gray with scale 0 each frame and skips progress and sounds.
	/// oldValue lets UpdateSounds see whether progress changed and in which direction.
	/// </summary>
	void Update()
	{
		if (state == State.Lock) {
			PaintObjectIn(Color.gray);			
			return;	
		}

		float oldValue = capturedPercent;

		UpdateProgress();
		UpdateSounds(oldValue != capturedPercent, capturedPercent - oldValue);
	}

	/// <summary>
	/// Muted while hidden by fog or once captured; otherwise volume follows progress between 0.1
	/// and 1, so 5% gives 0.1 and 60% gives 0.6.
	/// </summary>
	private void OnFogOfWarInvisible(bool invisible)
	{
		fogOfWarInvisible = invisible;
		if (audio == null)
			return;
		if (invisible) {
			audio.volume = 0f;
		}
		else if (IsCaptured()) {
			audio.volume = 0f;
		}
		else {
			audio.volume = changeVolumeByPercent ? Mathf.Clamp(capturedPercent / 100f, 0.1f, 1f) : 1f;
		}

	}

	/// <summary>
	/// The loop starts when progress changes and nothing is playing. When progress reaches 0 or 100
	/// the ending clip plays once; the clip comparison stops it from restarting every frame. Unless
	/// playCapturingSoundAllways is set, audio stops when progress is idle or not moving.
	/// </summary>
	private void UpdateSounds(bool anyChanges, float change = 0f)
	{
		if (audio != null)
		{
			if (fogOfWarInvisible) {
				audio.volume = 0f;
			}
			else {
				audio.volume = changeVolumeByPercent ? Mathf.Clamp(capturedPercent / 100f, 0.1f, 1f) : 1f;
			}

			if (anyChanges && (!audio.isPlaying))
			{
				audio.clip = capturingSoundLoop;
				audio.loop = true;
				audio.Play();
			}

			if (anyChanges && !IsCapturing() && audio.clip != capturingSoundEnging)
			{
				audio.clip = capturingSoundEnging;
				audio.loop = false;
				audio.Play();	
			}
			else
			if (!playCapturingSoundAllways)
			{
				if (!IsCapturing() || !anyChanges)
				     audio.Stop();
			}
		}

		// Warns the owning local team when progress drops, at most once per 10 seconds of
		// TimeCtrl.time.
		if (pointOnAttackSound != null && state == State.Captured && TimeCtrl.time - _lastAttackTime > 10f && change < 0f && CapturedByTeam() == Player.localPlayer.teamID) {
			_lastAttackTime = TimeCtrl.time;
			GuiSoundsController.PlayClip(pointOnAttackSound, GuiSoundsController.Chanel.SpeechCommentator, false, false);
		}
	}

// SYNCHRONIZATION BLOCK

	public void Unlock(string key)
	{
		// Applied locally first, then broadcast so the other clients unlock too.
		if (state == State.Lock && unlockKey == key) {
			RPCLock(new object[] { false });
			PhotonSynchCtrl.RPC("RPCLock", uniqueName, false);
		}
	}

	/// <summary>
	/// If this client is master and already holds 100 for another team, it rebroadcasts its own
	/// owner instead of accepting, so clients follow the master's owner. A point below 100 adopts
	/// the sender's team, and a full point of the same team only updates sounds.
	/// </summary>
	private void RPCPointCaptured(object[] data)
	{
		int team = (int)data[0];

		if (capturedPercent == 100f && whosCurrentProgress != team && PhotonNetwork.isMasterClient) {
			PhotonSynchCtrl.RPC("RPCPointCaptured", uniqueName, whosCurrentProgress);
		}
		else
		if (capturedPercent != 100f) {
			capturedPercent = 100;
			whosCurrentProgress = team;
			whoShouldCapture = team;
			OnCaptured(team);
		}
		UpdateSounds(true, 0f);
	}

	/// <summary>
	/// The local variable shadows the field. The message is ignored when this client already
	/// computed the same whoShouldCapture, as the sender did. Otherwise progress is reset and
	/// whosCurrentProgress is set to the team that lost.
	/// </summary>
	private void RPCPointLost(object[] data)
	{
		int lostTeam = (int)data[0];
		int whoShouldCapture = (int)data[1];
		if (this.whoShouldCapture == whoShouldCapture)
			return;

		capturedPercent = 0f;
		this.whoShouldCapture = whoShouldCapture;
		whosCurrentProgress = lostTeam;
		OnLost(lostTeam);
	}

	/// <summary>
	/// Acts only on an actual change. Unlocking sets Free whatever the point held before the lock,
	/// and both directions repaint and run AnlockAnimation.
	/// </summary>
	private void RPCLock(object[] data)
	{
		bool v = (bool)data[0];

		if ((state == State.Lock) != v)
		{
			if (v)
			    state = State.Lock;
			else
			    state = State.Free;
			PaintObjectIn(Color.gray);			
			AnlockAnimation();
		}
	}

	/// <summary>
	/// Entries are keyed by uniqueName, so a duplicate name keeps the last one written, and removed
	/// points come last.
	/// </summary>
	public static Dictionary<string, object>	SaveAll()
	{
		var result = new Dictionary<string, object>();

		foreach (var point in allPoints)
		{
			result[point.uniqueName] = point.Save();
		}
		foreach (var point in removedPoints)
		{
			result[point.uniqueName] = point.Save();
		}
		return result;
	}

	/// <summary>
	/// Values must be the object[] produced by Save; unknown names are logged and skipped.
	/// </summary>
	public static void LoadAll(Dictionary<string, object> data)
	{
		foreach (var kvp in data)
		{
			var point = Find(kvp.Key);
			if (point == null)
			{
				Debug.LogError("can't find CP: " + kvp.Key); 
				continue;
			}
			point.Load(kvp.Value as object[]);
		}
	}

	void Synch()
	{
		PhotonSynchCtrl.RPC("RPCCPSynch", uniqueName, Save());
	}

	void RPCCPSynch(object[] data)
	{
		Load(data);
	}

	/// <summary>
	/// Layout: [0] owner team, [1] scan result, [2] capturedPercent as float, [3] state as int, [4]
	/// Bridge data or an empty array.
	/// </summary>
	object[]	Save()
	{
		object[]	data = new object[5];

		data[0] = whosCurrentProgress;
		data[1] = whoShouldCapture;
		data[2] = capturedPercent;
		data[3] = (int)state;
		var bridge = GetComponent<Bridge>();
		if (bridge != null)
			data[4] = bridge.Save();
		else
			data[4] = new object[0];
		return data;
	}

	/// <summary>
	/// A state change first runs the same handlers as live events, then the raw fields overwrite
	/// what those handlers set. OnLost receives the owner from before the load. Each slot must hold
	/// exactly the boxed type Save wrote; for example a boxed double in slot 2 throws
	/// InvalidCastException, which is logged after any earlier changes have already been applied.
	/// </summary>
	void Load(object[] data)
	{
		try {
			int _whosCurrentProgress = (int)data[0];
			int _whoShouldCapture = (int)data[1];
			float _capturedPercent = (float)data[2];
			State _state = (State)(int)data[3];
			if (state != _state)
			{
				if (_state == State.Lock) {
					RPCLock(new object[] { true });
				}
				else if (state == State.Lock) {
					RPCLock(new object[] { false });
				}
				if (_state == State.Captured) {
					RPCPointCaptured(new object[] { _whosCurrentProgress });
				}
				if (_state == State.Free) {
					OnLost(whosCurrentProgress);
				}
			}
			whosCurrentProgress = _whosCurrentProgress;
			whoShouldCapture = _whoShouldCapture;
			capturedPercent = _capturedPercent;
			var bridge = GetComponent<Bridge>();
			if (bridge != null)
				bridge.Load(data[4] as object[]);
		}
		catch (System.Exception e) {
			Debug.LogError(e);
		}

	}
}
