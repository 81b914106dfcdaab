/*
 * Builds enemy paths for a team through waypoint graphs. Each team has groups that pair start
 * waypoints with the enemy prefabs using them, and an enemy's name selects its group. A start
 * waypoint is drawn by weighted probability, and the route then follows randomly chosen canMoveTo
 * links until it reaches a waypoint with none. All draws come from the PredefinedRandom that
 * WaveBehaviour assigns before routes are made.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Routes
{
    [System.Serializable]
    public class Points
    {
        public Waypoint[] startPoints;
        public GameObject[] enemies;
    }
    [System.Serializable]
    public class TeamPoints
    {
        public Points[] teamPoints;
    }

    public TeamPoints[] points;
    [HideInInspector]
    public PredefinedRandom random;

    public bool CheckIfPassable()
    {
        return true;
    }

    /// <summary>
    /// Roulette-wheel pick: probabilities are normalised into a cumulative array, and the first
    /// entry at or above the random value wins. The last entry is the fallback for rounding.
    /// Example: probabilities 1 and 3 give cumulative 0.25 and 1.0, so a draw of 0.2 picks the
    /// first and 0.6 picks the second. A null or empty array returns null, which is what ends a
    /// route.
    /// </summary>
    Waypoint ChooseWaypoint(Waypoint[] points)
    {
        if (points == null || points.Length == 0)
        {
            return null;
        }
        float prSum = 0;
        for (int i = 0; i < points.Length; i++)
        {
            prSum += points[i].probability;
        }
        float[] p = new float[points.Length];
        for (int i = 0; i < points.Length; i++)
        {
            p[i] = points[i].probability / prSum;
            if (i != 0)
                p[i] += p[i - 1];
        }

        float randomValue = random.Range(0, 1f);
        int pos = p.Length - 1;

        for (int i = 0; i < p.Length; i++)
        {
            if (p[i] >= randomValue)
            {
                pos = i;
                break;
            }
        }

        return points[pos];
    }
    /// <summary>
    /// Appends one chosen successor per call and recurses from it, so the route ends only at a
    /// waypoint whose canMoveTo is null or empty.
    /// </summary>
    void BuildRoute(Route route, Waypoint startPoint)
    {
        Waypoint nextWaypoint = ChooseWaypoint(startPoint.canMoveTo);
        if (nextWaypoint == null)
        {
            return;
        }

        route.Add(nextWaypoint);
        BuildRoute(route, nextWaypoint);
    }
    
    public Route[] MakeRoutes(string[] forEnemies, int team)
    {
        if (team >= points.Length)
        {
            return null;
        }
        Points[] spTeam = points[team].teamPoints;
        // A name that matches no group keeps the default index 0 and so takes group 0's route.
        int[] spIndex = new int[forEnemies.Length];
        for (int i = 0; i < forEnemies.Length; i++)
        {
            bool isFinded = false;

            for (int j = 0; j < spTeam.Length; j++)
            {
                foreach (GameObject go in spTeam[j].enemies)
                {
                    if (go == null)
                    {
                        continue;
                    }
                    if (go.name.Equals(forEnemies[i]))
                    {
                        spIndex[i] = j;
                        isFinded = true;
                        break;
                    }
                }
                if (isFinded)
                    break;
            }
        }

        // Distinct group indices in first-seen order, so each group gets one route that all of its
        // enemies share.
        List<int> grouped = new List<int>();
        foreach (var sp in spIndex)
        {
            int spIndex_ = sp;
            if (grouped.FindIndex((int testIndex) => { return spIndex_ == testIndex; }) != -1)
            {
                continue;
            }
            grouped.Add(spIndex_);
        }
        
        Route[] result = new Route[forEnemies.Length];
        foreach (var index in grouped)
        {   
            Waypoint[] startPoints = spTeam[index].startPoints;

            //Старт точка
            Waypoint sp = ChooseWaypoint(startPoints);
            // If any one group has no start points, the whole call returns null.
            if (sp == null)
            {
                return null;
            }

            Route route = new Route();
            route.Add(sp);
            BuildRoute(route, sp);

            for (int i = 0; i < spIndex.Length; i++)
            {
                if (spIndex[i] != index)
                {
                    continue;
                }
                result[i] = route;
            }
        }

        return result;
    }

    /// <summary>
    /// Uses the first group that lists the name. If no group does, startPoints stays null,
    /// ChooseWaypoint returns null, and so does this method.
    /// </summary>
    public Route MakeRoute(string forEnemy, int team)
    {
        if (team >= points.Length)
        {
            return null;
        }
        Points[] spTeam = points[team].teamPoints;
        Waypoint[] startPoints = null;

        for (int i = 0; i < spTeam.Length; i++)
        {
            foreach (GameObject go in spTeam[i].enemies)
            {
                if (go == null)
                {
                    continue;
                }
                if (go.name.Equals(forEnemy))
                {
                    startPoints = spTeam[i].startPoints;
                    break;
                }
            }
            if (startPoints != null)
                break;
        }

        Waypoint sp = ChooseWaypoint(startPoints);
        if (sp == null)
        {
            return null;
        }

        Route route = new Route();
        route.Add(sp);
        BuildRoute(route, sp);

        return route;
    }
}
