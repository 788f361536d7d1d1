/*
 * Turns drop-list configs into concrete rewards. DropPkg picks item packages by weight, and
 * GetItems splits each package into items and habits with their counts. Drop runs both and sums
 * the counts per item and per habit into two dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SuperConfig;

namespace LegendWarProConfigCenter
{
    /// <summary>
    /// 物品相关配置扩展
    /// </summary>
    public static partial class ConfigExtend
    {
        /// <summary>
        /// 获取第一批物品和第二批物品
        /// </summary>
        /// <param name="pkg"></param>
        /// <param name="items"></param>
        /// <param name="habits"></param>
        public static void GetItems(this c_ItemPkg pkg, out List<c_Item> items, out List<int> count1, out List<c_HabitWithLevel> habits, out List<int> count2)
        {
            // pkg.num is one flat list: the counts for drop_items come first, then the counts for
            // drop_habit. With 2 items and 1 habit, num has 3 entries and the habit's count is
            // num[2].
            count1 = new List<int>();
            count2 = new List<int>();
            if (pkg.drop_items != null)
            {
                items = new List<c_Item>(pkg.drop_items);
                for (int i = 0; i < items.Count; i++)
                {
                    count1.Add(pkg.num[i]);
                }
            }
            else
            {
                items = new List<c_Item>();
            }
            if (pkg.drop_habit != null)
            {
                habits = new List<c_HabitWithLevel>(pkg.drop_habit);
                for (int i = 0; i < habits.Count; i++)
                {
                    // The offset is items.Count, which is 0 when drop_items is null, so habit
                    // counts then start at num[0].
                    count2.Add(pkg.num[i + items.Count]);
                }
            }
            else
            {
                habits = new List<c_HabitWithLevel>();
            }
        }

        /// <summary>
        /// 掉落道具
        /// </summary>
        /// <param name="dl"></param>
        /// <param name="itemDic"></param>
        /// <param name="habitDic"></param>
        public static void Drop(this c_DropList dl, out Dictionary<c_Item, int> itemDic, out Dictionary<c_HabitWithLevel, int> habitDic, int weightIndex = 0)
        {
            itemDic = new Dictionary<c_Item, int>();
            habitDic = new Dictionary<c_HabitWithLevel, int>();
            // weightIndex picks which row of dl.weight is used for this drop.
            List<c_ItemPkg> pkgs = dl.DropPkg(weightIndex);
            foreach (var pkg in pkgs)
            {
                List<c_Item> tmpItems;
                List<int> tmpCount1;
                List<c_HabitWithLevel> tmpHabit;
                List<int> tmpCount2;
                pkg.GetItems(out tmpItems, out tmpCount1, out tmpHabit, out tmpCount2);
                for (int i = 0; i < tmpItems.Count; i++)
                {
                    // The same item coming from two packages has its counts summed, e.g. 3 and 2
                    // give 5.
                    if (itemDic.ContainsKey(tmpItems[i]))
                    {
                        itemDic[tmpItems[i]] += tmpCount1[i];
                    }
                    else
                    {
                        itemDic.Add(tmpItems[i], tmpCount1[i]);
                    }
                }
                for (int i = 0; i < tmpHabit.Count; i++)
                {
                    if (habitDic.ContainsKey(tmpHabit[i]))
                    {
                        habitDic[tmpHabit[i]] += tmpCount2[i];
                    }
                    else
                    {
                        habitDic.Add(tmpHabit[i], tmpCount2[i]);
                    }
                }
            }
        }

        /// <summary>
        /// 掉落物品池
        /// </summary>
        /// <param name="dl"></param>
        /// <returns></returns>
        public static List<c_ItemPkg> DropPkg(this c_DropList dl, int weightIndex = 0)
        {
            // The row is copied so that the removals in the type 1 branch do not alter the
            // config's weight row.
            List<float> weights = new List<float>(dl.weight[weightIndex]);
            List<c_ItemPkg> results = new List<c_ItemPkg>();
            // Type 0 draws count times with replacement, so one package can appear repeatedly; any
            // type other than 0 or 1 returns an empty list.
            if (dl.type == 0)
            {
                WeightSection ws = new WeightSection(weights);
                for (int i = 0; i < dl.count; i++)
                {
                    results.Add(dl.drops[ws.RanPoint(true)]);
                }
            }
            else if (dl.type == 1)
            {
                // Type 1 draws without replacement. The drawn package and its weight are removed
                // together so their indices stay aligned, and drawing stops early once every
                // package is taken.
                List<c_ItemPkg> tmp = new List<c_ItemPkg>(dl.drops);
                for (int i = 0; i < dl.count; i++)
                {
                    if (weights.Count <= 0)
                    {
                        break;
                    }
                    WeightSection ws = new WeightSection(weights);
                    int index = ws.RanPoint(true);
                    results.Add(tmp[index]);
                    tmp.RemoveAt(index);
                    weights.RemoveAt(index);
                }
            }
            return results;
        }
    }
}
