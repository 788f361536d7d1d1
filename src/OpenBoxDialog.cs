/*
 * Runs the dialog for a box option. It opens the bag next to a single slot, passes the slotted
 * item to a callback on confirm, and uses that item up. Closing the bag or disabling the dialog
 * puts an unused slotted item back into the bag.
 */
using System;
using LegendWarProConfigCenter;
using UnityEngine;
using UnityEngine.UI;

public class OpenBoxDialog : MonoBehaviour
{
    public Text title;
    public BagGird bagGird;
    public Bag bag;
    public GameObject btn1;
    public GameObject btn2;
    private Action<int, ItemData> select;
    private bool isOpen = false;
    public bool IsOpen => isOpen;

    public void Show(c_ExploreOption config, Action<int, ItemData> select)
    {
        gameObject.SetActive(true);
        isOpen = true;
        // Closing the bag from anywhere also closes this dialog.
        bag.closeJoint = Close;
        bag.Show();

        this.select = select;
        if (config.explore_type != e_ExploreType.Box)
            throw new ArgumentException();
        title.text = config.open_tip.ToString();

        // Which of the two buttons shows depends on whether the option names a required item.
        if (config.arg_item == null)
        {
            btn1.SetActive(false);
            btn2.SetActive(true);
        }
        else
        {
            btn1.SetActive(true);
            btn2.SetActive(false);
        }
    }

    public void Close()
    {
        if (bagGird.Item != null)
        {
            bag.AddItem(bagGird.Item);
            Destroy(bagGird.Item.gameObject);
            bagGird.Item = null;
        }

        // Cleared first, so OnDisable does not close again while the dialog is deactivated.
        isOpen = false;
        gameObject.SetActive(false);
    }

    public void OnOpenClick()
    {
        // The callback always gets 1, with null when the slot is empty.
        if (bagGird.Item != null)
            select.Invoke(1, bagGird.Item.data);
        else
            select.Invoke(1, null);

        if (bagGird.Item != null)
        {
            // The used item is flagged for deletion instead of going back to the bag.
            bagGird.Item.data.store.Delete = true;
            Destroy(bagGird.Item.gameObject);
            bagGird.Item = null;
        }

        isOpen = false;
        gameObject.SetActive(false);
    }

    public void OnCancleClick()
    {
        // Closing the bag runs Close through closeJoint.
        bag.Close();
    }

    private void OnDisable()
    {
        if (isOpen)
            Close();
    }
}
