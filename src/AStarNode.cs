/*
 * Path node on each battle grid (the "Grid" prefab): Stage links it to its neighbours and
 * StageGrid sets blockLevelFun, the extra cost of stepping onto it (below 0: impassable).
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AStarNode : MonoBehaviour
{
    public List<AStarNode> linkNode = new List<AStarNode>();
    public Func<int> blockLevelFun;
}
