/*
 * Controls the visibility of a capture point and its children by combining a counter of
 * invisibility requests with a fog-of-war flag. Each IInvisible call applies the state immediately
 * and flags LateUpdate to reapply it at frame end. Renderers are switched directly, and particle
 * effects are switched through IInvisibleChild components found under this object. Under fog of
 * war only particle children are hidden; the fog branch never changes mesh renderers.
 */
using UnityEngine;

public class CapturePointInvisibleCtrl : MonoBehaviour, IInvisible
{
    /// <summary>
    /// Cleared only by the non-fog path of UpdateVisibility, so LateUpdate keeps reapplying the
    /// state while fog is set.
    /// </summary>
    private bool needUpdate;
    /// <summary>
    /// Outstanding hide requests; the point is visible at zero, and a show request that reaches
    /// zero or below resets it to exactly zero.
    /// </summary>
    private int _invisibleCounter;
    private bool _fogOfWarInvisible;
    private bool _lastParticleInvis;

    #region IInvisible

    /// <summary>
    /// Requests nest: three true calls need three false calls before the point reappears, unless
    /// ignoreCounter is passed, which resets the counter to zero at once.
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
        // Fog takes precedence over the counter and hides only particles; when fog clears, the
        // branch below restores renderers and particles according to the counter.
        if (isFogOfWarInvisible)
        {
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
        // _lastParticleInvis starts false, so a first show request does no work; after that,
        // children are walked only when the state changes.
        if(invisible == _lastParticleInvis)
        {
            return;
        }
        if (invisible)
        {
            // Passing true includes inactive children.
            IInvisibleChild[] childs = GetComponentsInChildren<IInvisibleChild>(true);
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
            IInvisibleChild[] childs = GetComponentsInChildren<IInvisibleChild>(true);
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
            // Without the includeInactive flag, only renderers on active objects are switched.
            Renderer[] renders = GetComponentsInChildren<Renderer>();

            foreach (Renderer r in renders)
            {
                // Particle renderers are handled through IInvisibleChild instead; fog-of-war layer objects
                // are always left untouched.
                if (r.GetComponent<ParticleSystem>() != null || r.gameObject.layer == (int)GameLayers.FOG_OF_WAR )
                {
                    continue;
                }
                r.enabled = false;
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
        }
    }
}
