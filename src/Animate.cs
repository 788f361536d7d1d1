/*
 * Animator helpers that push parameters and messages through SuperTimer. AnimAction acts when an
 * animator state exits. AnimateFrameCallbackMsg posts either a given message or an explosion
 * message, each carrying its own GameObject.
 */
using UnityEngine;
using System;

// ReSharper disable once CheckNamespace
/// <summary>
/// 动画帧关键帧事件Action
/// </summary>
public class AnimAction : StateMachineBehaviour
{
    public string[] SetIntegerName;
    public int[] SetIntegerValue;
    public string[] SetBoolName;
    public bool[] SetBoolValue;
    public bool sedMsg;
    public bool destroySelf;
    public bool hideSelf;

    private int count;

    /// <summary>
    /// Names and values are paired by index, so each value array must be at least as long as its
    /// name array. When both flags are set, destroySelf takes precedence over hideSelf.
    /// </summary>
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        for (var i = 0; i < SetIntegerName.Length; i++)
        {
            animator.SetInteger(SetIntegerName[i], SetIntegerValue[i]);
        }
        for (var i = 0; i < SetBoolName.Length; i++)
        {
            animator.SetBool(SetBoolName[i], SetBoolValue[i]);
        }
        if (sedMsg)
        {
            SuperTimer.PostMsg(MSG_Animate.Done, animator);
        }
        if (destroySelf)
        {
            UnityEngine.Object.Destroy(animator.gameObject);
        }
        else if (hideSelf)
        {
            animator.gameObject.SetActive(false);
        }
    }
}

// ReSharper disable once CheckNamespace
public class AnimateFrameCallbackMsg : MonoBehaviour
{
    public void SendMsg(string msg)
    {
        SuperTimer.PostMsg(msg, gameObject);
    }

    public void OnExplosion()
    {
        SuperTimer.PostMsg(MSG_Animate.Explosion, gameObject);
    }
}
