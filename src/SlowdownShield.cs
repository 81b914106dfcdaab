/*
 * On Start, casts the affector on the receiver and holds it for good by setting its time to
 * float.MaxValue. When the Health owner dies, unless the death is a synced one, it ends the
 * affector by setting its time to 0. It then destroys the shield objects, switches the melee
 * animations to their shieldless clips and speeds, and destroys its own game object.
 */
using UnityEngine;

internal class SlowdownShield
	: MonoBehaviour
{
	public Affector affector;
	public AffectorsReceiver receiver;
	public GameObject[] shieldsForDestroy;
	public MeleeAnimation meleAnim;
	public AnimationClip runWithoutShield;
	public AnimationClip idleWithoutShield;
	public AnimationClip attackWithoutShield;
	public bool loopAttackAnimWithoutShield;
	public MeleeAnimation.AnimVariation[] attackVariantsWithoutShield;
	public float runAnimSpeedWithoutShield = 1.0f;
	
	public Vector2 runAnimSpeedBordersWithoutShield = new Vector2(0.1f, 5f);
	public float runSpeedWithoutShield = 2f;
	public float idleAnimSpeedWithoutShield = 1f;
	public float attackAnimSpeedWithoutShield = 1f;
	
	private void Start()
	{
		AbilityController.CastAffector(this.receiver, this.affector, this.receiver.gameObject);
		this.affector.curentTime = float.MaxValue;
		
		Health health = Health.FindHealth(gameObject);
		health.onDeathDelegat += this.OnDeath;
	}

	private void OnDeath(GameObject killer, GameObject self, bool isSynchDeath = false)
	{
		// A synced death leaves the affector, the shields and the animations as they are.
		if (isSynchDeath)
		{
			return;
		}
		
		this.affector.curentTime = 0;
		foreach (GameObject shield in this.shieldsForDestroy)
		{
			Destroy(shield);
		}
		
		this.meleAnim.SetRunAnimation(this.runWithoutShield, this.runAnimSpeedWithoutShield, this.runAnimSpeedBordersWithoutShield, this.runSpeedWithoutShield); 
		this.meleAnim.SetIdleAnimation(this.idleWithoutShield, this.idleAnimSpeedWithoutShield);
		this.meleAnim.SetAttackAnimation(attackWithoutShield, this.attackAnimSpeedWithoutShield, loopAttackAnimWithoutShield);
		this.meleAnim.SetAttackVariansAnimation(this.attackVariantsWithoutShield);
		
		Destroy(this.gameObject);
	}
}
