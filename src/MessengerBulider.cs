/*
 * Groups one owner's subscriptions to the shared messenger table under a mark, so they can be
 * removed together. The constructor registers the builder in a static dictionary keyed by mark.
 * Each AddListener overload records the (event, handler) pair in msgList and then forwards it to
 * the matching MessengerCenter overload. Dispose, or the static DisposeWith, walks msgList and
 * unsubscribes every pair through MessengerInternal. After disposal, every instance method throws
 * through LegalityCheck. The static Post overloads only forward to MessengerCenter and never touch
 * builder state, so they work whether or not any builder is alive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 消息建造者(临时性事件模式) Add 2019-1-27
/// </summary>
public class  MessengerBulider:IDisposable
{
    /// <summary>
    /// 消息生成器缓存
    /// </summary>
    private static readonly Dictionary<object, MessengerBulider> AllBulider=new Dictionary<object, MessengerBulider>();
    /// <summary>
    /// 生成标志
    /// </summary>
    private readonly object mark;
    /// <summary>
    /// 是否创建的对象，事件已经撤除
    /// </summary>
    private bool active = true;
    /// <summary>
    /// 已添加监听事件类型(eventType,handle)
    /// </summary>
    private readonly List<Xy> msgList = new List<Xy>();
    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="mark"></param>
    public MessengerBulider(object mark)
    {
        // Marks are compared through the dictionary's Equals and GetHashCode, so two equal strings
        // count as the same owner and the second construction throws.
        if (AllBulider.ContainsKey(mark))
        {
            throw new MessengerBuilderException("MessengeBulider生成mark重复："+mark);
        }
        // The static table keeps every registered builder reachable, so its subscriptions stay
        // live until Dispose or DisposeWith removes it.
        AllBulider.Add(mark,this);
        this.mark = mark;
    }


    /// <summary>
    /// Value pair of an event key (x) and the handler registered for it (y); msgList uses its
    /// Equals to detect a repeated subscription.
    /// </summary>
    public class Xy
    {
        public object x;
        public Delegate y;

        public Xy()
        {
        }

        public Xy(object x, Delegate y)
        {
            this.x = x;
            this.y = y;
        }

        public Xy(Xy copy)
        {
            x = copy.x;
            y = copy.y;
        }

        public override string ToString()
        {
            return $"({x},{y})";
        }
        public override bool Equals(object obj)
        {
            var xy = obj as Xy;
            if (xy == null)
            {
                return false;
            }
            // Delegate equality compares both method and target, so the same method bound to two
            // different objects makes two distinct pairs.
            return x.Equals(xy.x) && y.Equals(xy.y);
        }
        public override int GetHashCode()
        {
            // Folds both member hashes with a multiply-and-add pattern, so pairs that are Equal
            // also hash equally; EqualityComparer.Default gives null members a hash without
            // throwing.
            var hashCode = 1502939027;
            hashCode = hashCode * -1521134295 + EqualityComparer<object>.Default.GetHashCode(x);
            hashCode = hashCode * -1521134295 + EqualityComparer<Delegate>.Default.GetHashCode(y);
            return hashCode;
        }
    }

    /// <summary>
    /// 释放资源
    /// </summary>
    /// <param name="disposing"></param>
    protected virtual void Dispose(bool disposing)
    {
        // RemoveAllListener must run while active is still true, because it calls LegalityCheck;
        // flipping active first would make it throw.
        if (!_isDisposed)
        {
            RemoveAllListener();
            active = false;
            AllBulider.Remove(mark);
        }
        // Once set, later calls skip the body, so disposing twice is a no-op.
        _isDisposed = true;
    }

    private bool _isDisposed = false;
    public void Dispose()
    {
        Dispose(true);
        // The listeners and the mark are already released, so the finalizer has nothing left to
        // do.
        GC.SuppressFinalize(this);
    }
    ~MessengerBulider()
    {
        Dispose(false);
    }

    /// <summary>
    /// Disposes the builder registered under mark. With REQUIRE_LISTENER an unknown mark throws;
    /// with the default mode it is silently ignored.
    /// </summary>
    public static void DisposeWith(object mark,MessengerMode mode= MessengerMode.DONT_REQUIRE_LISTENER)
    {
        if (AllBulider.ContainsKey(mark))
        {
            AllBulider[mark].Dispose();
            return;
        }
        if (mode == MessengerMode.REQUIRE_LISTENER)
        {
            throw  new MessengerBuilderException($"MessengeBulider移除不存在的mark：{mark}");
        }
    }
    

    #region MyRegion
    #region AddListener
    #region 无参数传递
    //添加监听事件
    public void AddListener(object eventType,Action handler, int order = 0)
    {
        LegalityCheck();
        // The same handler for the same eventType through this builder is forwarded only once, and
        // the order passed on a repeat call is ignored.
        var xy =new Xy(eventType,handler);
        if (!msgList.Contains(xy))
        {
            msgList.Add(xy);
            // Recorded before forwarding, so RemoveAllListener can later undo exactly the pairs
            // this builder added.
            MessengerCenter.AddListener(eventType,handler,order);
        }
    }

    public static void Post(object msgType, MessengerMode mode = MessengerMode.DONT_REQUIRE_LISTENER)
    {
        MessengerCenter.Post(msgType, mode);
    }
    // 带返回值
    public void AddListener<TReturn>(object eventType,Func<TReturn> handler,int order=0)
    {
        LegalityCheck();
        var xy =new Xy(eventType,handler);
        if (!msgList.Contains(xy))
        {
            msgList.Add(xy);
            MessengerCenter.AddListener(eventType,handler,order);
        }
    }

    /// <summary>
    /// returnCall is passed through unchanged and is invoked once per responding listener, not once
    /// per post.
    /// </summary>
    public static void Post<TReturn>(object msgType, Action<TReturn> returnCall, MessengerMode mode = MessengerMode.DONT_REQUIRE_LISTENER)
    {
        MessengerCenter.Post(msgType,returnCall,mode);
    }
    #endregion

    #region T
    // 带参数
    public void AddListener<T>(object eventType, Action<T> handler, int order = 0)
    {
        LegalityCheck();
        var xy =new Xy(eventType,handler);
        if (!msgList.Contains(xy))
        {
            msgList.Add(xy);
            // Every generic MessengerCenter class writes to the same MessengerInternal table keyed
            // by eventType alone, so the type arguments only matter when a Post casts the stored
            // handlers.
            MessengerCenter<T>.AddListener(eventType,handler,order);
        }
    }

    public static void Post<T>(object msgType, T arg1, MessengerMode mode = MessengerMode.DONT_REQUIRE_LISTENER)
    {
        MessengerCenter<T>.Post(msgType,arg1,mode);
    }

    // 带参数和返回值
    public void AddListener<T, TReturn>(object eventType, Func<T, TReturn> handler, int order = 0)
    {
        LegalityCheck();
        var xy =new Xy(eventType,handler);
        if (!msgList.Contains(xy))
        {
            msgList.Add(xy);
            // A Func listener here is reached only by the Post overload that takes a returnCall
            // with the same T and TReturn.
            MessengerCenter<T>.AddListener(eventType,handler,order);
        }
    }

    public static void Post<T, TReturn>(object msgType, T arg1, Action<TReturn> returnCall,
        MessengerMode mode = MessengerMode.DONT_REQUIRE_LISTENER)
    {
        MessengerCenter<T>.Post(msgType,arg1,returnCall,mode);
    }
    #endregion
    
    #region T,U

    // 两个参数的消息发送
    public void AddListener<T, U>(object eventType, Action<T, U> handler, int order = 0)
    {
        LegalityCheck();
        var xy =new Xy(eventType,handler);
        if (!msgList.Contains(xy))
        {
            msgList.Add(xy);
            MessengerCenter<T,U>.AddListener(eventType,handler,order);
        }
    }

    public static void Post<T, U>(object msgType, T arg1, U arg2, MessengerMode mode = MessengerMode.DONT_REQUIRE_LISTENER)
    {
        MessengerCenter<T, U>.Post(msgType,arg1,arg2,mode);
    }

    // 带两个参数和返回值
    public void AddListener<T, U, TReturn>(object eventType, Func<T, U, TReturn>handler, int order = 0)
    {
        LegalityCheck();
        var xy =new Xy(eventType,handler);
        if (!msgList.Contains(xy))
        {
            msgList.Add(xy);
            MessengerCenter<T,U>.AddListener(eventType,handler,order);
        }
    }

    public static void Post<T, U, TReturn>(object msgType, T arg1, U arg2, Action<TReturn> returnCall,
        MessengerMode mode = MessengerMode.DONT_REQUIRE_LISTENER)
    {
        MessengerCenter<T, U>.Post(msgType, arg1, arg2, returnCall, mode);
    }
    #endregion
    
    #region T,U,V
    // 带三个参数
    public void AddListener<T, U, V>(object eventType, Action<T, U, V> handler, int order = 0)
    {
        LegalityCheck();
        var xy =new Xy(eventType,handler);
        if (!msgList.Contains(xy))
        {
            msgList.Add(xy);
            MessengerCenter<T,U,V>.AddListener(eventType,handler,order);
        }
    }

    public static void Post<T, U, V>(object msgType, T arg1, U arg2, V arg3,
        MessengerMode mode = MessengerMode.DONT_REQUIRE_LISTENER)
    {
        MessengerCenter<T, U, V>.Post(msgType, arg1, arg2, arg3, mode);
    }

    // 带三个参数和返回值
    public void AddListener<T, U, V, TReturn>(object eventType, Func<T, U, V, TReturn> handler, int order = 0)
    {
        LegalityCheck();
        var xy =new Xy(eventType,handler);
        if (!msgList.Contains(xy))
        {
            msgList.Add(xy);
            MessengerCenter<T,U,V>.AddListener(eventType,handler,order);
        }
    }

    public static void Post<T, U, V, TReturn>(object msgType, T arg1, U arg2, V arg3, Action<TReturn> returnCall,
        MessengerMode mode = MessengerMode.DONT_REQUIRE_LISTENER)
    {
        MessengerCenter<T, U, V>.Post(msgType, arg1, arg2, arg3, returnCall, mode);
    }

    #endregion
    
    #region T,U,V,W
    // 带四个参数
    public void AddListener<T, U, V, W>(object eventType, Action<T, U, V, W> handler, int order = 0)
    {
        LegalityCheck();
        var xy =new Xy(eventType,handler);
        if (!msgList.Contains(xy))
        {
            msgList.Add(xy);
            MessengerCenter<T,U,V,W>.AddListener(eventType,handler,order);
        }
    }

    public static void Post<T, U, V, W>(object msgType, T arg1, U arg2, V arg3, W arg4,
        MessengerMode mode = MessengerMode.DONT_REQUIRE_LISTENER)
    {
        MessengerCenter<T, U, V, W>.Post(msgType, arg1, arg2, arg3, arg4, mode);
    }

    // 带四个参数和返回值
    public void AddListener<T, U, V, W, TReturn>(object eventType, Func<T, U, V, W, TReturn> handler, int order = 0)
    {
        LegalityCheck();
        var xy =new Xy(eventType,handler);
        if (!msgList.Contains(xy))
        {
            msgList.Add(xy);
            MessengerCenter<T,U,V,W>.AddListener(eventType,handler,order);
        }
    }

    public static void Post<T, U, V, W, TReturn>(object msgType, T arg1, U arg2, V arg3, W arg4, Action<TReturn> returnCall,
        MessengerMode mode = MessengerMode.DONT_REQUIRE_LISTENER)
    {
        MessengerCenter<T, U, V, W>.Post(msgType, arg1, arg2, arg3, arg4, returnCall, mode);
    }
    #endregion
    #endregion
    


    #region RemoveListener

    //移除
    public void RemoveListener(object eventType,MessengerMode mode = MessengerMode.DONT_REQUIRE_LISTENER)
    {
        LegalityCheck();
        // Matches by reference first, then by Equals, so an equal string or boxed number removes
        // entries added with another instance of it. FindAll returns a separate list, which lets
        // the loop remove from msgList while iterating.
        var xys = msgList.FindAll(xy => xy.x == eventType || xy.x.Equals(eventType));
        // With the default mode, removing an event this builder never subscribed to does nothing.
        if (xys.Count <= 0 && mode == MessengerMode.REQUIRE_LISTENER)
        {
            throw new MessengerBuilderException("正在移除没有注册的消息");
        }

        if (xys.Count > 0)
        {
            foreach (var xy in xys)
            {
                // If the pair is no longer in the central table, MessengerInternal throws
                // ListenerException and the loop stops there.
                MessengerInternal.RemoveListener(xy.x,xy.y);
                msgList.Remove(xy);
            }
        }
    }

    public void RemoveAllListener()
    {
        LegalityCheck();
        // Unsubscribes each recorded delegate from the central table; msgList is cleared only
        // after every removal has returned.
        foreach (var xy in msgList)
        {
            MessengerInternal.RemoveListener(xy.x, xy.y);
        }
        msgList.Clear();
    }
    #endregion



    #endregion
    /// <summary>
    /// 不合法性检查
    /// </summary>
    /// <exception cref="MessengerBuilderException"></exception>
    private void LegalityCheck()
    {
        // active becomes false only in Dispose, so any instance operation after disposal throws.
        if (!active)
        {
            throw new MessengerBuilderException("已经销毁的MessengerBuilder不能再进行操作！");
        }
    }

    /// <summary>
    /// Raised for a duplicate or unknown mark, a removal of an unregistered event under
    /// REQUIRE_LISTENER, and use after disposal.
    /// </summary>
    public class MessengerBuilderException : Exception
    {
        public MessengerBuilderException()
        {
        }

        public MessengerBuilderException(string msg) : base(msg)
        {
        }
    }
}
