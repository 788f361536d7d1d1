/*
 * Tracks recent clicks and active drags across every live ClickMask. Instances join a static list
 * in Awake and leave it in OnDestroy. OnClick and the static Click each set a flag that a
 * SuperTimer coroutine clears ten frames later, and Clicked is true while either flag is set.
 * IsDrag is true while any instance is between StartDrag and EndDrag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>检测 点击 和 拖拽 </summary>
public class ClickMask : MonoBehaviour
{
    /// <summary>所有实例列表</summary>
    private static readonly List<ClickMask> maskList = new List<ClickMask>();
    /// <summary>静态的点击触发</summary>
    static bool _staticClick;

    /// <summary>静态检测 判断点击是否发生</summary>
    public static bool Clicked
    {
        get
        {
            if (_staticClick)
            {
                return true;
            }
            return maskList.Exists(m => m.IsClicked);
        }
    }
    private bool isDrag;
    /// <summary>判断是否发生了拖拽这件事</summary>
    public static bool IsDrag
    {
        get { return maskList.Exists((ClickMask c) => c.isDrag); }
    }

    private void Awake()
    {
        maskList.Add(this);
    }

    private void OnDestroy()
    {
        maskList.Remove(this);
    }

    private bool IsClicked { get; set; }
    /// <summary>绑定点击事件到canvas</summary>
    public void OnClick()
    {
        IsClicked = true;
        // Stopping the pending wait before starting a new one restarts the ten-frame window on
        // repeated clicks.
        SuperTimer.CoroutineStop(this, CoroutineStopMode.Normal);
        SuperTimer.CoroutineStart(Wait(), this);
    }

    private IEnumerator Wait()
    {
        yield return SuperTimer.WaitFrame(10);
        IsClicked = false;
    }

    public static void Click()
    {
        _staticClick = true;
        // The same restart, keyed by the "staticClick" name because no instance owns this
        // coroutine.
        SuperTimer.CoroutineStop("staticClick", CoroutineStopMode.Normal);
        SuperTimer.CoroutineStart(WaitStaticClick(), "staticClick");
    }

    private static IEnumerator WaitStaticClick()
    {
        yield return SuperTimer.WaitFrame(10);
        _staticClick = false;
    }

    //拖拽事件
    //这个事件可以用来获得全局拖拽状态
    public void StartDrag(PointerEventData d)
    {
        isDrag = true;
    }

    public void EndDrag(PointerEventData data)
    {
        isDrag = false;
    }
}
