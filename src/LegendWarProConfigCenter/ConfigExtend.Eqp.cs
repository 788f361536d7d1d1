/*
 * Rolls a stored equipment instance from its config. One roll against legend_rate picks the path.
 * Each base property then gets a roll value, and only legendary rolls also draw extra property
 * indices. The results go into the caller's StoreItem, which is then flagged as changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LegendWarProConfigCenter
{
    public static partial class ConfigExtend
    {
        /// <summary>
        /// 生成装备仓库
        /// </summary>
        /// <param name="config"></param>
        /// <param name="store"></param>
        public static void GetEqpStore(this c_Eqp config, ref StoreItem store)
        {
            // Unity's float Random.Range includes both ends, so a legend_rate of 0 never yields a
            // legendary item.
            bool legend = UnityEngine.Random.Range(0f, 1f) < config.legend_rate;

            store.eqp_BaseProRadValues = new List<double>();
            if (legend) //注意：必须先有基础属性，然后才有额外属性
            {
                foreach (var item in config.propertys)
                {
                    store.eqp_BaseProRadValues.Add(1);
                }
                store.eqp_ExtraProIndex = new List<int>();
                WeightSection ws = new WeightSection(config.extra_propertys.Count);
                for (int i = 0; i < config.extra_num; i++)
                {
                    int index = ws.RanPoint(false);
                    store.eqp_ExtraProIndex.Add(index);
                }
            }
            else//非传奇情况下，进行常规操作
            {


                // Non-legendary rolls give each base property its own random roll and leave
                // eqp_ExtraProIndex as it was.
                foreach (var item in config.propertys)
                {
                    store.eqp_BaseProRadValues.Add(UnityEngine.Random.Range(0f, 1f));
                }
            }
            store.Change = true;
        }
    }
}
