/*
 * Lets a one-axis ScrollRect sit inside another ScrollRect that scrolls on the other axis. The
 * parent comes from the inspector or, on the first drag, from a search up the hierarchy. SetParent
 * then reads this scroller's axis and turns the parent to the crossing axis. At the start of each
 * drag the larger movement decides which of the two stays enabled, every begin, drag and end event
 * is passed on to the parent, and both are enabled again when the drag ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class SuperScrool : MonoBehaviour, IDragHandler, IEventSystemHandler, IBeginDragHandler, IEndDragHandler
{
    public ScrollRect parentScrollRect;

    /// <summary>
    /// 自身的ScrollRect组件
    /// </summary>
    private ScrollRect thisScrollRect;
    /// <summary>True是水平方向，false是垂直方向</summary>
    private bool horiOrVertical;

    private void Awake()
    {
        thisScrollRect = GetComponent<ScrollRect>();
        // With a parent set in the inspector the axes are fixed up front; otherwise this waits for
        // the first drag.
        if (parentScrollRect != null)
        {
            SetParent();
        }
    }

    /// <summary>
    /// 设置父类
    /// </summary>
    private void SetParent()
    {
        // Exactly one axis must be on, since the parent is given the other one; both or neither
        // throws.
        if (thisScrollRect.horizontal && !thisScrollRect.vertical)
        {
            horiOrVertical = true;
        }
        else if (!thisScrollRect.horizontal && thisScrollRect.vertical)
        {
            horiOrVertical = false;
        }
        else
        {
            throw new System.ArgumentException("ScrollRect只能有一个滑动方向");
        }

        // A horizontal child (true) gets a vertical parent, and a vertical child gets a horizontal
        // one.
        parentScrollRect.horizontal = !horiOrVertical;
        parentScrollRect.vertical = horiOrVertical;

        // Stays enabled, so a drag on the parent's own content scrolls it; a drag on this child
        // decides between the two when it begins.
        parentScrollRect.enabled = true;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (parentScrollRect == null)
        {
            // The search starts at the parent transform so this object's own ScrollRect is not
            // found.
            parentScrollRect = transform.parent.GetComponentInParent<ScrollRect>();
            if (parentScrollRect != null)
            {
                SetParent();
            }
        }
        float changeX = Mathf.Abs(eventData.position.x - eventData.pressPosition.x);
        float changeY = Mathf.Abs(eventData.position.y - eventData.pressPosition.y);

        if (parentScrollRect != null)
        {
            // Ties go to the child. Example with a horizontal child: press at (100,100), now at
            // (130,110), so changeX 30 ≥ changeY 10 and the child scrolls while the parent is
            // switched off.
            if ((changeX >= changeY && horiOrVertical) || (changeX <= changeY && !horiOrVertical))
            {
                thisScrollRect.enabled = true;
                parentScrollRect.enabled = false;
            }
            else if ((changeX >= changeY && !horiOrVertical) || (changeX <= changeY && horiOrVertical))
            {
                thisScrollRect.enabled = false;
                parentScrollRect.enabled = true;
            }
        }
        else if (changeX > changeY)
        {
            thisScrollRect.horizontal = true;
            thisScrollRect.vertical = false;
        }
        else
        {
            thisScrollRect.horizontal = false;
            thisScrollRect.vertical = true;
        }
        if (parentScrollRect != null)
        {
            // The parent gets the same begin, drag and end events, and the enabled flags set above
            // decide which of the two moves.
            parentScrollRect.OnBeginDrag(eventData);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (parentScrollRect != null)
        {
            parentScrollRect.OnDrag(eventData);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (parentScrollRect != null)
        {
            parentScrollRect.OnEndDrag(eventData);
            parentScrollRect.enabled = true;
        }
        // Enabled before the next drag begins, so this ScrollRect's own begin-drag takes it.
        thisScrollRect.enabled = true;
    }
}
