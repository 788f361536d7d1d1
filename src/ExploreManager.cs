/*
 * Runs the exploration scene as a single live instance. It waits until the stored explore state
 * names a mission, then shows that mission and sets the back button from a lock. Quitting asks for
 * confirmation and calls the static BackToCity. When the mission has a fight option, BackToCity
 * applies a loss roll and a delayed return to each hero; otherwise each hero returns the next day.
 * Each frame it reads a finished battle result once, shows up to 28 trophies, and resets the
 * shared battle state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LegendWarProConfigCenter;
using ToolPackage;
using Random = UnityEngine.Random;
using Time = UnityEngine.Time;
using Object = UnityEngine.Object;
using ToolPackage.SuperConfig;

public class ExploreManager : MonoBehaviour
{
    public Transform dragPos;
    public Text exploreName;
    public c_Mission currentMission;
    public SuperUI.SuperButton backButton;
    public Bag bag;
    private static ExploreManager _instance;

    public static ExploreManager Instance
    {
        get { return _instance; }
    }

    void Awake()
    {
        // A second instance destroys itself, so Instance keeps pointing at the first one that is
        // still alive.
        if (_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning("出现多个对象\nError@" + typeof(ExploreManager));
            Destroy(gameObject);
            return;
        }

        _instance = GetComponent<ExploreManager>();
        SuperTimer.CoroutineStart(Init());
    }

    IEnumerator Init()
    {
        Item.dragTrans = dragPos;
        // Mission data can only be read after the stored mission key is set, so the coroutine
        // polls until that key is non-null.
        yield return SuperTimer.WaitUntil((obj) =>
        {
            return StoreManager.Instance.storeExplore.missionKey != null;
        });

        currentMission = StoreManager.Instance.storeExplore.missionKey.Get<c_Mission>();
        exploreName.text = currentMission.name.ToString();
        // The back button shows as failed while Locker reports fallBack as locked.
        backButton.ButtonState =
            Locker.Instance.IsLock("fallBack") ? SuperUI.SupperButtonState.Failure : SuperUI.SupperButtonState.Normal;
        
        SoundMgr.Instance.TryPlay("event:/UI引导/4");
    }

    #region Component

    public void OnClick_Quit()
    {
        bool canQuit = false;
        try
        {
            // A failed lookup counts as having no fight option, which leads to the plain quit
            // prompt.
            canQuit = OptionManager.Instance.options.Exists((op) => op != null && op.config.explore_type == e_ExploreType.Fight);
        }
        catch (Exception e)
        {
            canQuit = false;
        }

        if (canQuit) //存在非Item类战斗则需确认后才能执行退出
        {
            BagData bagData = BagManager.Instance.GetBag("battle");
            // If the battle bag holds a smoke bomb, confirming the retreat uses up every smoke
            // bomb in the bag and still returns with the penalty.
            if (bagData.GetAllItem().Exists((it) => it.GetConfig().item_type == e_ItemType.SmokeBomb))
            {
                MsgBox.Instance.Ask("text_撤退提示3",
                    () =>
                    {
                        bagData.GetAllItem().FindAll((it) => it.GetConfig().item_type == e_ItemType.SmokeBomb)
                            .ForEach((r) => { bagData.RemoveItem(r); });
                        BackToCity(true);
                    });
            }
            else
            {
                MsgBox.Instance.Ask("text_撤退提示2", () => { BackToCity(true); });
            }
        }
        else
        {
            MsgBox.Instance.Ask("msg_box_quit", () => { BackToCity(); });
        }
    }

    public static void BackToCity(bool punished = false)
    {
        // Integer division by 24 turns explore time into a day number; for example, 50 gives day
        // 2.
        int nowDay = Daily.Instance.ExploreTime / 24;
        if (punished)
        {
            foreach (Character c in StoreManager.Instance.GetTripHero())
            {
                // Each hero is marked dead on its own roll when the roll falls below loss_rate.
                // Its return day is then pushed out by a random amount taken from
                // extended_return_time.
                if (Random.Range(0f, 1f) < c_Parameters.First.loss_rate) c.storeHero.isDead = true;
                c.storeHero.unknow = true;
                c.storeHero.exploreBackPassDate =
                    nowDay + Random.Range(c_Parameters.First.extended_return_time[0], c_Parameters.First.extended_return_time[1]);
                c.storeHero.Change = true;
            }
        }
        else
        {
            foreach (Character c in StoreManager.Instance.GetTripHero())
            {
                c.storeHero.unknow = false;
                // Without the penalty, every travelling hero is due back on the following day.
                c.storeHero.exploreBackPassDate = nowDay + 1;
                c.storeHero.Change = true;
            }
        }

        GameDispatcher.Instance.Switch("City");
    }

    #endregion

    void Update()
    {
        StoreUnitBattle battle_store = StoreManager.Instance.storeBattle;
        if (battle_store.btState != StoreUnitBattle.BattleState.NotBattle)
        {
            // Only a result with selectIndex 1 produces trophies; any other non-idle state is just
            // reset below.
            if (battle_store.btState == StoreUnitBattle.BattleState.HaveRusult && battle_store.selectIndex == 1)
            {
                List<ItemData> trophy = battle_store.Trophy();
                if (trophy.Count > 28)
                {
                    // Trophies beyond 28 are dropped with Pop; for example, 30 items pop twice and
                    // leave 28.
                    for (int i = trophy.Count - 28; i > 0; i--)
                    {
                        trophy.Pop();
                    }
                }

                if (trophy.Count > 0)
                {
                    bag.Show();
                    OpenBoxManager.Instance.Open(trophy, "text_战利品".Get<c_Language>().ToString());
                }
            }

            // Resetting to NotBattle makes this block run only once for each battle result.
            battle_store.btState = StoreUnitBattle.BattleState.NotBattle;
            battle_store.Change = true;
        }
    }
}
