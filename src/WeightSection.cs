/*
 * Weighted random pick of an index: each index is drawn with a chance in proportion to its
 * weight. Without repeats, a drawn index gets weight 0 and is not drawn again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WeightSection
{
    readonly List<float> weights;

    public WeightSection(List<float> weights)
    {
        this.weights = new List<float>(weights);
    }

    /// <summary>
    /// count indexes with equal weights
    /// </summary>
    public WeightSection(int count)
    {
        weights = Enumerable.Repeat(1f, count).ToList();
    }

    /// <summary>
    /// -1 when no index has weight left.
    /// </summary>
    public int RanPoint(bool repeatable)
    {
        float r = Random.Range(0, weights.Sum());
        int index = -1;
        for (int i = 0; i < weights.Count && r >= 0; i++)
        {
            if (weights[i] > 0)
            {
                index = i;
                r -= weights[i];
            }
        }
        if (!repeatable && index >= 0)
        {
            weights[index] = 0;
        }
        return index;
    }
}
