/*
 * Rewards a cleared attack battle. Init rolls the battle's drop table, adds each dropped item to
 * the battle bag and shows it in a locked grid. It then ends the attack, increments clearance and
 * clears the backtracking data. OnClick closes the result screen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LegendWarProConfigCenter;

public class WinInAttack : MonoBehaviour
{
    public Transform grids;

    public void Init(c_DaliyBattle config)
    {
        ConfigExtend.Drop(config.drop, out Dictionary<c_Item, int> droppedItems, out Dictionary<c_HabitWithLevel, int> droppedHabits, 0);
        BagData battle = BagManager.Instance.GetBag("battle");
        foreach (var item in droppedItems)
        {
            // Each unit of a count gets its own ItemData and its own grid, so a drop of 3 shows
            // three separate items.
            for (int i = 0; i < item.Value; i++)
            {
                var data = new ItemData(item.Key, config.level);
                data.InitStore();
                battle.AddItem(data);
                var itemView = SuperResource.GetInstance("bag_item").GetComponent<Item>();
                itemView.Init(data);
                var obj = SuperResource.GetInstance("bag_grid");
                var grid = obj.GetComponent<BagGird>();
                grid.Item = itemView;
                grid.Locked = true;
                SuperTool.SetParentReset(obj.transform, grids, 0, true);
            }
        }
        StoreManager.Instance.storeAttackData.isAttack = false;
        StoreManager.Instance.storeAttackData.clearance += 1;
        StoreManager.Instance.storeAttackData.Change = true;
        Backtracking.Instance.Clear();
    }

    public void OnClick()
    {
        Settlement.Instance.Close();
    }
}
