/*
 * Holds the central event table shared by every MessengerCenter class. Each event key maps to a
 * list of MessengerBody entries sorted by ascending order, and all handlers with the same order
 * are merged into one multicast delegate. AddListener inserts or combines. RemoveListener finds
 * the body that holds the handler, detaches it and prunes empty bodies and keys. GetInvocationList
 * flattens the list into a typed array for posting, and helper checks reject null keys, enforce
 * REQUIRE_LISTENER and decide whether a listener's target still counts as live.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// internal意味着消息内部处理
/// </summary>
// MessengerMode.REQUIRE_LISTENER 要求强检查，不满足注册条件则报错
// MessengerMode.DONT_REQUIRE_LISTENER 不要求强检查，不满足条件不发送消息
// null 和 DONT_REQUIRE_LISTENER 相同
internal class MessengerBody
{
    /// <summary>
    /// Unique within one key's list; the list stays sorted ascending by this value.
    /// </summary>
    public int order;
    public Delegate callback;

    private MessengerBody()
    {
    }

    public MessengerBody(Delegate callback, int order)
    {
        this.callback = callback;
        this.order = order;
    }
}

internal static class MessengerInternal
{
    /// <summary>
    /// Counts individual handlers rather than bodies: a body whose callback combines three handlers
    /// adds 3.
    /// </summary>
    public static int CheckEventCount
    {
        get
        {
            return MsgTable.Sum(v => v.Value.Sum(x => x.callback.GetInvocationList().Length));
        }
    }

    //消息接收处理
    public static readonly Dictionary<object, List<MessengerBody>> MsgTable =
        new Dictionary<object, List<MessengerBody>>();

    /// <summary>
    /// 触发事件类型和监听处理
    /// </summary>
    /// <param name="msgType">事件类型，可以是字符串或者数字</param>
    /// <param name="callback"></param>
    /// <param name="order">优先级，数字小的会先接到消息</param>
    public static void AddListener(object msgType, Delegate callback,int order)
    {
        CheckMsgType(msgType);
        lock (MsgTable)
        {
            if (!MsgTable.ContainsKey(msgType))
            {
                MsgTable.Add(msgType, new List<MessengerBody>());
            }

            var bodies = MsgTable[msgType];
            if (bodies.Count <= 0)
            {
                bodies.Add(new MessengerBody(callback, order));
            }
            else
            {
                // Bodies are unique per order, so an existing body with this order absorbs the
                // handler instead of getting a sibling.
                var body = bodies.Find(body1 => body1.order == order);
                if (body == null)
                {
                    var newBody = new MessengerBody(callback, order);
                    // Find returned null, so order differs from every entry and <= here means
                    // strictly smaller than the first. Example: with orders [0,5], adding 3 passes
                    // neither end test, FindIndex returns 1, and the list becomes [0,3,5].
                    if (order <= bodies[0].order)
                    {
                        bodies.Insert(0, newBody);
                    }
                    else if (order > bodies[bodies.Count - 1].order)
                    {
                        bodies.Add(newBody);
                    }
                    else
                    {
                        var index = bodies.FindIndex(body1 => body1.order >= order);
                        bodies.Insert(index, newBody);
                    }
                }
                else
                {
                    // Delegate.Combine throws if the two delegate types differ, so handlers with
                    // different signatures on one key need different orders. Combine keeps
                    // duplicates, so a handler added twice is called twice.
                    body.callback = Delegate.Combine(body.callback, callback);
                }
            }
        }
    }

    // 移除监听处理(事件类型,监听处理)
    public static void RemoveListener(object msgType, Delegate handler)
    {
        CheckMsgType(msgType);
        lock (MsgTable)
        {
            // Throws ListenerException when the key or handler is not registered or the types
            // differ, so Delegate.Remove below only runs on a matching body.
            var body = OnListenerRemoving(msgType, handler);
            // callback 为Delegate 
            body.callback = Delegate.Remove(body.callback, handler);
            OnListenerRemoved(msgType, body);
        }
    }

    /// <summary>
    /// 获取消息的全部监听方法
    /// </summary>
    /// <param name="msgType"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public static T[] GetInvocationList<T>(object msgType)
    {
        CheckMsgType(msgType);
        if (MsgTable.TryGetValue(msgType, out var msgInfo))
        {
            // 接收处理的方法
            var list = new List<T>();
            try
            {
                foreach (var body in msgInfo)
                {
                    // Cast is lazy, so an InvalidCastException for a stored delegate that is not a
                    // T is raised inside AddRange and caught below. Bodies are visited in
                    // ascending order, so the array order is the call order.
                    list.AddRange(body.callback.GetInvocationList().Cast<T>());
                }
            }
            catch
            {
                throw CreateBroadcastSignatureException(msgType);
            }

            return list.ToArray();
        }

        // An unknown key yields an empty array, so a post in the default mode simply calls nobody.
        return new T[] { };
    }

    // 当监听移除时
    public static MessengerBody OnListenerRemoving(object msgType, Delegate listenerBeingRemoved)
    {
        CheckMsgType(msgType);
        if (MsgTable.ContainsKey(msgType))
        {
            // Finds the body whose invocation list holds an equal delegate, meaning the same
            // method on the same target.
            var body = MsgTable[msgType].Find(body1 =>
                body1.callback.GetInvocationList().Contains(listenerBeingRemoved));
            if (body == null)
            {
                throw new ListenerException($"移除了不存在的消息<{msgType}>");
            }

            if (body.callback.GetType() != listenerBeingRemoved.GetType())
            {
                throw new ListenerException(
                    $"Attempting to Delete listener with inconsistent signature for event Type {msgType}. Current listeners have Type {body.GetType().Name} and listener being removed has Type {listenerBeingRemoved.GetType().Name}");
            }

            return body;
        }

        throw new ListenerException($"移除了不存在的消息<{msgType}>");
    }

    // 移除后处理
    public static void OnListenerRemoved(object msgType, MessengerBody body)
    {
        CheckMsgType(msgType);
        // A null callback means the last handler of that order is gone. The body is then dropped,
        // and the key as well once no bodies remain, which keeps ContainsKey meaningful for
        // REQUIRE_LISTENER checks.
        if (body.callback == null)
        {
            MsgTable[msgType].Remove(body);
            if (MsgTable[msgType].Count <= 0)
            {
                MsgTable.Remove(msgType);
            }
        }
    }

    public static void OnBroadcasting(object msgType, MessengerMode mode)
    {
        CheckMsgType(msgType);
        if (mode == MessengerMode.REQUIRE_LISTENER && !MsgTable.ContainsKey(msgType))
        {
            throw new BroadcastException($"没有对事件<{msgType}>的监听");
        }
    }

    public static bool CheckDelegate(Delegate d)
    {
        // A static method always counts as live. For an instance method, the target's Equals(null)
        // decides: a destroyed UnityEngine.Object reports equality with null, so its handler
        // counts as dead and the caller unsubscribes it.
        if (d.Method.IsStatic || !d.Target.Equals(null))
        {
            return true;
        }

        return false;
    }

    public static BroadcastException CreateBroadcastSignatureException(object msgType)
    {
        return new BroadcastException($"发送的消息<{msgType}>，其监听方法与发送消息参数类型不一致");
    }

    private static void CheckMsgType(object msgType)
    {
        // Null keys are rejected up front because a Dictionary cannot hold a null key.
        if (msgType == null)
        {
            throw new MsgTypeException("监听类型能为空？");
        }
    }

    public class ListenerException : Exception
    {
        public ListenerException(string msg) : base(msg)
        {
        }
    }

    public class BroadcastException : Exception
    {
        public BroadcastException(string msg) : base(msg)
        {
        }
    }

    public class MsgTypeException : Exception
    {
        public MsgTypeException(string msg) : base(msg)
        {
        }
    }
}
