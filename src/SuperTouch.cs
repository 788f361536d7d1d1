/*
 * Polls the left and right mouse buttons every frame through one persistent helper object and
 * turns them into receiver events. On the first held frame it raycasts under the cursor and stores
 * the hit objects and their receivers as the down touch. Later frames either start a drag once the
 * cursor moves far enough or count hold time toward a long press. Release builds an up touch and
 * chooses between click and long click. Every dispatch except mouse-up first asks the optional
 * AlowFun filter with the down touch, then walks receivers in order, skipping repeats and stopping
 * at the first occluding one. The right button follows the same path but has no drag, mouse-down
 * or mouse-up events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class SuperTouch
{
    /// <summary>
    /// 检查该次事件是否执行.
    /// </summary>
    public static TouchLimit AlowFun;

    public static void Init()
    {
        // Each call makes a new helper, but any extra one destroys itself in Awake, so only the
        // first keeps polling.
        new GameObject("SuperTouchHelper").AddComponent<SuperTouchHelper>();
    }

    /// <summary>
    /// Shared between Update and the dispatch methods: the down touches are replaced at each press
    /// and the up touches at each release, and the dispatchers read them only after Update has set
    /// them.
    /// </summary>
    static TouchInfrom _downTouch, _upTouch, _downTouchR, _upTouchR;

    public delegate void TouchCallback(TouchInfrom tf);
    public delegate bool TouchLimit(TouchInfrom tf);

    class SuperTouchHelper : MonoBehaviour
    {
        #region DProperty
        private static SuperTouchHelper _instance;

        public static SuperTouchHelper Instance
        {
            get { return _instance; }
        }
        #endregion

        /// <summary>
        /// Seconds of holding still before a long press fires; the same value splits click from
        /// long click on release.
        /// </summary>
        const float LongPressWaitTime = 0.5f;
        /// <summary>
        /// Distance in world units from the press point that turns a hold into a drag.
        /// </summary>
        const float DragLimit = 0.15f;

        float pressTime = 0;
        bool longPressActive = false, dragActive = false, mouseDown = false;
        Vector2 downPos, dragStartPos;

        float pressTimeR = 0;
        bool longPressActiveR = false, dragActiveR = false, mouseDownR = false;
        Vector2 downPosR;

        private void Awake()
        {
            if (_instance != null && _instance.gameObject != null)
            {
                Debug.LogWarning("出现多个对象\nError@" + typeof(SuperTouchHelper));
                Destroy(this.gameObject);
                return;
            }

            _instance = GetComponent<SuperTouchHelper>();
            // Keeps the helper alive across scene loads so polling does not stop when the level
            // changes.
            DontDestroyOnLoad(this);
        }

        void Update()
        {
            #region 左键事件
            if (MouseDown)
            {
                // A pressTime of zero marks the first held frame. If DeltaTime is zero on that
                // frame, pressTime stays zero and the next frame takes a fresh snapshot.
                if (pressTime == 0)
                {
					downPos = GetMousePositon;
					_downTouch = new TouchInfrom(GetObject().ToArray(), Input.mousePosition);//按下
					OnMouseDown();
                    mouseDown = true;
                }
                else if (!dragActive && Vector2.Distance(downPos, GetMousePositon) >= DragLimit)
                {
                    // Offsets are measured from where the drag began, not from the press point, so
                    // the first drag offset reported is zero.
                    dragStartPos = GetMousePositon;//开启拖拽状态
                    dragActive = true;
                }

                if (dragActive)
                {
					OnDrag(GetMousePositon - dragStartPos);
                }
                else
                {
                    // Time counts only while not dragging, so once a drag starts no long press can
                    // fire and release gives no click.
                    pressTime += SuperTimer.DeltaTime;
                    if (pressTime > LongPressWaitTime && !longPressActive)//开始长按
                    {
                        longPressActive = true;
                        OnLongPress();
                    }
                }
            }
            else
            {
                if (mouseDown)
                {
					_upTouch = new TouchInfrom(GetObject().ToArray(), Input.mousePosition);//离开按键
					OnMouseUp();
                    mouseDown = false;
                }
                // Example: a release after 0.3 s without a drag gives OnClick. After 0.7 s the
                // long press already fired at 0.5 s during the hold, and release adds OnLongClick.
                if (pressTime > 0)
                {
                    //当“不是拖拽状态”时
                    if (!dragActive)
                    {
                        if (pressTime > LongPressWaitTime)
                        {
                            OnLongClick();//长按
                        }
                        else
                        {
                            OnClick();//单击
                        }
                    }
                }
                // Resetting here lets the pressTime == 0 test see the next press as new.
                pressTime = 0;
                dragActive = longPressActive = false;
            }
            #endregion

            #region 右键事件

            if (MouseDownR)
            {
                if (pressTimeR == 0)
                {
					downPosR = GetMousePositon;
					_downTouchR = new TouchInfrom(GetObject().ToArray(), Input.mousePosition);
                    mouseDownR = true;
                }
                else if (!dragActiveR && Vector2.Distance(downPosR, GetMousePositon) >= DragLimit)
                {
                    dragActiveR = true;
                }

                // A right-button drag only stops hold timing; no drag event is sent.
                if (!dragActiveR)
                {
                    pressTimeR += SuperTimer.DeltaTime;
                    if (pressTimeR > LongPressWaitTime && !longPressActiveR)//开始长按
                    {
                        longPressActiveR = true;
                        OnLongPressR();
                    }
                }
            }
            else
            {
                if (mouseDownR)
                {
					_upTouchR = new TouchInfrom(GetObject().ToArray(), Input.mousePosition);
                    mouseDownR = false;
                }
                if (pressTimeR > 0)
                {
                    //当“不是拖拽状态”时
                    if (!dragActiveR)
                    {
                        // A right release only yields a click; a hold past 0.5 s fires
                        // OnLongPressR while held and nothing on release.
                        if (pressTimeR <= LongPressWaitTime)
                        {
                            OnClickR();//单击
                        }
                    }
                }
                pressTimeR = 0;
                dragActiveR = longPressActiveR = false;
            }
            #endregion
        }
    }

    static bool MouseDown
    {
        get
        {
            return Input.GetMouseButton(0);
        }
    }

    static bool MouseDownR
    {
        get
        {
            return Input.GetMouseButton(1);
        }
    }

    /// <summary>
    /// 返回的是鼠标世界坐标
    /// </summary>
    /// <value>The get mouse positon.</value>
    static Vector2 GetMousePositon
    {
        get
        {
            return MouseWorldPosition();
        }
    }

    public static Vector2 MouseWorldPosition(Camera cam = null)
    {
        if (cam == null)
            cam = Camera.main;

        // ScreenToWorldPoint returns a Vector3, and the Vector2 conversion drops its z. A camera
        // tagged main is required when none is passed.
        return cam.ScreenToWorldPoint(Input.mousePosition);
    }

    static List<GameObject> GetObject()
    {
        // A zero direction makes RaycastAll a point query that returns every 2D collider under the
        // cursor, in hit order.
        return Physics2D.RaycastAll(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero).Select(hit =>
       {
           return hit.collider.gameObject;
       }).ToList();
    }

    static List<ISuperTouchRecever> GetRecver()
    {
        return Physics2D.RaycastAll(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero).Select(hit =>
       {
           // Looks only on the hit object itself, not its parents, and drops objects without a
           // receiver.
           return hit.collider.gameObject.GetComponent<ISuperTouchRecever>();
       }).Where(r => r != null).ToList();
    }

    static void OnMouseDown()
    {
        if (AlowFun != null && !AlowFun(_downTouch))
        {
            return;
        }
        // callDone keeps a receiver that owns several hit colliders from getting the event twice.
        // The occlusion check still runs for repeats, so an occluding receiver ends the walk even
        // on its second entry.
        List<ISuperTouchRecever> callDone = new List<ISuperTouchRecever>();
        foreach (var recv in _downTouch.AllRecever)
        {
            if (!callDone.Contains(recv))
            {
                callDone.Add(recv);
                recv.On_MouseDown(_downTouch);
            }
            if (recv.Occlusion)
            {
                break;
            }
        }
    }

    static void OnMouseUp()
    {
        // Sends to every receiver found at press time, passing the up touch, with no filter,
        // repeat check or occlusion stop.
        foreach (var recv in _downTouch.AllRecever)
        {
            recv.On_MouseUp(_upTouch);
        }
    }

    static void OnClick()
    {
        if (AlowFun != null && !AlowFun(_downTouch))
        {
            return;
        }
        List<ISuperTouchRecever> callDone = new List<ISuperTouchRecever>();
        // Receivers come from the press snapshot while the argument is the up touch, so the click
        // reaches what was pressed even if the cursor has moved off it.
        foreach (var recv in _downTouch.AllRecever)
        {
            if (!callDone.Contains(recv))
            {
                callDone.Add(recv);
                recv.On_Click(_upTouch);
            }
            if (recv.Occlusion)
            {
                break;
            }
        }
    }

    static void OnClickR()
    {
        if (AlowFun != null && !AlowFun(_downTouchR))
        {
            return;
        }
        List<ISuperTouchRecever> callDone = new List<ISuperTouchRecever>();
        foreach (var recv in _downTouchR.AllRecever)
        {
            if (!callDone.Contains(recv))
            {
                callDone.Add(recv);
                recv.On_ClickR(_upTouchR);
            }
            if (recv.Occlusion)
            {
                break;
            }
        }
    }

    static void OnLongClick()
    {
        if (AlowFun != null && !AlowFun(_downTouch))
        {
            return;
        }
        List<ISuperTouchRecever> callDone = new List<ISuperTouchRecever>();
        foreach (var recv in _downTouch.AllRecever)
        {
            if (!callDone.Contains(recv))
            {
                callDone.Add(recv);
                recv.On_LongClick(_upTouch);
            }
            if (recv.Occlusion)
            {
                break;
            }
        }
    }

    static void OnLongPress()
    {
        if (AlowFun != null && !AlowFun(_downTouch))
        {
            return;
        }
        List<ISuperTouchRecever> callDone = new List<ISuperTouchRecever>();
        foreach (var recv in _downTouch.AllRecever)
        {
            if (!callDone.Contains(recv))
            {
                callDone.Add(recv);
                recv.On_LongPress(_downTouch);
            }
            if (recv.Occlusion)
            {
                break;
            }
        }
    }

    static void OnLongPressR()
    {
        if (AlowFun != null && !AlowFun(_downTouchR))
        {
            return;
        }
        List<ISuperTouchRecever> callDone = new List<ISuperTouchRecever>();
        foreach (var recv in _downTouchR.AllRecever)
        {
            if (!callDone.Contains(recv))
            {
                callDone.Add(recv);
                recv.On_LongPressR(_downTouchR);
            }
            if (recv.Occlusion)
            {
                break;
            }
        }
    }

    static void OnDrag(Vector2 offest)
    {
        if (AlowFun != null && !AlowFun(_downTouch))
        {
            return;
        }
        // Example: offsets (0.2, 0) then (0.5, 0) give deltas (0.2, 0) then (0.3, 0), because
        // DragOffest starts at zero on each new down touch. A frame blocked by the filter returns
        // before this update, so the next delta spans both frames.
        _downTouch.DetlaOffest = offest - _downTouch.DragOffest;
        _downTouch.DragOffest = offest;
        List<ISuperTouchRecever> callDone = new List<ISuperTouchRecever>();
        foreach (var recv in _downTouch.AllRecever)
        {
            if (!callDone.Contains(recv))
            {
                callDone.Add(recv);
                recv.On_Drag(_downTouch);
            }
            if (recv.Occlusion)
            {
                break;
            }
        }
    }
}
