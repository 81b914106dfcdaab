/*
 * Keeps healing settings on top of MoveState, while Init and Update only call MoveState's
 * versions; Init also records the start time in lastTimeHealed.
 */
using UnityEngine;

class HealingMoveState : MoveState
{		
	
	public float healFrequency= 0.0f;
	public float healthAmount = 0.0f;
	public float radius = 0.0f;

	float lastTimeHealed;

	public GameObject healingEffect;
	public GameObject healingAoeEffect;

	public override void Init()
	{
		base.Init();
		lastTimeHealed = Time.time;
	}

	public override void Update()
	{
		base.Update();
		if(!entered)
		{
			return;
		}
	}
}
