/*
 * Holds the saved exploration state. This covers the current mission and its progress, timed
 * battle states for heroes and enemies, option history and life values, and per-mission discovery,
 * site counts and generated rewards. NewMission resets the run and applies torches from the battle
 * bag. ReduceState counts down state durations. ExploreDayPass counts down each unlocked mission
 * and regenerates its rewards through InitItem. Each method that changes state sets Change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LegendWarProConfigCenter;
using ToolPackage;
using ToolPackage.SuperConfig;
using UnityEngine;
using Random = UnityEngine.Random;

public class StoreUnitExplore : StoreUnit<StoreUnitExplore>
{
    //探索选项关键字序列,不超出3个
    public List<string> exploreOptions = new List<string>();

    public List<int> exploreProgressAdd = new List<int>();

    /// <summary>
    /// Holds one key list per slot; NewMission recreates three empty lists.
    /// </summary>
    public List<List<string>> approachEffectOptionKey = new List<List<string>>();
    public string missionKey;

    public List<string> optionList = new List<string>();
    public int missionProgress;
    public int lastIndex;

    public List<string> unlockMission = new List<string>();
    public Dictionary<string, double> discoveryDegree = new Dictionary<string, double>();

    /// <summary>
    /// Visit counts are keyed by mission key, then by site key; InitItem clears the counts for a
    /// mission.
    /// </summary>
    public Dictionary<string, Dictionary<string, int>> siteCount = new Dictionary<string, Dictionary<string, int>>();
    //未解锁的发现会随时间而衰减
    public Dictionary<string, int> discoveryReset = new Dictionary<string, int>();

    /// <summary>
    /// Current life for each option key; a key with no entry reads as the option's init_life.
    /// </summary>
    public Dictionary<string, int> optionLife = new Dictionary<string, int>();

    /// <summary>
    /// Enemy state keys and their remaining counts are parallel lists and must stay the same
    /// length.
    /// </summary>
    public List<string> battleStateToEnemy = new List<string>();
    public List<int> battleStateToEnemyCount = new List<int>();

    /// <summary>
    /// Store keys of the reward items generated for each mission; InitItem resets missionRewardsGet
    /// to 0 along with them.
    /// </summary>
    public Dictionary<string, List<string>> missionRewards = new Dictionary<string, List<string>>();
    public Dictionary<string, int> missionRewardsGet = new Dictionary<string, int>();

    public List<string> historySelect = new List<string>();
    public List<string> historyAppear = new List<string>();
    public List<int> historyMarks = new List<int>();
    public Dictionary<string, List<int>> delayed = new Dictionary<string, List<int>>();
    public string dialogText = null;

    public void NewMission(c_Mission mission)
    {
        missionKey = mission.key;
        missionProgress = 0;
        exploreOptions.Clear();
        exploreProgressAdd.Clear();
        // Explore time and every travelling hero's battle states start from zero for the new
        // mission.
        Daily.Instance.ExploreTime = 0;
        StoreManager.Instance.GetTripHero().ForEach((c) =>
        {
            c.storeHero.battleState.Clear();
            c.storeHero.battleStateCount.Clear();
            c.storeHero.Change = true;
        });
        battleStateToEnemy.Clear();
        battleStateToEnemyCount.Clear();
        historySelect.Clear();
        historyAppear.Clear();
        historyMarks.Clear();
        delayed.Clear();
        approachEffectOptionKey.Clear();
        for (int i = 0; i < 3; i++)
        {
            approachEffectOptionKey.Add(new List<string>());
        }

        dialogText = null;
        //打包袋物品进行处理
        BagData bag = BagManager.Instance.GetBag("battle");
        List<StoreItem> torches = new List<StoreItem>();
        // Every torch applies its states to all travelling heroes for arg_num[0] counts and is
        // then used up. Torches are collected first and removed after the loop instead of during
        // it.
        foreach (StoreItem item in bag.GetAllItem())
        {
            c_Item itemConfig = item.GetConfig();
            if (itemConfig.item_type == e_ItemType.Torches)
            {
                StoreManager.Instance.GetTripHero()
                    .ForEach((c) =>
                    {
                        StoreManager.Instance.storeExplore.AddStateToCharacter(c, itemConfig.arg_state,
                            itemConfig.arg_num[0]);
                    });
                torches.Add(item);
            }
        }

        torches.ForEach(
            (r) => { bag.RemoveItem(r); }
        );
        Change = true;
    }

    public void AddBattleState(c_ExploreOption op, Character picker)
    {
        // Only AddState options are accepted.
        if (op.explore_type != e_ExploreType.AddState)
            throw new ArgumentException();

        //增益状态
        if (op.target_select.HasFlag(e_TargetSelect.Help))
        {
            //作用于全员
            if (op.arg_bool)
            {
                foreach (Character c in StoreManager.Instance.GetTripHero())
                {
                    AddStateToCharacter(c, op.arg_state, op.arg_int[0]);
                }
            }
            //仅作用于选择该项的英雄
            else if (!picker.IsDead)
            {
                // A dead picker gets nothing.
                AddStateToCharacter(picker, op.arg_state, op.arg_int[0]);
            }
        }

        // The Enemy flag is checked on its own, so an option with both flags buffs the party and
        // also queues enemy states.
        if (op.target_select.HasFlag(e_TargetSelect.Enemy))
        {
            foreach (c_State state in op.arg_state)
            {
                // Each state key is queued with duration arg_int[0], which ReduceState counts
                // down.
                battleStateToEnemy.Add(state.key);
                battleStateToEnemyCount.Add(op.arg_int[0]);
            }

            Change = true;
        }
    }

    public void AddStateToCharacter(Character cha, List<c_State> state, int count)
    {
        foreach (c_State t in state)
        {
            // Keys and counts are appended side by side, so a state that is already present gets a
            // second entry rather than a longer count.
            cha.storeHero.battleState.Add(t.key);
            cha.storeHero.battleStateCount.Add(count);
        }

        cha.storeHero.Change = true;
    }

    public void ReduceState()
    {
        foreach (Character c in StoreManager.Instance.GetTripHero())
        {
            for (int i = 0; i < c.storeHero.battleStateCount.Count; i++)
            {
                // Each count drops by one, and expired entries are removed from both lists. The
                // i-- makes the next pass revisit the index that the following entry moved into.
                // For counts [1,3], index 0 expires and is removed, then the former 3, now at
                // index 0, becomes 2.
                if (--c.storeHero.battleStateCount[i] <= 0)
                {
                    c.storeHero.battleState.RemoveAt(i);
                    c.storeHero.battleStateCount.RemoveAt(i--);
                }
            }

            c.storeHero.Change = true;
        }

        for (int i = 0; i < battleStateToEnemyCount.Count; i++)
        {
            if (--battleStateToEnemyCount[i] <= 0)
            {
                battleStateToEnemy.RemoveAt(i);
                battleStateToEnemyCount.RemoveAt(i--);
            }
        }

        Change = true;
    }

    //获取发生过的选择次数
    public int GetAppearCount(string opk)
    {
        // Counts every occurrence of the key in the history list, so the result is 0 when it never
        // appeared.
        return historyAppear.FindAll((item) => item == opk).Count;
    }

    //获得选择过的选择次数
    public int GetSelectCount(string opk)
    {
        return historySelect.FindAll((item) => item == opk).Count;
    }

    public float GetDiscoveryDegree(string k)
    {
        // A missing key is created at 0, so even a read can set Change.
        if (!discoveryDegree.ContainsKey(k))
        {
            discoveryDegree.Add(k, 0);
            Change = true;
        }

        return (float) discoveryDegree[k];
    }

    public void PlusDiscoveryDegree(string k, float plus)
    {
        if (!discoveryDegree.ContainsKey(k))
        {
            discoveryDegree.Add(k, 0);
        }

        discoveryDegree[k] += plus;
        Change = true;
    }

    public int GetSiteCount(string missionKey, string siteKey)
    {
        // Missing mission or site entries are created at 0 before the value is read.
        if (!siteCount.ContainsKey(missionKey))
        {
            siteCount.Add(missionKey, new Dictionary<string, int>());
            siteCount[missionKey].Add(siteKey, 0);
            Change = true;
        }

        if (!siteCount[missionKey].ContainsKey(siteKey))
        {
            siteCount[missionKey].Add(siteKey, 0);
            Change = true;
        }

        return siteCount[missionKey][siteKey];
    }

    public void AddSiteCount(string missionKey, string siteKey)
    {
        if (!siteCount.ContainsKey(missionKey))
        {
            siteCount.Add(missionKey, new Dictionary<string, int>());
            siteCount[missionKey].Add(siteKey, 0);
        }
        else if (!siteCount[missionKey].ContainsKey(siteKey))
        {
            siteCount[missionKey].Add(siteKey, 0);
        }

        siteCount[missionKey][siteKey]++;
        Change = true;
    }

    public void LifeAdd(string k, int count)
    {
        c_ExploreOption item = k.Get<c_ExploreOption>();
        // The first change starts from init_life. The result is clamped into life_range when one
        // is set; for example, init 5 plus -7 gives -2, which is raised to 0 for a range of
        // [0,10].
        if (!optionLife.ContainsKey(k))
        {
            optionLife.Add(k, item.init_life);
        }

        optionLife[k] += count;

        if (item.life_range != null)
        {
            if (optionLife[k] < item.life_range[0])
            {
                optionLife[k] = item.life_range[0];
            }
            else if (optionLife[k] > item.life_range[1])
            {
                optionLife[k] = item.life_range[1];
            }
        }

        Change = true;
    }

    public int GetLife(string k)
    {
        if (optionLife.ContainsKey(k))
        {
            return optionLife[k];
        }
        else
        {
            // Reading never creates an entry.
            return k.Get<c_ExploreOption>().init_life;
        }
    }

    public void ExploreDayPass()
    {
        foreach (string k in unlockMission)
        {
            // Each call counts down every unlocked mission, using the countdown set by
            // UnlockMission. At 0 the countdown restarts from reset_day and the mission's rewards
            // and discovery are regenerated, so with reset_day 3 this happens on every third call.
            discoveryReset[k] -= 1;
            if (discoveryReset[k] <= 0)
            {
                c_Mission item = k.Get<c_Mission>();
                discoveryReset[k] = item.reset_day;
                InitItem(item);
            }

            Change = true;
        }
    }

    public void UnlockMission(c_Mission mission)
    {
        // An already unlocked mission is ignored, so its countdown is not restarted.
        if (unlockMission.Contains(mission.key))
            return;

        unlockMission.Add(mission.key);
        discoveryReset[mission.key] = mission.reset_day;
        InitItem(mission);
        Change = true;
    }

    public void InitItem(c_Mission mission)
    {
        // Items generated earlier for this mission are deleted from the store before new ones are
        // rolled.
        if (missionRewards.ContainsKey(mission.key))
        {
            foreach (string k in missionRewards[mission.key])
            {
                StoreManager.Instance.Delete(k);
            }

            missionRewards[mission.key].Clear();
        }

        discoveryDegree.Update(mission.key, 0);
        missionRewardsGet.Update(mission.key, 0);
        List<string> newRewards = new List<string>();
        if (mission.rewards_item != null)
        {
            for (int i = 0; i < mission.rewards_item.Count; i++)
            {
                // Each drop entry gives one item, the first one the drop returns. Its level runs
                // from level[0] to level[1] inclusive, because integer Random.Range excludes its
                // upper bound.
                ConfigExtend.Drop(mission.rewards_item[i], out Dictionary<c_Item, int> droped_item, out _);
                ItemData data = new ItemData(droped_item.First().Key,
                    Random.Range(mission.level[0], mission.level[1] + 1));
                data.InitStore();
                newRewards.Add(data.store.Key);
            }
        }

        missionRewards.Update(mission.key, newRewards);

        // The mission's site visit counts start over along with the new rewards.
        if (siteCount.ContainsKey(mission.key))
        {
            siteCount[mission.key].Clear();
        }

        Change = true;
    }
}
