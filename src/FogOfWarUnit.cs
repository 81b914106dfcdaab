/*
 * Puts a unit into or out of fog of war by testing, each frame, whether any registered vision
 * circle or plane reaches it. The result goes to the IInvisible component on this object or its
 * children through MakeFogOfWarInvisible, only when the fog state changes, and onFogOfWarInvisible
 * listeners are told of each change. Player units are skipped while respawning. Find locates the
 * FogOfWarUnit for an object in its own hierarchy or among its ancestors.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(IInvisible))]
public class FogOfWarUnit : MonoBehaviour
{
    public delegate void OnFogOfWarInvisible(bool invisible);
    /// <summary>
    /// Called with true when the unit enters fog and with false when it leaves.
    /// </summary>
    public OnFogOfWarInvisible onFogOfWarInvisible;

    /// <summary>
    /// Radius to generate FogStatus for renderers, must corresponds (enabled or diactivated) sattus for them!
    /// </summary>
	public float radius;
    IInvisible invs;
    Player player;
	// Use this for initialization
	void Start ()
    {
        // Searches this object first, then its children.
        invs = GetComponentInChildren(typeof(IInvisible)) as IInvisible;
        player = GetComponent<Player>();
        // Non-player objects get their fog state in Start instead of waiting for the first Update.
        if (player == null)
        {
            Update();
        }
	}

    // Update is called once per frame
    void Update()
    {
        if (player != null && player.IsRespawning())
        {
            return;
        }
        MakeInvisible(!IsVisible(transform.position, radius));
	}

    /// <summary>
    /// Uses a strict 2D test: with a circle radius of 10 and a unit radius of 1, a distance of 10.5
    /// is visible but 11 is not. Circles are checked before planes, and the first hit returns.
    /// </summary>
    public static bool IsVisible(Vector3 pos, float radius)
    {
        foreach (FogOfWarCircleVision circle in FogOfWarCircleVision.Circles)
        {
            if (MathFS.Distance2D(circle.transform.position, pos) < circle.visibleRadius + radius)
            {
                return true;
            }
        }
        foreach (FogOfWarPlaneVision p in FogOfWarPlaneVision.planes)
        {
            if (p.Contains(pos, radius))
            {
                return true;    
            }
        }
        return false;
    }

    /// <summary>
    /// Acts only when the fog state changes, so the callback fires once per transition rather than
    /// every frame.
    /// </summary>
    protected void MakeInvisible(bool value)
    {
        if (value)
        {
            if (!invs.isFogOfWarInvisible)
            {
                invs.MakeFogOfWarInvisible(true);
                if (onFogOfWarInvisible != null)
                {
                    onFogOfWarInvisible(value);
                }

            }
        }
        else if (invs.isFogOfWarInvisible)
        {
            invs.MakeFogOfWarInvisible(false);
            if (onFogOfWarInvisible != null)
            {
                onFogOfWarInvisible(value);
            }
        }
    }

    /// <summary>
    /// Looks in obj and its children first; failing that, it walks up the parents, checking each
    /// parent object itself but not that parent's other children. Returns null for a null obj or
    /// when nothing is found.
    /// </summary>
    public static FogOfWarUnit Find(GameObject obj)
    {
        if (obj == null)
        {
            return null;
        }

        FogOfWarUnit invis = obj.GetComponentInChildren(typeof(FogOfWarUnit)) as FogOfWarUnit;
        if (invis == null)
        {
            GameObject current = obj;
            while (current.transform.parent != null)
            {
                current = current.transform.parent.gameObject;
                invis = current.GetComponent(typeof(FogOfWarUnit)) as FogOfWarUnit;
                if (invis != null)
                {
                    break;
                }
            }
        }
        return invis;
    }
}
