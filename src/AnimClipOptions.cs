/*
 * Copies per-clip speed and layer settings from the inspector onto the matching Animation states
 * once at start, looking up each state by its clip's name.
 */
using UnityEngine;
using System;

[Serializable]
public class AnimClipOptionsTemplate
{
    public AnimationClip clip;
    public int layer;
    public float speed = 1.0f;
}

public class AnimClipOptions : MonoBehaviour 
{
    public Animation anim;
    public AnimClipOptionsTemplate[] clipsOptions;

	void Start () 
    {
        foreach (AnimClipOptionsTemplate op in clipsOptions)
        {
            anim[op.clip.name].speed = op.speed;
            anim[op.clip.name].layer = op.layer;
        }
	}
}
