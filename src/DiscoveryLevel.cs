/*
 * Shows the current mission's discovery degree as a whole-number percentage, redrawing only when
 * the value changes; nothing is drawn while missionKey is null or empty.
 */
using LegendWarProConfigCenter;
using UnityEngine;
using UnityEngine.UI;

public class DiscoveryLevel : MonoBehaviour
{
    public Text level;
    /// <summary>
    /// Starting at -1 makes the first real value count as a change, so it is drawn straight away.
    /// </summary>
    private float lastValue = -1;

    // Update is called once per frame
    void Update()
    {
        StoreUnitExplore store = StoreManager.Instance.storeExplore;
        if (string.IsNullOrEmpty(store.missionKey))
        {
            return;
        }
        float newValue = store.GetDiscoveryDegree(store.missionKey);
        if (newValue != lastValue)
        {
            lastValue = newValue;
            Draw();
        }
    }

    void Draw()
    {
        // The "P0" format multiplies by 100 and rounds, so a value of 0.456 shows as about 46 %.
        level.text = lastValue.ToString("P0");
    }
}
