/*
 * Fills a status-effect tooltip: icon, a board chosen by the Buff flag, name and description, then
 * after one frame either hides the round strip for permanent states or shows the remaining rounds,
 * and sizes the panel to match.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using SuperUI;
using SuperConfig;

public class StateInform : MonoBehaviour
{
	public RectTransform bg;
	public Transform iconPos;
	public GameObject[] boards;
	public Text stateName;
	public Text desc;
	public GameObject round;

	public IEnumerator Init(State state)
	{
		SuperTool.Clear(iconPos);
		SuperTool.SetParentReset(SuperResource.GetInstance(state.config.icon).transform, iconPos);
		
		// boards[1] shows for buffs and boards[0] for everything else, so exactly one of the two
		// is active.
		var isBuff = state.config.state_flag.HasFlag(LegendWarProConfigCenter.e_StateFlag.Buff);
		boards[0].SetActive(!isBuff);
		boards[1].SetActive(isBuff);
		stateName.text = state.config.name.ToString();
		desc.text = state.Desc;

		yield return SuperTimer.WaitFrame(1);
		if (state.permanent) {
			round.SetActive(false);
			bg.offsetMin = SuperTool.SetY(bg.offsetMin, 0);
			var pr = ((RectTransform) transform);
			pr.sizeDelta = SuperTool.SetY(pr.sizeDelta,
				desc.rectTransform.sizeDelta.y + 61);
		}
		else {
			round.SetActive(true);
			// The round text replaces <n> with LeftRound; bg's bottom offset of 31 and the larger
			// extra height (93 against 61) make room for this strip.
			round.GetComponentInChildren<Text>().text = LegendWarProConfigCenter.c_Language._("text_状态持续").Replace("<n>",state.LeftRound.ToString());
			bg.offsetMin = SuperTool.SetY(bg.offsetMin, 31);
			var pr = ((RectTransform) transform);
			pr.sizeDelta = SuperTool.SetY(pr.sizeDelta,
				desc.rectTransform.sizeDelta.y + 93);
		}

	}
}
