/*
 * Registers circular vision sources for the local player's team in the static Circles list, which
 * FogOfWarUnit.IsVisible scans to decide what stays out of the fog. A circle's team comes from a
 * Health component found for the object when there is one, otherwise from the team field. Circles
 * of other teams are removed from the list and have their renderers hidden, while own-team circles
 * are added once and shown. Enabling, starting or changing team re-evaluates this, and disabling
 * or destroying the object removes the circle.
 */
using UnityEngine;
using System.Collections.Generic;

public class FogOfWarCircleVision : MonoBehaviour, IFogOfWarShapeVision
{
    public static List<FogOfWarCircleVision> Circles = new List<FogOfWarCircleVision>();

    public bool debugDrawing;
    public Color debugColor;
    public int team = -1;
    public float visibleRadius = 10f;


    /// <summary>
    /// When a Health component is found, its team overrides the value passed in here.
    /// </summary>
    public void SetTeam(int team)
    {
        this.team = team;
        UpdateVision();
    }

    void OnDrawGizmos()
    {
        if (debugDrawing)
        {
            Gizmos.color = debugColor;
            Gizmos.DrawSphere(transform.position, visibleRadius);
        }
    }

    void OnEnable()
    {
        UpdateVision();
    }

    void Start()
    {
        UpdateVision();
    }

    void OnDisable()
    {
        if (Circles.IndexOf(this) >= 0)
        {
            Circles.Remove(this);
        }
    }

    void OnDestroy()
    {
        Circles.Remove(this);
    }

    public void UpdateVision()
    {
        Health h = Health.FindHealth(this.gameObject);
        if (h != null)
        {
            team = h.teamId;
        }
        // With no local player set yet, the circle is treated as friendly: it is kept in the list
        // and rendered.
        if ((Player.localPlayer != null) && (Player.localPlayer.teamID != team))
        {
            // Remove from sight list...
            if (Circles.IndexOf(this) >= 0)
            {
                Circles.Remove(this);
            }
            // Turn off rendering components
            Renderer[] rs = GetComponentsInChildren<Renderer>();
            foreach (Renderer r in rs)
            {
                r.enabled = false;
            }
        }
        else
        {
            // The IndexOf check keeps each circle in the list at most once, despite repeated calls
            // from OnEnable, Start and SetTeam.
            if (Circles.IndexOf(this) < 0)
            {
                Circles.Add(this);
            }
            // Enable rendering ..
            Renderer[] rs = GetComponentsInChildren<Renderer>();
            foreach (Renderer r in rs)
            {
                r.enabled = true;
            }
        }
    }
}
