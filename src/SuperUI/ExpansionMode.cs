/*
 * Lists four directions by explicit number, with Left as the default zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SuperUI
{
    public enum ExpansionMode
    {
        Left = 0,
        Right = 1,
        Up = 2,
        Down = 3
    }
}
