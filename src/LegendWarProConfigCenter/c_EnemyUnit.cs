// SuperConfigCrater 生成 
using System.Collections.Generic;
using SuperConfig;
using UnityEngine;

namespace LegendWarProConfigCenter
{

	[System.Serializable]
	public sealed class c_EnemyUnit : ConfigDataBase<c_EnemyUnit> 
	{ 
		private c_EnemyUnit(int id,string key):base(id,key)
		{
			Init(this);
		}

		/// <summary>
		///脸谱
		/// </summary>
		[Assignment]
		public string face { get; private set; }

		/// <summary>
		///名字
		/// </summary>
		[Assignment]
		public c_Language name { get; private set; }

		/// <summary>
		///初始化属性
		/// </summary>
		[Assignment]
		public List<e_GameProperty> init_property { get; private set; }

		/// <summary>
		///属性值
		/// </summary>
		[Assignment]
		public List<float> init_value { get; private set; }

		/// <summary>
		///主动技能
		/// </summary>
		[Assignment]
		public List<c_ActiveSkill> active_skills { get; private set; }

		/// <summary>
		///开场技能
		/// </summary>
		[Assignment]
		public List<c_ActiveSkill> battle_roar_skills { get; private set; }

		/// <summary>
		///死亡技能
		/// </summary>
		[Assignment]
		public List<c_ActiveSkill> death_skills { get; private set; }

		/// <summary>
		///被动技能
		/// </summary>
		[Assignment]
		public List<c_PassiveSkill> passive_skills { get; private set; }

		/// <summary>
		///初始携带的状态
		/// </summary>
		[Assignment]
		public List<c_State> init_states { get; private set; }

		/// <summary>
		///ai id
		/// </summary>
		[Assignment]
		public c_Ai ai { get; private set; }

		/// <summary>
		///最大携带数量
		/// </summary>
		[Assignment]
		public int max_num { get; private set; }

		/// <summary>
		///标志
		/// </summary>
		[Assignment]
		public e_UnitFlag unit_flag { get; private set; }

		/// <summary>
		///掉落装备组
		/// </summary>
		[Assignment]
		public c_DropList drop { get; private set; }

		/// <summary>
		///状态免疫
		/// </summary>
		[Assignment]
		public List<c_State> Immune { get; private set; }

	}

}
