using UnityEngine;

/// <summary>
/// Plays a tower's shot animation on each shot its gun makes (FireCtrlBase.PlayAnims).
/// </summary>
public class TowerAnimation : MonoBehaviour
{
	public AnimationClip shotClip;

	public void MakeShot()
	{
		Animation anim = GetComponent<Animation>();
		if (anim == null || shotClip == null)
			return;
		// Restarts the clip, so fast fire shows every shot.
		anim.Stop(shotClip.name);
		anim.Play(shotClip.name);
	}
}
