/*
 * Shows one page of a named bag as a row of grids and keeps the stored bag in step with what the
 * player does there. BagManager holds one BagData per name, and each BagData is a fixed-length
 * list of item keys in StoreManager's storeBag, split into pages of Capacity slots. BagData must
 * be registered through BagReg before a Bag calls Init, because GetBag throws for an unknown name.
 * Bag.Open turns each filled slot of a page into an Item placed in the BagGird of the same index.
 * BagGird swaps or places items when a drag ends on it. Bag.Update notices the change and Save
 * writes the grids back into the page's slots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using LegendWarProConfigCenter;

/// <summary>
/// 通用的多页格子的背包
/// </summary>
public class Bag : MonoBehaviour
{
    public GameObject content;

    public Transform gridPos;

    /// <summary>
    /// 这个背包是否已经打开了
    /// </summary>
    public bool IsOpen { private set; get; }

    /// <summary>
    /// Page shown by the last Open; Save and AddItem write only into this page's slots.
    /// </summary>
    private int page;

    /// <summary>
    /// 可将不合要求的物品设置为禁用
    /// </summary>
    private Func<ItemData, bool> filter;

    /// <summary>
    /// Hash sum taken at Open or at the last save; Update compares against it to decide whether to
    /// save.
    /// </summary>
    private int lastHash;

    /// <summary>
    /// 背包数据对象。用于和存储数据沟通
    /// </summary>
    public BagData bagData;

    /// <summary>
    /// 该背包可以显示的格子数量
    /// </summary>
    private int capacity;
    /// <summary>
    /// Setting the capacity destroys all grids under gridPos and creates value new "bag_grid"
    /// instances, which drops any items they held; Init sets it to the data's per-page Capacity.
    /// </summary>
    public int Capacity
    {
	    get => capacity;
	    set
	    {
		    SuperTool.Clear(gridPos);
		    bagGrids.Clear();
		    for (int i = 0; i < value; i++)
		    {
			    GameObject gd = SuperResource.GetInstance("bag_grid");
			    SuperTool.SetParentLocal(gd.transform, gridPos);
			    BagGird grid = gd.GetComponent<BagGird>();
			    grid.dirty = false;
			    bagGrids.Add(grid);
		    }
		    capacity = value;
	    }
    }
    
    /// <summary>
    /// Grid i shows slot page * Capacity + i of the stored list, the order that Open and Save both
    /// rely on.
    /// </summary>
    public readonly List<BagGird> bagGrids = new List<BagGird>();

    /// <summary>
    /// 是否自动删除丢出去的物品
    /// </summary>
    public bool autoDelete = true;

    public Action closeJoint;

    /// <summary>
    /// 关闭背包
    /// </summary>
    public void Close()
    {
	    // closeJoint runs once and is then cleared, so a later Close does not call it again.
	    IsOpen = false;
	    closeJoint?.Invoke();
	    content.SetActive(false);
	    closeJoint = null;
    }

    public string initName;

    private void Awake()
    {
	    if(!string.IsNullOrEmpty(initName))
		    Init(initName);
    }

    /// <summary>
    /// 按默认方式开始显示
    /// </summary>
    public void Show(bool ascending = true)
    {
	    // Sorts the whole stored list, every page, before showing page 0 with no filter.
	    bagData.Sort(ascending);
	    Open(0, null);
    }

    /// <summary>
    /// 添加一个物品
    /// (由于背包是用来显示的重要区域，外部不能直接操作背包数据)
    /// 由此，用了这个接口方便外部增加物品到背包，并显示出来
    /// 该方法会寻找一个最早的空位放置这个物品
    /// </summary>
    public bool AddItem(Item item)
    {
	    // Takes the first empty grid of the shown page; the data may still place the item
	    // elsewhere on the page if that slot is taken in storage.
	    int index = bagGrids.FindIndex(g => g.Item == null);
	    if(index < 0)
		    return false;
	    // An item with no store record, or one already marked deleted, gets a fresh record before
	    // it is stored.
	    if (item.data.store == null || item.data.store.Delete)
	    {
		    item.data.InitStore();
	    }
	    item.data.store.Dirty = false;
	    // Fails when the item's key is already anywhere in this bag or the page has no empty slot.
	    if (!bagData.AddItem(item.data.store, page, index))
		    return false;
	    bagGrids[index].Item = item;
	    return true;
    }

    /// <summary>
    /// 查询是否存在指定物品
    /// </summary>
    public bool Exist(c_Item item, int count)
    {
	    return bagData.Exist(item, count);
    }

    /// <summary>
    /// 会寻找能够删除的物品(不删除创建出来的item，在下一次保存的时候修改有脏数据的对象引用)
    /// </summary>
    public void RemoveItem(c_Item item, int count)
    {
	    bagData.RemoveItem(item, count);
    }

    /// <summary>
    /// 按 bag 数据的名字来获取一个 Bag 对象
    /// </summary>
    /// <param name="bagName">bag 数据的名字</param>
    public void Init(string bagName)
    {
	    // Throws when no BagData was registered under bagName.
	    bagData = BagManager.Instance.GetBag(bagName);
	    Capacity = bagData.Capacity;
    }

    /// <summary>
    /// 打开背包
    /// </summary>
    /// <param name="page">页码</param>
    /// <param name="filter">物品筛选</param>
    public void Open(int page, Func<ItemData, bool> filter)
    {
	    // Items of the previously shown page are destroyed first, so only one page's items exist
	    // at a time.
	    this.page = page;
	    this.filter = filter;
	    bagGrids.ForEach(o =>
	    {
		    o.DestroyItem();
	    });
	    // Empty slots are kept as null so that list index and grid index stay equal.
	    List<StoreItem> list = bagData.GetItem(page, true);
	    for (int index = 0; index < list.Count; index++)
	    {
		    if (list[index] == null)
			    continue;
		    ItemData data = new ItemData(list[index]);
		    Item item = SuperResource.GetInstance("bag_item").GetComponent<Item>();
		    item.Init(data);
		    int colorIndex = 1;
		    // Items the filter rejects get colour index 0, and the rest get 1; with no filter,
		    // every item gets 1.
		    if(filter != null && !filter(data))
				colorIndex = 0;
		    item.ColorIndex = colorIndex;
		    bagGrids[index].Item = item;
	    }
	    // Taking the hash here keeps Update from saving the page straight after opening it.
	    lastHash = GetListHash();
	    content.SetActive(true);
	    IsOpen = true;
    }

    /// <summary>
    /// Sum of the hash codes of the shown Item objects; it changes when an item enters or leaves
    /// the grids (overflow wraps in unchecked arithmetic).
    /// </summary>
    private int GetListHash()
    {
	    int sum = 0;
	    bagGrids.ForEach(o =>
	    {
		    if(o.Item != null)
			    sum += o.Item.GetHashCode();
	    });
	    return sum;
    }

    private void Update()
    {
	    if(!IsOpen)
		    return;
	    // Items dropped in without a store record get one before the hash check, so Save can read
	    // data.store for every grid.
	    foreach (BagGird grid in bagGrids)
	    {
		    if (grid.Item != null && grid.Item.data.store == null)
		    {
			    grid.Item.data.InitStore();
		    }
	    }
	    int newHash = GetListHash();
	    if (newHash == lastHash)
		    return;
	    lastHash = newHash;
	    Save();
    }

    /// <summary>
    /// 保存数据（主要根据删除添加的情况来新数据）
    /// </summary>
    private void Save()
    {
	    // Store records of every item now shown, in grid order.
	    List<StoreItem> dirtyList = new List<StoreItem>();
	    foreach (BagGird grid in bagGrids)
	    {
		    if (grid.Item == null)
			    continue;
		    dirtyList.Add(grid.Item.data.store);
	    }
	    // Page contents before the change: bagList without empties, slots with nulls so that its
	    // index is a grid index.
	    List<StoreItem> bagList = bagData.GetItem(page, false);
	    List<StoreItem> slots = bagData.GetItem(page, true);
	    List<StoreItem> toBeDelete = new List<StoreItem>();
	    toBeDelete.AddRange(bagList);
	    List<StoreItem> toBeAdd = new List<StoreItem>();
	    List<int> toBeAddIndex = new List<int>();
	    // Each shown item still on the page is struck from the delete list; if its grid index
	    // differs from its slot, it is taken out of the data without deletion and queued to be
	    // re-added at its grid's index.
	    for (int i = 0; i < dirtyList.Count; i++)
	    {
		    StoreItem item = dirtyList[i];
		    int gridIndex = bagGrids.FindIndex(g => g.Item != null && g.Item.data.store == item);
		    if (toBeDelete.Contains(item))
		    {
			    toBeDelete.Remove(item);
			    // An item moved to another grid of the page leaves its old slot for the new one.
			    if (slots.IndexOf(item) == gridIndex)
				    continue;
			    bagData.RemoveItem(item, false);
		    }
		    toBeAdd.Add(item);
		    toBeAddIndex.Add(gridIndex);
	    }
	    // Items that were on the page but are no longer shown are removed, and deleted when
	    // autoDelete is set; otherwise they are only marked Dirty.
	    toBeDelete.ForEach(r =>
	    {
		    bagData.RemoveItem(r, autoDelete);
		    if(!autoDelete)
				r.Dirty = true;
	    });
	    // Adding after all removals frees the slots first, since AddItem refuses a key still in
	    // the list; for example, two items that swapped grids 2 and 5 are both removed, then
	    // re-added at 5 and 2.
	    for (int i = 0; i < toBeAdd.Count; i++)
	    {
		    bagData.AddItem(toBeAdd[i], page, toBeAddIndex[i]);
	    }
    }
}

/// <summary>
/// A single slot of a Bag; it holds at most one Item and handles drops that start from its own
/// item.
/// </summary>
public class BagGird : MonoBehaviour
{
    public GameObject qualityGameObject;

    public GameObject[] quality;

	private bool locked;

	public bool dirty;

	/// <summary>
	/// 放置检查器
	/// </summary>
	public Func<Item, BagGird, bool> legFunc;
	
	public bool Locked
	{
		get => locked;
		set
		{
			locked = value;
			if (Item != null)
			{
				Item.locked = value;
			}
		}
	}
	
    private Item item;

	public Item Item
	{
		get => item;
		set
		{
			// The quality marker under the grid is shown only while an item is held, and only the
			// quality[] entry equal to item.data.Quality is active.
			qualityGameObject.SetActive(value != null);
			item = value;
			if (item != null)
			{
				SuperTool.SetParentReset(item.transform as RectTransform, transform);
				item.locked = Locked;
				for (int i = 0; i < quality.Length; i++)
				{
					quality[i].SetActive(i == item.data.Quality);
				}
			}
		}
	}

	private void OnEnable()
	{
		qualityGameObject.SetActive(false);
	}

	private void Awake()
	{
		// Every grid hears each MSG_Item.Move, with the dragged item and the grid it was dropped
		// on.
		MessengerBulider mb = new MessengerBulider(this);
		mb.AddListener<Item, BagGird>(MSG_Item.Move, (it, gd) =>
		{
			// Only the grid that holds the dragged item reacts, and a drop back onto that same
			// grid does nothing.
			if(it != Item || gd == this)
				return;
			if (gd.legFunc != null && !gd.legFunc(it, gd))
			{
				it.PositionReset();
				return;
			}
			// A locked target takes the item directly when empty, or after the player confirms a
			// replacement, in which case the old item's store is marked Delete and destroyed;
			// declining sends the dragged item back.
			if (gd.Locked)
			{
				if (gd.Item == null)
				{
					SuperTimer.CoroutineStart(SetItem(it, gd));
					MessengerBulider.Post(MSG_Item.SetItem, it, gd);
				}
				else
				{
					MsgBox.Instance.Ask("text_replace_eqp_warning", () =>
					{
						gd.Item.data.store.Delete = true;
						gd.DestroyItem();
						gd.Item = it;
						gd.Item.locked = true;
						Item = null;
						MessengerBulider.Post(MSG_Item.SetItem, it, gd);
					}, () => { Item.PositionReset(); });
				}
			}
			else
			{
				// An unlocked target swaps: the dragged item goes there, and the target's old
				// item, possibly null, comes here.
				Item oldItem = gd.Item;
				gd.Item = it;
				Item = oldItem;
				MessengerBulider.Post(MSG_Item.SetItem, it, gd);
			}
		});
	}

	/// <summary>
	/// Waits until the end of the frame before moving this grid's item into bg and emptying this
	/// grid.
	/// </summary>
	private IEnumerator SetItem(Item it, BagGird bg)
	{
		yield return new WaitForEndOfFrame();
		bg.Item = Item;
		Item = null;
	}

	private void OnDestroy()
	{
		MessengerBulider.DisposeWith(this);
	}

	public void DestroyItem()
	{
		if (Item != null)
		{
			Destroy(item.gameObject);
			Item = null;
		}
	}

	/// <summary>
	/// The highlight alpha eases toward 0.5 while a drag is over the grid and back to 0 otherwise;
	/// for example, with a DeltaTime of 0.02, each frame covers 20% of the gap when entering and
	/// 10% when leaving.
	/// </summary>
	private void Update()
	{
		if (into)
		{
			delaAlpha = Mathf.Lerp(delaAlpha, alpha, speed * SuperTimer.DeltaTime * 2);
		}
		else
		{
			delaAlpha = Mathf.Lerp(delaAlpha, 0, speed * SuperTimer.DeltaTime);
		}
		effect.color = SuperTool.SetW(effect.color, delaAlpha);

		// The grid's dirty flag is copied onto the held item's store record every frame.
		if (item != null && item.data.store != null)
		{
			item.data.store.Dirty = dirty;
		}
	}

	public Image effect;

	private float alpha = 0.5f;

	private float speed = 5;

	/// <summary>
	/// 用于减少alpha变化
	/// </summary>
	private float delaAlpha;

	private bool into;

	/// <summary>
	/// 拖拽物品进入
	/// </summary>
	/// <param name="drag"></param>
	public void OnEnter(SuperUI.SuperDrag drag)
	{
		into = true;
	}

	/// <summary>
	/// 拖拽物品离开
	/// </summary>
	/// <param name="drag"></param>
	public void OnExit(SuperUI.SuperDrag drag)
	{
		into = false;
	}

	#region 鼠标和天翻地覆的交互

	public void OnClick()
	{
		if (GameManager.IsPhoneDevice)
		{
			ShowInform();
		}
	}
	public void OnLongPress()
	{
		if (GameManager.IsPhoneDevice)
		{
			ShowInform();
		}
	}

	private void ShowInform()
	{
		if (Item != null)
		{
			SimpleInform.Instance.Show(item);
		}
	}

	public void MouseEnter(Vector2 a)
	{
		if (item != null)
		{
			SimpleInform.Instance.ShowByMouseOver(item);
		}
	}

	public void MouseExit(Vector2 a)
	{
		SimpleInform.Instance.CloseByMouseOver();
	}

	#endregion

}

/// <summary>
/// 背包经手人(由此背包数据只能使用此类管理)
/// </summary>
public class BagManager
{
	private static BagManager _instance;
	/// <summary>
	/// Created on first use; the protected constructor throws if an instance already exists.
	/// </summary>
	public static BagManager Instance => _instance ?? (_instance = new BagManager());

	private readonly Dictionary<string, BagData> bags = new Dictionary<string, BagData>();

	protected BagManager()
	{
		if (_instance != null)
		{
			throw new ArgumentException($"单利模式不能使用new，使用Instance访问唯一对象\nError@{typeof(BagManager)}");
		}
	}

	/// <summary>
	/// Stores a new BagData under name; constructing it pads the stored key list for that name up
	/// to length.
	/// </summary>
	public BagData BagReg(string name, int length, int pageCount)
	{
		bags.Update(name, new BagData(name, length, pageCount));
		return bags[name];
	}

	public BagData GetBag(string name)
	{
		if(!bags.ContainsKey(name))
			throw new NullReferenceException();
		return bags[name];
	}

	/// <summary>
	/// Removes the item from the first registered bag that holds its key.
	/// </summary>
	public bool Remove(StoreItem item, bool delete)
	{
		foreach (var pair in bags)
		{
			if (pair.Value.RemoveItem(item, delete))
				return true;
		}
		return false;

	}

	/// <summary>
	/// Counts matching items bag by bag and stops once the count is met; for example, with count 3
	/// it returns true after a bag with 2 and then a bag with 1.
	/// </summary>
	public bool Exist(c_Item item, int count = 1)
	{
		int sum = 0;
		foreach (var pair in bags)
		{
			sum += pair.Value.GetAllItem(false).Count(t => t.c_Item_key == item.key);
			if (sum >= count)
				return true;
		}
		return false;
	}

	public void Clear()
	{
		foreach (var pair in bags)
		{
			pair.Value.Clear(true);
		}
	}
}

/// <summary>
/// 数据类(注意使用的原则，不能依赖Bag类)
/// </summary>
public class BagData
{
	public string BagName { get; private set; }

	/// <summary>
	/// 容量，即物品列表长度
	/// </summary>
	public int Length { get; private set; }

	/// <summary>
	/// 每一页最多的个数
	/// </summary>
	public int Capacity { get; private set; }

	/// <summary>
	/// Index of the last page; for example, with Length 25 and Capacity 10, it is (24) / 10 = 2, so
	/// there are pages 0 to 2, and page 2 has 5 slots.
	/// </summary>
	public int MaxPage => (Length-1) / Capacity;

	public int ItemCount => StoreManager.Instance.storeBag.bags[BagName].FindAll(k => k != null).Count;

	public int EmptyCount => Length - ItemCount;

	public BagData(string bagName, int length, int capacity)
	{
		var storeBag = StoreManager.Instance.storeBag;

		BagName = bagName;
		Length = length;
		Capacity = capacity;
		if (!storeBag.bags.ContainsKey(bagName))
		{
			storeBag.bags.Add(bagName, new List<string>());
		}
		var list = storeBag.bags[bagName];
		// A stored list shorter than length is padded with nulls and the store is flagged as
		// changed; a longer list is left as it is.
		if (list.Count < length)
		{
			for (int i = list.Count; i < length; i++)
			{
				list.Add(null);
			}
			storeBag.Change = true;
		}
	}


	public bool AddItem(ItemData item)
	{
		return AddItem(item.store);
	}

	/// <summary>
	/// Rejects a key already in the bag and otherwise fills the first empty slot of any page.
	/// </summary>
	public bool AddItem(StoreItem item)
	{
		var storeBag = StoreManager.Instance.storeBag;
		var list = storeBag.bags[BagName];
		if (list.Exists(k => k == item.Key))
			return false;
		int index = list.FindIndex(k => k == null);
		if (index < 0)
			return false;
		list[index] = item.Key;
		storeBag.Change = true;
		return true;
	}

	public bool AddItem(StoreItem item, int page, int index)
	{
		var storeBag = StoreManager.Instance.storeBag;
		var list = storeBag.bags[BagName];
		if (list.Exists(k => k == item.Key))
			return false;
		// Slot range of the page, clipped to Length; for example, page 1, index 3 with Capacity 10
		// tries slot 13 first.
		int min = page * Capacity;
		int max = (page + 1) * Capacity - 1;
		if (min > Length - 1)
			return false;
		if (max > Length - 1)
			max = Length - 1;
		// The chosen grid's slot first, else the page's first empty slot.
		if (min + index <= max && list[min + index] == null)
		{
			list[min + index] = item.Key;
			storeBag.Change = true;
			return true;
		}
		for (int s = min; s <= max; s++)
		{
			if (list[s] == null)
			{
				list[s] = item.Key;
				storeBag.Change = true;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// 倾泻
	/// </summary>
	public List<StoreItem> Dumping(BagData bagData)
	{
		// Moves items in slot order into bagData until the first one that does not fit; that item
		// and all later ones are returned, and this bag is then emptied without deleting anything.
		List<StoreItem> res = new List<StoreItem>();
		var list = GetAllItem(false);
		bool dumping = false;
		foreach (StoreItem c in list)
		{
			if (dumping)
            {
                res.Add(c);
            }
			else if (!bagData.AddItem(c))
			{
				res.Add(c);
				dumping = true;
			}
		}
		Clear(false);
		return res;
	}

	/// <summary>
	/// With delete set, each stored key is also deleted from StoreManager before its slot is
	/// cleared.
	/// </summary>
	public void Clear(bool delete)
	{
		var storeBag = StoreManager.Instance.storeBag;
		var list = storeBag.bags[BagName];
		for (int i = 0; i < list.Count; i++)
		{
			if (delete && list[i] != null)
				StoreManager.Instance.Delete(list[i]);
			list[i] = null;
		}
		storeBag.Change = true;
	}

	public List<StoreItem> GetItem(int page, bool hasEmpty)
	{
		List<StoreItem> res = new List<StoreItem>();
		int min = page * Capacity;
		int max = (page + 1) * Capacity - 1;
		if (min > Length - 1)
			return res;
		if (max > Length - 1)
			max = Length - 1;
        var list = StoreManager.Instance.storeBag.bags[BagName];
        for (int index = min; index <= max; index++)
        {
            if (list[index] == null)
            {
                if(hasEmpty)
		            res.Add(null);
            }
            else
                res.Add(StoreManager.Instance.Get<StoreItem>(list[index]));
        }
        return res;
    }

	/// <summary>
	/// Empty strings count as empty slots here, along with nulls.
	/// </summary>
	public List<StoreItem> GetAllItem(bool hasEmpty = false)
	{
		List<StoreItem> res = new List<StoreItem>();
		StoreManager.Instance.storeBag.bags[BagName].ForEach(k =>
		{
			if (string.IsNullOrEmpty(k))
			{
				if(hasEmpty)
					res.Add(null);
			}
			else
				res.Add(StoreManager.Instance.Get<StoreItem>(k));
		});
		return res;
	}
	
	/// <summary>
	/// 回收临时物品资源
	/// </summary>
	public void TemporaryRecovery()
	{
		// Iterates over a copied list, so removing items inside the loop is allowed; each
		// temporary item pays config.count[i] of config.mine[i], to AddMine when it is mineral and
		// to AddCurrentMine otherwise, and is then removed and deleted.
		foreach (StoreItem item in GetAllItem(false))
		{
			if(string.IsNullOrEmpty(item.c_Item_key))
				continue;
			c_Item config = SuperConfig.ConfigDataBase<c_Item>.Get(item.c_Item_key);
			if (config.temporary_props)
			{
				if(config.mine != null)
				{
					if (config.mineral)
					{
						for (int i = 0; i < config.mine.Count; i++)
						{
							MineManager.Instance.AddMine(config.mine[i], config.count[i]);
						}
					}
					else
					{
						for (int i = 0; i < config.mine.Count; i++)
						{
							MineManager.Instance.AddCurrentMine(config.mine[i], config.count[i]);
						}
					}
				}
				RemoveItem(item, true);
			}
        }
	}

    /// <summary>
    /// 排序(升序或降序)
    /// null将会跑到最后
    /// </summary>
    public void Sort(bool ascending)
    {
        // Orders every slot by the item config's id, with empty slots moved to the end, so items
        // can change pages.
        StoreManager.Instance.storeBag.bags[BagName].Sort((l, r) =>
        {
            if (l == null)
                return r == null ? 0 : 1;
            if (r == null)
                return -1;
            int lv = SuperConfig.ConfigDataBase<c_Item>.Get
                    (StoreManager.Instance.Get<StoreItem>(l).c_Item_key).id;
            int rv = SuperConfig.ConfigDataBase<c_Item>.Get
                    (StoreManager.Instance.Get<StoreItem>(r).c_Item_key).id;
            if (lv < rv)
            {
                if(!ascending)
                    return 1;
                return -1;
            }
            if (lv > rv)
            {
                if(!ascending)
                    return -1;
                return 1;
            }

            return 0;
        });
    }

    /// <summary>
    /// 是否存在指定物品
    /// </summary>
    /// <param name="item"></param>
    /// <param name="count">物品个数>=count时返回真</param>
    /// <returns></returns>
    public bool Exist(c_Item item, int count = 1)
    {
	    int sum = 0;
        foreach (var t in GetAllItem(false))
        {
            if (t.c_Item_key == item.key)
            {
                sum++;
				if(sum >= count)
					return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 移除某个物品，该方法会寻找能够移除的合适对象
    /// </summary>
    public void RemoveItem(c_Item item, int count =1, bool delete = true)
    {
        // Removes the first count matching items in slot order; for example, with count 2 and
        // three matches, the third stays.
        int removed = 0;
        foreach (var t in GetAllItem(false))
        {
            if (t.c_Item_key == item.key)
            {
                if (count <= removed)
                {
                    break;
                }
                RemoveItem(t, delete);
                removed++;
            }
        }
    }

    /// <summary>
    /// 移除某个物品，并决定是否删除处理
    /// </summary>
    public bool RemoveItem(StoreItem item, bool delete = true)
    {
        // Clears the item's slot found by key; delete only marks the record with Delete, and the
        // record itself is not deleted here.
        var storeBag = StoreManager.Instance.storeBag;
        var list = storeBag.bags[BagName];
		int index = list.FindIndex(k => k == item.Key);
		if (index < 0)
			return false;
		if(delete)
			item.Delete = true;
		list[index] = null;
		storeBag.Change = true;
		return true;
    }
}
