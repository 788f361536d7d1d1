/*
 * Two explicit states; Normal is zero, so default values start as Normal.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace SuperUI
{
    public enum SupperButtonState
    {
        Normal= 0,
        Failure= 1
    }
}
