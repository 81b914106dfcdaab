/*
 * Adds a boss's jump clips on top of the inherited melee animations. Start sets the default wrap
 * to loop, puts attack on layer 3 and puts the three jump clips on layer 4. The looping in-air
 * clip is stopped before the one-shot start-of-jump and end-of-jump clips play.
 */
using UnityEngine;

public class BossBearAnimation : MeleeAnimation
{
    public AnimationClip prepairForJump;
    public AnimationClip inAir;
    public AnimationClip endOfJump;

    public void Play_PrepairForJump()
    {
        Stop_InAir();
        anim.Play(prepairForJump.name);
    }
    
    public void Play_InAir()
    {
        anim.Play(inAir.name);
    }

    public void Stop_InAir()
    {
        anim.Stop(inAir.name);
    }
    
    public void StopAnimations()
    {
        Stop_InAir();
        anim.Stop(endOfJump.name);
    }

    public void Play_EndOfJump()
    {
        Stop_InAir();
        anim.Play(endOfJump.name);
    }
    
    
	private void Start()
	{
	    anim.wrapMode = WrapMode.Loop;
        anim[attack.name].wrapMode = WrapMode.Once;
        anim[attack.name].layer = 3;

        anim[prepairForJump.name].wrapMode = WrapMode.Once;
        anim[prepairForJump.name].layer = 4;
        
        anim[inAir.name].wrapMode = WrapMode.Loop;
        anim[inAir.name].layer = 4;

        anim[endOfJump.name].wrapMode = WrapMode.Once;
        anim[endOfJump.name].layer = 4;
    }
}
