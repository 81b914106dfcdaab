/*
 * Holds an ordered list of waypoints that forms a path. It offers index lookups, nearest-waypoint
 * searches that scan from a caller-held index onward and move it forward, and save and load by
 * waypoint name.
 */
using UnityEngine;
using System.Collections.Generic;

public class Route {

    List<Waypoint> waypoints = new List<Waypoint>();

    public void Clear() {
        waypoints.Clear();
    }

    public bool Empty() {
        return waypoints.Count == 0;
    }

    public void Add(Waypoint wp) {
        waypoints.Add(wp);
    }

    public int GetWaypointsCount() {
        return waypoints.Count;
    }

    /// <summary>
    /// Returns null for any index outside the list, whereas GetStart and GetDestination index
    /// directly and need a non-empty route.
    /// </summary>
    public Waypoint Get(int index) {
        if(index < 0)
            return null;
        if(index >= waypoints.Count)
            return null;
        return waypoints[index];
    }

    public int IndexOf(Waypoint wp) {
        return waypoints.IndexOf(wp);
    }

    public Waypoint GetDestination() {
        return waypoints[waypoints.Count - 1];
    }

    public Waypoint GetStart() {
        return waypoints[0];
    }

    /// <summary>
    /// Clamps the index, then scans only from there onward and skips waypoints not strictly ahead
    /// along dir. The index moves to the nearest hit; with no hit, null is returned and the index
    /// keeps its clamped value.
    /// </summary>
    public Waypoint FindClosestInDir(Vector3 pos, ref int index, Vector3 dir) {
        if(index < 0)
            index = 0;
        if(index >= waypoints.Count)
            index = waypoints.Count - 1;

        int closestIndex = -1;
        float minDist = float.MaxValue;
        for(int i = index; i < waypoints.Count; ++i) {
            Vector3 to_this_point = waypoints[i].transform.position - pos;
            to_this_point.Normalize();
            float distance = Vector3.Distance(waypoints[i].transform.position, pos);
            float dot = Vector3.Dot(to_this_point, dir);
            if(distance < minDist && dot > 0) {
                minDist = distance;
                closestIndex = i;
            }
        }

        if(closestIndex == -1)
            return null;

        index = closestIndex;
        return waypoints[index];
    }

    /// <summary>
    /// Like FindClosestInDir without the direction test, so any non-empty route gives a result.
    /// </summary>
    public Waypoint FindClosest(Vector3 pos, ref int index) {
        if(index < 0)
            index = 0;
        if(index >= waypoints.Count)
            index = waypoints.Count - 1;

        int closestIndex = -1;
        float minDist = float.MaxValue;
        for(int i = index; i < waypoints.Count; ++i) {
            float distance = Vector3.Distance(waypoints[i].transform.position, pos);
            if(distance < minDist) {
                minDist = distance;
                closestIndex = i;
            }
        }

        index = closestIndex;
        return waypoints[index];
    }

    /// <summary>
    /// Stores only names, so Load depends on each waypoint being found by name.
    /// </summary>
    public object[] Save() {
        object[] data = new object[waypoints.Count];
        for(int i = 0; i < waypoints.Count; ++i)
            data[i] = waypoints[i].name;
        return data;
    }

    /// <summary>
    /// A name that is not found is logged and stored as null, so positions still match the saved
    /// order.
    /// </summary>
    public void Load(object[] data) {
        waypoints.Clear();
        for(int i = 0; i < data.Length; ++i) {
            Waypoint wp = Waypoint.Find(data[i] as string);
            if(wp == null) {
                Debug.LogError("CANT FIND WP: " + data[i]);
            }
            waypoints.Add(wp);
        }
    }
}
