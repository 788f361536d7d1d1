/*
 * Fills an equipment tooltip from an equipment Item: icon, name, required level, allowed
 * positions, rank stars and one ExtraPro row per base and extra property, then after two frames
 * sets its height from the property list and position text. GetLimit turns a position flag set
 * into localized text; ProTrans formats property values.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

using SuperConfig;
using SuperUI;

public class EqpInf : MonoBehaviour
{
	public Transform iconPos;
	public Text itemName;
	public Text lv;
	public Color[] lvColor;
	public Text limit;
	public RectTransform proPos;
	public GameObject colorStar;
	public List<GameObject> stars;

	public IEnumerator Init(Item item)
	{
		if(item.data.config.item_type != LegendWarProConfigCenter.e_ItemType.Eqp)
		{
			throw new System.ArgumentException("只有装备类型的Item可以调用此显示方式");
		}

		SuperTool.Clear(iconPos);
		SuperTool.SetParentReset(SuperResource.GetInstance(item.data.config.icon).transform, iconPos);
		itemName.text = item.data.config.name.ToString();
		lv.text = LegendWarProConfigCenter.c_Language._("text_require_lv").Replace("%lv%"
			, item.data.eqp.config.level.ToString());
		
		// 显示装备拥有者等级是否满足
		if (HeroBoxInHall.Selected != null)
		{
			// Colour 0 is used when no hero is selected or the hero's level is at or below the
			// requirement; colour 1 only when it is higher.
			if (HeroBoxInHall.Selected.character.GetProperty(LegendWarProConfigCenter.e_GameProperty.Level,true) <= item.data.eqp.config.level)
			{
				lv.color = lvColor[0];
			}
			else
			{
				lv.color = lvColor[1];
			}
		}
		else
		{
			lv.color = lvColor[0];
		}

		limit.text = GetLimit(item.data.config.arg_eqp.position_restriction);

		//装备属性介绍
		SuperTool.Clear(proPos);
		// Ranks above 3 show only the coloured star; otherwise stars 0 through Rank are lit, so
		// rank 2 lights three stars.
		if(item.data.eqp.Rank > 3)
		{
			colorStar.SetActive(true);
			stars.ForEach(s => {
				s.SetActive(false);
			});
		}
		else
		{
			colorStar.SetActive(false);
			for (int i = 0; i < stars.Count; i++)
			{
				stars[i].SetActive(i <= item.data.eqp.Rank);
			}
		}
		var count = 0;
		var eqpConfig = item.data.config.arg_eqp;

		// count pairs each base property with the min/max row of eqpConfig.values at the same
		// position, so values needs at least as many rows as basePro has entries.
		foreach (var p in item.data.eqp.basePro)
		{
			var instance = SuperResource.GetInstance("额外属性");
			var script = instance.GetComponent<ExtraPro>();
			script.SetColor(1);
			var min = (int)eqpConfig.values[count][0];
			var max = (int)eqpConfig.values[count][1];
			script.proText.text = string.Format("{0}  {1} ({2} ~ {3})"
				,ConfigDataBase<LegendWarProConfigCenter.c_Language>.Get(p.Key.ToString()),ProTrans(p.Value),min,max ) ;
			SuperTool.SetParentReset(instance.transform, proPos);
			count++;
		}

		foreach (var p in item.data.eqp.extraPro)
		{
			var instance = SuperResource.GetInstance("额外属性");
			var script = instance.GetComponent<ExtraPro>();
			script.SetColor(2);
			script.proText.text = ConfigDataBase<LegendWarProConfigCenter.c_Language>.Get(p.Key.ToString())+"   "+ ProTrans(p.Value);
			SuperTool.SetParentReset(instance.transform, proPos);
		}
		//装备属性部分结束
		
		yield return SuperTimer.WaitFrame(2);
		var rect = transform as RectTransform;
		//+125 = 75 + 50,闲余的高度
		rect.sizeDelta = SuperTool.SetY(rect.sizeDelta,
			proPos.sizeDelta.y
			+ limit.GetComponent<RectTransform>().sizeDelta.y + 125 );
	}

	/// <summary>
	/// Values below 1 are treated as fractions and shown as percentages, others as whole numbers;
	/// positive values get a plus sign. For example 0.15 gives +15% and 12 gives +12.
	/// </summary>
	private string ProTrans(float v)
	{
		return (v > 0 ? "+" : "") + (v < 1 ? (v * 100).ToString("F0") + "%" : v.ToString("F0"));
	}

	public static string GetLimit(LegendWarProConfigCenter.e_EqpPosition pos) {
		var lists = new List<string>();
		// Adds the localized name of each position value whose flag bits are all set in pos, then
		// joins them with commas into the limit template.
		foreach (var position in Enum.GetValues(typeof(LegendWarProConfigCenter.e_EqpPosition))) {
			if (pos.HasFlag((LegendWarProConfigCenter.e_EqpPosition)position)) {
				lists.Add(LegendWarProConfigCenter.c_Language._(position.ToString()));
			}
		}
		return LegendWarProConfigCenter.c_Language._("text_eqp_limit").Replace("%content%", string.Join(", ", lists.ToArray()));
	}
}
