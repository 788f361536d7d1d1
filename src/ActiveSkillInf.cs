/*
 * Fills an active-skill panel from an ActiveSkill: icon, name, cost, current cooldown, carry range
 * and description, then after one frame sets the panel height to the description height plus 101.
 */
using SuperUI;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using SuperConfig;

public class ActiveSkillInf : MonoBehaviour
{
	public Transform iconPos;
	public Text skillName;
	public Text cost;
	public Text cd;
	public Text carry;
	public Text desc;

	public IEnumerator Init(ActiveSkill skill)
	{
		SuperTool.Clear(iconPos);
		SuperTool.SetParentReset(SuperResource.GetInstance(skill.config.icon).transform, iconPos);
		skillName.text = skill.config.name.ToString();
		// Only the first positive cost in the order AP, MP, PP, HP is shown; a skill with no
		// positive cost gets an empty line.
		if (skill.ApCost > 0) {
			cost.text = LegendWarProConfigCenter.c_Language._("text_ap_cost_inf").Replace("%n%", skill.ApCost.ToString());
		}
		else if (skill.MpCost > 0) {
			cost.text = LegendWarProConfigCenter.c_Language._("text_mp_cost_inf").Replace("%n%",skill.MpCost.ToString());
		}
		else if (skill.PpCost > 0) {
			cost.text = LegendWarProConfigCenter.c_Language._("text_pp_cost_inf").Replace("%n%", skill.PpCost.ToString());
		}
		else if (skill.HpCost > 0)
		{
			cost.text = LegendWarProConfigCenter.c_Language._("text_hp_cost_inf").Replace("%n%", skill.HpCost.ToString());
		}
		else {
			cost.text = "";
		}
		cd.text = string.Format("{0}{1}", LegendWarProConfigCenter.c_Language._("text_cd_inf"), skill.CurrentCd);
		// Carry is read at indexes 0 and 1, so it must hold at least two values; for example 1 and
		// 3 show as 1~3.
		carry.text = string.Format("{0}{1}", 
			SuperConfig.ConfigDataBase<LegendWarProConfigCenter.c_Language>.Get("text_carry_inf"),
			string.Format("{0}~{1}", skill.Carry[0], skill.Carry[1])
			);
		desc.text = skill.config.desc.ToString();
		yield return SuperTimer.WaitFrame(1);
		var rect = transform as RectTransform;
		rect.sizeDelta = SuperTool.SetY(rect.sizeDelta,
			desc.rectTransform.sizeDelta.y + 101);
	}
}
