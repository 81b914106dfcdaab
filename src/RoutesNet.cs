/*
 * Holds per-team waypoint sets and builds random routes through them. Each Build method picks a
 * start waypoint by weighted random choice, from the team's whole set or only from the listed
 * indexes. BuildRoute then keeps appending a weighted random next waypoint from canMoveTo until it
 * reaches a waypoint with no successors. CheckPath asks the NavMesh whether every walking root
 * point of both teams reaches destinationPoint. Static access goes through This, which Start sets.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoutesNet : MonoBehaviour
{
    [System.Serializable]
    public class TeamPoints
    {
        public Waypoint[] walking;
        public Waypoint[] flying;
    }

    public Waypoint[] rootPointsT1;
    public Waypoint[] rootPointsT2;
    public Waypoint[] flyRootPointsT1;
    public Waypoint[] flyRootPointsT2;
    public Waypoint[] rangeStandPointsT1;
    public Waypoint[] rangeStandPointsT2;
    public Waypoint[] addPointsT1;
    public Waypoint[] addPointsT2;

    /// <summary>
    /// Team 0 gets the T1 array; any other id gets T2.
    /// </summary>
    public Waypoint[] RangeStandPoints(int teamId)
    {
        return teamId == 0 ? rangeStandPointsT1 : rangeStandPointsT2;
    }

    public Waypoint destinationPoint;

    [HideInInspector]
    public GameObject[] rangeStandPointsCoverage1;
    [HideInInspector]
    public GameObject[] rangeStandPointsCoverage2;

    public GameObject[] RangeStandPointsCoverage(int teamId)
    {
        if (teamId == 0)
            return rangeStandPointsCoverage1;
        return rangeStandPointsCoverage2;
    }

    public static RoutesNet This;

    /// <summary>
    /// Returns true when no destination is set. Otherwise it returns false if any root point of
    /// either team has no complete NavMesh path, whether CalculatePath fails or the path is only
    /// partial.
    /// </summary>
    public static bool CheckPath(Vector3 pos)
    {
        if (RoutesNet.This.destinationPoint == null)
        {
            return true;
        }

        bool canPass = true;
        for (int i = 0; i < RoutesNet.This.rootPointsT1.Length; i++)
        {
            NavMeshPath navmeshpath = new NavMeshPath();
            if (NavMesh.CalculatePath(RoutesNet.This.rootPointsT1[i].transform.position, RoutesNet.This.destinationPoint.transform.position, NavMesh.AllAreas, navmeshpath))
            {
                if (navmeshpath.status != NavMeshPathStatus.PathComplete)
                {
                    canPass = false;
                    break;
                }
            }
            else
            {
                canPass = false;
                break;
            }
        }

        for (int i = 0; i < RoutesNet.This.rootPointsT2.Length; i++)
        {
            NavMeshPath navmeshpath = new NavMeshPath();
            if (NavMesh.CalculatePath(RoutesNet.This.rootPointsT2[i].transform.position, RoutesNet.This.destinationPoint.transform.position, NavMesh.AllAreas, navmeshpath))
            {
                if (navmeshpath.status != NavMeshPathStatus.PathComplete)
                {
                    canPass = false;
                    break;
                }
            }
            else
            {
                canPass = false;
                break;
            }
        }

        return canPass;
    }

    #region mono

    void Start()
    {
        This = this;
        // One slot per range stand point of each team, reset on every Start.
        rangeStandPointsCoverage1 = new GameObject[rangeStandPointsT1.Length];
        rangeStandPointsCoverage2 = new GameObject[rangeStandPointsT2.Length];
    }

    #endregion

    public static void BuildFlyingRoute(out Route route, int teamId, List<int> spawnPoints)
    {
        route = new Route();

        Waypoint[] points = teamId == 0 ? This.flyRootPointsT1 : This.flyRootPointsT2;

        Waypoint wp;

        // A null or empty list, or a negative first index, means no restriction, so the choice is
        // made among all points.
        if (spawnPoints == null || spawnPoints.Count == 0 || spawnPoints[0] < 0)
        {
            wp = ChooseWaypoint(points);
        }
        else
        {
            wp = ChooseWaypoint(points, spawnPoints);
        }

        // An empty point set leaves the route empty.
        if (wp == null)
            return;

        route.Add(wp);

        BuildRoute(route, wp);
    }

    public static void BuildRoute(out Route route, int teamId, List<int> spawnPoints)
    {
        route = new Route();
        
        Waypoint[] points = teamId == 0 ? This.rootPointsT1 : This.rootPointsT2;

        Waypoint wp;

        if (spawnPoints == null || spawnPoints.Count == 0 || spawnPoints[0] < 0)
        {
            wp = ChooseWaypoint(points);
        }
        else
        {
            wp = ChooseWaypoint(points, spawnPoints);
        }

        if (wp == null)
            return;

        route.Add(wp);

        BuildRoute(route, wp);
    }

    public static void BuildAddRoute(out Route route, int teamId, List<int> spawnPoints)
    {
        route = new Route();

        Waypoint[] points = teamId == 0 ? This.addPointsT1 : This.addPointsT2;

        Waypoint wp;

        if (spawnPoints == null || spawnPoints.Count == 0 || spawnPoints[0] < 0)
        {
            wp = ChooseWaypoint(points);
        }
        else
        {
            wp = ChooseWaypoint(points, spawnPoints);
        }

        if (wp == null)
            return;

        route.Add(wp);

        BuildRoute(route, wp);
    }

    /// <summary>
    /// Weighted choice: each point's probability is normalised and added into cumulative bounds,
    /// and the first bound at or above a random r in [0, 1] wins. For example, probabilities 1 and
    /// 3 give bounds 0.25 and 1.0, so r = 0.6 selects the second point. If every probability is
    /// zero, the bounds are NaN, no comparison holds and the last point is chosen.
    /// </summary>
    static Waypoint ChooseWaypoint(Waypoint[] points)
    {
        if (points.Length == 0)
            return null;

        float sumProbability = 0;
        for (int i = 0; i < points.Length; i++)
            sumProbability += points[i].probability;

        float[] intervalProbability = new float[points.Length];
        for (int i = 0; i < points.Length; i++)
        {
            intervalProbability[i] = points[i].probability / sumProbability;
            if (i != 0)
                intervalProbability[i] += intervalProbability[i - 1];
        }


        float r = UnityEngine.Random.Range(0, 1.0f);

        // Falls back to the last point when float rounding leaves the final bound just below r.
        int select = intervalProbability.Length - 1;

        for (int i = 0; i < intervalProbability.Length; i++)
        {
            if (intervalProbability[i] >= r)
            {
                select = i;
                break;
            }
        }

        return points[select];
    }

    /// <summary>
    /// Same weighted choice, restricted to the listed indexes in list order, with r drawn in [0,
    /// sum] instead of normalising. For example, indexes 2 and 5 with probabilities 1 and 3 give a
    /// sum of 4. Then r = 2.5 passes index 2 (running sum 1) and selects 5 (running sum 4). Every
    /// index must be valid for points.
    /// </summary>
    static Waypoint ChooseWaypoint(Waypoint[] points, List<int> pointsIndexes)
    {
        if (points.Length == 0 || pointsIndexes.Count == 0)
            return null;

        float sumProbability = 0;
        foreach (int index in pointsIndexes)
            sumProbability += points[index].probability;

        float r = UnityEngine.Random.Range(0.0f, sumProbability);
        float sumIntervalProb = 0;
        int select = pointsIndexes[0];
        foreach (int index in pointsIndexes)
        {
            sumIntervalProb += points[index].probability;
            if (r <= sumIntervalProb)
            {
                select = index;
                break;
            }
        }

        return points[select];
    }

    /// <summary>
    /// Each call appends one successor and recurses from it, ending when ChooseWaypoint returns
    /// null for an empty canMoveTo.
    /// </summary>
    public static void BuildRoute(Route route, Waypoint startPoint)
    {
        Waypoint wp = ChooseWaypoint(startPoint.canMoveTo);

        if (wp == null)
            return;

        route.Add(wp);

        BuildRoute(route, wp);
    }
}
