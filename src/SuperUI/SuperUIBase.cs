/*
 * Base of the SuperUI elements the player's pointer reaches (SuperButton, SuperTrigger). AlowFun is
 * the input gate they share with SuperDrag: screens add a handler returning false while an
 * animation must not be interrupted and remove it afterwards; null means input is allowed.
 */
using System;
using UnityEngine;

namespace SuperUI
{
    public abstract class SuperUIBase : MonoBehaviour
    {
        /// <summary>
        /// 是否允许操作
        /// </summary>
        public static Func<bool> AlowFun;

        /// <summary>
        /// Like Unity's event system, a disabled or inactive element takes no pointer events.
        /// </summary>
        protected bool Alow => isActiveAndEnabled && (AlowFun == null || AlowFun());
    }
}
