/*
 * Tracks a character's habits as a level per habit config, mirrored into the hero's store along
 * with the day each level was last set. The habit for level n is entry n-1 of the config's habits
 * list, and Habits rebuilds that list from the levels on each read. Every change re-creates, on
 * the owner's state container, the battle states the habits grant. A DayPass listener lets each
 * habit lose a level at random, more likely the longer it has been since its last change, and
 * Dispose removes that listener.
 */
using LegendWarProConfigCenter;
using SuperConfig;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HabitContainer : IEnumerable<c_Habit>, System.IDisposable
{
    readonly Character owner;

    public int HashCode
    {
        get
        {
            // Sums item hashes from the cached list without rebuilding it, so the result ignores
            // order.
            int hash = 0;
            foreach (var item in habits)
            {
                hash += item.GetHashCode();
            }
            return hash;
        }
    }

    /// <summary>
    /// Level per habit config, counted from 1; owner.storeHero.habitWithLevel and habitWithDate
    /// hold the same habits under their config keys.
    /// </summary>
    readonly Dictionary<c_HabitWithLevel, int> habitWithLevel = new Dictionary<c_HabitWithLevel, int>();
    /// <summary>
    /// States created from the current habits, kept so the next refresh can mark them for removal.
    /// </summary>
    readonly List<State> habitStates = new List<State>();

    readonly List<c_Habit> habits = new List<c_Habit>();
    public List<c_Habit> Habits
    {
        get
        {
            UpdateHabits();
            return habits;
        }
    }

    private void UpdateHabits()
    {
        habits.Clear();
        foreach (var kv in habitWithLevel)
        {
            // A level of 2 picks habits[1]; levels are kept between 1 and habits.Count.
            var habit = kv.Key.habits[kv.Value - 1];
            habits.Add(habit);
        }
    }

    public HabitContainer(Character owner)
    {
        this.owner = owner;
        foreach (var kv in owner.storeHero.habitWithLevel)
        {
            // Levels are restored from the hero store, so each stored key must exist as a
            // c_HabitWithLevel config.
            habitWithLevel.Add(ConfigDataBase<c_HabitWithLevel>.Get(kv.Key), kv.Value);
        }

        UpdateHabits();
        RefreshHabitState();

        //习惯随时间衰减
        MessengerBulider bulider = new MessengerBulider(this);
        bulider.AddListener<int>(MSG_Daily.DayPass, d =>
        {
            // No decay happens while the hero's state is OnExplore.
            if (owner.storeHero.state == HeroState.OnExplore)
                return;
            // Removals are collected first because RemoveHabit edits habitWithLevel, which is
            // being enumerated here.
            List<c_HabitWithLevel> needRemove = new List<c_HabitWithLevel>();
            foreach (var kv in habitWithLevel)
            {
                var dur = d - owner.storeHero.habitWithDate[kv.Key.key];
                var habit = kv.Key.habits[kv.Value - 1];
                // The chance grows with days since the last change: cure_rate 0.05, base_cure 0.1
                // and 4 days give 0.3, a 30% chance on this day to lose one level.
                var rate = habit.cure_rate * dur + habit.base_cure;
                if (UnityEngine.Random.Range(0f, 1f) < rate)
                    needRemove.Add(kv.Key);
            }
            foreach (var item in needRemove)
            {
                RemoveHabit(item);
            }
            if (needRemove.Count > 0)
                UpdateHabits();
        });
    }

    public void RefreshHabitState()
    {
        // Old states are only flagged waitRemove, then replaced with fresh ones for every
        // state_on_battle key of every current habit.
        habitStates.ForEach(s =>
        {
            s.waitRemove = true;
        });
        habitStates.Clear();
        foreach (var habit in Habits)
        {
            foreach (var stateKey in habit.state_on_battle)
            {
                State state = new State(stateKey, owner);
                habitStates.Add(state);
                owner.stateContainer.AddState(state);
            }
        }
    }

    public bool AddHabit(c_HabitWithLevel config, int count = 1)
    {
        // Returns false for a non-positive count; a new habit whose starting count is above
        // habits.Count throws.
        if (count <= 0)
            return false;
        if (!habitWithLevel.ContainsKey(config))
        {
            if (count > config.habits.Count)
                throw new System.ArgumentException();   //习惯已满
            habitWithLevel.Add(config, count);
            UpdateHabits();
            owner.storeHero.habitWithLevel.Add(config.key, count);
            owner.storeHero.habitWithDate.Add(config.key, Daily.Instance.Today);
            owner.storeHero.Change = true;
            RefreshHabitState();
            return true;
        }
        else
        {
            // For example, with 3 levels and level 2 stored, a count of 1 raises it to 3 while a
            // count of 2 returns false; a raise also resets the habit's date to today.
            if (habitWithLevel[config] + count <= config.habits.Count)
            {
                habitWithLevel[config] += count;
                UpdateHabits();
                owner.storeHero.habitWithLevel[config.key] += count;
                owner.storeHero.habitWithDate[config.key] = Daily.Instance.Today;
                owner.storeHero.Change = true;
                RefreshHabitState();
                return true;
            }
            return false;
        }
    }

    public bool RemoveHabit(c_HabitWithLevel config)
    {
        if (!habitWithLevel.ContainsKey(config))
            return false;
        // Drops a single level. At 0 the habit leaves both the container and the store; otherwise
        // its date restarts today, so decay timing starts over.
        habitWithLevel[config]--;
        owner.storeHero.habitWithLevel[config.key]--;
        if (habitWithLevel[config] <= 0)
        {
            habitWithLevel.Remove(config);
            owner.storeHero.habitWithLevel.Remove(config.key);
            owner.storeHero.habitWithDate.Remove(config.key);
        }
        else
        {
            owner.storeHero.habitWithDate[config.key] = Daily.Instance.Today;
        }
        UpdateHabits();
        owner.storeHero.Change = true;
        RefreshHabitState();
        return true;
    }

    #region 释放处理
    bool _isDisposed;
    protected virtual void Dispose(bool disposing)
    {
        if (!_isDisposed)
        {
            // Removes the listeners registered in the constructor with this object as key; it runs
            // at most once, from Dispose or the finalizer.
            MessengerBulider.DisposeWith(this, MessengerMode.DONT_REQUIRE_LISTENER);
        }
        _isDisposed = true;
    }
    public void Dispose()
    {
        Dispose(true);
        System.GC.SuppressFinalize(this);
    }
    ~HabitContainer()
    {
        Dispose(false);
    }
    #endregion
    #region 迭代器支持
    public IEnumerator<c_Habit> GetEnumerator()
    {
        // Iterates the list rebuilt by Habits, which is the same list instance on every call.
        return Habits.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
    #endregion
}
