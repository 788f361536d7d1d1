/*
 * Toggles. A SuperTrigger flips on a click, or, in a SuperToggleGroup, turns on and turns the
 * group's other triggers off; the click then raises the trigger's bool event and the group's int
 * event with the index of the trigger that is on. Setting IsOn or TurnOnByIndex from code only
 * changes the state (mark shown while on) and raises no event. Clicks are refused while
 * SuperUIBase.AlowFun says no.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace SuperUI
{
    [Serializable]
    public class BoolEvent : UnityEvent<bool> { }

    [Serializable]
    public class IntEvent : UnityEvent<int> { }

    public class SuperToggleGroup : MonoBehaviour
    {
        /// <summary>
        /// 组内的开关，按序号排列
        /// </summary>
        public List<SuperTrigger> triggers = new List<SuperTrigger>();

        public IntEvent onValueChanged = new IntEvent();

        /// <summary>
        /// Index of the trigger that is on, -1 for none.
        /// </summary>
        public int OnIndex => triggers.FindIndex(t => t.IsOn);

        public SuperTrigger OnTrigger => OnIndex < 0 ? null : triggers[OnIndex];

        /// <summary>
        /// Turns on the trigger at this index and the others off; -1 turns all off.
        /// </summary>
        public int TurnOnByIndex
        {
            get { return OnIndex; }
            set
            {
                for (var i = 0; i < triggers.Count; i++)
                    triggers[i].IsOn = i == value;
            }
        }

        public void ClearTrigger(bool destroy = false)
        {
            if (destroy)
                triggers.ForEach(t => Destroy(t.gameObject));
            triggers.Clear();
        }

        /// <summary>
        /// The trigger added while none is on turns on (callers wanting none set TurnOnByIndex = -1 after).
        /// </summary>
        public void AddTrigger(SuperTrigger trigger)
        {
            if (OnIndex < 0) trigger.IsOn = true;
            trigger.group = this;
            triggers.Add(trigger);
        }

        /// <summary>
        /// Rebinds the group to the triggers now under it.
        /// </summary>
        public void AutoBind()
        {
            ClearTrigger();
            foreach (var t in GetComponentsInChildren<SuperTrigger>())
                AddTrigger(t);
        }
    }

    public class SuperTrigger : SuperUIBase, IPointerClickHandler
    {
        public SuperToggleGroup group;

        /// <summary>
        /// 打开时显示
        /// </summary>
        public GameObject mark;

        public BoolEvent onValueChanged = new BoolEvent();

        [SerializeField] bool isOn;

        public bool IsOn
        {
            get { return isOn; }
            set
            {
                isOn = value;
                if (mark != null) mark.SetActive(value);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!Alow) return;
            if (group == null)
                IsOn = !isOn;
            else
                group.TurnOnByIndex = group.triggers.IndexOf(this);
            onValueChanged.Invoke(isOn);
            if (group != null) group.onValueChanged.Invoke(group.OnIndex);
        }
    }
}
