using UnityEngine;
using UnityEngine.UI;
public class TransDoorInf : MonoBehaviour
{
    public Image icon;
    public Text day;

    public RewardsBoard rewards;

    public void Init(string key)
    {
        var map = StoreManager.Instance.storeExplore;
        var miss = LegendWarProConfigCenter.c_Mission.Get(key);
        icon.sprite = SuperResource.GetObject<GameObject>(miss.icon).GetComponent<Image>().sprite;
        day.text = LegendWarProConfigCenter.c_Language._("text_reset_day").Replace("%m%", map.discoveryReset[key].ToString());

        rewards.Init(miss);
    }
}
