/*
 * Fills the talent tooltip with the talent's icon, name and description, and with three costs read
 * from the skill tree at the talent's index. After one frame it sets its height to the description
 * height plus 90.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SuperConfig;
using LegendWarProConfigCenter;

public class TalentInf : MonoBehaviour
{
    public Transform iconPos;
    public Text itemName;
    public Text desc;
    public Text[] cost;

    public IEnumerator Init(c_SkillContainer container, c_SkillTree skillTree)
    {
        iconPos.Clear();
        GameObject icon = SuperResource.GetInstance(container.icon);
        icon.transform.SetParentReset(iconPos);
        // The talent is matched by reference in skillTree.skills. If it is not found, the method
        // throws before any text changes. skillTree.cost[index] must hold at least three values,
        // one per cost Text.
        int index = skillTree.skills.FindIndex(s => s == container);
        if (index < 0)
        {
            throw new System.ArgumentException();
        }
        this.cost[0].text = skillTree.cost[index][0].ToString("F0");
        this.cost[1].text = skillTree.cost[index][1].ToString("F0");
        this.cost[2].text = skillTree.cost[index][2].ToString("F0");
        this.itemName.text = container.name.ToString();
        this.desc.text = container.desc.ToString();

        yield return SuperTimer.WaitFrame(1);
        RectTransform rt = this.transform as RectTransform;
        rt.sizeDelta = rt.sizeDelta.SetY(this.desc.rectTransform.sizeDelta.y + 90);
    }
}
