/*
 * Shows a mission's reward items in fixed grids, marking each as obtained or showing the discovery
 * progress it needs. Before drawing, Init asks TripDiscoverRewardsMgr to hand out rewards the
 * current discovery degree has already earned, so the marks include new grants. The manager finds
 * the highest progress threshold reached and sends every reward from the saved claimed count up to
 * that one, first to the inventory bag or else to the battle bag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RewardsBoard : MonoBehaviour
{
    public List<BagGird> girds;
    public List<Text> desText;

    /// <summary>
    /// Clears items and texts left from the last opening before Init draws again.
    /// </summary>
    void OnEnable()
    {
        girds.ForEach(t =>
        {
            if (t.Item != null) Destroy(t.Item.gameObject);
        });
        desText.ForEach(t => t.text = "");
    }

    public void Init(LegendWarProConfigCenter.c_Mission mission)
    {
        if (mission.rewards_item != null)
        {
            //进度检查
            TripDiscoverRewardsMgr.Instance.Check(mission);
            //获取物品处理
            var rewards = StoreManager.Instance.storeExplore.missionRewards[mission.key];
            // Number of rewards already handed out; rewards below this index count as obtained.
            int rewardsGet = StoreManager.Instance.storeExplore.missionRewardsGet[mission.key];

            for (int i = 0; i < girds.Count; i++)
            {
                // Grids beyond the mission's reward list are emptied.
                if (i >= rewards.Count)
                {
                    girds[i].DestroyItem();
                }
                else
                {
                    Item item = SuperResource.GetInstance("bag_item").GetComponent<Item>();
                    item.Init(new ItemData(StoreManager.Instance.Get<StoreItem>(rewards[i])));
                    if(girds[i].Item != null)
                    {
                        girds[i].DestroyItem();
                    }
                    girds[i].Item = item;
                    // Reward previews cannot be dragged or moved out of the grid.
                    girds[i].Item.GetComponent<SuperUI.SuperDrag>().enabled = false;
                    girds[i].Locked = true;
                    if (rewardsGet > i)
                    {
                        if (i < desText.Count)
                            desText[i].text = LegendWarProConfigCenter.c_Language._("text_已获得");
                        item.ColorIndex = -1;
                    }
                    else
                    {
                        if (i < desText.Count)
                            desText[i].text = mission.rewards_progress[i].ToString("P0");
                        item.ColorIndex = 1;
                    }
                }
            }
        }
        else
        {
            for (int i = 0; i < girds.Count; i++)
            {
                girds[i].DestroyItem();
            }
        }
    }
}

/// <summary>
/// Lazily created singleton that grants discovery rewards; the protected constructor throws if an
/// instance already exists.
/// </summary>
public class TripDiscoverRewardsMgr
{
    static TripDiscoverRewardsMgr _instance;

    public static TripDiscoverRewardsMgr Instance
    {
        get
        {
            return _instance ?? (_instance = new TripDiscoverRewardsMgr());
        }
    }

    protected TripDiscoverRewardsMgr()
    {
        if (_instance != null)
        {
            throw new System.ArgumentException("单利模式不能使用new，使用Instance访问唯一对象" + "\nError@" + typeof(TripDiscoverRewardsMgr));
        }
    }

    public void Check(LegendWarProConfigCenter.c_Mission mission)
    {
        //判断是否有奖励
        if (mission.rewards_item == null)
            return;

        StoreUnitExplore explore = StoreManager.Instance.storeExplore;

        float dis = explore.GetDiscoveryDegree(mission.key);
        //寻找满足条件的奖励批
        int gridToMaxIndex = -1;
        // Scans from the highest threshold down, so the first hit is the largest one reached; the
        // 0.001 margin lets a degree of 0.5995 count as 0.6.
        for (int i = mission.rewards_progress.Count - 1; i >= 0; i--)
        {
            if (dis + 0.001f >= mission.rewards_progress[i])
            {
                gridToMaxIndex = i;
                break;
            }
        }
        //当前进度为达到任何奖励
        if (gridToMaxIndex < 0)
            return;

        //发送奖励
        int gridStartIndex = explore.missionRewardsGet[mission.key];
        if (gridToMaxIndex >= gridStartIndex)
        {
            // Example: thresholds [0.3, 0.6, 1.0], degree 0.65 and 0 claimed give a max index of
            // 1, so rewards 0 and 1 are sent and the count becomes 2.
            for (int i = 0; i < gridToMaxIndex - gridStartIndex + 1; i++)
            {
                SendItem(mission, gridStartIndex + i);
                explore.missionRewardsGet[mission.key]++;
            }
            // Marks the explore save as changed.
            explore.Change = true;
            //保存
        }
    }

    void SendItem(LegendWarProConfigCenter.c_Mission mission, int index)
    {
        var explore = StoreManager.Instance.storeExplore;
        // The stored reward is copied, so the template kept in the save is not put into a bag
        // itself.
        var copy = StoreManager.Instance.Get<StoreItem>(explore.missionRewards[mission.key][index]).Copy();

        // If the inventory bag refuses the item, it goes to the battle bag.
        if (!BagManager.Instance.GetBag("inventory").AddItem(copy))
        {
            BagManager.Instance.GetBag("battle").AddItem(copy);
        }

        Debug.Log("获取" + copy.c_Item_key);
    }
}
