/*
 * Global timer hub: runs coroutines without the caller's MonoBehaviour, on one hidden host object
 * kept across scenes (made again if it has been destroyed), grouped by an owner key so that
 * CoroutineStop ends them together. It also hands out yieldables (frames, seconds, a condition,
 * a message), delays actions by seconds or frames, polls per-frame updates and carries its own
 * message bus: PostMsg wakes the routines waiting in WaitMsg.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class SuperTimer
{
    class Host : MonoBehaviour
    {
        // An update returning true is done and removed.
        void Update()
        {
            foreach (var update in updates.ToArray())
            {
                if (update())
                {
                    updates.Remove(update);
                }
            }
        }
    }

    class MsgWait : CustomYieldInstruction
    {
        public object msg;
        public Func<object, bool> filter;
        public bool done;
        public override bool keepWaiting { get { return !done; } }
    }

    static Host host;
    static readonly Dictionary<object, List<IEnumerator>> owned = new Dictionary<object, List<IEnumerator>>();
    static readonly List<MsgWait> waits = new List<MsgWait>();
    static readonly List<Func<bool>> updates = new List<Func<bool>>();

    static Host Runner
    {
        get
        {
            if (host == null)
            {
                // The routines of a destroyed host are gone with it; updates are kept.
                owned.Clear();
                var go = new GameObject("SuperTimer");
                UnityEngine.Object.DontDestroyOnLoad(go);
                host = go.AddComponent<Host>();
            }
            return host;
        }
    }

    /// <summary>
    /// 游戏时间的帧间隔
    /// </summary>
    public static float DeltaTime { get { return Time.deltaTime; } }

    /// <summary>
    /// Starts the routine at once (a null routine just waits one frame); onDone runs when it ends,
    /// not when it is stopped.
    /// </summary>
    public static void CoroutineStart(IEnumerator routine, object owner = null, Action onDone = null)
    {
        var runner = Runner;
        List<IEnumerator> jobs = null;
        if (owner != null && !owned.TryGetValue(owner, out jobs))
        {
            owned.Add(owner, jobs = new List<IEnumerator>());
        }
        IEnumerator job = null;
        job = Run(routine, () =>
        {
            if (jobs != null && jobs.Remove(job) && jobs.Count == 0)
            {
                owned.Remove(owner);
            }
            onDone?.Invoke();
        });
        jobs?.Add(job);
        runner.StartCoroutine(job);
    }

    static IEnumerator Run(IEnumerator routine, Action end)
    {
        yield return routine;
        end();
    }

    /// <summary>
    /// Stops every running routine of the owner; Warning and Error log it when one was stopped.
    /// </summary>
    public static void CoroutineStop(object owner, CoroutineStopMode mode = CoroutineStopMode.Normal)
    {
        var runner = Runner;
        if (!owned.TryGetValue(owner, out var jobs))
        {
            return;
        }
        owned.Remove(owner);
        jobs.ForEach(runner.StopCoroutine);
        if (mode == CoroutineStopMode.Warning)
        {
            Debug.LogWarning("协程被终止: " + owner);
        }
        else if (mode == CoroutineStopMode.Error)
        {
            Debug.LogError("协程被终止: " + owner);
        }
    }

    public static object WaitFrame(int frames = 1)
    {
        return Frames(frames);
    }

    static IEnumerator Frames(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            yield return null;
        }
    }

    public static object WaitTime(float seconds)
    {
        return new WaitForSeconds(seconds);
    }

    /// <summary>
    /// The condition's argument is always null.
    /// </summary>
    public static object WaitUntil(Func<object, bool> condition)
    {
        return new WaitUntil(() => condition(null));
    }

    /// <summary>
    /// Waits for a PostMsg of msg whose argument passes the filter; earlier posts do not count.
    /// </summary>
    public static object WaitMsg(object msg, Func<object, bool> filter)
    {
        var wait = new MsgWait { msg = msg, filter = filter };
        waits.Add(wait);
        return wait;
    }

    public static void PostMsg(object msg, object arg)
    {
        foreach (var wait in waits.ToArray())
        {
            if (Equals(wait.msg, msg) && wait.filter(arg))
            {
                wait.done = true;
                waits.Remove(wait);
            }
        }
    }

    public static void SetTimer(Action action, float seconds)
    {
        CoroutineStart(Yield(WaitTime(seconds)), null, action);
    }

    public static void SetFramer(Action action, int frames = 1)
    {
        CoroutineStart(Frames(frames), null, action);
    }

    /// <summary>
    /// 本帧结束时执行
    /// </summary>
    public static void SetEndFramer(Action action)
    {
        CoroutineStart(Yield(new WaitForEndOfFrame()), null, action);
    }

    static IEnumerator Yield(object wait)
    {
        yield return wait;
    }

    /// <summary>
    /// Calls update every frame until it returns true.
    /// </summary>
    public static void RegisterUpdate(Func<bool> update)
    {
        _ = Runner;
        updates.Add(update);
    }

    /// <summary>
    /// Like RegisterUpdate, but an update already registered is not added again.
    /// </summary>
    public static void TryRegisterUpdate(Func<bool> update)
    {
        if (!updates.Contains(update))
        {
            RegisterUpdate(update);
        }
    }

    public static void LogoutUpdate(Func<bool> update)
    {
        updates.Remove(update);
    }

    /// <summary>
    /// Sets the target frame rate; the frame-rate display (showFps, fontSize) is not drawn.
    /// </summary>
    public static void SetFps(int targetFrame, bool showFps, int fontSize)
    {
        Application.targetFrameRate = targetFrame;
    }
}
