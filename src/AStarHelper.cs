/*
 * Finds a path between two nodes of any graph whose node type exposes a position, an invalid flag
 * and its connections, using A* search with straight-line distance as both step cost and
 * heuristic. Calculate keeps an open list, a closed list and per-node score dictionaries. It
 * repeatedly expands the open node with the lowest estimated total and rebuilds the route from the
 * came-from map once the goal is picked. It returns null when the open list empties without
 * reaching the goal.
 */
using UnityEngine;
using System.Collections.Generic;

public static class AStarHelper
{
	public static bool Invalid<T>(T inNode) where T:IPathNode<T> { if(inNode == null || inNode.Invalid ){ return true; } return false;   	}
   static float Distance<T>(T start, T goal) where T:IPathNode<T> 
    {
		// An invalid endpoint yields an infinite distance, so an edge touching it can never look
		// cheaper than a real one.
		if(Invalid(start) || Invalid(goal))
			return float.MaxValue;
        return Vector3.Distance(start.Position, goal.Position);
    }

    static float HeuristicCostEstimate<T>(T start, T goal) where T:IPathNode<T>
    {
        return Distance(start, goal);
    }

    /// <summary>
    /// This is a linear scan over the open list. Only strictly greater scores are skipped, so on a
    /// tie the later entry wins. Every open node needs an f_score entry or the lookup throws;
    /// Calculate only calls this with a non-empty list.
    /// </summary>
    static T LowestScore<T>(List<T> openset,Dictionary<T, float> scores) where T:IPathNode<T>      
    {
        int index = 0;
        float lowest = float.MaxValue;
        for (var i = 0; i < openset.Count; i++)
        {
            var score = scores[openset[i]];
            if (score > lowest) continue;

            index = i;
            lowest = score;
        }
        return openset[index];
    }
 	public static List<T> Calculate<T>(T start, T goal) where T:IPathNode<T>             
    {
        var closedset = new List<T>();
        var openset = new List<T>();
        openset.Add(start);

        var came_from = new Dictionary<T, T>();

        var g_score = new Dictionary<T, float>();
        g_score[start] = 0;

        var h_score = new Dictionary<T, float>();
        h_score[start] = HeuristicCostEstimate(start, goal);

        var f_score = new Dictionary<T, float>();
        f_score[start] = h_score[start];

        while (openset.Count != 0)
        {
            var current = LowestScore(openset,f_score);
            // The goal test runs when a node is taken from the open list, not when it is first
            // discovered. It relies on Equals, so the node type's equality decides a match.
            if (current.Equals(goal))
            {
                var result = new List<T>();
                ReconstructPath(came_from, current, ref result);
                return result;
            }


            openset.Remove(current);
            closedset.Add(current);

            foreach (var neighbor in current.Connections)
            {
                if (Invalid(neighbor) || closedset.Contains(neighbor))
                    continue;

                // This is the tentative cost of reaching the neighbor through current. Example:
                // g(current)=3 and the neighbor is 4 units away, giving 7; if the neighbor is
                // already open with g=8, it is re-parented to current with g=7.
                float t_score = g_score[current] + Distance(current, neighbor);
                bool is_better = false;

                // A newly discovered neighbor is always accepted, whatever its tentative cost.
                if (!openset.Contains(neighbor))
                {
                    openset.Add(neighbor);
                    is_better = true;
                }
                else if (t_score < g_score[neighbor])
                    is_better = true;

                if (is_better)
                {
                    came_from[neighbor] = current;
                    g_score[neighbor] = t_score;
                    h_score[neighbor] = HeuristicCostEstimate(neighbor, goal);
                    f_score[neighbor] = g_score[neighbor] + h_score[neighbor];
                }

            }
        }
        return null;
    }

    /// <summary>
    /// This walks back through came_from until it reaches a node with no predecessor, and appends
    /// nodes as the recursion unwinds, so the result runs from start to goal inclusive. Example:
    /// with {B:A, C:B}, calling it on C gives [A, B, C]. If start equals goal it returns [start].
    /// </summary>
    static void ReconstructPath<T>(Dictionary<T, T> came_from, T current_node, ref List<T> result) where T:IPathNode<T> 
    {
        if (came_from.ContainsKey(current_node))
        {
            ReconstructPath(came_from, came_from[current_node], ref result);
            result.Add(current_node);
        }
        else
            result.Add(current_node);
    }
}
