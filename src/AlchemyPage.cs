/*
 * Unity page for crafting equipment. OnEnable lists one entry per unlocked level, OnLvSelect fills
 * the equipment choices for the picked level, and OnEqpItemSelect shows the chosen item's details
 * and cost rows. Production then runs a coroutine that crafts items one by one, paying resources
 * and adding each to the inventory bag, and then shows them in a grid. The producing flag blocks
 * overlapping runs, and OnDisable stops the coroutine and clears the flag.
 */
using System.Collections;
using System.Collections.Generic;
using SuperUI;
using UnityEngine;

public class AlchemyPage : MonoBehaviour
{
    public Transform lvPos;
    public Transform eqpItemPos;
    public EqpTemplate eqpTemplate;
    public Transform createGirdPos;
    public Transform costPos;

    public SuperButton b1;
    public SuperButton b2;


    EqpSelectItem selectItem;

    readonly List<AlchemyLevelItem> levelItems = new List<AlchemyLevelItem>(); //等级列表
    readonly List<EqpSelectItem> eqpList = new List<EqpSelectItem>(); //装备列表

    bool producing;

    void OnEnable()
    {
        // Clearing the selection makes Update disable both buttons until an equipment entry is
        // picked again.
        selectItem = null;

        eqpTemplate.Clear();
        SuperTool.Clear(createGirdPos);
        SuperTool.Clear(costPos);

        //生成 当前已解锁的 所有 炼金台等级
        var levelGroup = lvPos.GetComponent<SuperToggleGroup>();
        levelGroup.ClearTrigger(false);
        SuperTool.Clear(lvPos);

        levelItems.Clear();
        //读配置表
        for (var i = 1; i <= StoreManager.Instance.storeGame.eqpLevel; i++)
        {
            var levelConfig =
                SuperConfig.ConfigDataBase<LegendWarProConfigCenter.c_Alchemy>.Find(p => p.level == i);
            // Stops at the first missing level, so unlocked levels after a gap are not listed.
            // Level i sits at index i-1 in levelItems, which is the index OnLvSelect receives.
            if (levelConfig == null) break;

            var go = SuperResource.GetInstance("炼金等级");
            var item = go.GetComponent<AlchemyLevelItem>();
            item.Init(levelConfig);

            levelGroup.AddTrigger(go.GetComponent<SuperTrigger>());
            SuperTool.SetParentReset(go.transform, lvPos);

            levelItems.Add(item);
        }

        levelGroup.TurnOnByIndex = -1;
        SuperTool.Clear(eqpItemPos);
    }

    void OnDisable()
    {
        SuperTimer.CoroutineStop(this);
        producing = false;
    }

    void Update()
    {
        if (selectItem == null)
        {
            b1.ButtonState = SupperButtonState.Failure;
            b2.ButtonState = SupperButtonState.Failure;
        }
        else
        {
            b1.ButtonState = SupperButtonState.Normal;
            b2.ButtonState = SupperButtonState.Normal;
        }
    }

    public void OnLvSelect(int index)
    {
        selectItem = null;

        eqpTemplate.Clear();
        SuperTool.Clear(createGirdPos);
        SuperTool.Clear(costPos);

        //生成 当前等级 所有的 装备 
        var eqpItemGroup = eqpItemPos.GetComponent<SuperToggleGroup>();
        eqpItemGroup.ClearTrigger(false);
        SuperTool.Clear(eqpItemPos);

        //读配置表
        eqpList.Clear();
        // The index must point into levelItems as built by the last OnEnable.
        foreach (var c_item in levelItems[index].config.eqps)
        {
            //显示 装备选择项
            var go = SuperResource.GetInstance("装备选择项");
            var item = go.GetComponent<EqpSelectItem>();
            item.Init(c_item);

            eqpItemGroup.AddTrigger(go.GetComponent<SuperTrigger>());
            eqpList.Add(item);

            SuperTool.SetParentLocal(go.transform, eqpItemPos);
        }

        eqpItemGroup.TurnOnByIndex = -1;
    }

    public void OnEqpItemSelect(int index)
    {
        // The index refers to eqpList as filled by the most recent OnLvSelect.
        selectItem = eqpList[index];

        //显示装备详情
        eqpTemplate.Set(selectItem.config);

        //数据
        SuperTool.Clear(costPos);
        var c = selectItem.config.arg_eqp;
        // cost_mine and cost_value are read as parallel lists by the same index j, here and in
        // CheckCost and CreateEqp.
        for (var j = 0; j < c.cost_mine.Count; j++)
        {
            //消耗资源
            var cost = SuperResource.GetInstance("装备生产资源消耗项");
            cost.GetComponent<EqpCost>().Set(c.cost_mine[j], c.cost_value[j]);
            SuperTool.SetParentLocal(cost.transform, costPos);
        }
    }

    public void Production(int count)
    {
        // A second call while the coroutine is still running is ignored, not queued.
        if (producing) return;

        SuperTimer.CoroutineStart(Producing(count), this);
    }

    IEnumerator Producing(int count)
    {
        producing = true;

        var equips = new List<ItemData>();
        //生产装备
        for (var i = 0; i < count; i++)
        {
            //背包可用空间检查
            if (BagManager.Instance.GetBag("inventory").EmptyCount <= 0)
            {
                //背包满
                Tip.Instance.Tips("text_eqp_bag_full");
                // Items made before the bag filled are kept. For example, with count 10 and 3
                // empty slots, 3 are crafted.
                break;
            }

            // Checked before every item, so resources spent by earlier iterations count against
            // later ones.
            if (!CheckCost(selectItem.config.arg_eqp))
            {
                //资源不足
                Tip.Instance.Tips("text_insufficient_resources");
                break;
            }

            equips.Add(CreateEqp(selectItem.config));
        }

        //显示装备
        foreach (var equip in equips)
        {
            // The grid shows at most 18 results. With 20 crafted, the first 18 appear, the grid is
            // cleared, a frame passes, and the last 2 are shown.
            if (createGirdPos.childCount >= 18)
            {
                SuperTool.Clear(createGirdPos);
                yield return SuperTimer.WaitFrame(1);
            }

            var grid = SuperResource.GetInstance("bag_grid");
            var bagGird = grid.GetComponent<BagGird>();
            var item = SuperResource.GetInstance("bag_item").GetComponent<Item>();
            item.Init(equip);
            bagGird.Item = item;

            SuperTool.SetParentReset(grid.transform, createGirdPos);
            // Staggers the reveal by 0.05 seconds per item.
            yield return SuperTimer.WaitTime(0.05f);
        }


        // Reached only if the coroutine finishes. If the page is disabled first, OnDisable resets
        // the flag instead.
        producing = false;
    }

    bool CheckCost(LegendWarProConfigCenter.c_Eqp eqp)
    {
        for (var j = 0; j < eqp.cost_mine.Count; j++)
        {
            // Returns false at the first resource that falls short, so each cost must be
            // affordable.
            if (!MineManager.Instance.CheckCost(eqp.cost_mine[j], eqp.cost_value[j]))
            {
                return false;
            }
        }

        return true;
    }

    ItemData CreateEqp(LegendWarProConfigCenter.c_Item item)
    {
        var c = item.arg_eqp;
        // 消耗
        for (var j = 0; j < c.cost_mine.Count; j++)
        {
            // Deducts without checking again. It relies on CheckCost having passed just before.
            MineManager.Instance.Cost(c.cost_mine[j], c.cost_value[j]);
        }

        // 产出
        var equip = new ItemData(item, c.level);
        BagManager.Instance.GetBag("inventory").AddItem(equip);
        return equip;
    }
}
