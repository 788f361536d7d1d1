/*
 * Runs a single-instance dialog that shows dropped items and lets the player move them into the
 * bag. The Open overloads feed each other: counts in a dictionary become repeated configs, configs
 * become ItemData at a fixed or random mission level, and the ItemData list becomes one bag_grid
 * with one bag_item per entry under itemPos. Opening also points bag.closeJoint at Close. PickAll
 * moves items into bag until it refuses one. Close flags the stores of whatever is left as Delete
 * before hiding and clearing the dialog.
 */
using LegendWarProConfigCenter;
using SuperConfig;
using SuperUI;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class OpenBoxManager : MonoBehaviour {
    public GameObject content;

    public Transform itemPos;

    public Text title;

    public Bag bag;

    private readonly List<BagGird> dropGirds = new List<BagGird>();

    bool isOpen;

    /// <summary>
    /// 是否打开该管理器
    /// </summary>
    public bool IsOpen { get { return isOpen; } }

    private static OpenBoxManager _instance;

    public static OpenBoxManager Instance
    {
        get
        {
            return _instance;
        }
    }

    private void Awake()
    {
        // A second instance logs a warning and destroys itself, so Instance keeps the first one;
        // the gameObject check lets a destroyed earlier instance be replaced.
        if (_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning("出现多个对象\nError@" + typeof(OpenBoxManager));
            Destroy(gameObject);
            return;
        }
        _instance = GetComponent<OpenBoxManager>();
    }

    /// <summary>
    /// 设置对象中物品的消耗，并打开对话框
    /// </summary>
    /// <param name="itemList">消耗物品的列表</param>
    /// <param name="title">物品框标题</param>
    /// <param name="lv">lv为-1时消耗道具等级区间，否则为指定lv等级的道具</param>
    public void Open(List<c_Item> itemList,string title,int lv)
    {
        c_Mission mission = ConfigDataBase<c_Mission>.Get(StoreManager.Instance.storeExplore.missionKey);
        List<ItemData> itemDataL = new List<ItemData>();
        // Any lv of zero or less picks a random level per item inside the current mission's range;
        // Random.Range excludes its int maximum, hence the +1, so a range of [3, 5] yields 3, 4 or
        // 5.
        if (lv <= 0)
        {
            itemList.ForEach(it => itemDataL.Add(new ItemData(it, Random.Range(mission.level[0], mission.level[1]+1))));
        }else
        {
            itemList.ForEach(it => itemDataL.Add(new ItemData(it, lv)));
        }
        Open(itemDataL, title);
    }
    /// <summary>
    /// 设置对象中物品的消耗，并打开对话框
    /// </summary>
    /// <param name="items">消耗物品的字典，key为item、value为item的数量</param>
    /// <param name="title">物品框标题</param>
    /// <param name="lv">lv为-1时消耗道具等级区间，否则为指定lv等级的道具</param>
    public void Open(Dictionary<c_Item,int> items,string title,int lv)
    {
        List<c_Item> t_itemL = new List<c_Item>();

        // Each config is repeated as many times as its count, so {A:2, B:1} becomes A, A, B; a
        // count of zero or less adds nothing.
        foreach (KeyValuePair<c_Item,int> kv in items)
        {
            for (int i = 0; i < kv.Value; i++)
            {
                t_itemL.Add(kv.Key);
            }
        }
        Open(t_itemL, title, lv);
    }


    /// <summary>
    /// 设置对象中物品的消耗，并打开对话框
    /// </summary>
    /// <param name="itemList">消耗物品的列表</param>
    /// <param name="title">物品框标题</param>
    public void Open(List<ItemData> itemList, string title)
    {
        // An empty list does nothing and leaves the dialog closed.
        if (itemList.Count <= 0)
        {
            return;
        }
        // Only the tracking list is cleared here; the grid objects under itemPos are removed by
        // Close.
        dropGirds.Clear();
        itemList.ForEach(data => {
            GameObject a_gird = SuperResource.GetInstance("bag_grid");
            a_gird.transform.SetParentLocal(itemPos);
            BagGird gird = a_gird.GetComponent<BagGird>();
            gird.dirty = true;
            Item item = SuperResource.GetInstance("bag_item").GetComponent<Item>();
            item.Init(data);
            gird.Item = item;
            dropGirds.Add(gird);
        });
        this.title.text = title;
        content.SetActive(true);
        // Closing the bag calls Close through closeJoint.
        bag.closeJoint = Close;
        isOpen = true;
    }
    /// <summary>
    /// 拾取全部物品
    /// </summary>
    public void PickAll()
    {
        foreach (BagGird gird in dropGirds)
        {
            if (gird.Item == null)
            {
                continue;
            }
            // Stops at the first item the bag refuses, leaving that item and the rest in their
            // grids; grids that were picked are emptied so Close skips them.
            if (!bag.AddItem(gird.Item))
            {
                break;
            }
            gird.Item = null;
        }
    }
    /// <summary>
    /// 关闭界面
    /// </summary>
    public void Close()
    {
        foreach (BagGird gird in dropGirds)
        {
            // Items still lying in the dialog have their stores flagged Delete, which also makes
            // ItemData.InitStore replace such a store; data without a store, such as temporary
            // data, is skipped.
            if (gird.Item == null || gird.Item.data.store==null)
            {
                continue;
            }
            gird.Item.data.store.Delete = true;
        }
        content.SetActive(false);
        itemPos.Clear();
        isOpen = false;
    }
}
