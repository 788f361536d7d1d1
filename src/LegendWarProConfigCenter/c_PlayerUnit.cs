// SuperConfigCrater 生成 
using System.Collections.Generic;
using SuperConfig;
using UnityEngine;

namespace LegendWarProConfigCenter
{

	[System.Serializable]
	public sealed class c_PlayerUnit : ConfigDataBase<c_PlayerUnit> 
	{ 
		private c_PlayerUnit(int id,string key):base(id,key)
		{
			Init(this);
		}

		/// <summary>
		///角色头像
		/// </summary>
		[Assignment]
		public string face { get; private set; }

		/// <summary>
		///职业名字
		/// </summary>
		[Assignment]
		public c_Language class_name { get; private set; }

		/// <summary>
		///标识
		/// </summary>
		[Assignment]
		public int class_mark { get; private set; }

		/// <summary>
		///职业标识
		/// </summary>
		[Assignment]
		public e_UnitClass unit_class { get; private set; }

		/// <summary>
		///初始(加)属性
		/// </summary>
		[Assignment]
		public List<e_GameProperty> init_property { get; private set; }

		/// <summary>
		///数值
		/// </summary>
		[Assignment]
		public List<float> init_value { get; private set; }

		/// <summary>
		///玩家存档
		/// </summary>
		[Assignment]
		public bool pp_user { get; private set; }

		/// <summary>
		///玩家单位标志
		/// </summary>
		[Assignment]
		public e_UnitFlag unit_flag { get; private set; }

		/// <summary>
		///灵魂之棋盘
		/// </summary>
		[Assignment]
		public List<c_SoulBlock> soul_blocks { get; private set; }

		/// <summary>
		///普通技能
		/// </summary>
		[Assignment]
		public c_ActiveSkill nomal_skill { get; private set; }

		/// <summary>
		///AI
		/// </summary>
		[Assignment]
		public c_Ai ai { get; private set; }

		/// <summary>
		///技能树
		/// </summary>
		[Assignment]
		public c_SkillTree skill_tree { get; private set; }

		/// <summary>
		///干员到商店道具的出售
		/// </summary>
		[Assignment]
		public c_ItemSale item_sale { get; private set; }

	}

}
