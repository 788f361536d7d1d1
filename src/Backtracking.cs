/*
 * Keeps up to ten daily save strings, one per day number, in two parallel lists ordered by
 * ascending day and persisted through a StoreUnit. Save records the current save string for today
 * and discards any later days. BacktrackingTo hands a chosen day's save to the backtracking game
 * state, switches to that state and drops the later days.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// 游戏时间回溯
/// </summary>
public class Backtracking
{
    private static Backtracking _instance;

    public static Backtracking Instance
    {
        get { return _instance ?? (_instance = new Backtracking()); }
    }

    protected Backtracking()
    {
        if (_instance != null)
        {
            throw new ArgumentException("单利模式不能使用new，使用Instance访问唯一对象\nError@" + typeof(Backtracking));
        }
        Init();
    }

    /// <summary>
    /// len caps how many days are kept.
    /// </summary>
    private const int len = 10;
    private StoreCore storeCore;
    private StoreUnitBacktracking unit;
    private void Init()
    {
        storeCore = new StoreCore("Backtracking");
        unit = storeCore.Get<StoreUnitBacktracking>("BacktrackingUnit");
    }

    /// <summary>
    /// Example: with stored days [3,5,7], saving on day 5 overwrites index 1 and drops day 7,
    /// giving [3,5]. Saving on day 4 instead inserts before 5 and drops 5 and 7, giving [3,4].
    /// </summary>
    public void Save()
    {
        var saveStr = StoreManager.Instance.SaveStr;
        var index = unit.day.FindIndex(d => d == Daily.Instance.Today);
        if (index < 0)
        {
            index = unit.day.FindIndex(d => d > Daily.Instance.Today);
            if (index < 0)
            {
                unit.day.Add(Daily.Instance.Today);
                unit.backtrackingData.Add(saveStr);
            }
            else
            {
                unit.day.Insert(index, Daily.Instance.Today);
                unit.backtrackingData.Insert(index, saveStr);
                DeleteAfter(index + 1);
            }
        }
        else
        {
            unit.day[index] = Daily.Instance.Today;
            unit.backtrackingData[index] = saveStr;
            DeleteAfter(index + 1);
        }
        // A save adds at most one entry, so removing the single oldest entry brings the count back
        // to len.
        if (unit.day.Count > len)
        {
            unit.day.RemoveAt(0);
            unit.backtrackingData.RemoveAt(0);
        }
        unit.Change = true;
    }

    public void Clear()
    {
        unit.day.Clear();
        unit.backtrackingData.Clear();
        unit.Change = true;
    }

    /// <summary>
    /// Removes every entry at position index or later; i-- keeps the loop on the same position
    /// after each removal.
    /// </summary>
    private void DeleteAfter(int index)
    {
        for (int i = 0; i < unit.day.Count; i++)
        {
            if (i >= index)
            {
                unit.day.RemoveAt(i);
                unit.backtrackingData.RemoveAt(i);
                i--;
            }
        }
        unit.Change = true;
    }

    public void GetStroeData(out List<int> day, out List<string> datas)
    {
        day = new List<int>(unit.day);
        datas = new List<string>(unit.backtrackingData);
    }

    /// <summary>
    /// Throws ArgumentException for a day that has no save. DeleteAfter runs right after Switch is
    /// called, so the chosen day becomes the last stored entry.
    /// </summary>
    public void BacktrackingTo(int day)
    {
        var state = GameDispatcher.Instance.GetGameStateInstance("Backtracking") as GameStateBacktracking;
        var index = unit.day.FindIndex(d => d == day);
        if (index < 0) throw new ArgumentException(string.Format("不存在第{0}天的存档", day));
        state.data = unit.backtrackingData[index];
        GameDispatcher.Instance.Switch("Backtracking", true, () =>
        {
            GameDispatcher.Instance.Switch("City", false);
        });
        DeleteAfter(index + 1);
    }
}

public class StoreUnitBacktracking : StoreUnit<StoreUnitBacktracking>
{
    public List<int> day = new List<int>();
    public List<string> backtrackingData = new List<string>();
}
