/*
 * Feeds a Mecanim Animator from gameplay. ChangeGunType clears four gun bools, sets one of them
 * and fires GunChanged, and it also takes the movement speed that velocity is normalized against.
 * FixedUpdate sends local velocity, from the Rigidbody or from the NavMeshAgent in AIMode, to the
 * animator as velX and velZ. The shooting angle, shot, cast-break and death states map to Animator
 * parameters. Awake must find an Animator in children before the other calls.
 */
using UnityEngine;

public class PlayerAnimationCtrl : PlayerAnimationBase 
{
	protected Animator anim;
	protected Player player;
	protected GunController.Type currentGun;
	protected float gunSpeed;
	public bool AIMode = false;
	public float movmentSmoothTime = 0.1f;
	
	private Vector3 playerVelocity = Vector3.zero;
	private float _angle;


	private void Awake()
	{
		anim = GetComponentInChildren<Animator>();
		player = GetComponent<Player>();
	}
	void Start () 
	{
		// NaN appears to be the field's default, so with no gun chosen before Start the heavy gun
		// is used.
		if( currentGun == GunController.Type.NaN )
			ChangeGunType(GunController.Type.heavy);
	}
	void OnEnable () 
	{
		if( anim == null )
			return;
		
		// Reapplies the gun state when the object is re-enabled; it is skipped only when no
		// Animator was found.
		ChangeGunType(currentGun);
	}
	
	public override void ChangeGunType(GunController.Type	type)
	{
		currentGun = type;
		// Without a Player the normalizing speed is 3.
		if( player != null )
			gunSpeed = player.moveController.baseWalkingSpeed;
		else
			gunSpeed = 3f;
		
		anim.SetBool("gun_Heavy",false);
		anim.SetBool("gun_Middle",false);
		anim.SetBool("gun_Sword",false);
		anim.SetBool("gun_Hands",false);
		
		switch (type) 
		{
		case GunController.Type.heavy:
			anim.SetBool("gun_Heavy",true);
			break;
		case GunController.Type.middle:
			anim.SetBool("gun_Middle",true);
			break;
		case GunController.Type.sword:
			anim.SetBool("gun_Sword",true);
			break;
		case GunController.Type.hand:
			anim.SetBool("gun_Hands",true);
			break;
		// Any other type, including NaN, falls back to the heavy pose.
		default:
			anim.SetBool("gun_Heavy",true);
			break;
		}
		
		anim.SetTrigger("GunChanged");
	}
	
	
	
	public override void MakeShot()
	{
		anim.SetTrigger("MakeShot");
	}
	
	public override void SetShootingDirection (float angle)
	{
		_angle = angle;
		// Maps 0 to 90 degrees onto 0 to 1: 45 gives 0.5, -30 gives 0 and 120 gives 1.
		anim.SetFloat("UpShoting",Mathf.Clamp01( angle / 90f));
	}
	
	public override float shootingDirection
	{
		get{ return _angle; }
		set{ SetShootingDirection(value);}	
	}

	public override void PlayAnim(string parametrName)
	{
		anim.SetTrigger(parametrName);
	}
	
	public override void BreakCast()
	{
		anim.SetTrigger("BreakCast");
	}
		
	private void FixedUpdate()
	{
		Vector3 velocity = transform.InverseTransformDirection( GetComponent<Rigidbody>().velocity ); 
		if(AIMode)
			velocity = transform.InverseTransformDirection( GetComponent<NavMeshAgent>().velocity ); 

		// Raw speed is taken before normalization and sent as the speed parameter.
		float speed = velocity.magnitude;
		
		// Normalized so 1 means base walking speed: a velocity of 6 with gunSpeed 3 becomes 2.
		velocity /= gunSpeed;
		
		
		// Speeding up applies at once, while slowing down is eased over movmentSmoothTime.
		if( velocity.magnitude > playerVelocity.magnitude )
        {
            playerVelocity = velocity;
        }
        else
        {
            playerVelocity = Vector3.SmoothDamp(playerVelocity, velocity, ref playerVelocity, movmentSmoothTime, float.MaxValue, Time.deltaTime);
        }
		
		
		anim.SetFloat("velX", playerVelocity.x);
		anim.SetFloat("velZ", playerVelocity.z);
		anim.SetFloat("speed", speed);
	}
	
	public override bool die	
	{
		get{ return (anim.GetInteger("Die")==0)?false:true; }
		set
		{
			if( value )
				anim.SetInteger("Die", Random.Range(1,3));
			else
				anim.SetInteger("Die", 0);
		}
	}
}
