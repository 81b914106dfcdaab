/*
 * Holds one pending hit as plain data: the target unit, the damage amount, the dealing unit, a
 * time value and an optional custom table.
 */
using System.Collections;
using UnityEngine;

public class DelayedDamage {
	public UnitBase targetUnit;
	public float healthDamage;
	public UnitBase who;
	public float time;
	public Hashtable custom;

	public DelayedDamage () { 
	}

	public DelayedDamage(UnitBase targetUnit, float healthDamage, UnitBase who, float time, Hashtable custom = null) {
		this.targetUnit = targetUnit;
		this.healthDamage = healthDamage;
		this.who = who;
		this.time = time;
		this.custom = custom;
	}
}
