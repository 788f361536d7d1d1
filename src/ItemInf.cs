/*
 * Fills a plain item tooltip with icon, name and description, from either a runtime Item or a
 * c_Item config row; both overloads wait one frame, then set the panel height to the description
 * height plus 61.
 */
using SuperUI;
using UnityEngine;
using System.Collections;
using SuperConfig;
using UnityEngine.UI;
using LegendWarProConfigCenter;

public class ItemInf : MonoBehaviour
{
	public Transform iconPos;
	public Text itemName;
	public Text desc;

	public IEnumerator Init(Item item)
	{
		SuperTool.Clear(iconPos);
		SuperTool.SetParentReset(SuperResource.GetInstance(item.data.config.icon).transform, iconPos);
		itemName.text = item.data.config.name.ToString();
		desc.text = item.data.config.desc.ToString();
		// The wait comes before reading the description's size so the height reflects the text
		// just assigned.
		yield return SuperTimer.WaitFrame(1);
		var rect = transform as RectTransform;
		rect.sizeDelta = SuperTool.SetY(rect.sizeDelta,
			desc.rectTransform.sizeDelta.y + 61);
	}

	public IEnumerator Init(c_Item item)
	{
		SuperTool.Clear(iconPos);
		SuperTool.SetParentReset(SuperResource.GetInstance(item.icon).transform, iconPos);
		itemName.text = item.name.ToString();
		desc.text = item.desc.ToString();
		yield return SuperTimer.WaitFrame(1);
		var rect = transform as RectTransform;
		rect.sizeDelta = SuperTool.SetY(rect.sizeDelta,
			desc.rectTransform.sizeDelta.y + 61);
	}
}
