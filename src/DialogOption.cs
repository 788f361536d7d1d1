/*
 * Represents a single dialog choice. Init stores its config, checks once whether the item costs
 * can be paid, and fills the text with the "%color%" token set to green or red. When clicked, a
 * null config closes the dialog, and an unpaid cost shows a tip. Otherwise the click pays the
 * price, removes this option from DialogMgr, and runs config.action in order. Each action at
 * position i reads its arguments from the matching index of the arg_*_2 lists, and price entries
 * do the same with the arg_*_1 lists. Update keeps the text offset and the underline width in step
 * with the layout.
 */
using LegendWarProConfigCenter;
using SuperConfig;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DialogOption : MonoBehaviour
{
    public Text text;
    public RectTransform underline;
    public GameObject up;
    RectTransform textRectTransform;

    // Start is called before the first frame update
    void Start()
    {
        textRectTransform = text.GetComponent<RectTransform>();
        // The underline colour is copied once, so changing the text colour later does not recolour
        // it.
        underline.GetComponent<Image>().color = text.color;
    }


    c_DialogOption config;

    bool costEnough;
    // Update is called once per frame
    void Update()
    {
        // The text sits at y 0 while `up` is active and drops to -5 otherwise.
        textRectTransform.anchoredPosition = textRectTransform.anchoredPosition.SetY(up.activeSelf ? 0 : -5);
        // The underline width follows the text width every frame, so it still fits after the text
        // is resized.
        underline.sizeDelta = underline.sizeDelta.SetX(textRectTransform.sizeDelta.x);
    }

    public void Init(c_DialogOption config)
    {
        this.config = config;
        // costEnough is only worked out here, so bag changes made after Init do not change the
        // colour or the click check until Init runs again.
        this.costEnough = CheckPrice();
        text.text = config.text.ToString().Replace("%color%", costEnough ? "green" : "red");
    }

    public void OnClick()
    {
        if (config == null)
        {
            //自动关闭
            DialogMgr.Instance.Close();
            return;
        }
        if (!costEnough)
        {
            Tip.Instance.Tips("text_对话项条件不满足");
            return;
        }
        // The price is paid and this option is removed before any action runs. Because of that
        // order, an AddOption or NewOption action that lists this same option puts it back instead
        // of having it removed afterwards.
        Price();
        DialogMgr.Instance.RemoveOption(config);
        // The action list and every arg_*_2 list are parallel: entry i of each argument list
        // belongs to action[i].
        for (int i = 0; i < config.action.Count; i++)
        {
            e_DialogOptionAction action = config.action[i];
            switch (action)
            {
                case e_DialogOptionAction.Drop:
                    {
                        Dictionary<c_Item, int> items;
                        Dictionary<c_HabitWithLevel, int> hl;
                        // The drop rolls both items and habits; the items are shown through the
                        // bag and the box, and the habits go to the current character.
                        ConfigExtend.Drop(config.arg_drop_2[i], out items, out hl);
                        //创建缓存
                        DialogMgr.Instance.bag.closeJoint = OpenBoxManager.Instance.Close;
                        DialogMgr.Instance.bag.Show(true);
                        OpenBoxManager.Instance.Open(items, ConfigDataBase<c_Language>.Get("text_获得物品").ToString(), config.arg_drop_2[i].lv);
                        foreach (KeyValuePair<c_HabitWithLevel, int> item in hl)
                        {
                            Debug.Log($"<color=yellow>获得恶习：{item.Key},{item.Value}个</color>");
                            ExploreCharacerManager.Instance.CurrentCha.habitContainer.AddHabit(item.Key, item.Value);
                        }
                    }
                    break;
                case e_DialogOptionAction.ChangeDialog:
                    DialogMgr.Instance.SetTitle(config.arg_lag_2[i]);
                    break;
                case e_DialogOptionAction.Close:
                    DialogMgr.Instance.Close();
                    // After the dialog closes, an explore option is created at the last clicked
                    // index. It uses the first entry of arg_explore_option_2[i] when that list
                    // exists and is non-empty, and null otherwise. The option object at that same
                    // index then fades out.
                    if (config.arg_explore_option_2 != null && config.arg_explore_option_2[i].Count > 0)
                    {
                        OptionDataMgr.Instance.CreateOptionWithExecute(Option.LastClickIndex, config.arg_explore_option_2[i][0]);
                    }
                    else
                    {
                        OptionDataMgr.Instance.CreateOptionWithExecute(Option.LastClickIndex, null);
                    }
                    OptionManager.Instance.options[Option.LastClickIndex].FadeOut();
                    break;
                case e_DialogOptionAction.Property:
                    //效果
                    foreach (List<string> rpnStr in config.arg_rpn_2[i])
                    {
                        RPN rpn = new RPN(rpnStr.ToArray());
                        // When arg_bool_2[i] is true, every RPN expression runs on each trip hero;
                        // when it is false, it runs only on the current character.
                        if (config.arg_bool_2[i])
                        {
                            foreach (Character item in StoreManager.Instance.GetTripHero())
                            {
                                rpn.Execute(item);
                            }
                        }
                        else
                        {
                            rpn.Execute(ExploreCharacerManager.Instance.CurrentCha);
                        }
                    }
                    break;
                case e_DialogOptionAction.OptionCost:
                    {
                        StoreUnitExplore store = StoreManager.Instance.storeExplore;
                        // Entry j of arg_explore_option_2[i] is paired with the amount at entry j
                        // of arg_int_2[i], which is passed to LifeAdd by key.
                        for (int j = 0; j < config.arg_explore_option_2[i].Count; j++)
                        {
                            store.LifeAdd(config.arg_explore_option_2[i][j].key, config.arg_int_2[i][j]);
                        }
                    }
                    break;
                case e_DialogOptionAction.NewOption:
                    // NewOption clears every option before adding the listed ones, while AddOption
                    // below appends them to the options already there.
                    DialogMgr.Instance.Clear();
                    foreach (c_DialogOption d in config.arg_dialog_2[i])
                    {
                        DialogMgr.Instance.AddOption(d);
                    }
                    break;
                case e_DialogOptionAction.AddOption:
                    foreach (c_DialogOption d in config.arg_dialog_2[i])
                    {
                        DialogMgr.Instance.AddOption(d);
                    }
                    break;
                case e_DialogOptionAction.RecordMap:
                    StoreUnitExplore store2 = StoreManager.Instance.storeExplore;
                    // A mission that is already unlocked ends this action early, which skips the
                    // locker check and the statistics update.
                    if (store2.unlockMission.Contains(config.arg_mission_2[i].key)) break;
                    store2.UnlockMission(config.arg_mission_2[i]);
                    //第一关通关解锁调查
                    if (store2.unlockMission.Contains(ConfigDataBase<c_Mission>.First.key))
                    {
                        Locker.Instance.UnlockAfterFirstMission();
                    }
                    //记录解锁记录
                    DataStatistics.Instance.recorder.missions.Clear();
                    DataStatistics.Instance.recorder.missions.AddRange(store2.unlockMission);
                    DataStatistics.Instance.recorder.Change = true;
                    break;
                case e_DialogOptionAction.Plot:
                    ConfigExtend.Play(config.arg_plot_2[i]);
                    break;
            }
        }
    }

    /// <summary>
    /// Only ItemCost entries are checked, so Drop and Property price entries never block a click.
    /// Each item j in art_item_1[i] must exist in the bag in the quantity at arg_int_1[i][j]. A
    /// null price list counts as paid.
    /// </summary>
    bool CheckPrice()
    {
        if (config.price == null) return true;
        for (int i = 0; i < config.price.Count; i++)
        {
            e_DialogOptionPrice action = config.price[i];
            if (action == e_DialogOptionPrice.ItemCost)
            {
                for (int j = 0; j < config.art_item_1[i].Count; j++)
                {
                    if (!DialogMgr.Instance.bag.Exist(config.art_item_1[i][j], config.arg_int_1[i][j])) return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Pays each price entry in order using the same parallel arg_*_1 lists that CheckPrice reads.
    /// ItemCost removes the listed items from the bag.
    /// </summary>
    void Price()
    {
        if (config.price == null) return;
        for (int i = 0; i < config.price.Count; i++)
        {
            e_DialogOptionPrice action = config.price[i];
            switch (action)
            {
                case e_DialogOptionPrice.ItemCost:
                    for (int j = 0; j < config.art_item_1[i].Count; j++)
                    {
                        DialogMgr.Instance.bag.RemoveItem(config.art_item_1[i][j], config.arg_int_1[i][j]);
                    }
                    break;
                case e_DialogOptionPrice.Drop:
                    {
                        Dictionary<c_HabitWithLevel, int> hl;
                        Dictionary<c_Item, int> items;
                        // Only the habits from this drop are used; the rolled items are not given
                        // out on this path.
                        ConfigExtend.Drop(config.arg_drop_1[i], out items, out hl);
                        foreach (KeyValuePair<c_HabitWithLevel, int> item in hl)
                        {
                            // arg_bool_1[i] picks the targets: every trip hero when it is true, or
                            // only the current character when it is false.
                            if (config.arg_bool_1[i])
                            {
                                foreach (Character c in StoreManager.Instance.GetTripHero())
                                {
                                    Debug.Log($"<color=yellow>{c.Name} 获得恶习：{item.Key},{item.Value}个</color>");
                                    c.habitContainer.AddHabit(item.Key, item.Value);
                                }
                            }
                            else
                            {
                                Debug.Log($"<color=yellow>获得恶习：{item.Key},{item.Value}个</color>");
                                ExploreCharacerManager.Instance.CurrentCha.habitContainer.AddHabit(item.Key, item.Value);
                            }
                        }
                    }
                    break;
                case e_DialogOptionPrice.Property:
                    foreach (List<string> rpnStr in config.arg_rpn_1[i])
                    {
                        RPN rpn = new RPN(rpnStr.ToArray());
                        if (config.arg_bool_1[i])
                        {
                            foreach (Character item in StoreManager.Instance.GetTripHero())
                            {
                                rpn.Execute(item);
                            }
                        }
                        else
                        {
                            rpn.Execute(ExploreCharacerManager.Instance.CurrentCha);
                        }
                    }
                    break;
            }
        }
    }
}
