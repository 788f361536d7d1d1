// SuperConfigCrater 生成 
using System.Collections.Generic;
using SuperConfig;
using UnityEngine;

namespace LegendWarProConfigCenter
{

	/// <summary>
	/// Template entry pairing a level lv with a list of float values; both properties have private
	/// setters, so they are read-only to other classes.
	/// </summary>
	[System.Serializable]
	public sealed class c_EnemyPropertyTemplate : ConfigDataBase<c_EnemyPropertyTemplate> 
	{ 
		private c_EnemyPropertyTemplate(int id,string key):base(id,key)
		{
			Init(this);
		}

		/// <summary>
		///等级
		/// </summary>
		[Assignment]
		public int lv { get; private set; }

		/// <summary>
		///数值对应
		/// </summary>
		[Assignment]
		public List<float> value { get; private set; }

	}

}
