/*
 * Moves a projectile along its forward axis every frame and hands it to Spawner.Destroy once its
 * remaining travel falls below its size. Fog of war can hide its renderers that are neither
 * particle systems nor on the fog layer. Ordinary invisibility has no effect and always reports
 * visible.
 */
using UnityEngine;

public class Bullet : MonoBehaviour, IInvisible
{
	#region Bullet fields
	public float speed = 10.0f;
	public float lifeTime = 0.5f;
	/// <summary>
	/// Remaining travel distance, reduced by the distance moved each frame.
	/// </summary>
	public float dist = 10000.0f;

	private Transform tr;

	private float spawnTime;
	public float size;
	#endregion
	#region invisibility
	private FogOfWarUnit fogOfWar = null;
	
	
	private int _invisibleCounter = 0;
	private bool _fogOfWarInvisible = false;
	#endregion
	
	void OnEnable()
	{
		// OnEnable runs each time the object is enabled, so the cached transform and spawn time
		// are refreshed then.
		tr = transform;
		spawnTime = Time.time;
	}

	void Update()
	{
		tr.position += tr.forward * speed * Time.deltaTime;
		dist -= speed * Time.deltaTime;
		// Example: with speed 10, dist 10000 and size 0.5, the bullet is removed after moving just
		// over 9999.5 units, about 1000 seconds.
		if (dist < size)
		{
			Spawner.Destroy(gameObject);
		}
	}
	#region invisibility
	public void EnableFogOfWar(bool value)
	{
		if(value)
		{
			// Each call with true adds another FogOfWarUnit, and the field keeps only the latest
			// one.
			fogOfWar = this.gameObject.AddComponent<FogOfWarUnit>();
		}
		else
		{
			if(fogOfWar != null)
			{
				Destroy(fogOfWar);
			}
			// Turning fog of war off also forces the renderers back on.
			this.MakeFogOfWarInvisible(false);
		}
	}
	public void MakeInvisible (bool invisible, bool ignoreCounter = false)
	{
	}
	public bool isInvisible
	{
		get
		{
			return false;
		}
	}
	public void MakeFogOfWarInvisible (bool invisible)
	{
		_fogOfWarInvisible = invisible;
		UpdateVisibility();
	}
	public bool isFogOfWarInvisible
	{
		get
		{
			return _fogOfWarInvisible;
		}
	}
	
	void UpdateVisibility()
	{
		if(isFogOfWarInvisible)
		{
			// GetComponentsInChildren includes the bullet's own renderer as well as its
			// children's.
			Renderer[] renders = GetComponentsInChildren<Renderer>();
			foreach (Renderer rend in renders)
			{
				// Particle renderers and fog-of-war layer objects are left untouched in both branches.
				if (rend.GetComponent<ParticleSystem>() != null) continue;
				if (rend.gameObject.layer == (int)GameLayers.FOG_OF_WAR) continue;
				rend.enabled = false;
			}
		}
		else
		{
			Renderer[] renders = GetComponentsInChildren<Renderer>();
			foreach (Renderer rend in renders)
			{
				if (rend.GetComponent<ParticleSystem>() != null) continue;
				if (rend.gameObject.layer == (int)GameLayers.FOG_OF_WAR) continue;
				
				rend.enabled = true;
			}
		}
	}
	#endregion	
}
