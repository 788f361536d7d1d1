/*
 * Every frame rewrites its label with the localized name of mine and MineManager's current amount
 * of it.
 */
using UnityEngine;
using UnityEngine.UI;
using SuperConfig;

public class ResourceScanner : MonoBehaviour {
	public LegendWarProConfigCenter.e_Mine mine;
	public Text text;

	void Update () {
		text.text = string.Format("{0} {1}",
			ConfigDataBase<LegendWarProConfigCenter.c_Language>.Get(mine.ToString()),
			MineManager.Instance.GetCurrentMine(mine));
	}
}
