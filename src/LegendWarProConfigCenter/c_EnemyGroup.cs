// SuperConfigCrater 生成 
using System.Collections.Generic;
using SuperConfig;
using UnityEngine;

namespace LegendWarProConfigCenter
{

	/// <summary>
	/// Enemy group entry: c_Event.Reinforce summons each inner list of units as one batch and reads
	/// lv_fix[l][i] as the level offset for units[l][i], so a non-null lv_fix must match that
	/// shape.
	/// </summary>
	[System.Serializable]
	public sealed class c_EnemyGroup : ConfigDataBase<c_EnemyGroup> 
	{ 
		private c_EnemyGroup(int id,string key):base(id,key)
		{
			Init(this);
		}

		/// <summary>
		///队伍组成
		/// </summary>
		[Assignment]
		public List<List<c_EnemyUnit>> units { get; private set; }

		/// <summary>
		///队伍等级修正
		/// </summary>
		[Assignment]
		public List<List<int>> lv_fix { get; private set; }

		/// <summary>
		///AI修正
		/// </summary>
		[Assignment]
		public List<List<c_Ai>> ai_fix { get; private set; }

	}

}
