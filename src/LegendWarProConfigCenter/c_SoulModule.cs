// SuperConfigCrater 生成 
using System.Collections.Generic;
using SuperConfig;
using UnityEngine;

namespace LegendWarProConfigCenter
{

	[System.Serializable]
	public sealed class c_SoulModule : ConfigDataBase<c_SoulModule> 
	{ 
		private c_SoulModule(int id,string key):base(id,key)
		{
			Init(this);
		}

		/// <summary>
		///名字
		/// </summary>
		[Assignment]
		public c_Language name { get; private set; }

		/// <summary>
		///形状集
		/// </summary>
		[Assignment]
		public List<c_ModuleShape> shape { get; private set; }

		/// <summary>
		///品质
		/// </summary>
		[Assignment]
		public int quality { get; private set; }

		/// <summary>
		///属性
		/// </summary>
		[Assignment]
		public List<e_GameProperty> property { get; private set; }

		/// <summary>
		///数值
		/// </summary>
		[Assignment]
		public List<List<float>> value { get; private set; }

		/// <summary>
		///随机属性
		/// </summary>
		[Assignment]
		public List<e_GameProperty> extra_property { get; private set; }

		/// <summary>
		///数值
		/// </summary>
		[Assignment]
		public List<List<float>> extra_value { get; private set; }

		/// <summary>
		///随机个数
		/// </summary>
		[Assignment]
		public int extra_num { get; private set; }

		/// <summary>
		///词条属性
		/// </summary>
		[Assignment]
		public List<e_GameProperty> Inherent_property { get; private set; }

		/// <summary>
		///数值
		/// </summary>
		[Assignment]
		public List<float> Inherent_value { get; private set; }

		/// <summary>
		///灵魂词条
		/// </summary>
		[Assignment]
		public List<c_PassiveSkill> passive_affix { get; private set; }

		/// <summary>
		///升级算法(上一个ID加当前颜色)
		/// </summary>
		[Assignment]
		public List<c_SkillContainer> lv_up_containers { get; private set; }

		/// <summary>
		///数量
		/// </summary>
		[Assignment]
		public List<int> lv_up_num { get; private set; }

	}

}
