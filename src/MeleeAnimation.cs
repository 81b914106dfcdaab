/*
 * Drives a legacy Animation component and any sub-Animation components in lockstep, choosing idle,
 * run or fast-run clips each frame from how far the object moved since the last frame, and scaling
 * clip playback to that speed. Start applies each clip's speed and layer, with locomotion on layer
 * 0 and attacks on layer 100, and finds a BehaviourCtrl in children or parents. Attack plays a
 * fixed or weighted-random clip and registers a speed modifier, which Update removes once no
 * attack clip plays. The Set methods swap clips at runtime, and AnimateDead switches Update to a
 * sink-and-destroy sequence.
 */
using UnityEngine;

public class MeleeAnimation : MonoBehaviour 
{
	public Animation anim;
	/// <summary>
	/// Every clip call made through AnimStop, AnimCrossFade and AnimBlend is repeated on each
	/// non-null entry here, so these must hold clips with the same names as anim.
	/// </summary>
	public Animation[] subAnims;

    public Animation tankCaterpillarAnim;
    public AnimationClip tankCaterpillarRun;
    public CaterpillarUVAnim[] caterpillarUVAnimators;

	public AnimationClip	deadClip;
	
	public AnimationClip	run;
	/// <summary>
	/// Caterpillar playback speed when moving at tankCaterpillarRunSpeed; other speeds scale in
	/// proportion and are clamped to the borders below (x minimum, y maximum).
	/// </summary>
	public float			tankCaterpillarRunAnimSpeed   = 1.0f;
	public Vector2			tankCaterpillarRunAnimSpeedBorders = new Vector2(0.1f, 1.0f);
	public float			tankCaterpillarRunSpeed		  = 2.0f;
	/// <summary>
	/// Run clip playback speed at runSpeed, scaled and clamped by calculateRunAnimSpeed.
	/// </summary>
	public float			runAnimSpeed   = 1.0f;
	public Vector2			runAnimSpeedBorders = new Vector2(0.1f, 5.0f);
	public float			runSpeed		  = 2.0f;
	
	public AnimationClip	runFast;
	public float			runFastAnimSpeed = 1.0f;
	public Vector2			runFastAnimSpeedBorders = new Vector2(0.1f, 5.0f);
	/// <summary>
	/// Speeds at or above this pick runFast over run in Update, but only when runFast is set.
	/// </summary>
	public float			runFastSpeed		  = 3.0f;
	
	public AnimationClip	idle;
	public float 			idleAnimSpeed   = 1.0f;
	
	public bool 			stopWhenAttack = false;
	public AnimationClip	attack;
	public bool 			loopAttackAnim = false;
	public float 			attackAnimSpeed = 1.0f;

	[System.Serializable]
	public class AnimVariation
	{
		public AnimationClip	clip;
		public float clipSpeed = 1.0f;
		/// <summary>
		/// Relative weight in the random pick: a variant with 3 is chosen three times as often as
		/// one with 1.
		/// </summary>
		public float clipChance = 1f;
	}
	public AnimVariation[]	attackVariants;
	/// <summary>
	/// Sum of every variant's clipChance, rebuilt by ApplyAttackVariansAnim; Attack draws its
	/// random number from 0 up to this sum.
	/// </summary>
	float animVariantsSummChance;

    Vector3 lastPosition;
	Vector3	velocity;
    Vector3 localVelocity;
    float speed;
	/// <summary>
	/// Speed from the previous Update, so clip speeds are recomputed only when the speed changes.
	/// </summary>
	float prevSpeed;
    float angle;
    float idleWeight;
	
	BehaviourCtrl _behCtrl;
    /// <summary>
    /// True from Attack until Update sees no attack clip playing; it keeps repeated Attack calls
    /// from adding the speed modifier more than once.
    /// </summary>
    bool _checkAttackPlaying;


	/// <summary>
	/// Set by AnimateDead; while true, Update runs only the death sequence.
	/// </summary>
	bool	_deadAnimation;
	float	_deadTime;

	#region AnimPlayer'sMethods

	public void Attack()
	{
		//  Redirection of same attack 
		if( loopAttackAnim && attack != null && anim.IsPlaying(attack.name) )
		{
			AnimStop(attack.name);
			AnimBlend(attack.name);
		}
		else if( attackVariants.Length > 0 )
		//  If there are attack variations
		{
			// Walks cumulative weights and picks the first variant whose running total reaches the
			// draw: with chances 1 and 3 the sum is 4, and a draw of 2.5 passes 1 and stops at 4,
			// picking the second variant.
			float randomValue = Random.Range(0, animVariantsSummChance);
			float pastValue = 0;
            foreach (AnimVariation av in attackVariants)
			{
				pastValue+=av.clipChance;
				if( pastValue >= randomValue )
				{
					AnimCrossFade(av.clip.name, 0.1f);
					break;
				}
			}
		}
		else
			AnimCrossFade(attack.name, 0.1f);

        // The modifier is added with value 0 in Multiply mode and removed in Update once
        // SameAttackIsPlaying turns false.
        if (!_checkAttackPlaying)
        {
            _checkAttackPlaying = true;

            if (_behCtrl != null)
            {
                _behCtrl.AddSpeedModifer(0, SpeedModiferMode.Multiply);
            }
        }
		
	}

	public bool SameAttackIsPlaying()
	{
		// Counts as an attack if the main attack clip or any variant is playing on anim.
		if( attack != null && anim.IsPlaying(attack.name) )
			return true;
		
		foreach( AnimVariation av in attackVariants )
		{
			if( anim.IsPlaying(av.clip.name) )
				return true;
		}
		return false;
	}
	
		
	public void StopAllAtack()
	{
		if( SameAttackIsPlaying() )
		{
			// If the main attack is playing, only that clip is stopped; otherwise each variant
			// that is playing is stopped.
			if( attack != null && anim.IsPlaying( attack.name ) )
				AnimStop(attack.name);
			else if( attackVariants.Length > 0 )
			{
				foreach( AnimVariation av in attackVariants )
				{
					if( anim.IsPlaying( av.clip.name ) )
						AnimStop(av.clip.name);
				}
			}
		}
	}

	#endregion
	
    void Start () 
	{
		// Sets speed and layer on anim and sub-animations for each clip; Attack needs the chance
		// sum that ApplyAttackVariansAnim computes here.
		ApplyRunAnim();
		ApplyRunFastAnim();
		ApplyIdleAnim();
		ApplyAttackAnim();
		ApplyAttackVariansAnim();
		
		_behCtrl = (gameObject.GetComponentInChildren(typeof(BehaviourCtrl)) as BehaviourCtrl);
		Transform testTransform = transform;
		// No BehaviourCtrl in this object or its children, so walk up the parents until one is
		// found or the root is reached.
		while(_behCtrl == null && (testTransform.parent != null))
		{
			testTransform = testTransform.parent;
			_behCtrl = (testTransform.GetComponent(typeof(BehaviourCtrl)) as BehaviourCtrl);
		}
		
		// AlwaysAnimate keeps clips advancing while the object is off screen.
		anim.cullingType = AnimationCullingType.AlwaysAnimate;
	}

	public void SetRunAnimation(AnimationClip clip, float runAnimSpeed, Vector2 runAnimSpeedBorders, float runSpeed)
	{
		if( run != null )
		{
			// The old clip is stopped before it is replaced, so it does not keep playing on its
			// layer.
			anim.Stop(run.name);
			if( subAnims!=null )
				foreach(var animation in subAnims) animation.Stop(run.name);	
		}
		
		run = clip;
		this.runAnimSpeed	 = runAnimSpeed;
		this.runAnimSpeedBorders  = runAnimSpeedBorders;
		this.runSpeed		 = runSpeed;
		
		ApplyRunAnim();
	}

	protected void ApplyRunAnim()
	{
		anim[run.name].speed      = runAnimSpeed;
		// Locomotion clips sit on layer 0, beneath the attack clips on layer 100.
		anim[run.name].layer	  = 0;
		if( subAnims!=null )
			foreach(var animation in subAnims) 
			{
				animation[run.name].speed   = runAnimSpeed;
				animation[run.name].layer   = 0;			
			}
	}
	
	public void SetRunFastAnimation(AnimationClip clip, float runFastAnimSpeed, Vector2 runFastAnimSpeedBorders, float runFastSpeed)
	{
		if( runFast != null )
		{
			anim.Stop(runFast.name);
			if( subAnims!=null )
				foreach(var animation in subAnims) animation.Stop(runFast.name);	
		}
		
		runFast = clip;
		this.runFastAnimSpeed	 = runFastAnimSpeed;
		this.runFastAnimSpeedBorders  = runFastAnimSpeedBorders;
		this.runFastSpeed		 = runFastSpeed;

		ApplyRunFastAnim();
	}
	
	protected void ApplyRunFastAnim()
	{
		if( runFast==null ) return;
		
		anim[runFast.name].speed = runFastAnimSpeed;
		anim[runFast.name].layer	  = 0;
		if( subAnims!=null )
			foreach(var animation in subAnims) 
			{
				animation[runFast.name].speed   = runFastAnimSpeed;
				animation[runFast.name].layer   = 0;			
			}		
	}
	
	public void SetIdleAnimation(AnimationClip clip, float idleAnimSpeed)
	{
		if( idle != null )
		{
			anim.Stop(idle.name);
			if( subAnims!=null )
				foreach(var animation in subAnims) animation.Stop(idle.name);	
		}
		
		idle = clip;
		this.idleAnimSpeed	 = idleAnimSpeed;
		
		ApplyIdleAnim();
	}
	
	protected void ApplyIdleAnim()
	{
		anim[idle.name].speed = idleAnimSpeed;
		anim[idle.name].layer	  = 0;
		if( subAnims!=null )
			foreach(var animation in subAnims) 
			{
				animation[idle.name].speed   = idleAnimSpeed;
				animation[idle.name].layer   = 0;			
			}		
	}
	
	public void SetAttackAnimation(AnimationClip clip, float attackAnimSpeed, bool loopAttackAnim)
	{
        if (attack != null)
		{
			anim.Stop(attack.name);
			if( subAnims!=null )
				foreach(var animation in subAnims) animation.Stop(attack.name);	
		}
		
		attack = clip;
		this.attackAnimSpeed		 = attackAnimSpeed;
		this.loopAttackAnim			 = loopAttackAnim;
		
		ApplyAttackAnim();
	}
	
	protected void ApplyAttackAnim()
	{
		if( attack==null ) return;
		
		anim[attack.name].speed = attackAnimSpeed;
		// Layer 100 is above locomotion on layer 0, so attack clips take weight first while they
		// play.
		anim[attack.name].layer	  = 100;
		if( subAnims!=null )
			foreach(var animation in subAnims) 
			{
				animation[attack.name].speed   = attackAnimSpeed;
				animation[attack.name].layer   = 100;			
			}
	}
	
	public void SetAttackVariansAnimation(AnimVariation[] attackVariants)
	{
		if( this.attackVariants != null )
		{
			foreach(AnimVariation av in this.attackVariants)
			{
				if( av == null ) continue;
				
				anim.Stop(av.clip.name);
				
				if( subAnims!=null )
					foreach(var animation in subAnims) animation.Stop(av.clip.name);	
			}
		}
		
		this.attackVariants = attackVariants;
		ApplyAttackVariansAnim();
	}
	
	protected void ApplyAttackVariansAnim()
	{
		if( attackVariants==null ) return;
		
		// Reset before summing, so reapplying or swapping variants does not add to an old total.
		animVariantsSummChance = 0f;
		foreach(var attackVariant in attackVariants) 
		{
			anim[attackVariant.clip.name].speed = attackVariant.clipSpeed;
			anim[attackVariant.clip.name].layer	  = 100;
			
			animVariantsSummChance += attackVariant.clipChance;
				
			if( subAnims!=null )
				foreach(var animation in subAnims) 
				{
					animation[attackVariant.clip.name].speed = attackVariant.clipSpeed;
					animation[attackVariant.clip.name].layer = 100;
				}
		}		
	}
	
	
	
    public void PlayAnim(string clipName)
	{
		PlayAnim(anim.GetClip(clipName));
	}
		
	public void PlayAnim( AnimationClip clip )
	{
		// A null clip, such as a name that was not found by GetClip above, is ignored.
		if( clip==null ) return;
		
		AnimCrossFade(clip.name, 0.1f);
	}
	
	public void StopAnim(string clipName)
	{
		StopAnim(anim.GetClip(clipName));
	}
	
	public void StopAnim( AnimationClip clip )
	{
		if( clip==null ) return;
		
		AnimStop(clip.name);
	}
	
	public void AnimateDead()
	{
		if( deadClip==null ) return;

		_deadAnimation = true;
		// Detaches from the parent so the corpse stays in world space.
		transform.parent = null;
		anim.Stop();
		AnimCrossFade(deadClip.name, 0.3f);
		_deadTime = Time.time;
	}
	
	bool UpdateDeadAnimation()
	{
		if( !_deadAnimation )
			return false;
		
		// After the death clip ends, the body sinks at one unit per second.
		if( !anim.isPlaying )
			transform.position += Vector3.down * Time.deltaTime;
		
		// The object is destroyed five seconds after AnimateDead, whether or not the clip has
		// ended.
		if( Time.time - _deadTime > 5f )
			Destroy(gameObject);
		
		return true;
	}
	
    void Update () 
	{
		if( PauseCtrl.pause )
            return;

		// Returns before the parent-based velocity code below, which matters because AnimateDead
		// clears the parent.
		if( UpdateDeadAnimation() )
			return;

        // Attack has finished, so the speed modifier registered in Attack is removed.
        if (_checkAttackPlaying && !SameAttackIsPlaying())
		{
			_checkAttackPlaying = false;
			if (_behCtrl != null)
            {
                _behCtrl.RemoveSpeedModifer(0, SpeedModiferMode.Multiply);
            }
        }
		
		// Velocity comes from the position change since the last frame, not from physics.
		velocity = (transform.position - lastPosition)/Time.deltaTime;

        // Converted into the parent's space with height removed, so only horizontal motion counts.
        localVelocity = transform.parent.InverseTransformDirection(velocity);
        localVelocity.y = 0;

        speed = localVelocity.magnitude;
        angle = MathFS.HorizontalAngle(localVelocity);

        lastPosition = transform.position;


        // Below one unit per second the object is treated as standing: it plays idle and freezes
        // the caterpillar clip.
        if (speed < 1f)
        {
            AnimCrossFade(idle.name, 0.33f);
			
			if( tankCaterpillarAnim!=null)
				tankCaterpillarAnim[tankCaterpillarRun.name].speed = 0.0f;
        }
        else
        {
            if (speed >= runFastSpeed && runFast != null)
			{
				// Playback speed is recomputed only when speed changed since the last frame.
				if(speed != prevSpeed) calculateRunFastAnimSpeed(speed);
                AnimCrossFade(runFast.name, 0.33f);
			}
            else
			{
				if(speed != prevSpeed) calculateRunAnimSpeed(speed);
                AnimCrossFade(run.name, 0.33f);
			}

			if(speed != prevSpeed) calculateTankCaterpillarRunAnimSpeed(speed);
			
			if( tankCaterpillarAnim!=null)
			{
				// Normalized time is the elapsed time divided by the clip length; the remainder
				// modulo 1 is the fraction of the current loop. For example, 2.5s into a 1s clip
				// gives 0.5, which each UV animator uses to slide the track texture.
				float time = tankCaterpillarAnim[tankCaterpillarRun.name].time / tankCaterpillarAnim[tankCaterpillarRun.name].length;
				time %= 1.0f;
				
				foreach( var animator in caterpillarUVAnimators)
				{
					animator.SlideByRelativ( time );
				}
			}
        }
		
		prevSpeed = speed;
    }

	
	private void calculateRunAnimSpeed(float speed)
	{
		//run
		anim[run.name].speed = Mathf.Clamp(speed / runSpeed * runAnimSpeed, runAnimSpeedBorders.x, runAnimSpeedBorders.y);
	}
	
	private void calculateRunFastAnimSpeed(float speed)
	{
		anim[runFast.name].speed = Mathf.Clamp(speed / runFastSpeed * runFastAnimSpeed, runFastAnimSpeedBorders.x, runFastAnimSpeedBorders.y);
	}
	
	private void calculateTankCaterpillarRunAnimSpeed(float speed)
	{
		if( tankCaterpillarAnim==null) return;
		
		// With the defaults, speed 3 gives 3 / 2 * 1 = 1.5, which is clamped to the maximum of 1.
		float speedValue = Mathf.Clamp(speed / tankCaterpillarRunSpeed * tankCaterpillarRunAnimSpeed, tankCaterpillarRunAnimSpeedBorders.x, tankCaterpillarRunAnimSpeedBorders.y);
		tankCaterpillarAnim[tankCaterpillarRun.name].speed = speedValue;
	}

	/// <summary>
	/// Stop, CrossFade and Blend go to anim and each non-null sub-animation, so all of them stay on
	/// the same clip.
	/// </summary>
	void AnimStop(string name)
	{
		anim.Stop(name);
		if( subAnims!=null )
		foreach(var animation in subAnims) 
		{
			if( animation==null ) continue;
			
			animation.Stop(name);						
		}			
	}
	
	void AnimCrossFade(string name, float fadeLength)
	{
		anim.CrossFade(name, fadeLength);
		if( subAnims!=null )
		foreach(var animation in subAnims) 
		{
			if( animation==null ) continue;
			
			animation.CrossFade(name, fadeLength);						
		}
	}
	
	void AnimBlend(string name)
	{
		anim.Blend(name);
		if( subAnims!=null )
		foreach(var animation in subAnims) 
		{
			if( animation==null ) continue;
			
			animation.Blend(name);						
		}
	}
}
