/*
 * Tracks animated panels and plays their enter and leave animations. Each AnimaUi registers with
 * the lazily created AnimaUiManager singleton in Awake and again on FadeIn, and removes itself
 * once its leave animation ends. FadeIn and FadeOut run the subclass's Intro or Outtro coroutine
 * through SuperTimer and clear the busy flag in the completion callback. Done is true only while
 * no registered panel is mid-animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimaUiManager
{
    private static AnimaUiManager _instance;

    public static AnimaUiManager Instance
    {
        // Created on first access; the constructor throws if an instance already exists.
        get { return _instance ?? (_instance = new AnimaUiManager()); }
    }
    private readonly List<AnimaUi> list = new List<AnimaUi>();

    protected AnimaUiManager()
    {
        if (_instance != null)
        {
            throw new System.ArgumentException(string.Format("单利模式不能使用new，使用Instance访问唯一对象\nError@{0}", typeof(AnimaUiManager)));
        }
    }
    public void Add(AnimaUi ui)
    {
        // The Contains check stops a panel being listed twice when FadeIn re-adds it after Awake.
        if (!list.Contains(ui))
        {
            list.Add(ui);
        }
    }
    public void Remove(AnimaUi ui)
    {
        list.Remove(ui);
    }
    public bool Done
    {
        get
        {
            foreach (AnimaUi ui in list)
            {
                // One animating panel makes Done false; an empty list gives true.
                if (ui.intro || ui.outtro)
                {
                    return false;
                }
            }

            return true;
        }
    }
}

public abstract class AnimaUi : MonoBehaviour
{
    /// <summary>是否是进入过程中，禁止调用出来</summary>
    [HideInInspector]
    public bool intro;
    /// <summary>是否是消失过程中，禁止再次进入</summary>
    [HideInInspector]
    public bool outtro;
    /// <summary>是否已经显示了</summary>
    private bool exsist;

    private void Awake()
    {
        AnimaUiManager.Instance.Add(this);
        Init();
    }
    public void FadeIn()
    {
        // Ignored while either animation runs or when already shown, so repeated calls cannot
        // overlap animations.
        if (intro || outtro || exsist)
        {
            return;
        }
        exsist = true;
        intro = true;
        AnimaUiManager.Instance.Add(this);
        SuperTimer.CoroutineStart(Intro(), this, () =>
        {
            intro = false;
        });
    }
    public void FadeOut()
    {
        // Only a shown, idle panel can start leaving.
        if (intro || outtro || !exsist)
        {
            return;
        }
        exsist = false;
        outtro = true;
        SuperTimer.CoroutineStart(Outtro(),this,()=> 
        {
            outtro = false;
            AnimaUiManager.Instance.Remove(this);
        });
    }

    /// <summary>初始化一些变化记录数据</summary>
    public abstract void Init();

    /// <summary>
    /// UI出现时的动画
    /// </summary>
    public abstract IEnumerator Intro();

    /// <summary>
    /// 消失动画
    /// </summary>
    public abstract IEnumerator Outtro();
}
