/*
 * Stacks the RectTransform children of this element along one axis every frame and resizes the
 * element to fit them. LateUpdate first sets the element's own height (Up or Down) or width (Left
 * or Right) from the children's scaled sizes. It then rebuilds and re-sorts the cached child list
 * only when a sum of child hash codes changes, and finally positions every cached child. Placement
 * follows the order in rects, which can differ from sibling order when children carry an
 * ISupperLayoutComparer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SuperUI
{
    /// <summary>
    /// PaddingTop offsets the first child in every mode, and PaddingTop plus PaddingBottom is added
    /// to the fitted length, including for Left and Right.
    /// </summary>
    public class SuperLayoutAuto :MonoBehaviour {
        /// <summary>
        /// 展开方向
        /// </summary>
        public ExpansionMode expansionMode = ExpansionMode.Down;
        public float PaddingTop;
        public float PaddingBottom;
        /// <summary>
        /// 间隔
        /// </summary>
        public float interval;

        private long lastHash;
        private RectTransform rectTransform;
        private readonly List<RectTransform> rects = new List<RectTransform>();
        void Awake()
        {
            rectTransform = transform as RectTransform; 
        }

        void OnEnable()
        {
            // Resetting lastHash makes the next CheckHash return true unless the children's hash
            // codes sum to zero, so the list is rebuilt after the component is re-enabled.
            lastHash = 0;
            rects.Clear();
        }

        void LateUpdate() {
            // Runs before the hash check, so the size always follows all current children, even
            // ones not yet in rects.
            RectControl();
            if (CheckHash())
            {
                rects.Clear();
                for (int i = 0; i < transform.childCount; i++)
                {
                    rects.Add(transform.GetChild(i) as RectTransform);
                }
                // The sort runs only when the child set changes, while positioning runs every
                // frame.
                Sort(rects);
            }
            ChildControl(rects);
        }

        //当检测到父节点大小变化，调整Rect
        void RectControl()
        {
            if (expansionMode == ExpansionMode.Down || expansionMode == ExpansionMode.Up)
            {
                float heigh = 0;
                // Every child must be a RectTransform, because the explicit cast throws otherwise.
                // Example with heights 30 and 50, interval 10 and padding 5 and 5: the sum is 40 +
                // 60 = 100, and 100 - 10 + 10 gives 100.
                for (var i = 0; i < transform.childCount; i++)
                    heigh += ((RectTransform)transform.GetChild(i)).sizeDelta.y * transform.GetChild(i).localScale.y + interval;
                heigh = heigh - interval + PaddingTop + PaddingBottom;
                // With no children the result is -interval plus padding, which can be negative,
                // hence the clamp.
                if (heigh < 0) heigh = 0;
                rectTransform.sizeDelta = rectTransform.sizeDelta.SetY(heigh);
            }
            else
            {
                float width = 0;
                for (var i = 0; i < transform.childCount; i++)
                    width += ((RectTransform)transform.GetChild(i)).sizeDelta.x * transform.GetChild(i).localScale.x + interval;
                width = width - interval + PaddingTop + PaddingBottom;
                if (width < 0) width = 0;
                rectTransform.sizeDelta = rectTransform.sizeDelta.SetX(width);
            }
        }

        //当列表发生变化则排序
        bool CheckHash()
        {
            // The sum changes when children are added or removed, but not when siblings are only
            // reordered.
            long h = 0;
            for (var i = 0; i < transform.childCount; i++)
                h += transform.GetChild(i).GetHashCode();

            if (h != lastHash)
            {
                lastHash = h;
                return true;
            }
            return false;
        }

        //定位子节点位置
        void ChildControl(List<RectTransform> rects)
        {
            //各个节点计数
            float position = 0;
            for (var i = 0; i < rects.Count; i++)
            {
                // A destroyed child compares equal to null and is removed in place; i-- keeps the
                // next child from being skipped.
                if (rects[i] == null) { rects.RemoveAt(i--); continue; }
                float step = 0;
                if (expansionMode == ExpansionMode.Down)
                {
                    // The step between pivots is the previous child's part below its pivot, plus
                    // this child's part above its pivot, plus interval. Example with two 40-high
                    // children, pivot 0.5 and interval 10: they sit at y = -20 and y = -70, each
                    // shifted down by PaddingTop.
                    if (i > 0) step = rects[i - 1].sizeDelta.y * rects[i - 1].pivot.y * rects[i - 1].transform.localScale.y+rects[i].sizeDelta.y * (1 - rects[i].pivot.y) * rects[i].transform.localScale.y + interval;
                    else step = rects[i].sizeDelta.y * (1 - rects[i].pivot.y) * rects[i].transform.localScale.y;
                    position -= step;
                    rects[i].localPosition = rects[i].localPosition.SetY(position - PaddingTop);
                }
                else if (expansionMode == ExpansionMode.Up)
                {
                    // Mirrors Down, using the parts above the previous pivot and below this pivot
                    // and growing upward.
                    if (i > 0) step = rects[i - 1].sizeDelta.y * (1 - rects[i - 1].pivot.y) * rects[i - 1].transform.localScale.y+rects[i].sizeDelta.y * rects[i].pivot.y * rects[i].transform.localScale.y + interval;
                    else step = rects[i].sizeDelta.y * rects[i].pivot.y * rects[i].transform.localScale.y;
                    position += step;
                    rects[i].localPosition = rects[i].localPosition.SetY(position + PaddingTop);
                }
                else if (expansionMode == ExpansionMode.Left)
                {

                    // Same scheme on x with the position decreasing, so each child is placed to
                    // the left of the one before.
                    if (i > 0) step = rects[i - 1].sizeDelta.x * rects[i - 1].pivot.x * rects[i - 1].transform.localScale.x+rects[i].sizeDelta.x * (1 - rects[i].pivot.x) * rects[i].transform.localScale.x + interval;
                    else step = rects[i].sizeDelta.x * (1 - rects[i].pivot.x) * rects[i].transform.localScale.x;
                    position -= step;
                    rects[i].localPosition = rects[i].localPosition.SetX(position - PaddingTop);
                }
                else if (expansionMode == ExpansionMode.Right)
                {
                    // Same scheme on x with the position increasing, so each child is placed to
                    // the right of the one before.
                    if (i > 0) step = rects[i - 1].sizeDelta.x * (1 - rects[i - 1].pivot.x) * rects[i - 1].transform.localScale.x+rects[i].sizeDelta.x * rects[i].pivot.x * rects[i].transform.localScale.x + interval;
                    else step = rects[i].sizeDelta.x * rects[i].pivot.x * rects[i].transform.localScale.x;
                    position += step;
                    rects[i].localPosition = rects[i].localPosition.SetX(position + PaddingTop);
                }
            }
        }

        /// <summary>
        /// 冒泡协议算法
        /// </summary>
        /// <param name="objs"></param>
        void Sort(List<RectTransform> objs)
        {
            // Bubble passes swap j and j+1 whenever the comparer on j returns true. A child
            // without ISupperLayoutComparer ends the pass, which does not count, freeCount moves
            // later passes past it, and _switch forces another pass.
            bool _switch = true;
            int freeCount = 0;
            for (int i = 0; i < objs.Count && _switch; i++)
            {
                _switch = false;
                for (int j = freeCount; j < objs.Count - 1 - i; j++)
                {
                    var cur = objs[j].GetComponent<ISupperLayoutComparer>();
                    if (cur == null)
                    {
                        _switch = true;
                        freeCount++;
                        i--;
                        break;
                    }
                    if (cur.SortCompear(objs[j + 1].gameObject))
                    {
                        objs.Swap(j, j + 1);
                        _switch = true;
                    }
                }
            }
        }
    }

    [Serializable]
    public class TriggerClickEvent:UnityEngine.Events.UnityEvent<bool> { }
}
