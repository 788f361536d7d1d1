/*
 * Forwards begin, drag and end drag events to inspector-bound DragEvent callbacks and then to an
 * optional ScrollRect, so one control can both react to a drag and scroll a list.
 */
using SuperUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 拖拽劫持，别用
/// </summary>
public class DragHijack : MonoBehaviour, IDragHandler, IEventSystemHandler, IBeginDragHandler, IEndDragHandler
{
    public ScrollRect scrollRect;

    [SerializeField]
    private DragEvent m_OnBeginDrag = new DragEvent();
    [SerializeField]
    private DragEvent m_OnDrag = new DragEvent();
    [SerializeField]
    private DragEvent m_OnEndDrag = new DragEvent();

    #region 拖拽处理
    public void OnDrag(PointerEventData eventData)
    {
        // In all three handlers the inspector callbacks run before the ScrollRect sees the event.
        m_OnDrag.Invoke(eventData);
        if (scrollRect != null)
            scrollRect.OnDrag(eventData);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        m_OnBeginDrag.Invoke(eventData);
        if (scrollRect != null)
            scrollRect.OnBeginDrag(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        m_OnEndDrag.Invoke(eventData);
        if (scrollRect != null)
            scrollRect.OnEndDrag(eventData);
    }
    #endregion
}
