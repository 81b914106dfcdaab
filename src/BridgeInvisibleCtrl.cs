/*
 * Hides or shows a bridge object hierarchy from two independent sources: a counter of invisibility
 * requests and a fog-of-war flag. Both IInvisible entry points record the request, call
 * UpdateVisibility right away and then set needUpdate, so LateUpdate reapplies the state at the
 * end of the frame. Plain renderers under targetIerarchy, or under this object when it is unset,
 * are switched directly, while particle effects are switched through IInvisibleChild components.
 * Fog of war takes precedence over the counter: while it is set, particles are hidden and
 * renderers are hidden only if saveInFog is false.
 */
using UnityEngine;

public class BridgeInvisibleCtrl : MonoBehaviour, IInvisible
{
    public GameObject targetIerarchy;

    /// <summary>
    /// Set by every IInvisible call and cleared only when UpdateVisibility runs its non-fog branch,
    /// so while fogged LateUpdate reapplies the state every frame.
    /// </summary>
    private bool needUpdate;
    /// <summary>
    /// Number of outstanding MakeInvisible(true) requests; the object counts as invisible while it
    /// is above zero.
    /// </summary>
    private int _invisibleCounter;
    private bool _fogOfWarInvisible;
    /// <summary>
    /// Last state pushed to IInvisibleChild components; it starts false, so a first show request
    /// skips the child walk.
    /// </summary>
    private bool _lastParticleInvis;
    /// <summary>
    /// When true, fog of war hides only particle children and leaves the mesh renderers in their
    /// current state.
    /// </summary>
    public bool saveInFog = true;

    #region IInvisible

    /// <summary>
    /// Calls nest, so each true must be matched by a false. E.g. two true calls give counter 2; one
    /// false drops it to 1 with no visual change, and a second brings it to 0 and shows the object.
    /// ignoreCounter forces the reset to 0 on the first false.
    /// </summary>
    public void MakeInvisible(bool invisible, bool ignoreCounter = false)
    {
        if (invisible)
        {
            _invisibleCounter++;
            UpdateVisibility();
        }
        else
        {
            _invisibleCounter--;
            if (_invisibleCounter <= 0 || ignoreCounter)
            {
                // Clamping stops surplus false calls from driving the counter negative, which
                // would leave a later true call with no effect.
                _invisibleCounter = 0;
                UpdateVisibility();
            }
        }
        needUpdate = true;
    }

    public bool isInvisible
    {
        get
        {
            return _invisibleCounter > 0;
        }
    }

    public void MakeFogOfWarInvisible(bool invisible)
    {
        _fogOfWarInvisible = invisible;
        UpdateVisibility();
        needUpdate = true;
    }

    public bool isFogOfWarInvisible
    {
        get
        {
            return _fogOfWarInvisible;
        }
    }

    #endregion IInvisible

    void LateUpdate()
    {
        if(!needUpdate)
        {
            return;
        }
        UpdateVisibility();
    }

    void UpdateVisibility()
    {
        // This branch returns before needUpdate is cleared and does not use the counter; once fog
        // lifts, the branch below restores renderers and particles according to the counter.
        if (isFogOfWarInvisible)
        {
            if (!saveInFog)
            {
                MakeRendere(true);
            }
            MakeParticle(true);
            return;
        }
        if (isInvisible)
        {
            MakeParticle(true);
            MakeRendere(true);
        }
        else
        {
            MakeParticle(false);
            MakeRendere(false);
        }

        needUpdate = false;
    }

    void MakeParticle(bool invisible)
    {
        // Skips the hierarchy search when the state has not changed.
        if(invisible == _lastParticleInvis)
        {
            return;
        }
        if (invisible)
        {

            // Passing true includes inactive children, so particle objects that are switched off
            // still receive the state.
            IInvisibleChild[] childs = (targetIerarchy == null ? gameObject : targetIerarchy).GetComponentsInChildren<IInvisibleChild>(true);
            if (childs != null && childs.Length > 0)
            {
                foreach (IInvisibleChild c in childs)
                {
                    if (c != null)
                    {
                        c.MakeInvisible(true);
                    }
                }
            }
        }
        else
        {
            IInvisibleChild[] childs = (targetIerarchy == null ? gameObject : targetIerarchy).GetComponentsInChildren<IInvisibleChild>(true);
            if (childs != null && childs.Length > 0)
            {
                foreach (IInvisibleChild c in childs)
                {
                    if (c != null)
                    {
                        c.MakeInvisible(false);
                    }
                }
            }
        }
        _lastParticleInvis = invisible;
    }

    void MakeRendere(bool invisible)
    {
        if (invisible)
        {
            // Only renderers on active objects are collected here, unlike the child search in
            // MakeParticle.
            Renderer[] renders = (targetIerarchy == null ? gameObject : targetIerarchy).GetComponentsInChildren<Renderer>();

            foreach (Renderer r in renders)
            {
                // Particle renderers are left to IInvisibleChild, and fog-of-war layer objects are never
                // toggled here.
                if (r.GetComponent<ParticleSystem>() != null || r.gameObject.layer == (int)GameLayers.FOG_OF_WAR  )
                {
                    continue;
                }
                r.enabled = false;
            }
        }
        else
        {
            Renderer[] renders = (targetIerarchy == null ? gameObject : targetIerarchy).GetComponentsInChildren<Renderer>();

            foreach (Renderer r in renders)
            {
                if (r.GetComponent<ParticleSystem>() != null || r.gameObject.layer == (int)GameLayers.FOG_OF_WAR )
                {
                    continue;
                }
                r.enabled = true;
            }
        }
    }
}
