/*
 * Base type for player animation: each method is a no-op, and the properties return 0 and false
 * and ignore writes. A subclass overrides only the calls it supports, and callers can invoke any
 * of them on any subclass.
 */
using UnityEngine;

public class PlayerAnimationBase : MonoBehaviour 
{
	public virtual void ChangeGunType(GunController.Type	type)
	{
	}
	public virtual void PlayAnim(AnimationClip clip)
	{
	}
	public virtual void PlayAnim(string parametrName)
	{
	}
	public virtual void BreakCast()
	{
	}	
	public virtual void PlayAnim(AnimationClip clip, AnimationBlendMode blendMode)
	{
	}
	public virtual void StopAnim(AnimationClip clip)
	{
	}
	
	public virtual void MakeShot()
	{
	}
	
	public virtual void SetShootingDirection(float angle)
	{
	}
	public virtual float shootingDirection
	{
		get{ return 0f; }
		set{}
	}
	
	public virtual bool die
	{
		get{ return false; }
		set{}
	}
}
