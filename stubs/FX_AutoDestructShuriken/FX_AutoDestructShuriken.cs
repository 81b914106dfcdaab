// Stand-in for the FX_AutoDestructShuriken effect-pack script (not shipped): stops an effect and destroys it once its particles are gone.
using UnityEngine;

/// <summary>Watches the ParticleSystems under its object and destroys the object when none is alive.</summary>
public class FX_AutoDestructShuriken : MonoBehaviour
{
	/// <summary>Stops every ParticleSystem under fx emitting; fx is destroyed when the last particle dies.</summary>
	public static void StopParticle(GameObject fx)
	{
		foreach (var ps in fx.GetComponentsInChildren<ParticleSystem>(true)) ps.Stop();
		if (fx.GetComponent<FX_AutoDestructShuriken>() == null) fx.AddComponent<FX_AutoDestructShuriken>();
	}

	void Update()
	{
		foreach (var ps in GetComponentsInChildren<ParticleSystem>(true))
			if (ps.IsAlive(true)) return;
		Destroy(gameObject);
	}
}
