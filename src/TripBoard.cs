using UnityEngine;
using UnityEngine.UI;
using SuperUI;

/// <summary>
/// Trip detail board: it shows the selected mission's name, level range, discovery degree and reset
/// days, and fills its rewards board. The start button is enabled only once a mission is set and
/// the trip list holds more than two heroes.
/// </summary>
public class TripBoard : MonoBehaviour
{
    public Text tripName;
    public Text tripLv;
    public Text discoveryDegree;
    public TripList tripList;
    public RewardsBoard rewards;
    public SuperButton tripButton;

    //标志位防止update报错
    bool updated = false;
    LegendWarProConfigCenter.c_Mission config;

    void OnEnable()
    {
        tripName.text = "";
        tripLv.text = "";
        discoveryDegree.text = "";
        tripButton.ButtonState = SuperUI.SupperButtonState.Failure;
        // Update does nothing until Init has set a mission.
        updated = false;
    }

    public void Init(LegendWarProConfigCenter.c_Mission config)
    {
        this.config = config;
        this.updated = true;
        tripName.text = config.name.ToString();
        tripLv.text = string.Format("{0}{1}~{2}", LegendWarProConfigCenter.c_Language.Get("text_lv"), config.level[0], config.level[1]);
        // "%n%" becomes the discovery degree as a percent and "%m%" the days until reset.
        discoveryDegree.text = 
            LegendWarProConfigCenter.c_Language._("text_discovery_level").Replace("%n%", StoreManager.Instance.storeExplore.GetDiscoveryDegree(config.key).ToString("P0"))
            .Replace("%m%", StoreManager.Instance.storeExplore.discoveryReset[config.key].ToString());

        rewards.Init(config);
    }

    void Update()
    {
        if (!updated)
            return;
        // The button needs at least three heroes in the list.
        tripButton.ButtonState = tripList.Count > 2 ? SupperButtonState.Normal : SupperButtonState.Failure;
    }
}
