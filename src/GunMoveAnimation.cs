/*
 * Serializable data pairing a gun type with its movement clips, their playback speed and an idle
 * clip.
 */
using UnityEngine;

[System.Serializable]
public class GunMoveAnimation
{
	public GunController.Type type;
	public MoveAnimation[] moveAnimations;
	public float moveAnimSpeed;
	public AnimationClip idle;
}
