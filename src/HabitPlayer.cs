/*
 * Mirrors a HabitContainer as child icons: SetContainer clears the children, and Update rebuilds
 * one icon per c_Habit whenever the container's HashCode differs from the last value seen.
 */
using LegendWarProConfigCenter;

using UnityEngine;
using UnityEngine.UI;

public class HabitPlayer : MonoBehaviour
{
    private HabitContainer container;

    /// <summary>
    /// Starts at 0, so a container whose HashCode is 0 draws nothing until that value changes.
    /// </summary>
    private int conHas = 0;

    public void SetContainer(HabitContainer container)
    {
        this.container = container;
        SuperTool.Clear(transform);
    }

    void Update()
    {
        if (container == null)
        {
            return;
        }

        var current = container.HashCode;
        if (current != conHas)
        {
            conHas = current;
            SuperTool.Clear(transform);

            foreach (c_Habit conf in container)
            {
                SuperTool.SetParentLocal(SuperResource.GetInstance(conf.icon).transform, transform);
            }
        }
    }
}
