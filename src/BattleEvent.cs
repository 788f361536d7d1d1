/*
 * Each instance turns one configured event into listeners and a per-frame window check, and runs
 * the event's configured behaviour when its trigger condition is met. The Outdated setter is the
 * switch: false starts the behaviour that fits the trigger type, such as a turn coroutine, a count
 * check or tile highlighting; true undoes the highlighting and detaches the instance from
 * messages. Update opens and closes the active-turn window. OnRound, CheckNum, OnMove and OnDamage
 * are invoked by the event manager. Every path ends in Execute, which counts firings toward
 * trigger_count and reports back to the manager.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using LegendWarProConfigCenter;

/// <summary>
/// 数据结构
/// config = 配置信息
/// action = 事件行为
/// Active = 是否被触发过
/// Outdated = 事件是否已失效
/// </summary>
public class BattleEvent: IDisposable
{
    public readonly c_Event config;
    private readonly Action action;
    /// <summary>
    /// Starts true so an event with a turn window stays dormant until Update sees the window open;
    /// the field is written directly here so the setter's side effects do not run at construction.
    /// </summary>
    private bool outdated = true;
    public bool Active { get; private set; }
    public bool Outdated {
        get => outdated;
        // Any assignment, true or false, marks the event Active, so Active means the event has
        // been switched at least once, not that it is currently live.
        private set {
            Active = true;
            outdated = value;
            if (outdated) {
                switch (config.trigger_type) {
                    case e_TriggerType.ByPlayerPosition:
                    case e_TriggerType.ByCharacterPosition:
                    case e_TriggerType.ByEnemyPosition:
                        if (config.arg_bool[0]) {
                            // Recomputes the same grid set that the action highlighted, so each
                            // grid gets back exactly the one Highlight step it was given.
                            var grids = GetPositionGrid(config.arg_pos, config.arg_num);
                            foreach (var g in grids) {
                                g.Highlight--;
                            }
                        }
                        break;
                }
                // Outdated触发后，该委托事件将不会再接受通知
                MessengerBulider.DisposeWith(this, MessengerMode.DONT_REQUIRE_LISTENER);
                return;
            }
            // Runs only on a switch to false, which is activation.
            action();
        }
    }

    /// <summary>
    /// Round at construction; WaitTurn measures its delay from here.
    /// </summary>
    private readonly int born;
    /// <summary>
    /// Kills per listed enemy id; it lives as long as the event, so kills add up across turns.
    /// </summary>
    private readonly Dictionary<c_EnemyUnit, int> killRecord = new Dictionary<c_EnemyUnit, int>();

    //触发该事件的实例数
    private int triggerCount = 0;
    /// <summary>
    /// Each Execute adds one; for example, with trigger_count 2 the second Execute outdates the
    /// event. With trigger_count 0 or below, the first Execute already does.
    /// </summary>
    private int TriggerCount {
        get => triggerCount;
        set {
            triggerCount = value;
            //触发达到次数，该事件已经fin
            if (triggerCount >= config.trigger_count) {
                Outdated = true;
            }
        }
    }

    //检测是否已经被释放，告诉系统不用再执行它的update了
    private bool _isDisposed;

    //针对start和move方法指定目标是否已经开始移动了
    private bool waiting;

    public BattleEvent(c_Event config)
    {
        this.config = config;
        born = RoundCounter.Totle_Round;
        //决定行为
        action = () => {
            switch (config.trigger_type) {
                //执行级，轮询行为事件执行，这里设置会使得Dispose时不执行
                case e_TriggerType.JustExecute:
                    if (Outdated) {
                        break;
                    }
                    Execute();
                    break;

                //回合结束后
                case e_TriggerType.ByTurn:
                case e_TriggerType.WaitTurn:
                    // Starting a check at activation with the current round lets a turn threshold
                    // that has already passed fire without waiting for the next round message.
                    SuperTimer.CoroutineStart(OnRound(RoundCounter.Totle_Round), this);
                    break;

                //我方&敌方回合结束后
                case e_TriggerType.ByHelpNum:
                case e_TriggerType.ByEnemyNum:
                    // The null character is harmless because the ByHelpNum and ByEnemyNum branches
                    // never read it.
                    SuperTimer.CoroutineStart(CheckNum(null, true), this);
                    break;

                //支援&敌方&任意角色行走经过后
                case e_TriggerType.ByPlayerPosition:
                case e_TriggerType.ByCharacterPosition:
                case e_TriggerType.ByEnemyPosition:
                    if (config.arg_bool[0]) {
                        var grids = GetPositionGrid(config.arg_pos, config.arg_num);
                        foreach (var g in grids) {
                            // Incremented once per grid in the deduplicated set, matched by the
                            // decrement in the Outdated setter.
                            g.Highlight++;
                        }
                    }
                    break;

                //我方|敌方-角色生命低于某比例
                case e_TriggerType.ByCharacterHp:
                    break;
            }
        };

        //指定该事件有效回合范围
        if (config.turn_limit == null || config.turn_limit[0] == 0) {
            Outdated = false;
        }
        // Update is registered even for events activated here, so their expiry against
        // turn_limit[1] is still checked.
        SuperTimer.TryRegisterUpdate(Update);
    }

    //检测回合范围用
    private bool Update()
    {
        //不再使用
        if (_isDisposed) {
            return true;
        }
        //一次性事件执行过后，结束更新
        if (Active && Outdated) {
            return true;
        }
        //没有回合限制
        if (config.turn_limit == null) {
            return true;
        }

        // For example, with turn_limit [3,5] the event activates on round 3 and is outdated once
        // the round reaches 6; it returns false only while such a window is pending or open.
        var round = RoundCounter.Totle_Round;
        //激活检测
        if (!Active) {
            if (round >= config.turn_limit[0] && round <= config.turn_limit[1]) {
                Outdated = false;
            }
        }
        //有效期检测
        else if (round > config.turn_limit[1]) {
            // The setter then removes highlights and message bindings, and the next Update call
            // returns true.
            Outdated = true;
        }
        return false;
    }

    #region 析构函数

    protected virtual void Dispose(bool disposing)
    {
        if (!_isDisposed) {
            // Stops every coroutine this event started through SuperTimer, including pending
            // WaitGone and turn checks.
            SuperTimer.CoroutineStop(this);
        }
        _isDisposed = true;
    }

    ~BattleEvent()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion

    #region 触发器检测


    /// <summary>
    /// 回合结束后，按规定回合数执行事件
    /// </summary>
    /// <param name="rd">回合数</param>
    /// <returns></returns>
    public IEnumerator OnRound(int rd)
    {
        // The prerequisite and outdated checks happen before waiting, so they reflect the moment
        // the round message arrived.
        if (Outdated || !CheckPre()) {
            yield break;
        }

        //点击结束后第一个回合还是会有残留行动，这里等待一个
        yield return SuperTimer.WaitUntil(_ => Stage.Instance.IsDone);
        switch (config.trigger_type) {
            case e_TriggerType.ByTurn:
                // Fires on the round before arg_num[0]: with arg_num[0] 4 it fires when rd is 3,
                // and on every later round until trigger_count outdates it.
                if (rd + 1 >= config.arg_num[0]) {
                    Execute();
                }
                break;
            case e_TriggerType.WaitTurn:
                // For example, born 2 and arg_num[0] 3 fire when rd reaches 5.
                if (rd - born >= config.arg_num[0]) {
                    Execute();
                }
                break;
        }
    }

    /// <summary>
    /// 角色死亡后/支援离场后 检测剩余角色数
    /// </summary>
    /// <param name="isDie"></param>
    /// <returns></returns>
    public IEnumerator CheckNum(Character c, bool isDie)
    {
        if (Outdated || !CheckPre()) {
            yield break;
        }

        yield return SuperTimer.WaitUntil(_ => Stage.Instance.IsDone);
        // Another check that waited alongside this one may have used up the event meanwhile.
        if (Outdated) {
            yield break;
        }
        switch (config.trigger_type) {
            case e_TriggerType.ByHelpNum:
                // Counts only living, controllable player units; for example, arg_num[0] 1 fires
                // once one or none remain.
                if (CharacterUnit.units.FindAll(cu => cu.Cha.CharacterCamp == CharacterCamp.Player && cu.CanControl && !cu.Cha.IsDead).Count <= config.arg_num[0]) {
                    Execute();
                }
                break;
            case e_TriggerType.ByEnemyNum:
                if (CharacterUnit.units.FindAll(cu => cu.Cha.CharacterCamp == CharacterCamp.Enemy && !cu.Cha.IsDead).Count <= config.arg_num[0]) {
                    Execute();
                }
                break;
            //到达逃脱位置后支援角色离场
            case e_TriggerType.EscapeHelp:
                // Only an exit without death by a player character counts as an escape.
                if (!isDie && c.CharacterCamp == CharacterCamp.Player) {
                    var num = CharacterUnit.units.FindAll(cu => cu.Cha.CharacterCamp == CharacterCamp.Player && cu.CanControl).Count;
                    // HelpEscapeNum already includes this escape, because the manager increments
                    // it before starting this coroutine. With no arg_num, the event fires when no
                    // controllable player unit is left; otherwise it fires when the running escape
                    // total reaches arg_num[0].
                    if (config.arg_num == null && num == 0 || config.arg_num != null && EventManager.Instance.HelpEscapeNum >= config.arg_num[0]) {
                        Execute();
                    }
                }
                break;
            //击杀对应数量敌人
            case e_TriggerType.KillEnemy:
                if (isDie && c.CharacterCamp == CharacterCamp.Enemy) {
                    var enemy_id = c.config.GetEnemy();
                    // arg_enemy and arg_num are parallel lists: arg_num[i] is the kill count
                    // required for arg_enemy[i].
                    if (config.arg_enemy.Contains(enemy_id)) {
                        if (!killRecord.ContainsKey(enemy_id)) {
                            killRecord.Add(enemy_id, 0);
                        }
                        killRecord[enemy_id]++;
                    }
                    var pass = true;
                    // For example, arg_enemy [A,B] with arg_num [2,1] passes after A, A and B have
                    // died, in any order. Once passed, every later enemy death passes again and
                    // executes, until TriggerCount outdates the event.
                    for (var i = 0; i < config.arg_enemy.Count; i++) {
                        if (!killRecord.ContainsKey(config.arg_enemy[i]) || killRecord[config.arg_enemy[i]] < config.arg_num[i]) {
                            pass = false;
                            break;
                        }
                    } 
                    if (pass) {
                        Execute();
                    }
                }
                break;
            default:
                break;
        }
    }
    
    /// <summary>
    /// 角色到达某位置后触发的事件
    /// </summary>
    /// <param name="cu"></param>
    public void OnMove(CharacterUnit cu)
    {
        // While one WaitGone is pending, all other moves are ignored, so at most one unit is
        // tracked at a time.
        if (waiting || Outdated || !CheckPre()) {
            return;
        }

        switch (config.trigger_type) {
            //角色到达某位置事件
            case e_TriggerType.ByCharacterPosition:
                if (!config.PositionCheck(cu.Position)) {
                    break;
                }
                var player = cu.Cha.config.GetPlayer();
                // A null arg_player or arg_enemy means any unit of that kind matches; player ids
                // are checked before enemy ids.
                if (player != null && (config.arg_player == null || config.arg_player.Contains(player))) {
                    SuperTimer.CoroutineStart(WaitGone(cu), this);
                    break;
                }
                var enemy = cu.Cha.config.GetEnemy();
                if (enemy != null && (config.arg_enemy == null || config.arg_enemy.Contains(enemy))) {
                    SuperTimer.CoroutineStart(WaitGone(cu), this);
                }
                break;

            //我方角色到达某位置
            case e_TriggerType.ByPlayerPosition:
                // Requires a controllable player-camp unit, so player-camp units that cannot be
                // controlled never trigger this type.
                if (!cu.CanControl || cu.Cha.CharacterCamp != CharacterCamp.Player) {
                    break;
                }
                if (!config.PositionCheck(cu.Position)) {
                    break;
                }
                //防止、敌人角色也触发该事件
                if (cu.Cha.config.GetPlayer() == null)  {
                    break;
                }
                SuperTimer.CoroutineStart(WaitGone(cu), this);
                break;

            //敌方角色到达某位置
            case e_TriggerType.ByEnemyPosition:
                if (cu.Cha.CharacterCamp != CharacterCamp.Enemy) {
                    break;
                }
                if (!config.PositionCheck(cu.Position)) {
                    break;
                }
                var enemyId = cu.Cha.config.GetEnemy();
                // A null arg_enemy accepts any enemy.
                if (enemyId != null && (config.arg_enemy == null || config.arg_enemy.Contains(enemyId))) {
                    SuperTimer.CoroutineStart(WaitGone(cu), this);
                }
                break;
        }
    }
    
    /// <summary>
    /// 角色受击时触发的事件
    /// </summary>
    /// <param name="cha"></param>
    /// <param name="damage"></param>
    public void OnDamage(Character cha, Damage damage)
    {
        if (Outdated || !CheckPre()) {
            return;
        }

        switch (config.trigger_type) {
            //角色生命小于某比例
            case e_TriggerType.ByCharacterHp:
                // Fires on every hit while the share stays at or below arg_num[0]. Unlike the
                // position triggers, a null arg_player or arg_enemy here matches no unit.
                if (cha.GetProperty(e_GameProperty.CurrentHp) / cha.GetProperty(e_GameProperty.MaxHp) <= config.arg_num[0]) {
                    //我方角色触发该行为 
                    var playerId = cha.config.GetPlayer();
                    if (playerId != null && config.arg_player != null && config.arg_player.Contains(playerId)) {
                        Execute();
                        break;
                    }
                    //敌方角色触发该行为 
                    var enemyId = cha.config.GetEnemy();
                    if (enemyId != null && config.arg_enemy != null && config.arg_enemy.Contains(enemyId)) {
                        Execute();
                        break;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Waits until the unit stops or dies, then checks the tile again, so a unit that only passes
    /// over the trigger tile does not fire it.
    /// </summary>
    private IEnumerator WaitGone(CharacterUnit unit)
    {
        waiting = true;
        yield return SuperTimer.WaitUntil(_ => !unit.moving || unit.Cha.IsDead);
        //角色移动结束后死掉了，不做处理
        //角色离开触发点了，不做处理
        // An event whose turn window closed during the move does not fire either.
        if (unit == null || unit.Cha.IsDead || Outdated || !config.PositionCheck(unit.Position)) {
            // The flag is cleared on both exits so later moves are accepted again.
            waiting = false;
            yield break;
        }
        Execute(unit);
        waiting = false;
    }
    #endregion
    
    //将两个List结合到一起
    private List<StageGrid> GetPositionGrid(List<List<int>> centers, List<float> range)
    {
        // Each inner list holds one centre as x then y; the radii arrive as floats and are
        // truncated toward zero, so 1.9 becomes 1.
        var centers_list = new List<XY<int, int>>();
        foreach (var center in centers) {
            centers_list.Add(new XY<int, int>(center[0], center[1]));
        }
        var range_list = new List<int>();
        range.ForEach(f => range_list.Add((int)f));
        return GetPositionGrid(centers_list, range_list);
    }

    //通过中心坐标和半径寻找一堆格子 => 主要用于设置事件触发点的高亮显示
    private List<StageGrid> GetPositionGrid(List<XY<int, int>> centers, List<int> range)
    {
        // Centres and radii are paired by index.
        if(centers.Count != range.Count) {
            throw new ArgumentException("目标格数量与对应范围数量不匹配");
        }
        var res = new List<StageGrid>();
        for (var i = 0; i < centers.Count; i++) {
            var p = centers[i];
            var r = range[i];
            var g = Stage.Instance.GetGridByIndex(p.x, p.y);
            //切换关卡后，地格实例化有问题
            if (g == null) {
                continue;
            }
            // Only distinct grids are kept, so overlapping areas are not counted twice in
            // Highlight.
            g.GetDistance(0, r).ForEach(grid => {
                if (!res.Contains(grid)) {
                    res.Add(grid);
                }
            });
        }
        return res;
    }
    
    /// <summary>
    /// 按照配置文件执行事件
    /// </summary>
    public void Execute(CharacterUnit trigger = null)
    {
        // The configured behaviour runs first, receiving the unit that triggered it or null for
        // non-position triggers.
        config.Execute(trigger);
        // Recording in the manager is deferred through SetFramer, so an event that depends on this
        // one through CheckPre sees it only after that callback has run.
        SuperTimer.SetFramer(() => {
            EventManager.Instance.EventExecute(this);
        });
        // Placed last because it may outdate the event, which detaches it from further messages.
        TriggerCount++;
    }

    private bool CheckPre()
    {
        if (config.pre_event == null) {
            return true;
        }
        // Any earlier execution of the prerequisite, even a single one, is enough.
        return EventManager.Instance.HasExecute(config.pre_event);
    }
}
