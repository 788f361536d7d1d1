// SuperConfigCrater 生成 
using System.Collections.Generic;
using SuperConfig;
using UnityEngine;

namespace LegendWarProConfigCenter
{

	/// <summary>
	/// Skill tree entry made of three lists: skill containers, nested int lists in cost, and level
	/// requirements in reqire_level; all are read-only to other classes.
	/// </summary>
	[System.Serializable]
	public sealed class c_SkillTree : ConfigDataBase<c_SkillTree> 
	{ 
		private c_SkillTree(int id,string key):base(id,key)
		{
			Init(this);
		}

		/// <summary>
		///技能组合
		/// </summary>
		[Assignment]
		public List<c_SkillContainer> skills { get; private set; }

		/// <summary>
		///消耗颜色
		/// </summary>
		[Assignment]
		public List<List<int>> cost { get; private set; }

		/// <summary>
		///学习等级需求
		/// </summary>
		[Assignment]
		public List<int> reqire_level { get; private set; }

	}

}
