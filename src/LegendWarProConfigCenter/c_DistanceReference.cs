// SuperConfigCrater 生成 
using SuperConfig;
using UnityEngine;

namespace LegendWarProConfigCenter
{
	[System.Serializable]
	public sealed class c_DistanceReference : ConfigDataBase<c_DistanceReference> 
	{ 
		private c_DistanceReference(int id,string key):base(id,key)
		{
			Init(this);
		}

		//参考隶属度计算器(x代表自身到目标的距离)

		//得到系数
		public static float Refer(int dis,bool enemy)
		{
			var d = All.FindLast(df => dis >= df.distance);

			return enemy ? d.enemy_value : d.help_value;
		}

		/// <summary>
		///隶属度公式(目标—self的距离)
		/// </summary>
		[Assignment]
		public int distance { get; private set; }

		/// <summary>
		///案例  0.90-(0.002 * x) 敌人DIS
		/// </summary>
		[Assignment]
		public float enemy_value { get; private set; }

		/// <summary>
		///案例  0.90-(0.009 * x) 友方DIS
		/// </summary>
		[Assignment]
		public float help_value { get; private set; }

	}

}
