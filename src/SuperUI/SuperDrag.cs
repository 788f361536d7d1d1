/*
 * Lets a UI element be dragged over the drop targets held in the shared, sort-ordered static list
 * SuperDragReceiver.allReceivers. Each OnDrag turns the drag point into canvas coordinates and
 * hit-tests every receiver in list order. Receivers that are hit get enter and drag events and
 * receivers that miss get an exit event, then the hit list goes to onDrag. OnEndDrag runs the same
 * test and raises drop events. A receiver with occlusion set stops the receivers after it from
 * being reached. When checkDargSize is on, Update recomputes the dragged element's edge offsets so
 * the test covers its whole rectangle instead of one point.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

namespace SuperUI
{
    /// <summary>
    /// border is filled only in Update and only when checkDargSize is set; otherwise it stays zero
    /// and TouchTest reduces to a point test. dragControl holds the permission result from
    /// OnBeginDrag for the rest of that drag.
    /// </summary>
    public class SuperDrag : MonoBehaviour, IDragHandler, IEndDragHandler, IBeginDragHandler {

        /// <summary>
        /// 是否启动范围检测
        /// </summary>
        public bool checkDargSize;

        /// <summary>
        /// 范围
        /// x——top，y——right，z——bottom,w——left
        /// </summary>
        private Vector4 border;

        /// <summary>
        /// 所属画布
        /// </summary>
        public Canvas canvas;

        /// <summary>
        /// 开始拖动事件
        /// </summary>
        public DragEvent onStartDrag;

        /// <summary>
        /// 拖动事件
        /// </summary>
        public DragingEvent onDrag;

        /// <summary>
        /// 释放事件
        /// </summary>
        public DropEvent onDropTo;

        /// <summary>
        /// 拖动操作缓存，确保同一时刻一个拖动管理器只和一个拖动物体相关联
        /// </summary>
        readonly List<SuperDragReceiver> touchList =new List<SuperDragReceiver>();

        /// <summary>
        /// 拖动记录
        /// </summary>
        bool dragControl;

        void Start()
        {
            // Falls back to the nearest Canvas above this element when none was assigned.
            if (canvas == null) canvas = transform.GetComponentInParent<Canvas>();
        }

        void Update()
        {
            if (checkDargSize)
            {
                //计算此拖拽物体的四个边界
                //x——top，y——right，z——bottom,w——left
                var myRect = transform as RectTransform;
                // Example with scaled size 100x40 and pivot (0.5,0.5): x = 20 and z = -20, y = -50
                // (offset to the left edge) and w = 50 (offset to the right edge). This is how
                // TouchTest reads y and w.
                var size = myRect.sizeDelta * transform.localScale;
                border.x = size.y * (1 - myRect.pivot.y);
                border.y = -size.x * myRect.pivot.x;
                border.z = -size.y + border.x;
                border.w = size.x + border.y;
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // A null SuperUIBase.AlowFun means dragging is allowed.
            dragControl = SuperUIBase.AlowFun == null || SuperUIBase.AlowFun();
            if (!dragControl) return;
            onStartDrag.Invoke(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            // The canvas is looked up again here in case the reference is still empty.
            if (canvas == null) canvas = transform.GetComponentInParent<Canvas>();
            if (!dragControl) return;
            bool isOccluded = false;
            Vector2 canvasPos;
            //判断拖动角度不一样。。导致获取坐标的时候有点区别
            if (checkDargSize)
                canvasPos = canvas.ToCanvasPostion(transform.position);
            else
                canvasPos = canvas.ToCanvasPostion(Camera.main.ScreenToWorldPoint(eventData.position));
            // touchList is rebuilt on every drag event, so it holds only the receivers hit at the
            // current position.
            touchList.Clear();
            // allReceivers is kept in ascending sort order, so lower sort values are tested first
            // and can occlude the rest.
            foreach (var item in SuperDragReceiver.allReceivers)
            {
                if (item.TouchTest(canvasPos, border))
                {
                    // Once an occluding receiver has been hit, later hits are neither entered nor
                    // exited, so their isEnter stays unchanged.
                    if (!isOccluded)
                    {
                        item.DargEnter(this);
                        touchList.Add(item);
                        if (item.occlusion)
                            isOccluded = true;
                    }
                }
                else
                {
                    // DragExit raises onExit only for a receiver that was entered, so repeated
                    // misses raise it once.
                    item.DragExit(this);
                }
            }
            //调用拖动事件，传入拖动事件参数和拖动经过目标
            onDrag.Invoke(eventData, touchList);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // A drag refused when it began drops nowhere.
            if (!dragControl) return;
            var result = new List<SuperDragReceiver>();
            //判断拖动角度不一样。。导致获取坐标的时候有点区别
            Vector2 canvasPos;
            if (checkDargSize)
                canvasPos = canvas.ToCanvasPostion(transform.position);
            else
                canvasPos = canvas.ToCanvasPostion(Camera.main.ScreenToWorldPoint(eventData.position));
            // Uses the same hit test as OnDrag, but each hit receives DragDown and the loop stops
            // at the first occluding receiver.
            foreach (var item in SuperDragReceiver.allReceivers)
                if (item.TouchTest(canvasPos, border))
                {
                    result.Add(item);
                    item.DragDown(this);
                    if (item.occlusion) break;
                }
            // The list is empty when the drop lands on no receiver.
            onDropTo.Invoke(result);
        }
    }

    [System.Serializable]
    public class EventWithDrag : UnityEngine.Events.UnityEvent<SuperDrag> { }

    /// <summary>
    /// isEnter records whether the current drag is inside this receiver, so onEnter and onExit each
    /// fire once per crossing while onDrag fires on every drag event.
    /// </summary>
    public class SuperDragReceiver : MonoBehaviour
    {
        //静态的接受器管理器，会存储所有场景中存在的拖动接收器
        public static List<SuperDragReceiver> allReceivers = new List<SuperDragReceiver>();

        private Canvas canvas;

        /// <summary>
        /// 排序
        /// </summary>
        public int sort;

        /// <summary>
        /// 是否阻断穿透
        /// </summary>
        public bool occlusion;

        /// <summary>
        /// 触发区域R
        /// </summary>
        RectTransform rect;

        public EventWithDrag onEnter;
        public EventWithDrag onExit;
        public EventWithDrag onDrag;
        public EventWithDrag onDrop;
        //进入判定
        bool isEnter;

        void OnEnable()
        {
            // Inserts before the first receiver with a larger sort, so equal sorts keep their
            // enable order. Example: with sorts [1,3,3], a new 3 is appended and a new 2 goes to
            // index 1. Changing sort after enabling does not reorder the list.
            for (var i = 0; i < allReceivers.Count; i++)
                if (sort < allReceivers[i].sort)
                {
                    allReceivers.Insert(i, this);
                    return;
                }
            allReceivers.Add(this);
        }

        void OnDisable()
        {
            allReceivers.Remove(this);
        }

        /// <summary>
        /// 区域触碰测试
        /// </summary>
        /// <param name="checkPos"></param>
        /// <returns></returns>
        public bool TouchTest(Vector2 checkPos,Vector4 checkSize)
        {
            //每次检查是否含有Canvas组件。。。可能置空或者位置控制
            if (canvas == null) canvas = transform.GetComponentInParent<Canvas>();
            if (rect == null) rect = transform as RectTransform;
            //本物体角度
            var myPos = canvas.ToCanvasPostion(rect.position);
            var size = rect.sizeDelta;
            float top, right, bottom, left;
            // Example with position (0,0), size 200x100, pivot (0.5,0.5) and scale 1: left = -100,
            // right = 100, bottom = -50, top = 50.
            left = myPos.x - size.x * rect.pivot.x * transform.localScale.x;
            right = left + size.x * transform.localScale.x;
            bottom = myPos.y - size.y * rect.pivot.y * transform.localScale.y;
            top = bottom + size.y * transform.localScale.y;
            //判断四个边界
            if (checkPos.x + checkSize.w < left) return false;
            if (checkPos.x + checkSize.y > right) return false;
            if (checkPos.y + checkSize.x < bottom) return false;
            if (checkPos.y + checkSize.z > top) return false;
            //至此碰上了
            return true;
        }

        public void DargEnter(SuperDrag drag)
        {
            //调用拖动进入事件
            if (!isEnter) onEnter.Invoke(drag);
            //调用拖动经过事件
            onDrag.Invoke(drag);
            isEnter = true;
        }

        public void DragExit(SuperDrag drag)
        {
            //调用拖动离开事件
            if (isEnter) onExit.Invoke(drag);
            isEnter = false;
        }

        /// <summary>
        /// isEnter is not cleared here, so a later drag fires onEnter again only after a DragExit.
        /// </summary>
        public void DragDown(SuperDrag drag)
        {
            //调用拖动结束事件
            onDrop.Invoke(drag);
        }
    }
}
