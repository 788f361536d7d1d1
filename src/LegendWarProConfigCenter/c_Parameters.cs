//参数配置
// SuperConfigCrater 生成 

using SuperConfig;
using System.Collections.Generic;
using UnityEngine;

namespace LegendWarProConfigCenter
{

    [System.Serializable]
    public sealed class c_Parameters : ConfigDataBase<c_Parameters>
    {
        private c_Parameters(int id, string key) : base(id, key)
        {
            Init(this);
        }

        //静态工具函数

        //判断是不是百分数
        public static bool IsPercent(e_GameProperty p)
        {
            if (First.percent_property == null)
                return false;

            return First.percent_property.Contains(p);
        }

        /// <summary>
		///地图单位长度
		/// </summary>
		[Assignment]
        public List<float> map_grid_size { get; private set; }

        /// <summary>
		///转职的比例
		/// </summary>
		[Assignment]
        public float rank_change { get; private set; }

        /// <summary>
		///初始仇恨值
		/// </summary>
		[Assignment]
        public int init_hate { get; private set; }

        /// <summary>
		///单位属性与上限对应
		/// </summary>
		[Assignment]
        public List<e_GameProperty> pro_limit { get; private set; }

        /// <summary>
		///单位属性与上限对应
		/// </summary>
		[Assignment]
        public List<List<float>> pro_limit_value { get; private set; }

        /// <summary>
		///世界属性
		/// </summary>
		[Assignment]
        public List<e_GameProperty> world_pro { get; private set; }

        /// <summary>
		///混沌装备的所有属性
		/// </summary>
		[Assignment]
        public List<float> world_pro_values { get; private set; }

        /// <summary>
		///整数为百分数
		/// </summary>
		[Assignment]
        public List<e_GameProperty> percent_property { get; private set; }

        /// <summary>
		///混沌装备的伤害系数
		/// </summary>
		[Assignment]
        public int chaos_carry_add { get; private set; }

        /// <summary>
		///装备对不同单位种类的伤害加成
		/// </summary>
		[Assignment]
        public List<float> damage_mul { get; private set; }

        /// <summary>
		///英雄池相关
		/// </summary>
		[Assignment]
        public int hero_refresh_day { get; private set; }

        /// <summary>
		///英雄池相关
		/// </summary>
		[Assignment]
        public List<int> refresh_num { get; private set; }

        /// <summary>
		///英雄池相关
		/// </summary>
		[Assignment]
        public List<int> max_hero_num { get; private set; }

        /// <summary>
		///右起数1：人数、2：等级
		/// </summary>
		[Assignment]
        public List<List<c_HabitWithLevel>> get_habit_with_low_hp { get; private set; }

        /// <summary>
		///右起数1：人数、2：在敌人数、3：在己人数
		/// </summary>
		[Assignment]
        public List<float> get_habit_hp { get; private set; }

        /// <summary>
		///右起数1：人数、2：在敌人数、3：在己人数
		/// </summary>
		[Assignment]
        public List<float> get_habit_hp_rate { get; private set; }

        /// <summary>
		///右起数1：人数、2：等级
		/// </summary>
		[Assignment]
        public List<List<c_HabitWithLevel>> get_habit_with_damage { get; private set; }

        /// <summary>
		///右起数1：人数、2：在敌人数、3：在己人数
		/// </summary>
		[Assignment]
        public List<float> get_habit_damage { get; private set; }

        /// <summary>
		///右起数1：人数、2：在敌人数、3：在己人数
		/// </summary>
		[Assignment]
        public List<float> get_habit_damage_rate { get; private set; }

        /// <summary>
		///敌方颜色(HTML)
		/// </summary>
		[Assignment]
        public string color_enemy { get; private set; }

        /// <summary>
		///友方颜色(HTML)
		/// </summary>
		[Assignment]
        public string color_help { get; private set; }

        /// <summary>
		///英雄大厅角色
		/// </summary>
		[Assignment]
        public List<c_PlayerUnit> hero_in_hall { get; private set; }

        /// <summary>
		///初始干员
		/// </summary>
		[Assignment]
        public List<c_PlayerUnit> init_hero { get; private set; }

        /// <summary>
		///死亡率
		/// </summary>
		[Assignment]
        public float death_rate_flu { get; private set; }

        /// <summary>
		///默认背包
		/// </summary>
		[Assignment]
        public int normal_bag_max_count { get; private set; }

        /// <summary>
		///战斗背包
		/// </summary>
		[Assignment]
        public int battle_bag_max_count { get; private set; }

        /// <summary>
		///掉落概率 [无品蓝装紫装]
		/// </summary>
		[Assignment]
        public List<float> distribution { get; private set; }

        /// <summary>
		///自然恢复
		/// </summary>
		[Assignment]
        public float natural_recovery { get; private set; }

        /// <summary>
		///医院恢复
		/// </summary>
		[Assignment]
        public List<float> hospital_recovery { get; private set; }

        /// <summary>
		///损失率
		/// </summary>
		[Assignment]
        public float loss_rate { get; private set; }

        /// <summary>
		///缩短小时数
		/// </summary>
		[Assignment]
        public List<int> extended_return_time { get; private set; }

        /// <summary>
		///最大进度
		/// </summary>
		[Assignment]
        public int maximum_progress { get; private set; }

    }

}
