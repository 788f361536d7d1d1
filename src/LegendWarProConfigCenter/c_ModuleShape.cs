// SuperConfigCrater 生成 
using System.Collections.Generic;
using SuperConfig;
using UnityEngine;

namespace LegendWarProConfigCenter
{

	/// <summary>
	/// Shape entry whose only data is shape, a nested list of ints that other classes can read but
	/// not set.
	/// </summary>
	[System.Serializable]
	public sealed class c_ModuleShape : ConfigDataBase<c_ModuleShape> 
	{ 
		private c_ModuleShape(int id,string key):base(id,key)
		{
			Init(this);
		}

		/// <summary>
		///形状数据，可以有间隙，传送门只能存在一个，其他会被任意替换
		/// </summary>
		[Assignment]
		public List<List<int>> shape { get; private set; }

	}

}
