/*
 * Drives exploration choices. GetOption picks the next option for a mission slot. It first offers
 * postponed options kept in the explore store's delayed table, then scans the mission's weight
 * columns from the saved progress. Candidates are filtered with CheckLegit, and one is chosen by
 * weight, or forced when a weight is 1000 or more. CheckLegit also reports options to postpone,
 * and CheckPassingOrder matches an option's passing order against the footprints OnExecute records
 * for Passing options. GetOption and OnExecute write the shared StoreUnitExplore and set its
 * Change flag after edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SuperConfig;
using UnityEngine;

namespace LegendWarProConfigCenter
{
    /// <summary>
    /// 探险配置扩展
    /// </summary>
    public static partial class ConfigExtend
    {
        /// <summary>
        /// 播放剧情
        /// </summary>
        public static void Play(this c_Plot plot, Action playBack = null)
        {
            // Starts the plot manager's coroutine for this plot through SuperTimer; playBack is
            // handed on to it.
            SuperTimer.CoroutineStart(PlotMgr.Instance.Play(plot, playBack));
        }

        /// <summary>
        /// 以权重的方式随机一个选项，如果过程中需要跳过某选项，那么将跳过的选项存储到拖延字典中，并在这里做插入随机
        /// </summary>
        /// <param name="mission">选项所在的任务</param>
        /// <param name="index">选项下标</param>
        /// <returns></returns>
        public static c_ExploreOption GetOption(this c_Mission mission, int index)
        {
            StoreUnitExplore store = StoreManager.Instance.storeExplore;
            //生成的随机数
            List<float> itemWeights = new List<float>();
            //根据事件出现情况生成的内容表
            List<c_ExploreOption> contents = new List<c_ExploreOption>();

            //拖延出现列表
            List<string> delayed_rm = new List<string>();
            // Delayed entries hold weights stored as weight*100. Each call that finds the option
            // legal consumes the oldest entry, e.g. 250 comes back as 2.5.
            foreach (var item in store.delayed)
            {
                c_ExploreOption optionTmp = ConfigDataBase<c_ExploreOption>.Get(item.Key);
                c_ExploreOption repeat;
                if (CheckLegit(optionTmp, index, mission, out repeat))
                {
                    contents.Add(optionTmp);
                    itemWeights.Add(store.delayed[item.Key][0] / 100f);
                    store.delayed[item.Key].RemoveAt(0);
                    if (store.delayed[item.Key].Count <= 0)
                    {
                        delayed_rm.Add(item.Key);
                    }
                    store.Change = true;
                }
            }
            // Keys are removed after the loop because removing from a dictionary while enumerating
            // it would throw.
            delayed_rm.ForEach(rm => store.delayed.Remove(rm));
            // Scans progress columns starting from the saved missionProgress. A column with no
            // legal candidate advances progress, and once progress reaches mission.Len the method
            // returns null. Legal delayed options already in the list make the first check
            // succeed, so progress does not move in that case.
            while (true)
            {
                if (store.missionProgress >= mission.Len)
                {
                    break;
                }
                for (int i = 0; i < mission.weight.Count; i++)
                {
                    float weight = mission.weight[i][store.missionProgress];
                    if (weight > 0)
                    {
                        c_ExploreOption repeat;
                        bool legit = CheckLegit(mission.random_options[i], index, mission, out repeat);
                        // An option can fail now and still be postponed: its weight is queued
                        // under its key and offered on a later call.
                        if (repeat != null)
                        {
                            if (!store.delayed.ContainsKey(repeat.key))
                            {
                                store.delayed.Add(repeat.key, new List<int>());
                            }
                            store.delayed[repeat.key].Add((int)(weight * 100));
                            store.Change = true;
                        }
                        if (legit)
                        {
                            itemWeights.Add(weight);
                            contents.Add(mission.random_options[i]);
                        }
                    }
                }
                if (itemWeights.Count > 0)
                {
                    break;
                }
                else
                {
                    store.missionProgress++;
                    store.Change = true;
                }
            }
            if (itemWeights.Count <= 0)
            {
                return null;
            }
            else
            {

                c_ExploreOption rtnOption;
                // A weight of 1000 or more forces a pick. The highest weight wins, and on a tie
                // the first one does, e.g. [1000, 5, 1200] picks the third.
                if (itemWeights.Exists(w => w >= 1000f)) //权重更大情况
                {
                    int maxIndex = 0;
                    float maxValue = 0;
                    for (int i = 0; i < itemWeights.Count; i++)
                    {
                        if (itemWeights[i] > maxValue)
                        {
                            maxIndex = i;
                            maxValue = itemWeights[i];
                        }
                    }
                    rtnOption = contents[maxIndex];
                    //递延处理
                    for (int i = 0; i < itemWeights.Count; i++)
                    {
                        // Other forced candidates are postponed rather than dropped, so in that
                        // example the 1000 entry is stored as 100000 and offered later.
                        if (i != maxIndex && itemWeights[i] >= 1000f)
                        {
                            c_ExploreOption tmpOption = contents[i];
                            if (!store.delayed.ContainsKey(tmpOption.key))
                            {
                                store.delayed.Add(tmpOption.key, new List<int>());
                            }
                            store.delayed[tmpOption.key].Add((int)(itemWeights[i] * 100));
                            store.Change = true;
                        }
                    }

                }
                else
                {
                    WeightSection ws = new WeightSection(itemWeights);
                    rtnOption = contents[ws.RanPoint(true)];
                }

                //添加rtnOption到历史记录
                StoreUnitExplore storeExplore = StoreManager.Instance.storeExplore;
                storeExplore.historyAppear.Add(rtnOption.key);
                storeExplore.Change = true;

                //如果存在passing_order，那么寻找相应足迹，如果能找到，那么执行穿越
                int startIndex;
                // The message carries the index where the matched footprints start and the length
                // of the passing order.
                if (rtnOption.passing_order != null && CheckPassingOrder(rtnOption.passing_order, storeExplore.historyMarks, out startIndex))
                {
                    MessengerBulider.Post<int, int>("MSG_FindPath", startIndex, rtnOption.passing_order.Count, MessengerMode.DONT_REQUIRE_LISTENER);
                }

                return rtnOption;
            }
        }

        /// <summary>
        /// 选项检测合法性
        /// </summary>
        /// <param name="eo">选项</param>
        /// <param name="optionIndex">选项在探险缓存的下标</param>
        /// <param name="currentMission">当前任务</param>
        /// <param name="delayed">是否为延迟项</param>
        /// <returns></returns>
        public static bool CheckLegit(this c_ExploreOption eo, int optionIndex, c_Mission currentMission, out c_ExploreOption delayed)
        {
            // Checks run in a fixed order and the first failure decides. delayed is set only when
            // eo.delayed is true and the failure comes from items, a repeat, the passing order or
            // the discovery degree. Failures from life or appearance count never postpone.
            StoreUnitExplore store = StoreManager.Instance.storeExplore;
            delayed = null;

            //生命值不足
            if (store.GetLife(eo.key) < 0)
            {
                return false;
            }

            if (eo.item_refused != null)
            {
                foreach (var item in eo.item_refused)
                {
                    if (BagManager.Instance.Exist(item))
                    {
                        if (eo.delayed)
                        {
                            delayed = eo;
                        }
                        return false;
                    }
                }
            }
            if (eo.item_qualified != null)
            {
                foreach (var item in eo.item_qualified)
                {
                    if (!BagManager.Instance.Exist(item))
                    {
                        if (eo.delayed)
                        {
                            delayed = eo;
                        }
                        return false;
                    }
                }
            }

            //是否在限制出现次数内
            if (eo.max_current_count > 0 && store.GetAppearCount(eo.key) >= eo.max_current_count)
            {
                return false;
            }

            //是否存在重复项，但将自己排除在外
            if (!eo.repetition)
            {
                // optionIndex is skipped so that an option already sitting in its own slot does
                // not count as its own repeat.
                for (int i = 0; i < store.exploreOptions.Count; i++)
                {
                    if (i != optionIndex && store.exploreOptions[i] == eo.key)
                    {
                        if (eo.delayed)
                        {
                            delayed = eo;
                        }
                        return false;
                    }
                }
            }
            //这里检测的是穿越符
            if (eo.passing_order != null)
            {
                //逐个检测足迹，查找合适的匹配者
                int startIndex;
                // When a passing order is present it alone decides the result, and the discovery
                // level is not checked.
                bool legit = CheckPassingOrder(eo.passing_order, store.historyMarks, out startIndex);
                if (!legit && eo.delayed)
                {
                    delayed = eo;
                }
                return legit;
            }
            //这里检测发现程度
            bool legitDiscoverDegree = true;
            if (eo.discovery_level != null)
            {
                float dd = store.GetDiscoveryDegree(currentMission.key);
                // One value is a lower bound; two values give a half-open range, e.g. [30, 60]
                // accepts 30 up to but not including 60.
                if (eo.discovery_level.Count == 1)
                {
                    legitDiscoverDegree = dd >= eo.discovery_level[0];
                }
                else
                {
                    legitDiscoverDegree = dd >= eo.discovery_level[0] && dd < eo.discovery_level[1];
                }
            }
            if (!legitDiscoverDegree && eo.delayed)
            {
                delayed = eo;
            }
            return legitDiscoverDegree;
        }

        /// <summary>
        /// 检测穿越序列是否匹配
        /// </summary>
        /// <param name="eoArg">探险选项穿越序列</param>
        /// <param name="historyMarks">历史足迹序列</param>
        /// <param name="startIndex">匹配查找的起始位置</param>
        /// <returns></returns>
        private static bool CheckPassingOrder(List<int> eoArg, List<int> historyMarks, out int startIndex)
        {
            // Looks for eoArg as a contiguous run in historyMarks and reports the earliest start,
            // e.g. history [4, 1, 2, 3] and order [1, 2] give startIndex 1. eoArg needs at least
            // one entry because eoArg[0] is read.
            startIndex = 0;
            //序列位数小于穿越序列位数，直接判别不成立
            if (historyMarks.Count < eoArg.Count)
            {
                return false;
            }
            //以匹配第一个数字为开始
            for (int i = 0; i <= historyMarks.Count - eoArg.Count; i++)
            {
                // The last start tried is historyMarks.Count - eoArg.Count, so the inner
                // comparison never reads past the end of historyMarks.
                if (historyMarks[i] == eoArg[0])
                {
                    //假定匹配成功
                    bool legit = true;
                    //匹配其他项
                    for (int j = 1; j < eoArg.Count; j++)
                    {
                        if (historyMarks[i + j] != eoArg[j])
                        {
                            //假定失败
                            legit = false;
                            break;
                        }
                    }
                    if (legit)
                    {
                        startIndex = i;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 执行选项
        /// </summary>
        /// <param name="config"></param>
        /// <param name="pIndex"></param>
        public static void OnExecute(this c_ExploreOption config, int pIndex)
        {
            StoreUnitExplore store = StoreManager.Instance.storeExplore;
            if (config.site != null)
            {
                // site.value gives the discovery bonus for each visit to this site in the current
                // mission. Once the visits exceed the list, the bonus is 0 and the count stops
                // growing: with [5, 3] a visit adds 5, then 3, then 0 every time after.
                int sc = store.GetSiteCount(store.missionKey, config.site.key);
                float ddPlus;
                if (sc <= config.site.value.Count - 1)
                {
                    ddPlus = config.site.value[sc];
                    store.AddSiteCount(store.missionKey, config.site.key);
                }
                else
                {
                    ddPlus = 0;
                }
                store.PlusDiscoveryDegree(store.missionKey, ddPlus);
            }
            store.historySelect.Add(config.key);
            // life_target and life_add are parallel lists.
            if (config.life_target != null)
            {
                for (int i = 0; i < config.life_target.Count; i++)
                {
                    store.LifeAdd(config.life_target[i].key, config.life_add[i]);
                }
            }
            // Passing options leave a footprint from arg_int[0], which CheckPassingOrder later
            // matches.
            if (config.explore_type == e_ExploreType.Passing)
            {
                store.historyMarks.Add(config.arg_int[0]);
            }
            store.Change = true;
            // The reward check runs last, after every store change for this option.
            TripDiscoverRewardsMgr.Instance.Check(ConfigDataBase<c_Mission>.Get(store.missionKey));
        }
    }
}
