/*
 * Rocket that flies a randomly bowed three-point spline from its spawn position to destination,
 * with the spline's Duration set to lifeTime, and explodes once within 0.2 of destination. Explode
 * damages every unit within damageRadius that the owner can damage, unless itsFacke is set. It
 * also spawns an optional effect when the rocket isn't invisible or hidden by fog, then destroys
 * the rocket. The spline's root object lives outside the rocket and is destroyed with it in
 * OnDestroy.
 */
using UnityEngine;

public class TowerRocketProjectile: ProjectileBasic {
	
	GameObject splineRoot;

	Vector3 direction;
	public float damageRadius = 5;

	public bool explodeOnHealthOnly;

	public GameObject explosionEffect;
	
	protected override void Start() {
		
		base.Start ();
		
		direction = destination - transform.position;
		direction.Normalize ();
		
		transform.rotation = Quaternion.LookRotation(direction);		
		
		SplineController spline = GetComponent<SplineController>();
		splineRoot = GenerateSpline ();
		spline.Duration = lifeTime;
		spline.SetSplineRoot(splineRoot);
		spline.debugDraw = true;

	}
	
	/// <summary>
	/// Builds a start point at the rocket facing destination, a midpoint and an end point at
	/// destination facing away from the midpoint, all under a new root.
	/// </summary>
	GameObject GenerateSpline(){
		
		GameObject root = new GameObject();
		root.transform.position = transform.position;
		
		Vector3 vector = destination - transform.position;
		
		GameObject cPoint = new GameObject();
		cPoint.name = "1";
		cPoint.transform.position = transform.position;
		cPoint.transform.rotation = Quaternion.LookRotation(direction);
		cPoint.transform.parent = root.transform;
		
		GameObject point = new GameObject();
		point.name = "2";
		Vector3 halfVector = vector / 2;
		// Lifts the midpoint off the straight line: x and z move by 0.2 to 1, y by 0.2 up to half
		// the path length clamped to 0.2–4; e.g. a 10-unit path allows 0.2 to 4, a 1-unit path 0.2
		// to 0.5.
		halfVector += new Vector3(Random.Range(0.2f, 1), Random.Range(0.2f, Mathf.Clamp(vector.magnitude / 2, 0.2f, 4)), Random.Range(0.2f, 1));
		point.transform.position = transform.position + halfVector;
		point.transform.LookAt(destination);
		point.transform.parent = root.transform;
		
		GameObject eCPoint = new GameObject();
		eCPoint.name = "3";
		eCPoint.transform.position = destination;
		eCPoint.transform.rotation = Quaternion.LookRotation(eCPoint.transform.position - point.transform.position);
		eCPoint.transform.parent = root.transform;
		
		return root;
	}
	
	protected override void OnDestroy() {
		
		base.OnDestroy ();
		
		// The root was never parented to the rocket, so it has to be destroyed here.
		if (splineRoot != null) {
			Destroy(splineRoot);
		}
		
	}
	
	public override void Explode() {
		
		base.Explode ();
		
		if (!itsFacke) {
			UnitBase ownerDamage = UnitBase.Find (who);
			
			if (ownerDamage != null) {
				
				FireCtrlBase.DoDamage ((UnitBase target) => 
				{
					// Range is measured from the explosion to each unit's transform position, not
					// to its collider.
					if( ( Vector3.Distance (transform.position, target.transform.position) < damageRadius ) && target.CanDamageFrom (ownerDamage))
						if (target.Damage (CalculateDamage (target.health, ref custom), ownerDamage,custom)) 
						{
							ApplyAffectorsTo (target.gameObject);
							PlayHitSound (target, 0f);
						}
				}, true, true, true, true);
						
			}
		}

		if (explosionEffect && !isInvisible && !isFogOfWarInvisible) {
			Spawner.Spawn (explosionEffect, transform.position, new Quaternion (0, 0, 0, 0));

		}
		
		Spawner.Destroy (gameObject);
		
	}
	
	void Update () {
		
		float distance = Vector3.Distance(destination, transform.position);

		if ( distance < 0.2f ) {
			Explode();
		}
		
	}
}
