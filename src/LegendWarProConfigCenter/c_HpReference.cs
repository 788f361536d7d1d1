// SuperConfigCrater 生成 
using SuperConfig;
using UnityEngine;

namespace LegendWarProConfigCenter
{
	[System.Serializable]
	public sealed class c_HpReference : ConfigDataBase<c_HpReference> 
	{ 
		private c_HpReference(int id,string key):base(id,key)
		{
			Init(this);
		}

		//生命值隶属度计算器

        public static float Refer(float hpPer, bool enemy)
        {
            var h = All.FindLast(hf => hpPer >= hf.hp_percent);

            return enemy ? h.enemy_value : h.help_value;
        }

        /// <summary>
		///百分比对应(敌方和友方百分比不一样)
		/// </summary>
		[Assignment]
		public float hp_percent { get; private set; }

		/// <summary>
		///案例 1.00 - (0.15 * (1 - X) / X) 敌人
		/// </summary>
		[Assignment]
		public float enemy_value { get; private set; }

		/// <summary>
		///案例1.00 - (0.35 * (1 - X) / X)  友方
		/// </summary>
		[Assignment]
		public float help_value { get; private set; }

	}

}	
