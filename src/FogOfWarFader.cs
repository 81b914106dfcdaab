/*
 * Fades an object's renderers into and out of fog by swapping their materials for transparent
 * copies and stepping the alpha each frame. Setting fade drives a four-state machine: FadeIn
 * lowers alpha to 0 and ends in Hiden, which disables the renderers; FadeOut raises alpha to 1 and
 * ends in Visible, which restores the original materials. Update runs one step per frame and
 * disables the component when a final state is reached, so it costs time only while a fade is in
 * progress. Material copies are collected in Start and refreshed for renderers added later;
 * particle renderers and fog-of-war layer renderers are never included.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections.Generic;

public class FogOfWarFader : MonoBehaviour
{
    /// <summary>
    /// FadeIn means fading into the fog, that is, becoming hidden; FadeOut means fading back to
    /// visible.
    /// </summary>
    private enum State
    {
        Visible = 0,
        FadeIn = 10,
        Hiden = 20,
        FadeOut = 30,
    }

    State state = State.Visible;

    #region Public properties

    /// <summary>
    /// True while the object is hidden or on its way to being hidden.
    /// </summary>
    public bool fade
    {
        get
        {
            return (state == State.Hiden) || (state == State.FadeIn);
        }
        set
        {
            // No further actions required if the flag doesn't change...
            if (value == fade)
            {
                // is chilld was added in runtime
                if (_inited)
                {
                    // With an unchanged value, this picks up renderers added since the last
                    // refresh and runs one Update so they match the current state; for example,
                    // new renderers get disabled when the state is already Hiden.
                    UpdateCache();
                    Update();  // called to correct state
                }
                return;
            }

            // Re-enables Update and shows every cached renderer, so a fade out of Hiden starts
            // from drawn renderers.
            enabled = true;
            Show();

            UpdateCache();
            // Fading to hidden starts from alpha 1 and fading back starts from 0, so a fade
            // reversed midway restarts from the end value rather than from the current alpha.
            SetTransparentShader(value ? 1f : 0f);

            // Setting it to the new mode — alpha transition gonna happen automatically...
            if (value == true)
            {
                state = State.FadeIn;
            }
            else
            {
                state = State.FadeOut;
            }
            // The first alpha step happens immediately.
            Update();
        }
    }
    #endregion

    /// <summary>
    /// If fade was set true before Start, the cache was still empty at that point because
    /// UpdateCache returns early before _inited. Start then jumps straight to Hiden, and the object
    /// is hidden without animation.
    /// </summary>
    void Start()
    {
        SaveCache();
        if (state == State.Visible)
        {
           // There is nothing to animate while visible, so Update stays off until fade is set.
           enabled = false;
        }

        if ((state == State.FadeIn) || (state == State.Hiden))
        {
            state = State.Hiden;
            Update();
        }

        _inited = true;
        
        // An optional child named "shadow" is controlled through showShadow.
        Transform shadowTrans = transform.FindChild("shadow");
        if (shadowTrans != null)
        {
            _shadow = shadowTrans.gameObject;
        }
    }

    private bool _inited = false;
    private GameObject _shadow = null;

    public bool showShadow
    {
        get
        {
            // Reports false when there is no shadow child; the setter does nothing in that case.
            return _shadow == null ? false : _shadow.activeSelf;
        }
        set
        {
            if (_shadow == null)
            {
                return;
            }
            _shadow.SetActive(value);
        }
    }

    /// <summary>
    /// Runs every frame while enabled and is also called directly by the fade setter. At a
    /// fadeSpeed of 0.05, a fade takes about 20 frames to go from one end to the other.
    /// </summary>
    void Update()
    {
        switch (state)
        {
            case State.Visible:
                Show();
                RestoreCache();
                this.enabled = false;
                break;

            case State.FadeIn:
                if (ChangeTransparent(-fadeSpeed) == true)
                {
                    state = State.Hiden;
                }
                break;

            case State.Hiden:
                Hide();
                this.enabled = false;
                break;

            case State.FadeOut:
                if (ChangeTransparent(fadeSpeed) == true)
                {
                    state = State.Visible;
                }
                break;
        }
    }

    /// <summary>
    /// For each renderer, holds the materials read from it, transparent copies of them, and the
    /// subset of copies whose shader was replaced and whose alpha is animated. Copies of materials
    /// with other shaders are unchanged and keep their own alpha. Because this is a struct holding
    /// references, copies of an entry share the same arrays and list.
    /// </summary>
    private struct MaterialCache
    {
        public MaterialCache(Renderer renderer)
        {
            this.renderer = renderer;
            // Reading Renderer.materials gives this renderer its own material instances, which
            // OnDestroy releases together with the transparent copies.
            materials = renderer.materials;
            materialsToChange = new List<Material>();

            Shader transp = Shader.Find("Legacy Shaders/Transparent/Diffuse");

            transparentMats = new Material[materials.Length];
            for (var i = 0; i < transparentMats.Length; i++)
            {
                transparentMats[i] = new Material(materials[i]);
                // changing each material to transparent
                if (transparentMats[i].shader.name == "Mobile/Diffuse" ||
                    transparentMats[i].shader.name == "Mobile/Particles/Alpha Blended")
                {
                    transparentMats[i].shader = transp;
                    materialsToChange.Add(transparentMats[i]);
                }
            }
        }

        public Renderer renderer;
        public Material[] materials;
        public Material[] transparentMats;
        public List<Material> materialsToChange;
    }

    private List<MaterialCache> cache = new List<MaterialCache>();

    void OnDestroy()
    {
        foreach (var mCache in cache)
        {
            foreach (Material m in mCache.materials)
            {
                if (m != null) Destroy(m);
            }
            foreach (Material m in mCache.transparentMats)
            {
                if (m != null) Destroy(m);
            }
        }
    }

    /// <summary>
    /// Rebuilds the cache from the active child renderers, using the same filter as the
    /// invisibility controllers.
    /// </summary>
    private void SaveCache()
    {
        cache.Clear();
      
        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        foreach (var renderer in renderers)
        {
            if (renderer.GetComponent<ParticleSystem>() != null || renderer.gameObject.layer == (int)GameLayers.FOG_OF_WAR)
            {
                continue;
            }
            cache.Add(new MaterialCache(renderer));
        }        
    }

    public void UpdateCache()
    {
        // Before Start has run, SaveCache will collect everything then.
        if(!_inited)
        {
            return;
        }
        // Drops entries whose renderer has been destroyed before adding new ones.
        ValidateCache();

        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        foreach (var renderer in renderers)
        {
            if (renderer.GetComponent<ParticleSystem>() != null || renderer.gameObject.layer == (int)GameLayers.FOG_OF_WAR )
            {
                continue;
            }

            // Renderers already in the cache keep their existing entry and material instances.
            if(CacheHasRenderer(renderer))
            {
                continue;
            }

            MaterialCache mc = new MaterialCache(renderer);
            cache.Add(mc);
            // A renderer added mid-fade joins at the current alpha, so it fades in step with the
            // rest.
            if (state == State.FadeIn || state == State.FadeOut)
            {
                // now it start fading
                SwitchCacheToTransparent(mc, _alpha);
            }
        }        
    }

    private void ValidateCache()
    {
        for(int i = 0; i < cache.Count; i++)
        {
            if(cache[i].renderer == null)
            {
                cache.RemoveAt(i);
                // Steps back so the element that moved into slot i is not skipped.
                i--;
            }
        }
    }

    private bool CacheHasRenderer(Renderer r)
    {
        foreach(MaterialCache mc in cache)
        {
            if (mc.renderer == r)
            {
                return true;
            }
        }
        return false;
    }

    private void RestoreCache()
    {
        foreach (var mCache in cache)
        {
            if (mCache.renderer == null)
            {
                continue;
            }
            // Puts the saved opaque materials back; the transparent copies stay in the cache for
            // the next fade.
            mCache.renderer.materials = mCache.materials;
        }
    }

    /// <summary>
    /// Records the starting alpha and puts every cached renderer on its transparent copies.
    /// </summary>
    private void SetTransparentShader(float currentAlpha)
    {
        _alpha = currentAlpha;
        foreach (var mCache in cache)
        {
            SwitchCacheToTransparent(mCache, _alpha);
        }
    }

    private void SwitchCacheToTransparent(MaterialCache mc, float alpha)
    {
        mc.renderer.materials = mc.transparentMats;
        foreach (Material m in mc.materialsToChange)
        {
            var color = m.color;
            color.a = alpha;
            m.color = color;
        }
    }

    float _alpha = 1;
    float fadeSpeed = .05f;

    bool ChangeTransparent(float value)
    {
        // Clamp01 makes the fade land on exactly 0 or 1, which the return test needs; e.g. from
        // 0.03, a step of -0.05 gives 0 instead of -0.02.
        _alpha = Mathf.Clamp01(_alpha + value);

        foreach (MaterialCache mCache in cache)
        {
            foreach (Material m in mCache.materialsToChange)
            {
                var color = m.color;
                color.a = _alpha = _alpha;
                m.color = color;
            }
        }
        return _alpha == 0 || _alpha == 1;
    }

    /// <summary>
    /// Only cached renderers are switched, and destroyed ones are skipped.
    /// </summary>
    void Hide()
    {
        foreach (var mCache in cache)
        {
            if (mCache.renderer != null)
            {
                mCache.renderer.enabled = false;
            }
        }
    }

    void Show()
    {
        foreach (var mCache in cache)
        {
            if (mCache.renderer != null)
            {
                mCache.renderer.enabled = true;
            }
        }
    }

}
