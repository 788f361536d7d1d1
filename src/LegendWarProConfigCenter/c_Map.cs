//绘制地图类
// SuperConfigCrater 生成 
using System.Collections.Generic;
using SuperConfig;
using UnityEngine;

namespace LegendWarProConfigCenter
{

	[System.Serializable]
	public sealed class c_Map : ConfigDataBase<c_Map> 
	{ 
		private c_Map(int id,string key):base(id,key)
		{
			Init(this);
		}

		/// <summary>
		///绘制地图
		/// </summary>
		[Assignment]
		public List<List<short>> blocks { get; private set; }

		/// <summary>
		///地图数据
		/// </summary>
		[Assignment]
		public List<List<string>> grids { get; private set; }

		/// <summary>
		///入口
		/// </summary>
		[Assignment]
		public List<List<int>>entrance{ get; private set; }

		/// <summary>
		///出生点
		/// </summary>
		[Assignment]
		public List<List<int>> spawn_point { get; private set; }

		/// <summary>
		///复活塔
		/// </summary>
		[Assignment]
		public List<List<int>> towers { get; private set; }

		/// <summary>
		///木偶
		/// </summary>
		[Assignment]
		public List<List<int>> puppets { get; private set; }

		/// <summary>
		///随机事件
		/// </summary>
		[Assignment]
		public List<c_Event> events { get; private set; }

		

	}

}
