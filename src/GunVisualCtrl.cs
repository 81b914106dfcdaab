/*
 * Rates a gun specification in stars and dresses the gun model to match: its non-particle
 * renderers get a material picked by star count, and an effect prefab is spawned at a
 * star-specific anchor.
 */
using UnityEngine;

public class GunVisualCtrl : MonoBehaviour
{
	public Material[] materialsByStars;
	public GameObject[] fxPrefabByStars;
	public Transform[] fxPosByStars;
	
	private GameObject _fx;
	
	/// <summary>
	/// Damage counts double: each stat's distance from its prototype minimum is divided by that
	/// stat's range, so a stat at its maximum adds 1, or 2 for damage. E.g. damage halfway, clip
	/// size at minimum and reload time at maximum give 1+0+1 = 2 points, and 2*1.08+0.1 = 2.26
	/// floors to 2 stars. All three at maximum give 4*1.08+0.1 = 4.42, which is 4 stars.
	/// </summary>
	public static int CalculateStars(GunController.SpecificGun gunSpecification)
	{
        GunController.Prototype proto = GunController.GetGunPrototype(gunSpecification);

		float starsPoints = 2f * Mathf.Abs( gunSpecification.damage - proto.damageMin) / Mathf.Abs(proto.damageMax - proto.damageMin);
		starsPoints += Mathf.Abs((float)gunSpecification.clipSize - proto.clipSizeMin) / Mathf.Abs(proto.clipSizeMax - proto.clipSizeMin);
		starsPoints += Mathf.Abs((float)gunSpecification.reloadTime - proto.reloadTimeMin) / Mathf.Abs(proto.reloadTimeMax - proto.reloadTimeMin);
		return Mathf.FloorToInt(starsPoints * 1.08f + .1f);
	}
	
	public void LoadGun(GunController.SpecificGun gunSpecification)
	{
		int stars = CalculateStars(gunSpecification);

        if (materialsByStars != null && materialsByStars.Length > 0)
        {
            // Star counts beyond the end of the array use the last material.
            Material m = materialsByStars[Mathf.Clamp(stars, 0, materialsByStars.Length - 1)];
            Renderer[] rs = GetComponentsInChildren<Renderer>();
            foreach (Renderer r in rs)
            {
                if (r.GetComponent<ParticleSystem>() == null)
                {
                    r.material = m;
                }
            }
        }

		
		// At most one effect exists; loading again replaces the previous one.
		if(_fx != null)
		{
			Destroy(_fx);
		}
		
		// No effect is spawned for star counts without a prefab slot. The anchor falls back to
		// this transform when its slot is missing or empty.
		if(fxPrefabByStars != null && fxPrefabByStars.Length > 0 && stars < fxPrefabByStars.Length)
		{
			GameObject fxOrig = fxPrefabByStars[stars];
			if(fxOrig != null)
			{
				Transform pos = fxPosByStars != null && fxPosByStars.Length > 0 && stars < fxPosByStars.Length && fxPosByStars[stars] != null ? fxPosByStars[stars] : transform;
					
				_fx = Instantiate(fxOrig, pos.position, pos.rotation) as GameObject;
				// Parenting makes the effect follow the anchor.
				_fx.transform.parent = pos;
			}
		}
	}
}
