/*
 * Shows a bag item as a draggable icon and keeps its data and saved record. Item builds its icon
 * from ItemData in Init. DragBegin moves the item under the shared dragTrans and starts GetLocal,
 * which records the BagGird it sits in; OnDrag then follows the pointer, and OnDropTo either
 * returns the item to that grid or posts MSG_Item.Move with the target grid. ItemData chooses, by
 * item type, whether to build a SoulModule or an Eqp, and creates a StoreItem through StoreManager
 * when none is given. StoreItem is the stored form, and its Copy duplicates its collections.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using SuperUI;
using LegendWarProConfigCenter;
using System.Collections.Generic;
using System.Collections;

public class Item : MonoBehaviour  {
    /// <summary>
    /// icon拖拽时的挂载点，和just_drag会冲突而产生的bug
    /// </summary>
    public Transform iconPos;
    /// <summary>
    /// 拖拽时的挂载点
    /// </summary>
    public static Transform dragTrans;
    public ItemData data;
    /// <summary>
    /// When true, DragBegin, OnDrag and OnDropTo return at once, and ItemUser refuses the item as a
    /// drop.
    /// </summary>
    public bool locked = false;
    /// <summary>
    /// 灰显
    /// </summary>
    public int ColorIndex
    {
        // Zero shows the icon at SetBright(0.5f) of the colour captured in Init, any positive
        // value restores that colour, and any negative value paints it black; Init must have run
        // first so iconImage and defaultColor exist.
        set
        {
            if (value == 0)
            {
                iconImage.color = defaultColor.SetBright(0.5f);
            }
            else if (value > 0)
            {
                iconImage.color = defaultColor;
            }
            else if (value < 0)
            {
                iconImage.color = Color.black;
            }
        }
    }
    /// <summary>
    ///被拖拽时所在的背包的格子
    /// </summary>
    BagGird blowGird;
    Image iconImage;
    Color defaultColor;
    /// <summary>
    /// Empties iconPos, instantiates the icon prefab named by data.config.icon beneath it, and
    /// remembers the icon's starting colour so ColorIndex can restore it; the Grey material is then
    /// set on the icon Image.
    /// </summary>
    public void Init(ItemData data)
    {
        this.iconPos.Clear();
        GameObject obj = SuperResource.GetInstance(data.config.icon);
        obj.transform.SetParentReset(iconPos);
        iconImage = obj.GetComponent<Image>();
        defaultColor = iconImage.color;
        iconImage.material = SuperResource.GetObject<Material>("Grey");
        this.data = data;
    }
    /// <summary>
    /// 点击时调用，单击
    /// </summary>
    public void OnClick() { }
    /// <summary>
    /// 长按时调用
    /// </summary>
    public void OnLongClick() { }
    /// <summary>
    /// 开始拖拽时调用
    /// </summary>
    /// <param name="e"></param>
    public void DragBegin(PointerEventData e)
    {
        if (locked)
        {
            return;
        }
        SimpleInform.Instance.ForceClose();
        // Coroutines started through SuperTimer for this item are stopped before GetLocal is
        // started anew.
        SuperTimer.CoroutineStop(this, CoroutineStopMode.Normal);
        SuperTimer.CoroutineStart(GetLocal(), this);
        // Moving under the shared dragTrans lifts the item out of its grid's hierarchy while it
        // follows the pointer.
        transform.SetParent(dragTrans);
    }

    /// <summary>
    /// Polls through SuperTimer.WaitUntil until a BagGird is found among this item's parents and
    /// stores it in blowGird; OnDropTo compares the drop target against that grid, and
    /// PositionReset returns to it.
    /// </summary>
    private IEnumerator GetLocal()
    {
        yield return SuperTimer.WaitUntil((d) =>
        {
            var grid = GetComponentInParent<BagGird>();
            if (grid != null)
            {
                this.blowGird = grid;
                return true;
            }
            return false;
        });
    }
    /// <summary>
    /// 拖拽过程中调用
    /// </summary>
    /// <param name="e"></param>
    /// <param name="receivers"></param>
    public void OnDrag(PointerEventData e, List<SuperDragReceiver> receivers)
    {
        if (locked)
        {
            return;
        }
        // The screen position is converted through the main camera; assigning the Vector2 to
        // position sets z to zero.
        Vector2 worldPos = Camera.main.ScreenToWorldPoint(e.position);
        transform.position = worldPos;
    }
    /// <summary>
    /// 拖拽结束时调用
    /// </summary>
    /// <param name="receivers"></param>
    public void OnDropTo(List<SuperDragReceiver> receivers)
    {
        if (locked)
        {
            return;
        }
        // Only the first receiver is examined; an empty list means the item was released over no
        // receiver, and it returns home.
        if (receivers.Count > 0)
        {
            BagGird bagCell = receivers[0].GetComponent<BagGird>();
            if (bagCell == null)
            {
                //鬼知道我拖了个啥玩意到这里来
                PositionReset();
                return;
            }
            if (bagCell == this.blowGird)
            {
                //拖回原位
                PositionReset();
                return;
            }
            //转移
            MessengerBulider.Post(MSG_Item.Move,this,bagCell,MessengerMode.DONT_REQUIRE_LISTENER);
        }
        else
        {
            PositionReset();
        }
    }

    /// <summary>
    /// 将物品放回现在所在的格子
    /// </summary>
    public void PositionReset()
    {
        // Snaps back under the grid recorded by GetLocal through SetParentReset on that grid's
        // transform.
        transform.SetParentReset(blowGird.transform);
    }
}

/// <summary>
/// Pairs an item's config with its StoreItem and, by item type, a SoulModule or an Eqp built from
/// them; Quality comes from whichever of these Init uses.
/// </summary>
public class ItemData
{
    public LegendWarProConfigCenter.c_Item config;
    public StoreItem store;
    public SoulModule module;
    public Eqp eqp;
    public int lv;
    public int Quality
    {
        get;private set;
    }
    /// <summary>
    /// Store is assigned before Init, so Init builds the module or equipment from the saved record
    /// instead of making a new one.
    /// </summary>
    public ItemData(StoreItem store)
    {
        this.store = store;
        Init(store.GetConfig(), store.lv);
    }
    /// <summary>
    /// With no store, Init creates one through InitStore for non-module items, while a SoulModule
    /// item is built from config.arg_modle at the given level and gets no store here.
    /// </summary>
    public ItemData(LegendWarProConfigCenter.c_Item config, int lv = 1)
    {
        Init(config, lv);
    }
    private ItemData() { }
    /// <summary>
    /// Skips Init entirely: the result has no store, module or eqp, and Quality is whatever is
    /// passed, zero by default.
    /// </summary>
    public static ItemData CreateTempData(LegendWarProConfigCenter.c_Item config,int lv,int quality = 0)
    {
        return new ItemData()
        {
            config = config,
            lv = lv,
            Quality = quality
        };
    }
    private void Init(LegendWarProConfigCenter.c_Item config, int lv)
    {
        this.config = config;
        this.lv = lv;
        if (config.item_type == e_ItemType.SoulModule)
        {
            module = store == null ? new SoulModule(config.arg_modle, lv) : new SoulModule(store);
            Quality = module.quality;
        }
        else if (config.item_type == e_ItemType.Eqp)
        {
            if (store == null)
            {
                // InitStore runs before Eqp is constructed because, for equipment, it fills the
                // new store through GetEqpStore, and Eqp is then built from that store.
                InitStore();
            }
            eqp = new Eqp(store);
            Quality = store.quality;
        }
        else
        {
            if (store == null)
            {
                InitStore();
            }
            Quality = store.quality;
        }
    }
    
    /// <summary>
    /// Returns at once when a live store exists; a missing store, or one flagged Delete, is
    /// replaced by a fresh StoreItem from StoreManager filled from config and lv.
    /// </summary>
    public void InitStore()
    {
        if (store != null && !store.Delete)
        {
            return;
        }
        store = StoreManager.Instance.Get<StoreItem>();
        store.c_Item_key = this.config.key;
        store.lv = lv;
        // This branch reads module, so for module items it relies on module already being set.
        if (config.item_type == e_ItemType.SoulModule)
        {
            store.quality = module.quality;
            store.sb_BasePropertys = module.baseProperty.DicInt;
            store.sb_InherentPropertys = module.inherentProperty.DicDouble;
            store.sb_EtraPropertys = module.extraProperty.DicDouble;
            store.shapeIndex = module.ShapeIndex;
        }
        else if (config.item_type == e_ItemType.Eqp)
        {
            LegendWarProConfigCenter.ConfigExtend.GetEqpStore(config.arg_eqp, ref store);
        }
        // Change marks the record as modified; Quality is re-read so it matches the new store.
        store.Change = true;
        Quality = store.quality;
    }
}

public class StoreItem : StoreUnit<StoreItem>
{
    public string c_Item_key;
    public int lv;
    public int quality;
    public Dictionary<string, int> sb_BasePropertys;
    public Dictionary<string, double> sb_InherentPropertys;
    public Dictionary<string, double> sb_EtraPropertys;
    public int shapeIndex;
    public List<double> eqp_BaseProRadValues;
    public List<int> eqp_ExtraProIndex;
    public LegendWarProConfigCenter.c_Item GetConfig()
    {
        return SuperConfig.ConfigDataBase<LegendWarProConfigCenter.c_Item>.Get(c_Item_key);
    }
    /// <summary>
    /// Builds a new record from StoreManager with the same level, quality and shape, and new
    /// dictionaries and lists for each non-null collection, so later edits to either record leave
    /// the other untouched; null collections stay null in the copy.
    /// </summary>
    public StoreItem Copy()
    {
        LegendWarProConfigCenter.c_Item config = SuperConfig.ConfigDataBase<LegendWarProConfigCenter.c_Item>.Get(c_Item_key);
        StoreItem result = StoreManager.Instance.Get<StoreItem>();
        // The key is taken from the config looked up by the current key, so that lookup has to
        // succeed.
        result.c_Item_key = config.key;
        result.lv = lv;
        result.quality = quality;
        result.shapeIndex = shapeIndex;
        if (sb_BasePropertys != null)
        {
            result.sb_BasePropertys = new Dictionary<string, int>(sb_BasePropertys);
        }
        if (sb_InherentPropertys != null)
        {
            result.sb_InherentPropertys = new Dictionary<string, double>(sb_InherentPropertys);
        }
        if (sb_EtraPropertys != null)
        {
            result.sb_EtraPropertys = new Dictionary<string, double>(sb_EtraPropertys);
        }
        if (eqp_BaseProRadValues != null)
        {
            result.eqp_BaseProRadValues = new List<double>(eqp_BaseProRadValues);
        }
        if (eqp_ExtraProIndex != null)
        {
            result.eqp_ExtraProIndex = new List<int>(eqp_ExtraProIndex);
        }
        result.Change = true;
        return result;
    }
}
