/*
 * Picks targets among players and wave enemies, turns the rotary parts toward them and drives a
 * FireCtrlBase child to shoot. Only the master client chooses targets, in MasterUpdate, and
 * broadcasts them by id through SendTargets. Other clients rebuild the list in RPCTargetsChanged
 * and just start or stop firing depending on whether any target still exists. The state setter
 * plays open and close clips when moving into or out of Stoped. Idle turns toward random headings
 * and Attack aims at each target and queues shots. An invisibility counter and a fog-of-war flag
 * together decide whether renderers, projectors, the health bar and IInvisibleChild components are
 * shown.
 */
using UnityEngine;
using System.Collections.Generic;

public class Turel : Photon.MonoBehaviour, IInvisible
{
	/// <summary>
	/// Ground turns only rotaryPart around the vertical axis; Air also aims rotaryPartAir; None
	/// skips idle turning, though attack still turns rotaryPart.
	/// </summary>
	public enum RotationType
	{		
		RotType_Ground,
		RotType_Air,	
		RotType_None
	};

	public RotationType towerRotationType;
	
	/// <summary>
	/// Used for acquiring every target, players included, and for dropping non-player targets.
	/// </summary>
	public float radius = 10.0f;
	/// <summary>
	/// Only used to drop players, so a player acquired inside radius is kept until it leaves
	/// radiusPlayer.
	/// </summary>
	public float radiusPlayer = 10.0f;

	public bool DeactivateOnStart = false;
	
	/// <summary>
	/// The search loop keeps adding the nearest remaining candidate until the list reaches this
	/// count or no candidate is left.
	/// </summary>
	public int concurrentTargetsNumber = 1;

	public bool attackGround = true;
	public bool attackAir = true;
	/// <summary>
	/// When false, IsVisible skips the raycast and reports every target as visible.
	/// </summary>
	public bool attackOnlyVisible = true;
	public bool shootThroughTower = true;

	/// <summary>
	/// When set, a search that leaves targets switches to Attack and starts firing at once.
	/// </summary>
	public bool attackAutomatic = true;

	/// <summary>
	/// Seconds between new random idle headings.
	/// </summary>
	public float rotationPeriod;

	public float rotationIdleSpeed;

	public float idleAirRotationSpeed = 0.0175f;

	public Transform[] attackPoints;

	/// <summary>
	/// Sized to attackPoints and filled with nulls in Start.
	/// </summary>
	[HideInInspector]
	public GameObject[] attackPointsCoverage;
	
	public Transform rotaryPart;
	public Transform rotaryPartAir;

	public Transform graphickPart;

	enum State
	{
		STATE_Idle,
		STATE_Attack,
		STATE_Stoped
	}
	
	private State _state = State.STATE_Idle;

	/// <summary>
	/// Starts true, so the switch to Idle in Start plays the open clip once.
	/// </summary>
	private bool closed = true;

	public AnimationClip clipOpen;
	public AnimationClip clipClose;
	
	Vector3 targetDir;

	[HideInInspector]
	public FireCtrlBase fireCtrl;
	
	[HideInInspector]
	public UnitBase unit;

	Collider _collider;
	
	/// <summary>
	/// Starts at -1 so the first idle frame picks a fresh heading once Time.time exceeds
	/// rotationPeriod - 1.
	/// </summary>
	private float lastTimeChangeAngle = -1;
	int highestRank = 0;

	/// <summary>
	/// Set in Start from whether OnEnable found a fire control; without one, Update never runs
	/// targeting.
	/// </summary>
	bool shooting = false;

	public bool debugDrawing = false;
	public Color debugColor = new Color(1,1,1,0.5f);

	/// <summary>
	/// On the master this is filled by the search; on other clients it is replaced wholesale by
	/// RPCTargetsChanged. Entries may be destroyed objects, which compare equal to null.
	/// </summary>
	List<GameObject> currentTargets = new List<GameObject>();

	public int teamId = -1;

	private float nextBuildTime = -1;
	
	/// <summary>
	/// Clips play only on real transitions: Stoped closes only when open, and Idle or Attack open
	/// only when closed, so switching between Idle and Attack plays nothing. clipOpen and clipClose
	/// must be assigned for these calls.
	/// </summary>
	private State state
	{
		get
		{
			return _state;
		}
		set
		{
			_state = value;
			switch (_state)
			{
				case State.STATE_Stoped:
					if (closed) {
						return;
					}
					closed = true;
					Animation[] anims = this.GetComponentsInChildren<Animation>();
					foreach (Animation anim in anims)
					{
						anim.Play(clipClose.name);
					}
					break;
				case State.STATE_Idle:
				case State.STATE_Attack:
					if (!closed) {
						return;
					}
					closed = false;
					Animation[] anims2 = this.GetComponentsInChildren<Animation>();
					foreach (Animation anim in anims2)
					{
						anim.Play(clipOpen.name);
					}
					break;
			}
		}
	}

	/// <summary>
	/// Forwards to the unit found in Awake, so Awake must have run first.
	/// </summary>
	public virtual void InitPersonal(bool local, int team = -1, int playerId = -1)
	{
		unit.InitPersonal(local, team, playerId);
	}

	Vector3 debugLine_1;
	Vector3 debugLine_2;

	/// <summary>
	/// Both spheres share debugColor; the yellow line is the last ray traced by IsVisible.
	/// </summary>
	void OnDrawGizmos()
	{
		if (debugDrawing)
		{
			Gizmos.color = debugColor;
			Gizmos.DrawSphere (transform.position, radius);
			
			Gizmos.color = debugColor;
			Gizmos.DrawSphere (transform.position, radiusPlayer);

			Gizmos.color = Color.yellow;
			Gizmos.DrawLine(debugLine_1, debugLine_2);
		}
	}
		
	void OnEnable()
	{
		// OnEnable runs before Start, so shooting in Start reflects this lookup.
		fireCtrl = GetComponentInChildren(typeof(FireCtrlBase)) as FireCtrlBase;
	}
	
	void Awake()
	{
		// Copies the inspector team onto the Health component before anything else reads it.
		Health.FindHealth(this.gameObject).teamId = teamId;
		unit = UnitBase.Find(this.gameObject);
	}

	protected virtual void Start()
	{
		
		_collider = this.GetComponentInChildren<Collider>();
		// Random flat heading so turrets do not all idle toward the same direction.
		targetDir = new Vector3 (Random.Range (-1.0f, 1.0f), 0.0f, Random.Range (-1.0f, 1.0f));
		targetDir.Normalize();
		state = State.STATE_Idle;
		
				
		shooting = (fireCtrl != null);

		//prepare attack points
		attackPointsCoverage = new GameObject[attackPoints.Length];
		for (int p = 0; p < attackPointsCoverage.Length; p++) {
			attackPointsCoverage[p] = null;
		}

		if (rotaryPart == null) {
			rotaryPart = transform;
		}

		// Goes through the isStoped setter: false leaves Idle untouched, true closes the turret
		// and clears targets.
		isStoped = DeactivateOnStart;
	}
	
	bool CanAddTarget(GameObject target, float visionRadius, ref float closest)
	{
		return CanAddTarget(UnitBase.Find(target), visionRadius, ref closest);
	}
	
	/// <summary>
	/// Accepts a target only if it lies within both the current best distance and visionRadius, is
	/// not hidden, dead or untargetable from this unit, is visible, and is not yet in the list.
	/// Accepting lowers closest, so a later candidate must be nearer; with players at 8 and 5
	/// inside radius 10, closest becomes 8 and then 5, and the 5 one is picked. Equal distances
	/// pass, so the later of two ties wins.
	/// </summary>
	bool CanAddTarget(UnitBase target, float visionRadius, ref float closest)
	{
		// Horizontal distance, matching the flattened check in MasterUpdate.
		float distanceToEnemy = MathFS.Distance2D (target.transform.position, transform.position);
		
		if (distanceToEnemy > closest || distanceToEnemy > visionRadius)
			return false;
		
		if (target.health.hidden)
			return false;
		
		if (target.health.IsDead())
			return false;

		if (!target.CanTargetingFrom(unit))
			return false;

		if (IsVisible(target.gameObject) && currentTargets.Find(obj => target.gameObject == obj) == null)
		{
			closest = distanceToEnemy;
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Runs three passes: drop destroyed targets, drop invalid ones, then refill up to
	/// concurrentTargetsNumber; a change in the list is broadcast to other clients.
	/// </summary>
	void MasterUpdate()
	{
		bool changedTargets = false;
		
		//Check for null and remove it
		int currentTargetsCount = currentTargets.Count;
		// Walks backwards so RemoveAt does not shift entries still to be checked.
		for (int i = currentTargetsCount - 1; i >= 0; i--) {
			if (currentTargets[i] == null) {
				currentTargets.RemoveAt(i);
				changedTargets = true;
			}
		}
		
		if (currentTargets.Count == 0)
		{
			fireCtrl.OnTouchEnd();
			state = State.STATE_Idle;
		}
	
		//Check for target invalidation
		if (currentTargets.Count != 0)
		{
			int currentTargetsCount1 = currentTargets.Count;
			for (int i = currentTargetsCount1 - 1; i >= 0; i--)
			{
				Vector3 currentTargetPos = currentTargets[i].transform.position;
				Vector3 turelPos = transform.position;
				
				// Height is zeroed so range is measured on the ground plane.
				currentTargetPos.y = 0.0f; turelPos.y = 0.0f;
				
				float distanceToEnemy = Vector3.Distance(currentTargetPos, turelPos);

				bool isPlayer = Player.IsPlayer(currentTargets[i]);

				bool playerIsInvisible = false;

				if (isPlayer) {
					playerIsInvisible = currentTargets[i].GetComponentInChildren<Player>().isInvisible;
				}
				
				bool shouldBeRemoved = false;
				
				// A target is dropped when it is an invisible player, out of its range, blocked
				// from sight, or gone.
				if ( playerIsInvisible || (distanceToEnemy > radius && ! isPlayer) || (distanceToEnemy > radiusPlayer && isPlayer) || !IsVisible(currentTargets[i]) || currentTargets[i] == null) {
					shouldBeRemoved = true;
				} else {
					UnitBase enemyUnit = UnitBase.Find(currentTargets[i]);
					
					if (enemyUnit == null || enemyUnit.health.IsDead()) {
						shouldBeRemoved = true;
					}

					// Если игрок еще возрождается, выкидываем. Своеобразная идея трампа в стрельбе по недостижимым целм.
					if (isPlayer && currentTargets[i].GetComponent<Player>().IsRespawning()) {
						shouldBeRemoved = true;
					}
				}	
				
				if ( shouldBeRemoved ) {
					//Remove from targets 
					currentTargets.RemoveAt(i);
					changedTargets = true;
				}		
			}
			
			if (currentTargets.Count == 0)
			{
				fireCtrl.OnTouchEnd();
				state = State.STATE_Idle;
			}
		}
		
		//Search for new targets
		if (currentTargets.Count == 0 || currentTargets.Count < concurrentTargetsNumber)
		{
			// Each pass adds the nearest valid candidate not already listed, so targets are added
			// nearest first; the loop exits through break when a pass finds nothing.
			while (currentTargets.Count != concurrentTargetsNumber)
			{
				// Reset each pass so every pass searches the full radius again.
				float closest = float.MaxValue;
				
				GameObject current = null;
				
				//Check players
				foreach (GameObject player in Player.allPlayers)
				{
					// Invisible and respawning players are never acquired.
					if (player.GetComponentInChildren<Player>().isInvisible) {
						continue;
					}

					if ( player.GetComponentInChildren<Player>().IsRespawning() ) {
						continue;
					}
					
					if (CanAddTarget(player, radius, ref closest)) {
						current = player;
					}
				}
				
				//Check for waves
				foreach (Wave wave in WaveController.GetWaves())
				{
					if ( wave == null )
						continue;
					List<Wave.Enemy> enemies = wave.GetEnemies();
					// Work with survived
					for(int i = 0; i < enemies.Count; i++)
					{
						if ( enemies[i] == null )
							continue;

						if ( enemies[i].go == null ) 
							continue;
						
						// attackAir and attackGround filter wave enemies only; players are not
						// filtered by them.
						if ( enemies[i].isFlying && !attackAir)
							continue;
						if ( !enemies[i].isFlying && !attackGround)
							continue;
						
						if (CanAddTarget(enemies[i].aiEnemy.unit, radius, ref closest)) {
							current = enemies[i].go;
						}
					}
				}

				
				if (current != null) {
					currentTargets.Add(current);
					current = null;
					changedTargets = true;
				}
				else {
					break;
				}
			}
			
			if (attackAutomatic && currentTargets.Count != 0) {
				state = State.STATE_Attack;
				fireCtrl.OnTouchBegin();
			}
		}

		if (changedTargets) {
			OnTargetsChanged();
		}

		// Covers targets kept from earlier frames while the turret is idle.
		if (state == State.STATE_Idle && currentTargets.Count != 0) {
			state = State.STATE_Attack;
			fireCtrl.OnTouchBegin();
		}
	}
	
	/// <summary>
	/// Casts from this turret's collider center to the target's collider center on
	/// TowersController.visibilityLayer; any hit counts as blocked.
	/// </summary>
	bool IsVisible(GameObject enemyGO)
	{
		if ( !attackOnlyVisible )
			return true;
		
		Vector3 endPos = enemyGO.GetComponentInChildren<Collider>().bounds.center;
		Vector3 startPos = this.GetComponentInChildren<Collider>().bounds.center;

		Vector3 targetPoint = endPos - startPos;
		float length = targetPoint.magnitude;
		targetPoint.Normalize(); // нормализуем вектор

		if (debugDrawing) {
			debugLine_1 = endPos;
			debugLine_2 = startPos;
		}

		int levelLayerMask = TowersController.visibilityLayer;
		RaycastHit[] obstacles = Physics.RaycastAll(startPos, targetPoint, length, levelLayerMask);
		
		return obstacles == null || obstacles.Length == 0;
	}

	/// <summary>
	/// Sends players as PhotonView ids, AI enemies as their uniqueId and anything else as a Tower
	/// uniqueId, matching the three lookups in RPCTargetsChanged.
	/// </summary>
	void OnTargetsChanged()
	{
		List<int> waveIds = new List<int>();
		List<int> playerIds = new List<int>();
		List<int> towerIds = new List<int>();

		for (int i = 0; i < currentTargets.Count; i++) {
			GameObject target = currentTargets[i];
			if (target.GetComponentInChildren<Player>() != null) {
				playerIds.Add(target.GetComponentInChildren<PhotonView>().viewID);
			} else if (target.GetComponentInChildren<AIEnemy>() != null) {
				waveIds.Add(target.GetComponentInChildren<AIEnemy>().uniqueId);
			} else {
				towerIds.Add(target.GetComponentInChildren<Tower>().uniqueId);
			}
		}

		SendTargets(waveIds.ToArray (), playerIds.ToArray (), towerIds.ToArray ());
	}

	// Built towers have no network view and send through TowersController instead (Tower).
	protected virtual void SendTargets(int[] waveIds, int[] playerIds, int[] towerIds)
	{
		// Others only; the master keeps its own list.
		photonView.RPC ("RPCTargetsChanged", PhotonTargets.Others, waveIds, playerIds, towerIds);
	}

	/// <summary>
	/// Expects the wave, player and tower id arrays in that order; ids that no longer resolve are
	/// left out.
	/// </summary>
	[PunRPC]
	void RPCTargetsChanged(object[] parameters)
	{
		int[] waveIds = parameters[0] as int[];
		int[] playerIds = parameters[1] as int[];
		int[] towerIds = parameters[2] as int[];

		currentTargets.Clear ();

		foreach (int waveId in waveIds) {
			GameObject ai = AIManager.FindAI(waveId);
			if (ai) {
				currentTargets.Add(ai);
			}
		}

		foreach (int playerId in playerIds) {
			PhotonView view = PhotonView.Find(playerId);
			if (view) {
				currentTargets.Add(view.gameObject);			
			}
		}

		foreach (int towerId in towerIds) {
			GameObject tower = TowersController.FindTower(towerId);
			if (tower) {
				currentTargets.Add(tower);
			}
		}
	}

	// Update is called once per frame
	protected virtual void Update () 
	{
		// Clients do no range or visibility checks; they only keep firing in step with whether any
		// received target still exists.
		if (shooting && state != State.STATE_Stoped)
		{
			if (PhotonNetwork.isMasterClient)
			{
				MasterUpdate();
			}
			else
			{
				bool targetExists = false;
				foreach ( GameObject i in currentTargets)
					if (i != null)
					{
						targetExists = true;
						break;
					}
				
				if (targetExists && !fireCtrl.IsFiring())
				{
					state = State.STATE_Attack;
					fireCtrl.OnTouchBegin();
				}
				
				if (!targetExists && fireCtrl.IsFiring())
				{
					state = State.STATE_Idle;
					fireCtrl.OnTouchEnd();
				}
			}
		}

		if (state == State.STATE_Idle)
		{
			UpdateIdle();
		}
		else if (state == State.STATE_Attack)
		{
			UpdateAttack();
		}
		else if (state == State.STATE_Stoped)
		{
			UpdateStoped();
		}

	}

	/// <summary>
	/// Stopping ends firing and clears targets; resuming goes to Idle, and the master refills
	/// targets on its next update.
	/// </summary>
	public bool isStoped {
		get {
			return state == State.STATE_Stoped;		
		}
		set {
			if (value == (state == State.STATE_Stoped)) {
				return;
			}

			if (value) {
				state = State.STATE_Stoped;
				if (fireCtrl != null) {
					fireCtrl.OnTouchEnd();
				}
				currentTargets.Clear();
			}
			else {
				state = State.STATE_Idle;
			}
		}
	}

	private void UpdateStoped()
	{

	}

	void UpdateIdle()
	{
		if (towerRotationType == RotationType.RotType_None)
			return;

		// Picks a new random heading every rotationPeriod seconds.
		if ((Time.time - lastTimeChangeAngle) > rotationPeriod) {
			lastTimeChangeAngle = Time.time;
			targetDir = new Vector3 (Random.Range (-1.0f, 1.0f), 0.0f, Random.Range (-1.0f, 1.0f));
			targetDir.Normalize();
		}
		
		float angle = AngleAroundAxis (rotaryPart.forward, targetDir, Vector3.up);

		// The step scales with the remaining angle, so turning slows near the heading; 90 degrees
		// with rotationIdleSpeed 2 and a 0.02 s frame turns 3.6 degrees.
		rotaryPart.Rotate (new Vector3 (0, angle*rotationIdleSpeed*Time.deltaTime, 0), Space.World);

		if (towerRotationType == RotationType.RotType_Air) {	
			rotaryPartAir.forward = Vector3.Lerp(rotaryPartAir.forward, -rotaryPart.forward, Time.deltaTime * rotationIdleSpeed);
		}			
	}
	
	/// <summary>
	/// With several targets, rotaryPart is turned toward each in turn within the same frame, so
	/// later targets weigh more on the final facing.
	/// </summary>
	void UpdateAttack()
	{
		// Clear prepared attack points
		fireCtrl.ClearShotPoints();

		for (int i = 0; i < currentTargets.Count; i++)
		{
			if (currentTargets[i] == null)
				continue;

			Vector3 lookPos;

			// Aiming uses the collider's bounds center when one exists, falling back to the
			// object's position.
			Collider col = currentTargets[i].GetComponent<Collider>();
			if (col == null) {
				col = currentTargets[i].GetComponentInChildren<Collider>();
			}

			if (col != null) {
				lookPos = col.bounds.center;
			}
			else {
				lookPos = currentTargets[i].transform.position;
			}


			if(towerRotationType == RotationType.RotType_Air)
				rotaryPartAir.transform.LookAt(lookPos);

			float speed = 5.0f;

			Vector3 dirVec = lookPos - rotaryPart.position;
			dirVec.y = 0.0f;
			dirVec.Normalize();
			
			// The back of rotaryPart is turned toward the target. LerpAngle eases the step: 60
			// degrees with a 0.02 s frame and speed 5 turns 6 degrees.
			float angle = AngleAroundAxis(-rotaryPart.forward, dirVec, Vector3.up);
			angle = Mathf.LerpAngle(0, angle, Time.deltaTime*speed);
			rotaryPart.Rotate(new Vector3(0.0f, angle, 0.0f), Space.World);

			if (towerRotationType == RotationType.RotType_Air) {
				Vector3 targetPos = lookPos - rotaryPartAir.position;
				targetPos.Normalize();
				rotaryPartAir.forward = Vector3.Lerp(rotaryPartAir.forward, targetPos, Time.deltaTime*speed);
			}

			// Shots go to the target's transform position, not to the aimed bounds center.
			fireCtrl.AddShotTo(currentTargets[i].transform.position);
			fireCtrl.AddShotTarget(currentTargets[i]);
		}
	}
	
	int _invisibleCounter = 0;
	
	/// <summary>
	/// Calls nest: two invisible calls and one visible call leave the counter at 1 and the turret
	/// hidden. ignoreCounter forces it visible and resets the counter to zero.
	/// </summary>
	public void MakeInvisible(bool invisible, bool ignoreCounter = false)
	{
		if (invisible) {
			_invisibleCounter ++;	
			UpdateVisibility();				
		}
		else {
			_invisibleCounter --;
			if (_invisibleCounter <= 0 || ignoreCounter) {
				_invisibleCounter = 0;
				UpdateVisibility();					
			}		 
		}
	}

	public bool isInvisible {
		get {
			return _invisibleCounter > 0;
		}
	}
	
	bool _fogOfWarInvisible = false;
	
	public void MakeFogOfWarInvisible(bool invisible)
	{
		_fogOfWarInvisible = invisible;
		UpdateVisibility();
	}

	public bool isFogOfWarInvisible {
		get {
			return _fogOfWarInvisible;
		}
	}
	
	/// <summary>
	/// Hidden when either the counter or fog of war asks for it. Renderers with a ParticleSystem
	/// and renderers on layer 17 are never toggled; IInvisibleChild components are found even on
	/// inactive children.
	/// </summary>
	private void UpdateVisibility()
	{
		if (isInvisible || isFogOfWarInvisible) {
			Renderer[] renderers = GetComponentsInChildren<Renderer>();
			foreach(Renderer renderer in renderers)
			{
				if ( renderer.GetComponent<ParticleSystem>() != null )
					continue;
				if (renderer.gameObject.layer == 17)
					continue;
				renderer.enabled = false;
			}
			
			Projector[] projectors = GetComponentsInChildren<Projector>();
			foreach(Projector projector in projectors)
			{
				projector.enabled = false;
			}

			NGUIHealthBox healthBar = NGUIHealthBarsController.This.FindHealthBar( gameObject );
			if ( healthBar != null )
			{
				healthBar.gameObject.SetActive(false);
			}
			
			IInvisibleChild[] invisChilds = GetComponentsInChildren<IInvisibleChild>(true);
			if (invisChilds != null) {
				foreach (IInvisibleChild invisChild in invisChilds) {
					invisChild.MakeInvisible(true);
				}
			}
		}
		else {
			Renderer[] renderers = GetComponentsInChildren<Renderer>();
			foreach(Renderer renderer in renderers)
			{
				if ( renderer.GetComponent<ParticleSystem>() != null )
					continue;
				if (renderer.gameObject.layer == 17)
					continue;
				renderer.enabled = true;
			}
			
			Projector[] projectors = GetComponentsInChildren<Projector>();
			foreach(Projector projector in projectors)
			{
				projector.enabled = true;
			}

			NGUIHealthBox healthBar = NGUIHealthBarsController.This.FindHealthBar( gameObject );
			if ( healthBar != null )
			{
				healthBar.gameObject.SetActive(true);
			}			
			
			IInvisibleChild[] invisChilds = GetComponentsInChildren<IInvisibleChild>(true);
			if (invisChilds != null) {
				foreach (IInvisibleChild invisChild in invisChilds) {
					invisChild.MakeInvisible(false);
				}
			}
		}
	}
	
	/// <summary>
	/// Flattens both directions onto the plane normal to axis and signs the unsigned angle by the
	/// cross product; forward to right around up gives +90, right to forward gives -90.
	/// </summary>
	private static float AngleAroundAxis (Vector3 dirA, Vector3 dirB, Vector3 axis) {
		dirA = dirA - Vector3.Project(dirA, axis);
		dirB = dirB - Vector3.Project(dirB, axis);
		
		float angle = Vector3.Angle (dirA, dirB);
		return angle * (Vector3.Dot(axis, Vector3.Cross (dirA, dirB)) < 0 ? -1 : 1);
	}

	public bool showOnMinimap = true;
	
	
}
