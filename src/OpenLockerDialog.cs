/*
 * Runs the dialog for a rocks option. The slot accepts only the option's required item. Executing
 * passes the slotted item to a callback and closes the bag, and closing the bag also closes the
 * dialog.
 */
using System;
using LegendWarProConfigCenter;
using UnityEngine;
using UnityEngine.UI;

public class OpenLockerDialog : MonoBehaviour
{
    public Text title;
    public BagGird bagGird;
    public Bag bag;
    private Action<int, ItemData> select;
    private bool isOpen = false;
    public bool IsOpen => isOpen;

    public void Show(c_ExploreOption config, Action<int, ItemData> select)
    {
        gameObject.SetActive(true);
        isOpen = true;
        bag.closeJoint = Close;
        bag.Show();
        // A mismatched item shows a tip and is refused by the slot.
        bagGird.legFunc = (item, g) =>
        {
            bool legal = item.data.config == config.arg_item;
            if (!legal)
                Tip.Instance.Tips("tip_物品不适用");
            return legal;
        };
        this.select = select;
        if (config.explore_type != e_ExploreType.Rocks)
            throw new ArgumentException();
        title.text = config.open_tip.ToString();
    }

    public void OnExecute()
    {
        select(1, bagGird.Item != null ? bagGird.Item.data : null);
        bag.Close();
    }

    public void Close()
    {
        // Returns at once if the dialog is already closed.
        if (!isOpen)
            return;
        // Clearing isOpen before closing the bag makes the bag's close callback return early
        // instead of running this method again.
        isOpen = false;
        if (bag.IsOpen)
            bag.Close();
        // Any item still in the slot goes back into the bag.
        if (bagGird.Item != null)
        {
            bag.AddItem(bagGird.Item);
            Destroy(bagGird.Item.gameObject);
            bagGird.Item = null;
        }

        gameObject.SetActive(false);
    }
}
