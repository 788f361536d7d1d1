// SuperConfigCrater 生成 
using System.Collections.Generic;
using SuperConfig;
using UnityEngine;

namespace LegendWarProConfigCenter
{

	/// <summary>
	/// Alchemy entry pairing a level with a list of c_Item entries; both have private setters, so
	/// other classes can read them but not assign them.
	/// </summary>
	[System.Serializable]
	public sealed class c_Alchemy : ConfigDataBase<c_Alchemy> 
	{ 
		private c_Alchemy(int id,string key):base(id,key)
		{
			Init(this);
		}

		///<summary>
		///等级
		/// </summary>
		[Assignment]
		public int level { get; private set; }

		/// <summary>
		///道具列表
		/// </summary>
		[Assignment]
		public List<c_Item> eqps { get; private set; }

	}

}
