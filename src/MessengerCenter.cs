/*
 * Typed entry point to MessengerInternal. MessengerCenter classes cover zero to four
 * arguments, each with an Action form and a Func form whose results go to a returnCall. Every Post
 * first applies the REQUIRE_LISTENER check and then takes a snapshot array of all handlers for the
 * key in ascending order. It invokes each handler whose target is still live and unsubscribes the
 * rest. All these classes share one table keyed only by message type, so posting with types that
 * differ from a listener's registered signature throws BroadcastException.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Messenger中心
/// </summary>
public static class MessengerCenter
{
    //添加监听
    public static void AddListener(object msgType, Action handler, int order = 0)
    {
        MessengerInternal.AddListener(msgType,handler,order);
    }
    // 带返回值监听
    public static void AddListener<TReturn>(object msgType, Func<TReturn> handler, int order = 0)
    {
        MessengerInternal.AddListener(msgType,handler,order);
    }

    // 移除监听
    public static void RemoveListener(object msgType, Action handler)
    {
        MessengerInternal.RemoveListener(msgType,handler);
    }
    // 移除带返回值监听
    public static void RemoveListener<TReturn>(object msgType, Func<TReturn> handler)
    {
        MessengerInternal.RemoveListener(msgType,handler);
    }

    //无参数消息传递
    public static void Post(object msgType, MessengerMode mode = MessengerMode.DONT_REQUIRE_LISTENER)
    {
        MessengerInternal.OnBroadcasting(msgType,mode);
        // The handlers come as a snapshot array, so removing dead listeners inside the loop does
        // not disturb the iteration.
        var msgDelegates = MessengerInternal.GetInvocationList<Action>(msgType);
        foreach (var msgDelegate in msgDelegates)
        {
            if (MessengerInternal.CheckDelegate(msgDelegate))
            {
                msgDelegate.Invoke();
            }
            else
            {
                // Dead listeners are removed from the table on the first post that meets them, so
                // later posts no longer see them.
                MessengerInternal.RemoveListener(msgType,msgDelegate);
            }
        }
    }

    public static void Post<TReturn>(object msgType, Action<TReturn> returnCall,
        MessengerMode mode = MessengerMode.DONT_REQUIRE_LISTENER)
    {
        MessengerInternal.OnBroadcasting(msgType,mode);
        // Every listener on this key must be a Func with exactly this return type; an Action
        // listener on the same key makes the cast fail, and the post throws.
        var msgDelegates = MessengerInternal.GetInvocationList<Func<TReturn>>(msgType);
        foreach (var msgDelegate in msgDelegates)
        {
            if (MessengerInternal.CheckDelegate(msgDelegate))
            {
                // Each live listener's result goes straight to returnCall, in order. Example:
                // Func<int> listeners at orders 0 and 5 returning 10 and 20 produce
                // returnCall(10), then returnCall(20).
                var ret= msgDelegate.Invoke();
                // returnCall's own target is checked on every result; if it has been destroyed,
                // results are still computed but discarded.
                if (MessengerInternal.CheckDelegate(returnCall))
                {
                    returnCall.Invoke(ret);
                }
            }
            else
            {
                MessengerInternal.RemoveListener(msgType,msgDelegate);
            }
        }
    }
}
/// <summary>
/// Same pattern with one argument; its handlers share the table with every other arity, keyed only
/// by msgType.
/// </summary>
public static class MessengerCenter<T>
{
    public static void AddListener(object msgType, Action<T> handler, int order = 0)
    {
        MessengerInternal.AddListener(msgType,handler,order);
    }

    public static void AddListener<TReturn>(object msgType, Func<T, TReturn> handler, int order = 0)
    {
        MessengerInternal.AddListener(msgType,handler,order);
    }

    public static void RemoveListener(object msgType, Action<T> handler)
    {
        MessengerInternal.RemoveListener(msgType,handler);
    }

    public static void RemoveListener<TReturn>(object msgType, Func<T, TReturn> handler)
    {
        MessengerInternal.RemoveListener(msgType,handler);
    }

// 带参数的消息传递
    public static void Post(object msgType, T arg1, MessengerMode mode = MessengerMode.DONT_REQUIRE_LISTENER)
    {
        MessengerInternal.OnBroadcasting(msgType,mode);
        var delegates = MessengerInternal.GetInvocationList<Action<T>>(msgType);
        foreach (var msgDelegate in delegates)
        {
            if (MessengerInternal.CheckDelegate(msgDelegate))
            {
                msgDelegate.Invoke(arg1);
            }
            else
            {
                MessengerInternal.RemoveListener(msgType,msgDelegate);
            }
           
        }
    }

    public static void Post<TReturn>(object msgType, T arg1, Action<TReturn> returnCall,
        MessengerMode mode = MessengerMode.DONT_REQUIRE_LISTENER)
    {
        MessengerInternal.OnBroadcasting(msgType,mode);
         // Requires every listener on the key to be a Func taking T and returning exactly TReturn,
         // or the post throws BroadcastException.
         var methods = MessengerInternal.GetInvocationList<Func<T,TReturn>>(msgType);
         foreach (var method in methods)
         {
             if (MessengerInternal.CheckDelegate(method))
             {
                 var ret = method.Invoke(arg1);
                 if (MessengerInternal.CheckDelegate(returnCall))
                 {
                     returnCall.Invoke(ret);
                 }
             }
             else
             {
                 MessengerInternal.RemoveListener(msgType,method);
             }
             
         }
    }
}

/// <summary>
/// Same pattern with two arguments; Action and Func listeners on one key cannot both be posted to
/// without a cast failure.
/// </summary>
public static class MessengerCenter<T, U>
{
    public static void AddListener(object msgType, Action<T, U> handler, int order = 0)
    {
        MessengerInternal.AddListener(msgType,handler,order);
    }

    public static void AddListener<TReturn>(object msgType, Func<T, U, TReturn> handler, int order = 0)
    {
        MessengerInternal.AddListener(msgType,handler,order);
    }

    public static void RemoveListener(object msgType, Action<T, U> handler)
    {
        MessengerInternal.RemoveListener(msgType,handler);
    }

    public static void RemoveListener<TReturn>(object msgType, Func<T, U, TReturn> handler)
    {
        MessengerInternal.RemoveListener(msgType,handler);
    }

    // 两个参数的消息发送
    public static void Post(object msgType, T arg1, U arg2, MessengerMode mode = MessengerMode.DONT_REQUIRE_LISTENER)
    {
        MessengerInternal.OnBroadcasting(msgType,mode);
        var actions = MessengerInternal.GetInvocationList<Action<T, U>>(msgType);
        foreach (var msgDelegate in actions)
        {
            if (MessengerInternal.CheckDelegate(msgDelegate))
            {
                msgDelegate.Invoke(arg1,arg2);
            }
            else
            {
                MessengerInternal.RemoveListener(msgType,msgDelegate);
            }
            
        }
    }

    public static void Post<TReturn>(object msgType, T arg1, U arg2, Action<TReturn> returnCall,
        MessengerMode mode = MessengerMode.DONT_REQUIRE_LISTENER)
    {
        MessengerInternal.OnBroadcasting(msgType,mode);
        var methods = MessengerInternal.GetInvocationList<Func<T,U,TReturn>>(msgType);
        foreach (var method in methods)
        {
            if (MessengerInternal.CheckDelegate(method))
            {
                var ret = method.Invoke(arg1,arg2);
                if (MessengerInternal.CheckDelegate(returnCall))
                {
                    returnCall.Invoke(ret);
                }
            }
            else
            {
                MessengerInternal.RemoveListener(msgType,method);
            }
        }
    }
}
/// <summary>
/// Same pattern with three arguments.
/// </summary>
public static class MessengerCenter<T, U, V>
{
    public static void AddListener(object msgType, Action<T, U, V> handler, int order = 0)
    {
        MessengerInternal.AddListener(msgType,handler,order);
    }

    public static void AddListener<TReturn>(object msgType, Func<T, U, V, TReturn> handler, int order = 0)
    {
        MessengerInternal.AddListener(msgType,handler,order);
    }

    public static void Post(object msgType, T arg1, U arg2, V arg3, MessengerMode mode = MessengerMode.DONT_REQUIRE_LISTENER)
    {
        MessengerInternal.OnBroadcasting(msgType,mode);
        var actions = MessengerInternal.GetInvocationList<Action<T, U, V>>(msgType);
        foreach (var msgDelegate in actions)
        {
            if (MessengerInternal.CheckDelegate(msgDelegate))
            {
                msgDelegate.Invoke(arg1,arg2,arg3);
            }
            else
            {
                MessengerInternal.RemoveListener(msgType,msgDelegate);
            }
        }
    }

    public static void Post<TReturn>(object msgType, T arg1, U arg2, V arg3, Action<TReturn> returnCall,
        MessengerMode mode = MessengerMode.DONT_REQUIRE_LISTENER)
    {
        MessengerInternal.OnBroadcasting(msgType,mode);
        var methods = MessengerInternal.GetInvocationList<Func<T, U, V,TReturn>>(msgType);
        foreach (var method in methods)
        {
            if (MessengerInternal.CheckDelegate(method))
            {
                var ret = method.Invoke(arg1,arg2,arg3);
                if (MessengerInternal.CheckDelegate(returnCall))
                {
                    returnCall.Invoke(ret);
                }
            }
            else
            {
                MessengerInternal.RemoveListener(msgType,method);
            }
        }
    }
}

/// <summary>
/// Same pattern with four arguments.
/// </summary>
public static class MessengerCenter<T, U, V, W>
{
    public static void AddListener(object msgType, Action<T, U, V, W> handler, int order = 0)
    {
        MessengerInternal.AddListener(msgType,handler,order);
    }

    public static void AddListener<TReturn>(object msgType, Func<T, U, V, W, TReturn> handler, int order = 0)
    {
        MessengerInternal.AddListener(msgType,handler,order);
    }

    public static void Post(object msgType, T arg1, U arg2, V arg3, W arg4, MessengerMode mode = MessengerMode.DONT_REQUIRE_LISTENER)
    {
        MessengerInternal.OnBroadcasting(msgType,mode);
        var actions = MessengerInternal.GetInvocationList<Action<T, U, V, W>>(msgType);
        foreach (var msgDelegate in actions)
        {
            if (MessengerInternal.CheckDelegate(msgDelegate))
            {
                msgDelegate.Invoke(arg1,arg2,arg3,arg4);
            }
            else
            {
                MessengerInternal.RemoveListener(msgType,msgDelegate);
            }
        }
    }

    public static void Post<TReturn>(object msgType, T arg1, U arg2, V arg3, W arg4, Action<TReturn> returnCall,
        MessengerMode mode = MessengerMode.DONT_REQUIRE_LISTENER)
    {
        MessengerInternal.OnBroadcasting(msgType,mode);
        var methods = MessengerInternal.GetInvocationList<Func<T, U, V, W,TReturn>>(msgType);
        foreach (var method in methods)
        {
            if (MessengerInternal.CheckDelegate(method))
            {
                var ret = method.Invoke(arg1,arg2,arg3,arg4);
                if (MessengerInternal.CheckDelegate(returnCall))
                {
                    returnCall.Invoke(ret);
                }
            }
            else
            {
                MessengerInternal.RemoveListener(msgType,method);
            }
        }
    }
}

/// <summary>
/// A concrete, Serializable subclass of UnityEvent&lt;Vector2&gt;, so Unity can serialize fields of
/// this type.
/// </summary>
[Serializable]
public class EventWithPosition : UnityEvent<Vector2>
{
    
}
