/*
 * Gives a unit passive skills that put configured states on nearby characters, chosen by the
 * skill's passive type. The constructor subscribes to unit move and action messages and to round
 * messages. Active, Round and OnKill skills put new bound states on each target that passes the
 * RPN conditions. A Halo skill keeps an aura instead: impactDic records which states it put on
 * each character, so they can be taken off when that character leaves range or the skill is
 * disposed. Callers must invoke OnKill and OnAttack, and call Dispose to strip aura states and
 * detach listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;

public class PassiveSkill : IDisposable
{
    public readonly LegendWarProConfigCenter.c_PassiveSkill config;
    public readonly Character user;

    private int onAttackCount = 0;
    private StageGrid lastSg;
    private int stayCount = 0;
    private int killNum = 0;

    /// <summary>
    /// Holds only characters that received at least one state from TryAdd, with exactly those
    /// states, so TryRemove strips no more than this skill added.
    /// </summary>
    private readonly Dictionary<Character, List<State>> impactDic = new Dictionary<Character, List<State>>();
    public PassiveSkill(LegendWarProConfigCenter.c_PassiveSkill config, Character user)
    {
        this.config = config;
        this.user = user;

        var messenger = new MessengerBulider(this);
        // 观察单位移动
        messenger.AddListener<CharacterUnit>(MSG_Character.Move, (CharacterUnit unit) =>
        {
            // Ignores every message while the user has no unit or grid, for instance after death.
            if (user.Unit == null || user.Unit.Blow == null) return;
            if (config.passive_type == LegendWarProConfigCenter.e_PassiveType.Halo)
            {
                if(user.Unit == unit)
                {
                    // When the user moves, the target set is diffed against impactDic: new targets
                    // are added, and tracked characters no longer in range are removed.
                    var inRange = this.FindTarget();
                    List<Character> toRemove = new List<Character>();
                    List<Character> toAdd = new List<Character>();
                    foreach (var item in inRange)
                    {
                        if (!impactDic.ContainsKey(item))
                        {
                            toAdd.Add(item);
                        }
                    }
                    // Snapshot with ToList, and apply changes after both scans, because TryRemove
                    // deletes from impactDic.
                    foreach (var item in this.impactDic.Keys.ToList())
                    {
                        if (!inRange.Contains(item))
                        {
                            toRemove.Add(item);
                        }
                    }
                    foreach (var cha in toAdd)
                    {
                        TryAdd(cha);
                    }
                    foreach (var cha in toRemove)
                    {
                        TryRemove(cha);
                    }
                }
                else
                {
                    // When another unit moves, only that unit is checked: with carry 2, distance 3
                    // removes it and distance 2 tries to add it.
                    if (StageGrid.Distance(user.Unit.Blow, unit.Blow) > config.carry)
                    {
                        TryRemove(unit.Cha);
                    }
                    else
                    {
                        TryAdd(unit.Cha);
                    }
                }
            }
            // Runs for every passive type so stayCount stays correct even when the skill is not a
            // Halo skill.
            if (user.Unit == unit)
            {
                OnMove();
            }
        }, 0);
        // 观察单位行动
        messenger.AddListener<CharacterUnit>(MSG_Character.Active, (CharacterUnit unit) =>
        {
            if (unit.Cha == this.user)
            {
                OnActive();
            }
        }, 0);
        // 观察回合
        messenger.AddListener<int>(MSG_Rounder.OnRound, OnRound, -2);
    }
    List<Character> FindTarget()
    {
        var finder = new TargetSearch(user);
        // Searches grids between distance bounds 0 and config.carry around the user, filtered by
        // the configured target selection.
        finder.carry = new int[] { 0, config.carry };
        finder.targetSelect = config.target_select;
        var sgs = finder.GetGrids();
        var targets = new List<Character>();
        foreach (var item in sgs)
        {
            targets.Add(item.Character);
        }
        return targets;
    }
    bool CheckCondition(Character tar)
    {
        // No conditions means every target passes; otherwise every RPN expression must hold.
        if (config.condition_rpn == null) return true;
        foreach (var single_rpn in config.condition_rpn)
        {         
            var rpn = new RPN(single_rpn.ToArray());
            // Values are bound as lambdas, so each compare reads the current counters.
            rpn.BandValue("round", () => RoundCounter.Totle_Round);
            rpn.BandValue("selfActionCount", () => this.user.ActionCount);
            rpn.BandValue("killNum", () => killNum);
            rpn.BandValue("onAttackCount", () => onAttackCount);
            rpn.BandValue("stayCount", () => stayCount);
            if (!rpn.Compare(this.user, tar)) return false;
        }
        return true;
    }
    void OnDispose()
    {
        // Iterates a snapshot because TryRemove removes keys from impactDic.
        foreach (var item in this.impactDic.Keys.ToList())
        {
            TryRemove(item);
        }
        MessengerBulider.DisposeWith(this, MessengerMode.DONT_REQUIRE_LISTENER);
    }
    public void OnCreate()
    {
        killNum = 0;
    }
    public void OnAttack(Damage dmg)
    {
        if (user.IsDead || user.Unit == null) return;
        // Reset to 0 on each OnAttack call, while OnActive increments it, so it counts the user's
        // actions since the last call.
        this.onAttackCount = 0;
    }
    void OnMove()
    {
        // stayCount resets only when the grid really changes. Acting twice without moving gives 2;
        // moving to a new grid gives 0.
        if(lastSg != user.Unit.Blow)
        {
            lastSg = user.Unit.Blow;
            stayCount = 0;
        }
    }
    void OnActive()
    {
        if (user.IsDead || user.Unit == null) return;
        this.onAttackCount++;
        this.stayCount++;
        if (config.passive_type == LegendWarProConfigCenter.e_PassiveType.Active)
        {
            var targets = FindTarget();
            foreach (var tar in targets)
            {
                if (!this.CheckCondition(tar))
                {
                    continue;
                }
                foreach (var item in config.bind_state)
                {
                    // These states are not recorded in impactDic, so this class never removes
                    // them.
                    State state = new State(item, user);
                    tar.stateContainer.AddState(state);
                }
            }
        }
    }
    void OnRound(int rd)
    {
        if (user.IsDead || user.Unit == null) return;
        if(config.passive_type == LegendWarProConfigCenter.e_PassiveType.Round)
        {
            var targets = FindTarget();
            foreach (var tar in targets)
            {
                if (!this.CheckCondition(tar))
                {
                    continue;
                }
                foreach (var item in config.bind_state)
                {
                    State state = new State(item, user);
                    tar.stateContainer.AddState(state);
                }
            }
        }
    }
    public void OnKill(Character tar)
    {
        if (user.IsDead || user.Unit == null) return;
        // Counted before the type check, so kills feed conditions for every passive type.
        this.killNum++;
        switch (config.passive_type)
        {
            case LegendWarProConfigCenter.e_PassiveType.OnKill:
                FindTarget().ForEach(t =>
                {
                    if (!this.CheckCondition(t))
                    {
                        // Returning from the lambda skips only this target.
                        return;
                    }
                    foreach (var item in config.bind_state)
                    {
                        State state = new State(item, user);
                        t.stateContainer.AddState(state);
                    }
                });
                break;
        }
    }
    private void TryAdd(Character cha)
    {
        if (this.impactDic.ContainsKey(cha)) return;
        // Repeats the target-selection check, because a unit that moved into range still has to
        // pass it.
        if (!StageGrid.CheckTarget(config.target_select, user.Unit.Blow, cha.Unit.Blow)) return;
        var stateList = new List<State>();
        foreach (var item in config.bind_state)
        {
            var state = new State(item, user, true);
            var bindState = cha.stateContainer.AddState(state);
            // AddState may return null; such states are not tracked. If none were added, the
            // character stays out of impactDic and is tried again on the next move.
            if (bindState != null)
            {
                stateList.Add(bindState);
            }
        }
        if (stateList.Count > 0)
        {
            impactDic.Add(cha, stateList);
        }
    }
    private void TryRemove(Character cha)
    {
        if (!impactDic.ContainsKey(cha)) return;
        cha.stateContainer.Remove(impactDic[cha]);
        impactDic.Remove(cha);
    }

    #region Dispose        
    bool _isDisposed = false;
    /// <summary>
    /// Finalizer calls pass false, so states and listeners are cleaned up only through an explicit
    /// Dispose.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (_isDisposed == false)
        {
            if (disposing)
            {
                OnDispose();
            }
        }
        _isDisposed = true;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    ~PassiveSkill()
    {
        Dispose(false);
    }
    #endregion
}
/// <summary>
/// Collects grids around a center grid within the carry bounds that pass the target-selection check
/// against that center.
/// </summary>
public class TargetSearch
{
    readonly Character centerCha;
    readonly StageGrid centerSg;
    public LegendWarProConfigCenter.e_TargetSelect targetSelect;
    public int[] carry;
    public TargetSearch(Character center)
    {
        this.centerCha = center;
        this.centerSg = center.Unit.Blow;
    }
    public TargetSearch(StageGrid center)
    {
        centerSg = center;
        centerCha = center.Character;
    }
    public List<StageGrid> GetGrids()
    {
        var list = centerSg.GetDistance(carry);
        for (int i = 0; i < list.Count; i++)
        {
            if (!StageGrid.CheckTarget(targetSelect, centerSg, list[i]))
            {
                // The index is stepped back after removal so the element that shifted into slot i
                // is still checked.
                list.RemoveAt(i--);
            }
        }
        return list;
    }
}
