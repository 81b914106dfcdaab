/*
 * Registers rectangular vision areas for the local player's team in the static planes list, which
 * FogOfWarUnit.IsVisible checks against unit positions. The team comes from the object's Health
 * when one is found, otherwise from the team field. Planes of other teams are taken out of the
 * list and have their renderers hidden; own-team planes are added once and shown. The area is the
 * bounds of this object's Renderer, read again on each Contains call.
 */
using UnityEngine;
using System.Collections.Generic;

public class FogOfWarPlaneVision : MonoBehaviour, IFogOfWarShapeVision
{
    public static List<FogOfWarPlaneVision> planes = new List<FogOfWarPlaneVision>();

    public int team;
    Bounds bounds;


    public void SetTeam(int team)
    {
        this.team = team;
        UpdateVision();
    }

    /// <summary>
    /// Height is ignored by moving the point to the bounds' centre height, and the point is then
    /// pushed toward the centre by radius. E.g. with the centre at (0,0,0), a half width of 5 on x,
    /// and a unit at x=7 with radius 3, the point moves to x=4 and is inside, so a unit whose edge
    /// reaches the area counts. A point within radius of the centre is tested unmoved.
    /// </summary>
    public bool Contains(Vector3 position, float radius)
    {
        bounds = GetComponent<Renderer>().bounds;
        // Shrink the actual bounds to take in account unit radius.
        position.y = bounds.center.y;
        Vector3 vector = bounds.center - position;
        if (vector.magnitude > radius)
        {
            vector = Vector3.Normalize(vector) * radius;
            position += vector;

        }
        return bounds.Contains(position);
    }

    void OnEnable()
    {
        UpdateVision();
    }

    void OnDisable()
    {
        if (planes.IndexOf(this) >= 0)
        {
            planes.Remove(this);
        }
    }

    void OnDestroy()
    {
        planes.Remove(this);
    }

    public void UpdateVision()
    {
        Health h = Health.FindHealth(this.gameObject);
        if (h != null)
        {
            team = h.teamId;
        }
        // Reads Player.localPlayer directly, so it must exist before this object is enabled.
        if (Player.localPlayer.teamID != team)
        {
            // Remove from sight list...
            if (planes.IndexOf(this) >= 0)
            {
                planes.Remove(this);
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
            if (planes.IndexOf(this) < 0)
            {
                planes.Add(this);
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
