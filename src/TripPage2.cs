/*
 * Builds the supply page. Setting Show to true activates the page, opens the battle bag and lists
 * a goods entry for every item each selected hero can sell, each linked to that bag. The seller
 * callback returns one unit of stock to the matching goods entry when a temporary item is sold
 * back.
 */
using System.Collections.Generic;
using UnityEngine;
using LegendWarProConfigCenter;
public class TripPage2 : MonoBehaviour
{
    private readonly List<Goods> goods = new List<Goods>();

    /// <summary>
    /// 商品对象生成的前置物体
    /// </summary>
    public Transform goodsPos;

    /// <summary>
    /// 战利品袋
    /// </summary>
    public Bag battleBag;
    
    /// <summary>
    /// 物品贩卖
    /// </summary>
    public ItemSeller seller;

    private bool show;
    public bool Show
    {
        get => show;
        set
        {
            transform.gameObject.SetActive(value);
            // Unlike the departure page, the flag is set before Init runs.
            show = value;
            if (show)
                Init();
        }
    }

    private void Init()
    {
        battleBag.Show();
        Trip trip = Trip.Instance;
        c_Mission s = trip.selectMission;
        SuperTool.Clear(goodsPos);
        // Both the spawned objects and the list are cleared, so the list matches what is shown.
        goods.Clear();
        foreach (Character character in trip.selectHero)
        {
            c_ItemSale itemSale = character.config.GetPlayer().item_sale;
            // item and num are read by the same index, so num needs at least as many entries as
            // item.
            for (int i = 0; i < itemSale.item.Count; i++)
            {
                GameObject go = SuperResource.GetInstance("贩卖物品");
                SuperTool.SetParentReset(go.transform, goodsPos);
                Goods newGoods = go.GetComponent<Goods>();
                newGoods.InitItem(itemSale.item[i], itemSale.num[i]);
                newGoods.battleBag = battleBag;
                goods.Add(newGoods);
            }
        }
        seller.onSell = (item) =>
        {
            c_Item config = item.data.config;
            // Selling an item that is not temporary leaves stock unchanged.
            if(!config.temporary_props)
                return;
            // Find returns the first entry with this config, so if two heroes offer the same item
            // only the first entry gets the unit back.
            Goods goods = this.goods.Find(g => g.config == config);
            if(goods != null && !goods.infinite)
                goods.Count++;
        };
    }
}
