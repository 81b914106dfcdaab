using UnityEngine;

/// <summary>
/// A tower built by a player: a turret (Turel) with a type, an owner, a price, an upgrade rank and
/// a building phase. While it builds it stays stopped; a cancel in the first cancelTime seconds
/// refunds the full price. Monsters assault it from its attackPoints, one unit per point.
/// </summary>
public class Tower : Turel, ILevelingContainer
{
	/// <summary>
	/// Saved by name in the equipment (ToString / Enum.Parse) and sent as int in RPCs.
	/// </summary>
	public enum Type
	{
		Type_Unknown,
		Type_Turret,
		Type_Rocket,
		Type_Bomb,
		Type_Trap,
		Type_Gum,
		Type_Teleport,
	}

	public Type towerType = Type.Type_Unknown;

	public LevelingInt price = new LevelingInt();

	// Percent of the price returned on sale.
	public int payback = 50;

	// Seconds from the start until the tower works.
	public LevelingFloat buildingTime = new LevelingFloat();

	// Seconds left in which a cancel refunds the full price; counts down to 0.
	public float cancelTime = 5;

	// Network-wide id, the key of TowersController.FindTower.
	[HideInInspector]
	public int uniqueId = -1;

	[HideInInspector]
	public int upgradeRank = 0;

	// Called once when building ends.
	public System.Action isBuilded;

	private float buildingPassed = 0;
	private bool builded = false;

	public int playerId
	{
		get
		{
			return unit.playerId;
		}
	}

	public override void InitPersonal(bool local, int team = -1, int playerId = -1)
	{
		base.InitPersonal(local, team, playerId);
		teamId = unit.teamId;
	}

	public void InitOther(int team)
	{
		unit.InitOther(team);
		teamId = unit.teamId;
	}

	public void InitLeveling(int playerId = 0)
	{
		price.playerId = playerId;
		buildingTime.playerId = playerId;
	}

	public bool IsBuilded()
	{
		return buildingPassed >= buildingTime;
	}

	/// <summary>
	/// Sell refund, e.g. price 150 at payback 50 gives 75 (as TowersStore.SellTower pays).
	/// </summary>
	public int GetPayback()
	{
		return ((int)price * payback) / 100;
	}

	/// <summary>
	/// Damage multiplier of everything the tower hits with: its gun, bomb or trap.
	/// </summary>
	public void SetDamageModifier(float modifier)
	{
		if (fireCtrl != null)
			fireCtrl.damageMultiplier = modifier;

		TowerBomb bomb = GetComponent<TowerBomb>();
		if (bomb != null)
			bomb.damageModifier = modifier;

		TowerTrap trap = GetComponent<TowerTrap>();
		if (trap != null)
			trap.damageModifier = modifier;
	}

	/// <summary>
	/// Frees every attack point held by the attacker.
	/// </summary>
	public void ReleasePoint(GameObject attacker)
	{
		if (attackPointsCoverage == null)
			return;
		for (int i = 0; i < attackPointsCoverage.Length; i++)
		{
			if (attackPointsCoverage[i] == attacker)
				attackPointsCoverage[i] = null;
		}
	}

	/// <summary>
	/// Where the attacker stands: the attack point it holds, or the tower itself if it holds none.
	/// </summary>
	public Vector3 GetPointPosition(GameObject attacker)
	{
		if (attackPointsCoverage != null)
		{
			for (int i = 0; i < attackPointsCoverage.Length && i < attackPoints.Length; i++)
			{
				if (attackPointsCoverage[i] == attacker)
					return attackPoints[i].position;
			}
		}
		return transform.position;
	}

	// Targets go to the other clients by unique id; RPCTargetsChanged takes them as object[].
	protected override void SendTargets(int[] waveIds, int[] playerIds, int[] towerIds)
	{
		TowersController.RPC("RPCTargetsChanged", uniqueId, waveIds, playerIds, towerIds);
	}

	protected override void Start()
	{
		base.Start();
		if (!IsBuilded())
			isStoped = true;
	}

	protected override void Update()
	{
		if (cancelTime > 0)
			cancelTime = Mathf.Max(0, cancelTime - Time.deltaTime);

		if (!builded)
		{
			buildingPassed += Time.deltaTime;
			if (IsBuilded())
			{
				builded = true;
				// Stays stopped if its controller holds it (stun).
				if (unit.ctrl == null || !unit.ctrl.CtrlIsStoped)
					isStoped = false;
				if (isBuilded != null)
					isBuilded();
			}
			else if (!isStoped)
			{
				isStoped = true;
			}
		}

		base.Update();
	}
}
