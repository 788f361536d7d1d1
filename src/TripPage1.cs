/*
 * Runs the departure setup page. Setting Show to true activates the page and rebuilds it: a box
 * for each healthy hero, a listener that switches a box off when its hero is cancelled from a
 * slot, and an icon for each unlocked mission. The toggle group is bound one frame end later, and
 * picking a mission sends that mission's config to the mission board.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using LegendWarProConfigCenter;
using SuperUI;
/// <summary>
/// 出发设置
/// </summary>
public class TripPage1 : MonoBehaviour
{

    /// <summary>
    /// 已选英雄生成的前置物体
    /// </summary>
    public Transform heroPos;

    /// <summary>
    /// 任务图标的生成的前置物体
    /// </summary>
    public Transform missionIconPos;

    /// <summary>
    /// 表示任务图标的toggle组
    /// </summary>
    public SuperToggleGroup group;

    /// <summary>
    /// 任务介绍页的管理类
    /// </summary>
    public TripBoard tripBoard;
    private bool show;
    public bool Show 
    {
        get => show;
        set
        {
            // The object is activated before Init runs, and the show flag is updated only after
            // Init.
            transform.gameObject.SetActive(value);
            if (value)
                Init();
            show = value;
        }
    }

    private void OnDisable()
    {
        MessengerBulider.DisposeWith(this, MessengerMode.DONT_REQUIRE_LISTENER);
    }

    private void Init()
    {
        SuperTool.Clear(heroPos);
        SuperTool.Clear(missionIconPos);
        // Setting -1 clears any selected mission before the icons are rebuilt.
        group.TurnOnByIndex = -1;
        foreach (Character c in StoreManager.Instance.GetHealthHero())
        {
            GameObject heroBoxLeft = SuperResource.GetInstance("英雄框(出征)");
            SuperTool.SetParentReset(heroBoxLeft.transform, heroPos);
            heroBoxLeft.GetComponent<HeroBoxLeft>().Init(c);
        }
        // Registered on every Init and released in OnDisable.
        MessengerBulider mb = new MessengerBulider(this);
        
        mb.AddListener<TripHeroIcon>("MSG_HeroBoxCancel", (icon) => 
        {
            for (int i = 0; i < heroPos.childCount; i++)
            {
                HeroBoxLeft box = heroPos.GetChild(i).GetComponent<HeroBoxLeft>();
                // Boxes are matched to the icon's hero by reference, and only the first matching
                // box is switched off.
                if (box.cha == icon.Character)
                {
                    box.IsOn = false;
                    return;
                }
            }
        });

        StoreUnitExplore storeExplore = StoreManager.Instance.storeExplore;
        // With nothing unlocked, the first configured mission is unlocked so at least one icon is
        // shown.
        if (storeExplore.unlockMission.Count <= 0)
        {
            storeExplore.UnlockMission(SuperConfig.ConfigDataBase<c_Mission>.First);
        }
        foreach (string key in storeExplore.unlockMission)
        {
            c_Mission mission = SuperConfig.ConfigDataBase<c_Mission>.Get(key);
            GameObject go = SuperResource.GetInstance("MissionIcon");
            SuperTool.SetParentReset(go.transform, missionIconPos);
            MissionIcon icon = go.GetComponent<MissionIcon>();
            icon.Init(mission);
        }
        // Binding waits for the end of the frame, after the new mission icons have been created.
        SuperTimer.CoroutineStart(Wait());
    }

    private IEnumerator Wait()
    {
        yield return new WaitForEndOfFrame();
        group.AutoBind();
    }

    public void OnMissionSelect(int index)
    {
        // The index argument is unused; the mission comes from the toggle the group reports as
        // triggered.
        tripBoard.Init(group.OnTrigger.GetComponent<MissionIcon>().config);
    }
}
