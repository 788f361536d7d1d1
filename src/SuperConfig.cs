/*
 * Two global enums: movement outcomes, and how an unexpected coroutine stop is reported.
 */
using UnityEngine;

public enum MoveInf{Moving,Done,Block,UseSkill,NoPath}

public enum CoroutineStopMode
{
    //默认，就是意外终止的话，啥都不会发生
    Normal,
    //输出一个warning
    Warning,
    //输出一个error()
    Error
}
