// SuperConfigCrater 生成 
using SuperConfig;
using UnityEngine;

namespace LegendWarProConfigCenter
{
	[System.Serializable]
	public sealed class c_Ai : ConfigDataBase<c_Ai> 
	{ 
		private c_Ai(int id,string key):base(id,key)
		{
			Init(this);
		}

		/// <summary>
		///AI性格
		/// </summary>
		[Assignment]
		public e_TargetSelect care { get; private set; }

		/// <summary>
		///伤害
		/// </summary>
		[Assignment]
		public float damage_hate_mul { get; private set; }

		/// <summary>
		///治疗
		/// </summary>
		[Assignment]
		public float therapy_hate_mul { get; private set; }

		/// <summary>
		///敌方DIS
		/// </summary>
		[Assignment]
		public float enemy_dis_mul { get; private set; }

		/// <summary>
		///敌方HP
		/// </summary>
		[Assignment]
		public float enemy_hp_mul { get; private set; }

		/// <summary>
		///友方DIS
		/// </summary>
		[Assignment]
		public float help_dis_mul { get; private set; }

		/// <summary>
		///友方HP
		/// </summary>
		[Assignment]
		public float help_hp_mul { get; private set; }

		/// <summary>
		///距离
		/// </summary>
		[Assignment]
		public int additional_distance { get; private set; }

		/// <summary>
		///警备范围
		/// </summary>
		[Assignment]
		public int alert_range { get; private set; }

		/// <summary>
		///呼唤范围
		/// </summary>
		[Assignment]
		public int call_range { get; private set; }

		/// <summary>
		///唤醒回合
		/// </summary>
		[Assignment]
		public int wake_round { get; private set; }

	}

}
