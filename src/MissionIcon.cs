/*
 * Mission picker icon: it swaps in the mission's icon and shows its level range, e.g. a level of
 * [3, 5] gives the label followed by "3~5".
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionIcon : MonoBehaviour
{
    public LegendWarProConfigCenter.c_Mission config;
    public Transform iconPos;

    public Text lv;

    public void Init(LegendWarProConfigCenter.c_Mission config)
    {
        this.config = config;
        SuperTool.Clear(iconPos);
        SuperTool.SetParentReset(SuperResource.GetInstance(config.icon).transform, iconPos);
        lv.text = string.Format("{0}{1}~{2}", LegendWarProConfigCenter.c_Language.Get("text_lv"), config.level[0], config.level[1]);
    }
}
