// SuperConfigCrater 生成 
using System.Collections.Generic;
using SuperConfig;
using UnityEngine;

namespace LegendWarProConfigCenter
{

	/// <summary>
	/// Soul block entry: an int empty_num and a nested int list datas, both with private setters so
	/// other classes only read them.
	/// </summary>
	[System.Serializable]
	public sealed class c_SoulBlock : ConfigDataBase<c_SoulBlock> 
	{ 
		private c_SoulBlock(int id,string key):base(id,key)
		{
			Init(this);
		}

		/// <summary>
		///可放置空格数量
		/// </summary>
		[Assignment]
		public int empty_num { get; private set; }

		/// <summary>
		///数据
		/// </summary>
		[Assignment]
		public List<List<int>> datas { get; private set; }

	}

}
