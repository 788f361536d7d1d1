/*
 * The sell spot of the trip shop. Its SuperDragReceiver's onDrop is bound to Sell: an unlocked
 * bag item dropped here is taken out of its grid (the open Bag then drops it from its data, as
 * for any item thrown out), pays its price in gold, and is reported through onSell.
 */
using System;
using LegendWarProConfigCenter;
using SuperUI;
using UnityEngine;

public class ItemSeller : MonoBehaviour
{
    public Action<Item> onSell;

    public void Sell(SuperDrag drag)
    {
        var item = drag.GetComponent<Item>();
        if (item == null || item.locked) return;
        foreach (var grid in FindObjectsOfType<BagGird>())
            if (grid.Item == item) grid.DestroyItem();
        MineManager.Instance.AddCurrentMine(e_Mine.Gold, item.data.config.price);
        onSell?.Invoke(item);
    }
}
