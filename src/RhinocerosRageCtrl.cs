/*
 * On the master client only, adds up the damage taken and casts the ability once the total reaches
 * maxDamage. Example: 20 then 35 gives 55, which is 50 or more, so it casts and resets to 0, and
 * the extra 5 is lost.
 */
using System.Collections;
using UnityEngine;

internal class RhinocerosRageCtrl
	: MonoBehaviour 
{
	public Ability ability;
	private float currentDamage = 0;
	public float maxDamage = 50;
	
	private void Start()
	{
		if(PhotonNetwork.isMasterClient)
		{
			Health health = Health.FindHealth(gameObject);
			health.onDamage += this.OnDamage;
		}
	}
	
	private void OnDamage(GameObject who, float damage, Hashtable custom)
	{
		this.currentDamage += damage;
		if (this.currentDamage >= this.maxDamage)
		{
			this.currentDamage = 0;
			GetComponent<AbilityController>().Cast(this.ability.name, false);
		}
	}
}
