/*
 * Runs a timed area around a point that repeatedly damages units and applies named affectors
 * through DamageZonesController. It also gives lasting affectors to units while they stand inside.
 * Each Update does the periodic damage and affector pass, then the enter/leave pass, then counts
 * down the lifetime copied at Start. Affector ids gained on entry are kept per target, so they can
 * be removed when the target leaves or the zone is destroyed. Spawned particle FX are parented to
 * the zone so teardown can find them again.
 */
using System.Collections.Generic;
using UnityEngine;

public class DamageZone : MonoBehaviour, IInvisible {
	public LevelingFloat damagePerTick;
	public LevelingFloat LifeTime;
	/// <summary>
	/// Countdown copy of LifeTime, read once in Start, so InitLeveling must run before Start for
	/// the owner's level to count.
	/// </summary>
	float _lifeTime;

	public float damageRadius = 5; // for towers

	/// <summary>
	/// Passes per second: a value of 1 gives one zone affector pass per second. A value of 0 or
	/// less lets only the first pass happen.
	/// </summary>
	public float affectorFrequency = 1; // for towers
	public string[] zoneAffectors;

	/// <summary>
	/// Damage ticks per second: 4 means damagePerTick every 0.25 s. A value of 0 or less deals it
	/// only once.
	/// </summary>
	public float damageFrequency = 4; // for towers
	public string[] inZoneAffectors;

	public List<ParticleSystem> FXs = new List<ParticleSystem>();
	public Transform[] fxPositions; // for towers;
	public GameObject fxPrefab;
	public bool detachAndStopFxOnDestroy;
	public bool debugDrawing;

	public bool changeColorByTeam;

	[HideInInspector]
	public GameObject owner;
	protected UnitBase ownerUnit;

	/// <summary>
	/// Number of outstanding invisibility requests; the zone is hidden while this is above zero.
	/// </summary>
	int _invisibleCounter = 0;
	private bool _fogOfWarInvisible = false;

	private float nextAffectorsTime = -1f;
	private float nextDamageTime = -1f;
	private List<InZoneTarget> inZoneTargets = new List<InZoneTarget>();

	void OnDrawGizmos() {
		if (debugDrawing) {
			Gizmos.color = new Color(1, 0.5f, 0.5f, 0.5f);
			Gizmos.DrawSphere(transform.position, damageRadius);
		}
	}

	public void InitLeveling(int playerId) {
		damagePerTick.playerId = playerId;
		LifeTime.playerId = playerId;
	}

	void Start() {
		_lifeTime = LifeTime;
		SpawnFx();
		// Setting both timers to now makes the first Update deal damage and apply affectors
		// straight away.
		nextAffectorsTime = Time.time;
		nextDamageTime = Time.time;

		ownerUnit = UnitBase.Find(owner);

		if (changeColorByTeam) {
			ChangeColorByTeam();
		}
	}

	/// <summary>
	/// Reads team and player from ownerUnit, so owner must resolve to a unit when this runs.
	/// </summary>
	void ChangeColorByTeam() {
		var colorShift = GetColorShift(ownerUnit.teamId, ownerUnit.playerId);
		Renderer[] renderers = GetComponentsInChildren<Renderer>();

		if (renderers != null) {
			foreach (Renderer renderer in renderers) {
				if (renderer.GetComponent<ParticleSystem>() != null || renderer.name == "shadow" || renderer.sortingLayerName == "FogOfWarMask") {
					continue;
				}

				// The hue is set on the main material and again on every material of the renderer,
				// which covers multi-material renderers.
				if (renderer.material.HasProperty("_HueShift")) {
					renderer.material.SetFloat("_HueShift", colorShift);
				}
				foreach (Material m in renderer.materials) {
					if (m.HasProperty("_HueShift")) {
						m.SetFloat("_HueShift", colorShift);
					}
				}
			}
		}
	}

	/// <summary>
	/// Team 0 gives 0 and team 1 gives 0.57. A different player on the local player's own team gets
	/// 0.93 or 0.61 instead, and any other team id gives 0. For example, team 1 with the local
	/// player on team 1 under another player id gives 0.61.
	/// </summary>
	public static float GetColorShift(int teamId, int playerId) {
		//blue
		float colorShift = 0;
		if (teamId == 0) {
			colorShift = 0.0f; //normal
			if (Player.localPlayer != null && teamId == Player.localPlayer.teamID && playerId != Player.localPlayer.playerId) {
				colorShift = 0.93f; //ally
			}
		}
		//red
		else if (teamId == 1) {
			colorShift = 0.57f; //normal
			if (Player.localPlayer != null && teamId == Player.localPlayer.teamID && playerId != Player.localPlayer.playerId) {
				colorShift = 0.61f; //ally
			}
		}
		return colorShift;
	}

	void SpawnFx() {
		//spawning objects
		if (fxPrefab != null) {
			if (fxPositions == null || fxPositions.Length <= 0) {
				//no positions
				GameObject fx = Spawner.Spawn(fxPrefab, transform.position, transform.rotation);
				// Parenting lets DestroFx tell the FX it still owns apart from ones already
				// detached.
				fx.transform.parent = transform; //it's needed
				FXs.Add(fx.GetComponent<ParticleSystem>());
			} else {
				for (int i = 0; i < fxPositions.Length; i++) {
					//when exist positions
					GameObject fx = Spawner.Spawn(fxPrefab, fxPositions[i].position, fxPositions[i].rotation);
					fx.transform.parent = transform; //it's needed		
					FXs.Add(fx.GetComponent<ParticleSystem>());
				}
			}
		}

		//play for all particles
		foreach (ParticleSystem fx in FXs) {
			fx.Play();
		}
	}

	void DestroFx() {
		if (FXs == null) {
			return;
		}
		foreach (var fx in FXs) {
			if (fx == null) {
				continue;
			}
			// Only FX still parented here are detached and then stopped or destroyed. The list is
			// emptied either way, so a second call from OnDestroy does nothing.
			if (fx.transform.parent == transform) {
				fx.transform.parent = null;
				if (detachAndStopFxOnDestroy) {
					FX_AutoDestructShuriken.StopParticle(fx.gameObject);
				} else {
					Spawner.Destroy(fx.gameObject);
				}
			}
		}
		FXs.Clear();
	}

	/// <summary>
	/// Damage needs CanDamageFrom, but zone affectors go to every target passed in. On an
	/// affector-only pass the damage is 0.
	/// </summary>
	void ProcessTarget(UnitBase target, UnitBase ownerUnit, float damage, bool processAffectors) {
		if (target.CanDamageFrom(ownerUnit)) {
			target.Damage(damage, ownerUnit, null);
		}
		if (processAffectors) {
			foreach (string str in zoneAffectors) {
				DamageZonesController.ApplyAffectorTo(str, owner, target.gameObject, transform.position);
			}
		}
	}

	void Update() {
		UpdateZone();
		UpdateInZone();

		_lifeTime -= Time.deltaTime;
		if (_lifeTime < 0) {
			DestroFx();
			// Destroying the object leads to OnDestroy, which strips the in-zone affectors from
			// targets still inside.
			Object.Destroy(gameObject);
		}
	}

	void OnDestroy() {
		DestroFx();
		foreach (var izt in inZoneTargets) {
			RemoveAffectorsForInZoneTarget(izt);
		}
	}

	void UpdateInZone() {
		// Players other than the local one are skipped, and non-players are filtered by
		// ShouldApplyDamage. A target that passes enters on moving within damageRadius and leaves
		// on moving out, once per crossing.
		FireCtrlBase.DoDamage(target=> {
			bool ok = true;

			// Игроков только перекрашиваем, например, в свою команду
			if (target.IsPlayer)
			{
				ok = target.IsLocalPlayer;
			}
			else if (!UnitBase.ShouldApplyDamage(ownerUnit, target))
			{
				ok = false;
			}

			if (ok)
			{
				if (Vector3.Distance(transform.position, target.transform.position) < damageRadius)
				{
					if (!TargetInZone(target))
					{
						TargetEnter(target);
					}
				}
				else
				{
					if (TargetInZone(target))
					{
						TargetLeave(target);
					}
				}
			}
		}, true, true, true, true);
	}

	bool TargetInZone(UnitBase target) {
		foreach (var t in inZoneTargets) {
			if (t.target == target) {
				return true;
			}
		}
		return false;
	}

	InZoneTarget GetTargetInZone(UnitBase target) {
		foreach (var t in inZoneTargets) {
			if (t.target == target) {
				return t;
			}
		}
		// A missing target yields a default entry with a null target, which
		// RemoveAffectorsForInZoneTarget ignores.
		return new InZoneTarget();
	}

	void TargetEnter(UnitBase target) {
		List<long> afIds = new List<long>();
		// A named affector can fail its chance roll or lack a behaviour controller and return
		// null. Only returned ids are kept, and these may include -1 for a target with no
		// receiver.
		foreach (string str in inZoneAffectors) {
			var ids_ = DamageZonesController.ApplyAffectorTo(str, owner, target.gameObject, transform.position);
			if (ids_ != null) {
				afIds.AddRange(ids_);
			}
		}
		InZoneTarget izt = new InZoneTarget();
		izt.target = target;
		izt.afIds = afIds.ToArray();
		inZoneTargets.Add(izt);
	}

	void TargetLeave(UnitBase target) {
		InZoneTarget izt = GetTargetInZone(target);
		RemoveAffectorsForInZoneTarget(izt);
		inZoneTargets.Remove(izt);
	}

	void RemoveAffectorsForInZoneTarget(InZoneTarget izt) {
		if (izt.target == null) {
			return;
		}
		AffectorsReceiver receiver = izt.target.GetComponentInChildren<AffectorsReceiver>();
		foreach (var id in izt.afIds) {
			receiver.RemoveAffectorById(id);
		}
	}

	/// <summary>
	/// A value type: entries are copies, and List.Remove matches them by field equality.
	/// </summary>
	struct InZoneTarget {
		public UnitBase target;
		public long[] afIds;
	}

	void UpdateZone() {
		bool doDamage = false;
		float damage = 0;
		// Damage and affectors run on separate timers. When only the affector timer is due,
		// targets are processed with 0 damage.
		if (nextDamageTime <= Time.time) {
			doDamage = true;
			damage = damagePerTick;
			if (damageFrequency <= 0) {
				nextDamageTime = float.MaxValue;
			} else {
				nextDamageTime = Time.time + 1 / damageFrequency;
			}
		}

		bool doAffectors = false;
		if (nextAffectorsTime <= Time.time) {
			doAffectors = true;
			if (affectorFrequency <= 0) {
				nextAffectorsTime = float.MaxValue;
			} else {
				nextAffectorsTime = Time.time + 1 / affectorFrequency;
			}
		}

		// Looked up on each pass, so nothing happens once the owner no longer resolves to a unit.
		UnitBase myUnit = UnitBase.Find(owner);
		if (myUnit != null) {
			if (doDamage || doAffectors) {
				foreach (var global_object in Player.allPlayers) {
					float dist = Vector3.Distance(transform.position, global_object.transform.position);
					if (dist < damageRadius) {
						ProcessTarget(UnitBase.Find(global_object), myUnit, damage, doAffectors);
					}
				}
				//enemies
				var waves = WaveController.GetWaves();
				foreach (Wave wave in waves) {
					var enemies = wave.GetEnemies();
					foreach (Wave.Enemy enemy in enemies) {
						float dist = Vector3.Distance(transform.position, enemy.go.transform.position);
						if (dist < damageRadius) {
							ProcessTarget(enemy.aiEnemy.unit, myUnit, damage, doAffectors);
						}
					}
				}
			}
		}
	}


	/*###############INVISIBLE###############*/
	public void MakeInvisible(bool invisible, bool ignoreCounter = false) {
		// Counted so overlapping sources stack. Two hides make the counter 2, one reveal leaves it
		// hidden at 1, and the second brings it to 0 and shows it. ignoreCounter shows it at once.
		if (invisible) {
			_invisibleCounter++;
			UpdateVisibility();
		} else {
			_invisibleCounter--;
			if (_invisibleCounter <= 0 || ignoreCounter) {
				_invisibleCounter = 0;
				UpdateVisibility();
			}
		}
	}
	public bool isInvisible {
		get {
			return (_invisibleCounter > 0);
		}
	}

	public void MakeFogOfWarInvisible(bool invisible) {
		_fogOfWarInvisible = invisible;
		UpdateVisibility();
	}

	public bool isFogOfWarInvisible {
		get {
			return _fogOfWarInvisible;
		}
	}

	void UpdateVisibility() {
		if (isInvisible || isFogOfWarInvisible) {
			Renderer[] renderers = GetComponentsInChildren<Renderer>();
			foreach (Renderer renderer in renderers) {
				// Particle renderers and fog-of-war layer objects are never toggled here.
				if (renderer.GetComponent<ParticleSystem>() != null || renderer.gameObject.layer == (int)GameLayers.FOG_OF_WAR) {
					continue;
				}
				renderer.enabled = false;
			}
			//Additional invisible for children objects
			IInvisibleChild[] obj = GetComponentsInChildren<IInvisibleChild>(true);
			if (obj != null) {
				foreach (IInvisibleChild o in obj) {
					o.MakeInvisible(true);
				}
			}
		} else {
			Renderer[] renderers = GetComponentsInChildren<Renderer>();
			foreach (Renderer renderer in renderers) {
				if (renderer.GetComponent<ParticleSystem>() != null || renderer.gameObject.layer == (int)GameLayers.FOG_OF_WAR) {
					continue;
				}
				renderer.enabled = true;
			}
			//Additional visible for children objects
			IInvisibleChild[] obj = GetComponentsInChildren<IInvisibleChild>(true);
			if (obj != null) {
				foreach (IInvisibleChild o in obj) {
					o.MakeInvisible(false);
				}
			}
		}
	}
}
