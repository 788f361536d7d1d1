/*
 * A UI button with click, long-press and hover events bound in the view. A press held for
 * LongPressTime raises onLongPress instead of the click on release. While ButtonState is Failure
 * every event is refused, as it is while SuperUIBase.AlowFun says no.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace SuperUI
{
    [Serializable]
    public class Vector2Event : UnityEvent<Vector2> { }

    public class SuperButton : SuperUIBase, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Seconds a press is held before it counts as a long press (as in SuperTouch).
        /// </summary>
        const float LongPressTime = 0.5f;

        public UnityEvent onClick = new UnityEvent();
        public UnityEvent onLongPress = new UnityEvent();
        public Vector2Event onMouseEnter = new Vector2Event();
        public Vector2Event onMouseExit = new Vector2Event();

        bool pressing, longPressed;
        float downTime;

        public SupperButtonState ButtonState { get; set; }

        bool Available => Alow && ButtonState == SupperButtonState.Normal;

        void Update()
        {
            if (pressing && Time.unscaledTime - downTime >= LongPressTime)
            {
                pressing = false;
                longPressed = true;
                if (Available) onLongPress.Invoke();
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            pressing = true;
            longPressed = false;
            downTime = Time.unscaledTime;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            pressing = false;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // The click that ends a long press is not a click.
            if (!longPressed && Available) onClick.Invoke();
            longPressed = false;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (Available) onMouseEnter.Invoke(eventData.position);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (Available) onMouseExit.Invoke(eventData.position);
        }
    }
}
