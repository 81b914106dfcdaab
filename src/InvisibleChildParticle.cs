/*
 * Defines the IInvisibleChild hook, whose base MakeInvisible does nothing, and a particle
 * implementation that hides and shows the renderers it found enabled at Awake.
 */
using UnityEngine;
using System.Collections.Generic;

public class IInvisibleChild : MonoBehaviour
{
	public virtual void MakeInvisible(bool invisible)
	{

	}
}

public class InvisibleChildParticle : IInvisibleChild
{
	void Awake ()
   	{
	 	_ps = GetComponent<ParticleSystem>();
		if(_ps == null)
		{
			Debug.LogError("HASNOT PARTICLE SYSTEM!: "+gameObject.name);
		}

        // Only renderers that are enabled at Awake are recorded, including those on inactive
        // objects; renderers that are disabled at that moment are never switched on by this
        // component.
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
        {
			if(r.enabled)
			{
				renders.Add(r);
			}
        }
    }
	
	private ParticleSystem _ps;
	
    public override void MakeInvisible(bool invisible)
    {
        // Repeated calls with the same value do nothing.
        if (_invisible != invisible)
        {
            _invisible = invisible;
            foreach (Renderer r in renders)
            {
                r.enabled = !_invisible;
            }
        }
    }

    

    private bool _invisible;
    protected List<Renderer> renders = new List<Renderer>();
}
