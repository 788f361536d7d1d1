/*
 * Shows a mine panel with one resource item for each e_Mine kind whose current stock, reserves or
 * increase is above zero, rebuilt on every enable. It restores the saved tab, and each frame it
 * shows free workers over the maximum. Toggle writes the chosen tab back to the saved mine data.
 */
using LegendWarProConfigCenter;
using SuperUI;
using UnityEngine;
using UnityEngine.UI;

public class Mine : MonoBehaviour
{

    public Transform items;
    public Text works;
    public SuperToggleGroup toggle;
    private void OnEnable()
    {
        SuperTool.Clear(items);
        foreach (e_Mine item in System.Enum.GetValues(typeof(e_Mine)))
        {
            if (MineManager.Instance.GetCurrentMine(item) > 0
                || MineManager.Instance.GetReservesMine(item) > 0
                || MineManager.Instance.GetIncrease(item) > 0)
            {
                GameObject resItem = SuperResource.GetInstance("ResourceItem");
                resItem.GetComponent<ResourceItem>().Init(item);
                SuperTool.SetParentReset(resItem.transform, items);
            }
        }
        toggle.TurnOnByIndex = MineManager.Instance.StoreUnitMine.toggleIndex;
    }
    void Update()
    {
        works.text = MineManager.Instance.GetLeftWorks() + "/" + MineManager.Instance.MaxWorker;
    }

    /// <summary>
    /// Only indices 0 to 2 are stored; any other index keeps the old tab but still marks the data
    /// as changed.
    /// </summary>
    public void Toggle(int index)
    {
        switch (index)
        {
            case 0:
                MineManager.Instance.StoreUnitMine.toggleIndex = 0;
                break;
            case 1:
                MineManager.Instance.StoreUnitMine.toggleIndex = 1;
                break;
            case 2:
                MineManager.Instance.StoreUnitMine.toggleIndex = 2;
                break;
            default:
                break;
        }
        MineManager.Instance.StoreUnitMine.Change = true;

    }

}
