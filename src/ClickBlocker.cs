/*
 * Touch receiver whose event handlers all do nothing and whose Occlusion is always true, so any
 * touch delivered to it ends with no action.
 */
using UnityEngine;

#pragma warning disable CS0169, CS0414, CS0649
#pragma warning restore IDE1006, IDE0044, IDE0051, IDE0060

public class ClickBlocker : MonoBehaviour, ISuperTouchRecever
{
    public Transform Transform => transform;

    public bool Occlusion => true;

    public void On_Click(TouchInfrom tf)
    {

    }

    public void On_ClickR(TouchInfrom tf)
    {
    }

    public void On_Drag(TouchInfrom tf)
    {
    }

    public void On_LongClick(TouchInfrom tf)
    {
    }

    public void On_LongPress(TouchInfrom tf)
    {
    }

    public void On_LongPressR(TouchInfrom tf)
    {
    }

    public void On_MouseDown(TouchInfrom tf)
    {
    }

    public void On_MouseUp(TouchInfrom tf)
    {
    }
}
