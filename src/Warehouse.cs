/*
 * Runs the single warehouse screen, which shows a trophy bag and a storage bag. Two flags filter
 * soul modules and equipment, and a page index controls which page of the storage bag is opened.
 * PickAll moves items from the trophy bag into storage.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using LegendWarProConfigCenter;

public class Warehouse : MonoBehaviour
{
	private static Warehouse _instance;

	public static Warehouse Instance => _instance;

    /// <summary>
    /// 战利品袋
    /// </summary>
    public Bag trophy;
    
    /// <summary>
    /// 存储袋
    /// </summary>
    public Bag inventory;

    /// <summary>
    /// 页码
    /// </summary>
    public Text pageText;

    private bool p1;

    private bool p2;
    
    private int page;

    public SuperUI.SuperTrigger t1;

    public SuperUI.SuperTrigger t2;

    private void Awake ()
    {
	    // A second instance destroys itself and keeps the first one.
	    if (_instance != null && _instance.gameObject != null)
	    {
		    Debug.LogWarning("出现多个对象\nError@" + typeof(Warehouse));
		    Destroy(gameObject);
		    return;
	    }
	    _instance = GetComponent<Warehouse>();
    }

    private void OnEnable()
    {
	    // Each enable turns both filters and their triggers back on.
	    p1 = p2 = true;
	    t1.IsOn = true;
	    t2.IsOn = true;
    }

    private void Update()
    {
	    // Refreshed every frame and shown as one-based, e.g. page 0 with MaxPage 2 reads "1/3".
	    pageText.text = $"{page + 1}/{inventory.bagData.MaxPage + 1}";
    }

    public void OnOpen()
    {
	    inventory.Show();
	    trophy.Show();
    }

    private void InventoryOpen()
    {
	    inventory.Open(page, d =>
	    {
		    c_Item item = d.config;
		    if(p1 && item.item_type == e_ItemType.SoulModule)
			    return true;
		    if(p2 && item.item_type == e_ItemType.Eqp)
			    return true;
		    // Soul modules appear only while p1 is on, equipment only while p2 is on, and all
		    // other item types always appear.
		    return item.item_type != e_ItemType.SoulModule && item.item_type != e_ItemType.Eqp;
	    });
    }

    private void TrophyOpen()
    {
	    trophy.Open(page, d =>
	    {
		    c_Item item = d.config;
		    if(p1 && item.item_type == e_ItemType.SoulModule)
			    return true;
		    if(p2 && item.item_type == e_ItemType.Eqp)
			    return true;
		    return item.item_type != e_ItemType.SoulModule && item.item_type != e_ItemType.Eqp;
	    });
    }

    public void PageChange(int change)
    {
	    // A step is ignored at the first or last page, so page 0 with change -1 stays at 0.
	    if (page <= 0 && change < 0)
		    return;
	    if (page >= inventory.bagData.MaxPage && change > 0)
		    return;
	    page += change;
	    // Only the storage bag is reopened on a page change.
	    InventoryOpen();
    }

    public void P1(bool on)
    {
	    p1 = on;
	    TrophyOpen();
	    InventoryOpen();
    }

    public void P2(bool on)
    {
	    p2 = on;
	    TrophyOpen();
	    InventoryOpen();
    }

    public void PickAll()
    {
	    // Moves items in grid order and stops at the first one storage refuses; items moved before
	    // that are cleared from the trophy bag and the rest stay there.
	    foreach (BagGird grid in trophy.bagGrids)
	    {
		    if (grid.Item == null)
			    continue;
		    if (!inventory.AddItem(grid.Item))
		    {
			    Tip.Instance.Tips("text_eqp_bag_full");
			    break;
		    }
		    grid.Item = null;
	    }
    }
}
