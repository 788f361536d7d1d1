// SuperConfigCrater 生成 
using System.Collections.Generic;
using SuperConfig;
using UnityEngine;
using System;

namespace LegendWarProConfigCenter
{
    [System.Serializable]
    public sealed class c_Mission : ConfigDataBase<c_Mission>
    {
        private c_Mission(int id, string key) : base(id, key)
        {
            Init(this);
        }

		public int Len 
		{ 
			get{ return weight[0].Count;}
		}

        /// <summary>
		///随机生成的事件选项
		/// </summary>
		[Assignment]
        public List<c_ExploreOption> random_options { get; private set; }

        /// <summary>
		///编队概率(右起第一个是最低等级概率)
		/// </summary>
		[Assignment]
        public List<List<float>> weight { get; private set; }

        /// <summary>
		///等级(右对齐)
		/// </summary>
		[Assignment]
        public List<int> level { get; private set; }

        /// <summary>
		///冒险界面图标
		/// </summary>
		[Assignment]
        public string icon { get; private set; }

        /// <summary>
		///冒险名字
		/// </summary>
		[Assignment]
        public c_Language name { get; private set; }

        /// <summary>
		///掉落组合表
		/// </summary>
		[Assignment]
        public List<c_DropList> rewards_item { get; private set; }

        /// <summary>
		///获得的冒险进度
		/// </summary>
		[Assignment]
        public List<float> rewards_progress { get; private set; }

        /// <summary>
		///冒险是否隐藏
		/// </summary>
		[Assignment]
        public bool not_sale { get; private set; }

        /// <summary>
		///播放音乐
		/// </summary>
		[Assignment]
        public string bgm { get; private set; }

        /// <summary>
		///重置天数
		/// </summary>
		[Assignment]
        public int reset_day { get; private set; }

    }

}
