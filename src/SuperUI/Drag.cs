/*
 * Serializable UnityEvent subclasses, so that drag, drop and dragging handlers with these argument
 * types can be assigned in the Inspector. Drop and dragging events carry the list of
 * SuperDragReceiver targets.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using System;

namespace SuperUI
{
    [Serializable]
    public class DragEvent : UnityEvent<PointerEventData> { }

    [Serializable]
    public class DropEvent : UnityEvent<List<SuperDragReceiver>> { }

    [Serializable]
    public class DragingEvent : UnityEvent<PointerEventData,List<SuperDragReceiver>> { }
}
