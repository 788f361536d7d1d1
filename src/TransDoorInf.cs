/*
 * Info row for one unlocked mission: it shows its icon and days until discovery resets, and fills
 * a RewardsBoard, which also grants rewards already earned.
 */
using UnityEngine;
using UnityEngine.UI;
public class TransDoorInf : MonoBehaviour
{
    public Image icon;
    public Text day;

    public RewardsBoard rewards;

    public void Init(string key)
    {
        var storeExplore = StoreManager.Instance.storeExplore;
        var mission = LegendWarProConfigCenter.c_Mission.Get(key);
        icon.sprite = SuperResource.GetObject<GameObject>(mission.icon).GetComponent<Image>().sprite;
        // "%m%" in the language text is replaced by the mission's reset day count.
        day.text = LegendWarProConfigCenter.c_Language._("text_reset_day").Replace("%m%", storeExplore.discoveryReset[key].ToString());

        rewards.Init(mission);
    }
}
