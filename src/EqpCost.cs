/*
 * Shows one resource cost as "cost/owned", refreshed every frame, with the cost in red when
 * CheckCost fails, for example "<color=red>30</color>/12".
 */
using LegendWarProConfigCenter;
using UnityEngine;
using UnityEngine.UI;

public class EqpCost : MonoBehaviour
{
    public Text res;
    public Text num;

    int cost;
    e_Mine m;
    public void Set(e_Mine m, int cost)
    {
        this.m = m;
        this.cost = cost;
        res.text = c_Language._(m.ToString());
    }

    private void Update()
    {
        if (MineManager.Instance.CheckCost(m, cost))
        {
            num.text = cost + "/" + MineManager.Instance.GetCurrentMine(m);
        }
        else
        {
            num.text = "<color=red>" + cost + "</color>/" + MineManager.Instance.GetCurrentMine(m);
        }
    }
}
