/*
 * Path search over the battle grids' AStarNodes. A step onto a node costs EvaluateG plus the
 * node's block level (blockLevelFun, which StageGrid.FindPathType and ForceGetPath choose; below
 * 0 the node is impassable), and EvaluateH estimates the cost left. The start node's own block
 * level is never asked.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class AStarManager
{
    public static Func<AStarNode, AStarNode, int> EvaluateG, EvaluateH;

    /// <summary>
    /// Cheapest path from from to to, both included (element 0 is from); null when there is none.
    /// </summary>
    public static List<AStarNode> GetPath(AStarNode from, AStarNode to)
    {
        var parent = new Dictionary<AStarNode, AStarNode>();
        if (Search(from, to, int.MaxValue, new Dictionary<AStarNode, int>(), parent) == null)
            return null;
        var path = new List<AStarNode> { to };
        while (path[0] != from)
            path.Insert(0, parent[path[0]]);
        return path;
    }

    /// <summary>
    /// Every node reachable from start at a cost of at most range, start included.
    /// </summary>
    public static List<AStarNode> GetPathMap(AStarNode start, int range)
    {
        var cost = new Dictionary<AStarNode, int>();
        Search(start, null, range, cost, new Dictionary<AStarNode, AStarNode>());
        return cost.Keys.ToList();
    }

    /// <summary>
    /// Cost of the cheapest path from a to b, or -1 when b cannot be reached.
    /// </summary>
    public static int GetRank(AStarNode a, AStarNode b)
    {
        var cost = new Dictionary<AStarNode, int>();
        return Search(a, b, int.MaxValue, cost, new Dictionary<AStarNode, AStarNode>()) == null ? -1 : cost[b];
    }

    /// <summary>
    /// A* from from to to (without a target: every node within range); fills the cost of each
    /// reached node and its predecessor, and returns to once reached.
    /// </summary>
    static AStarNode Search(AStarNode from, AStarNode to, int range, Dictionary<AStarNode, int> cost, Dictionary<AStarNode, AStarNode> parent)
    {
        var open = new List<AStarNode> { from };
        var closed = new HashSet<AStarNode>();
        cost[from] = 0;
        while (open.Count > 0)
        {
            var cur = open.OrderBy(n => cost[n] + (to == null ? 0 : EvaluateH(n, to))).First();
            if (cur == to)
                return cur;
            open.Remove(cur);
            closed.Add(cur);
            foreach (var next in cur.linkNode)
            {
                if (closed.Contains(next))
                    continue;
                int block = next.blockLevelFun();
                if (block < 0)
                    continue;
                int g = cost[cur] + EvaluateG(cur, next) + block;
                if (g > range || (cost.TryGetValue(next, out int old) && old <= g))
                    continue;
                cost[next] = g;
                parent[next] = cur;
                if (!open.Contains(next))
                    open.Add(next);
            }
        }
        return null;
    }
}
