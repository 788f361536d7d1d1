/*
 * Keeps the battle's events in priority order and forwards round, death, exit, move and damage
 * messages to each of them, starting coroutines for the checks that must wait. It also tracks
 * escape counts and how often each event config has run, which BattleEvent reads for escape
 * triggers and prerequisites. Init must run before events are added so that the listeners exist.
 */
using System.Collections.Generic;
using System;
using LegendWarProConfigCenter;

public class EventManager: IDisposable
{
    //单利设计模式
    private static EventManager _instance;
    /// <summary>
    /// Created lazily on first access.
    /// </summary>
    public static EventManager Instance => _instance ?? (_instance = new EventManager());

    public int HelpEscapeNum { get; private set; }
    public int EnemyEscapeNum { get; private set; }
    private bool _isDisposed;
    private readonly List<BattleEvent> battleEvents = new List<BattleEvent>();
    private readonly Dictionary<c_Event, int> executeDic = new Dictionary<c_Event, int>();
    protected EventManager() {
        if (_instance != null) {
            // A second construction throws, so subclasses cannot make extra instances.
            throw new ArgumentException($"单利模式不能使用new，使用Instance访问唯一对象\nError@{typeof(EventManager)}");
        }
    }

    //析构函数
    protected virtual void Dispose(bool disposing)
    {
        if (!_isDisposed) {
            // Destruct runs at most once per instance.
            Destruct();
        }
        _isDisposed = true;
    }
    
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    ~EventManager()
    {
        Dispose(false);
    }
    
    //初始化游戏事件系统
    public void Init()
    {
        // Clears without disposing, and resets the execution history that Destruct leaves in
        // place.
        battleEvents.Clear();
        executeDic.Clear();
        MessengerBulider msg = new MessengerBulider(this);
        msg.AddListener<int>(MSG_Rounder.OnRound, r => {
            // Round messages with a value of 0 or less are ignored.
            if(r > 0) {
                OnRound(r);
            }}
        );
        msg.AddListener<Character>(MSG_Character.Die, c => CheckNum(c, true));
        msg.AddListener<Character>(MSG_Character.Outro, c => CheckNum(c, false));
        msg.AddListener<CharacterUnit>(MSG_Character.Move, OnMove);
        msg.AddListener<Character, Damage>(MSG_Character.OnDamage, OnDamage);
    }

    private void OnRound(int r)
    {
        battleEvents.ForEach(e => SuperTimer.CoroutineStart(e.OnRound(r),this));
    }
    
    //角色死亡后/支援离场后 检测剩余角色数
    private void CheckNum(Character c, bool isDie)
    {
        if (!isDie) {
            if (c.CharacterCamp == CharacterCamp.Player) {
                // Incremented before events are checked, so EscapeHelp sees the current escape.
                HelpEscapeNum++;
            }
            if (c.CharacterCamp == CharacterCamp.Enemy) {
                EnemyEscapeNum++;
            }
        }
        battleEvents.ForEach(e => SuperTimer.CoroutineStart(e.CheckNum(c, isDie), this));
    }

    //角色到达某位置后触发的事件
    private void OnMove(CharacterUnit cu)
    {
        battleEvents.ForEach(e => e.OnMove(cu));
    }

    private void OnDamage(Character c, Damage d)
    {
        battleEvents.ForEach(e => e.OnDamage(c, d));
    }

    /// <summary>
    /// 销毁战场上的所有事件
    /// </summary>
    public void Destruct() 
    {
        MessengerBulider.DisposeWith(this, MessengerMode.DONT_REQUIRE_LISTENER);
        foreach(var e in battleEvents) {
            e.Dispose();
        }
        battleEvents.Clear();
    }

    public void AddEvent(List<c_Event> events) 
    {
        foreach (var e in events) {
            battleEvents.Add(new BattleEvent(e));
        }
        // The whole list is re-sorted after each batch.
        Sort();
    }

    //按优先级排序触发顺序
    private void Sort()
    {
        // Higher priority comes first. List.Sort is not stable, so events with equal priority have
        // no guaranteed order.
        battleEvents.Sort((l, r) => {
            var config_left = l.config;
            var config_right = r.config;
            if (config_left.priority > config_right.priority) {
                return -1;
            }
            if (config_left.priority < config_right.priority) {
                return 1;
            }
            return 0;
        });
    }
    
    public void EventExecute(BattleEvent e)
    {
        if (!executeDic.ContainsKey(e.config)) {
            executeDic.Add(e.config, 0);
        }
        // Counts executions per config; HasExecute only tests whether a config has run at all.
        executeDic[e.config]++;
    }

    public bool HasExecute(c_Event e)
    {
        return executeDic.ContainsKey(e);
    }
    
    public List<BattleEvent> GetActiveEvent()
    {
        // Events that have been activated and are not yet outdated.
        return battleEvents.FindAll(e => !e.Outdated && e.Active);
    }
}
