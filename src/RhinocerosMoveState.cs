/*
 * A MoveState variant with charge-tuning fields; Start records the unit's current health as the
 * last non-charge health.
 */
using UnityEngine;

class RhinocerosMoveState : MoveState
{
	public float runingSpeedMultiplayer = 2;
	public float damageToCharge = 100;
	public float timeInCharge = 5;

	protected bool isCharged = false;
	protected float chargeStartingTime = 0;
	protected float lastNonChargeHealth = 100;

	void Start()
	{
		Health hlt = Health.FindHealth(gameObject);
		lastNonChargeHealth = hlt.CurrHealth();
	}

}
