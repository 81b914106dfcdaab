/*
 * Base class for IInvisible components. The counted invisibility calls do nothing here and always
 * report not invisible, so subclasses override them, while fog of war is handled fully in this
 * class. Setting the fog flag immediately enables or disables active child renderers and
 * projectors, with no deferred reapplication in LateUpdate.
 */
using UnityEngine;

public class IInvisibleMonoBehaviour : MonoBehaviour, IInvisible
{
    protected FogOfWarUnit fogOfWar;
    protected int _invisibleCounter;
    protected bool _fogOfWarInvisible;

    #region IInvisible

    /// <summary>
    /// Does nothing in the base; counted hiding is left to overrides.
    /// </summary>
    public virtual void MakeInvisible(bool invisible, bool ignoreCounter = false)
    {

    }

    public virtual bool isInvisible
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Unlike the counter, one call sets or clears the fog state, and repeated true calls do not
    /// stack.
    /// </summary>
    public virtual void MakeFogOfWarInvisible(bool invisible)
    {
        _fogOfWarInvisible = invisible;
        UpdateVisibility();
    }

    public virtual bool isFogOfWarInvisible
    {
        get
        {
            return _fogOfWarInvisible;
        }
    }

    #endregion IInvisible


    protected virtual void UpdateVisibility()
    {
        // Particle renderers and fog-of-war layer objects are skipped, as in the other controllers.
        // Projectors are toggled too so that projected decals hide with the model.
        if (isFogOfWarInvisible)
        {
            // Only children on active objects are collected, so objects activated later keep
            // whatever renderer state they had.
            Renderer[] renders = GetComponentsInChildren<Renderer>();

            foreach (Renderer r in renders)
            {
                if (r.GetComponent<ParticleSystem>() != null || r.gameObject.layer == (int)GameLayers.FOG_OF_WAR )
                {
                    continue;
                }
                r.enabled = false;
            }

            // Projectors are not filtered: every active projector under this object follows the
            // fog state.
            Projector[] projectors = GetComponentsInChildren<Projector>();
            foreach (Projector g in projectors)
            {
                g.enabled = false;
            }
        }
        else
        {
            
            Renderer[] renders = GetComponentsInChildren<Renderer>();

            foreach (Renderer r in renders)
            {
                if (r.GetComponent<ParticleSystem>() != null || r.gameObject.layer == (int)GameLayers.FOG_OF_WAR )
                {
                    continue;
                }
                r.enabled = true;
            }

            Projector[] projectors = GetComponentsInChildren<Projector>();
            foreach (Projector g in projectors)
            {
                g.enabled = true;
            }
        }
    }
}
