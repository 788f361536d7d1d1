/*
 * Receives SuperTouch input and logs left and right clicks and long presses; SuperTouch.Init is
 * called in Start.
 */
using UnityEngine;

public class TouchTest : MonoBehaviour, ISuperTouchRecever
{
    void Start()
    {
        SuperTouch.Init();
    }

    void Update()
    {
    }

    public void On_MouseDown(TouchInfrom tf)
    {
    }

    public void On_MouseUp(TouchInfrom tf)
    {
    }

    public void On_Click(TouchInfrom tf)
    {
        Debug.Log("左键");
    }

    public void On_ClickR(TouchInfrom tf)
    {
        Debug.Log("右键");
    }

    public void On_LongClick(TouchInfrom tf)
    {
    }

    public void On_LongPress(TouchInfrom tf)
    {
        Debug.Log("左键长按");
    }

    public void On_LongPressR(TouchInfrom tf)
    {
        Debug.Log("右键长按");
    }

    public void On_Drag(TouchInfrom tf)
    {
    }

    /// <summary>
    /// Both properties have only a getter and no initializer, so they keep their default values,
    /// null and false.
    /// </summary>
    public Transform Transform { get; }

    public bool Occlusion { get; }
}
