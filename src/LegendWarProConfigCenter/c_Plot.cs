// SuperConfigCrater 生成 
using System.Collections.Generic;
using SuperConfig;
using UnityEngine;

namespace LegendWarProConfigCenter
{

	/// <summary>
	/// Plot entry holding a list of c_Language texts; other classes can read its lists but not set
	/// them.
	/// </summary>
	[System.Serializable]
	public sealed class c_Plot : ConfigDataBase<c_Plot> 
	{ 
		private c_Plot(int id,string key):base(id,key)
		{
			Init(this);
		}

		/// <summary>
		///文本
		/// </summary>
		[Assignment]
		public List<c_Language> texts { get; private set; }

		/// <summary>
		/// Plain strings kept next to texts.
		/// </summary>
		[Assignment]
		public List<string> pics { get; private set; }

	}

}
