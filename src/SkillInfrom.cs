/*
 * Fills a skill tooltip for active or passive skills. Both overloads swap the icon, write name and
 * description, wait two frames and size the panel from the description height. The active overload
 * also shows the bg2 strip, lifts bg's bottom edge by 31 and adds 93 instead of 61, then writes
 * cooldown, carry range and cost into that strip.
 */
using SuperUI;
using UnityEngine;
using SuperConfig;
using UnityEngine.UI;
using System.Collections;
using System.Text;

public class SkillInfrom : MonoBehaviour
{
	public Text skillName;
	public Text skillDesc;
	public RectTransform bg;
	public GameObject bg2;
	public Transform iconPos;

	public IEnumerator Init(ActiveSkill skill)
	{
		SuperTool.Clear(iconPos);
		SuperTool.SetParentReset(SuperResource.GetInstance(skill.config.icon).transform, iconPos);
		skillName.text = skill.config.name.ToString();
		skillDesc.text = skill.config.desc.ToString();
		bg2.SetActive(true);
		bg.offsetMin = SuperTool.SetY(bg.offsetMin,31);
		yield return SuperTimer.WaitFrame(2);
		var rect = transform as RectTransform;
		rect.sizeDelta = SuperTool.SetY(rect.sizeDelta,
			skillDesc.rectTransform.sizeDelta.y + 93);

		var bg2Text = bg2.GetComponentInChildren<Text>();
		var sb = new StringBuilder();
		// In the scene named Battle the cooldown shows current/total, for example 2/5; elsewhere
		// only the total.
		if (GameDispatcher.Instance.Current.Name.Equals("Battle")) {
			sb.Append(LegendWarProConfigCenter.c_Language._("text_cd")
				.Replace("%n%",string.Format("{0}/{1}",skill.CurrentCd,skill.CoolDown)));
		} else {
			sb.Append(LegendWarProConfigCenter.c_Language._("text_cd")
				.Replace("%n%",string.Format("{0}",skill.CoolDown)));
		}
		sb.Append("        ");
		sb.Append(string.Format("{0}{1}~{2}", 
			LegendWarProConfigCenter.c_Language._("text_carry_inf"), 
			skill.Carry[0], skill.Carry[1]));
		sb.Append("        ");
		// Only the first positive cost in the order AP, MP, PP, HP is appended; with none the
		// strip ends after the carry range and its spacing.
		if (skill.ApCost > 0) {
			sb.Append(LegendWarProConfigCenter.c_Language._("text_ap_cost_inf").Replace("%n%",
				string.Format("{0}", skill.ApCost)));
		}
		else if (skill.MpCost > 0) {
			sb.Append(LegendWarProConfigCenter.c_Language._("text_mp_cost_inf").Replace("%n%",
				string.Format("{0}", skill.MpCost)));
		}
		else if (skill.PpCost > 0) {
			sb.Append(LegendWarProConfigCenter.c_Language._("text_pp_cost_inf").Replace("%n%",
				string.Format("{0}", skill.PpCost)));
		}
		else if (skill.HpCost > 0) {
			sb.Append(LegendWarProConfigCenter.c_Language._("text_hp_cost_inf").Replace("%n%",
				string.Format("{0}", skill.HpCost)));
		}
		bg2Text.text = sb.ToString();
	}

	public IEnumerator Init(PassiveSkill skill)
	{
		SuperTool.Clear(iconPos);
		SuperTool.SetParentReset(SuperResource.GetInstance(skill.config.icon).transform, iconPos);
		skillName.text = skill.config.name.ToString();
		skillDesc.text = skill.config.desc.ToString();
		// Passive skills hide the strip and reset bg's bottom offset to 0, so settings from an
		// earlier active-skill Init do not remain.
		bg2.SetActive(false);
		bg.offsetMin = SuperTool.SetY(bg.offsetMin, 0);
		yield return SuperTimer.WaitFrame(2);
		var rect = transform as RectTransform;
		rect.sizeDelta = SuperTool.SetY(rect.sizeDelta,
			skillDesc.rectTransform.sizeDelta.y + 61);
	}
}
