/*
 * Fills a habit panel with its icon, name and description, then resizes the panel to fit the text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HabitInform : MonoBehaviour
{
    public Transform iconPos;
    public Text habitName;
    public Text desc;

    /// <summary>
    /// This must be run as a coroutine. The description height is read one frame after the text is
    /// set, and the panel height becomes that value plus 61.
    /// </summary>
    public IEnumerator Init(LegendWarProConfigCenter.c_Habit habit)
    {
        SuperTool.Clear(iconPos);
        SuperTool.SetParentReset(SuperResource.GetInstance(habit.icon).transform, iconPos);
        habitName.text = habit.name.ToString();
        desc.text = habit.desc.ToString();

        yield return SuperTimer.WaitFrame(1);
        var tran = transform as RectTransform;
        tran.sizeDelta = tran.sizeDelta.SetY(desc.rectTransform.sizeDelta.y + 61);
    }
}
