/*
 * Shows one exploration choice card in a slot and carries out its effect when the player clicks
 * it. SetConfig fills the card from a c_ExploreOption and registers it in OptionManager.options
 * under its slot index. OnClick then branches on explore_type: it may spend explore time, start a
 * battle, open a box or rock dialog, grant mines, states or property scripts, run a dialog, or
 * return to the city. Most branches then ask OptionDataMgr to store the slot's next option before
 * calling FadeOut. Outtro waits for the fade animator, asks OptionManager to rebuild the slot from
 * the saved data, and destroys this card.
 */
using System.Collections;
using System.Collections.Generic;
using LegendWarProConfigCenter;
using UnityEngine;
using UnityEngine.UI;

public class Option : AnimaUi
{
    /// <summary>
    /// Reads and writes the slot index of the last clicked option on the explore store. The setter
    /// also raises the store's Change flag.
    /// </summary>
    public static int LastClickIndex
    {
        get { return StoreManager.Instance.storeExplore.lastIndex; }
        set
        {
            StoreManager.Instance.storeExplore.lastIndex = value;
            StoreManager.Instance.storeExplore.Change = true;
        }
    }

    public Image bg;
    public Animator fadeAni;
    public Animator lockAni;
    public Transform effectPos;

    private readonly List<Image> images = new List<Image>();
    private readonly List<Text> texts = new List<Text>();

    private float lastAlpha;
    public float alpha;
    public c_ExploreOption config;
    private int pos;
    public Text title1;
    public Text title2;
    [SerializeField] public RectTransform dirIcons;
    public Transform pic;
    public GameObject cha;
    public Text bottom;
    public Text costTime;
    public Text disAdd;
    private bool locked;

    /// <summary>
    /// A card whose config is a locker is never locked itself: the getter returns false and the
    /// setter does nothing. OptionManager.CheckLocker uses such a card to lock every other card.
    /// </summary>
    public bool Locked
    {
        get
        {
            if (config.locker)
                return false;

            return locked;
        }
        set
        {
            if (config.locker) return;
            locked = value;
            // The lock animator's object is only visible while the card is locked.
            lockAni.gameObject.SetActive(locked);
        }
    }

    private bool cantClick;

    public float Alpha
    {
        // Applies one alpha to every collected Image and Text. Images destroyed since they were
        // collected compare equal to null and are removed. The i-- keeps the loop from skipping
        // the entry that moves into the removed index.
        set
        {
            for (var i = 0; i < images.Count; i++)
            {
                if (images[i] == null)
                {
                    images.RemoveAt(i--);
                    continue;
                }

                images[i].color = images[i].color.SetW(value);
            }

            foreach (var text in texts)
            {
                text.color = text.color.SetW(value);
            }
        }
    }

    public override void Init()
    {
        lockAni.gameObject.SetActive(false);
    }

    /// <summary>
    /// pos is the slot index. It is used for the OptionManager.options entry, for the explore
    /// store's per-slot lists and for the later slot rebuild.
    /// </summary>
    public void SetConfig(c_ExploreOption config, int pos)
    {
        this.config = config;
        this.pos = pos;

        OptionManager.Instance.options[pos] = this;

        // Options that have a passing order show their title in title2 next to a row of direction
        // icons. Options without one use title1 alone.
        SuperTool.Clear(dirIcons);

        if (config.passing_order == null)
        {
            title1.gameObject.SetActive(true);
            title1.text = config.title.ToString();
            title2.gameObject.SetActive(false);
        }
        else
        {
            title1.gameObject.SetActive(false);
            title2.gameObject.SetActive(true);
            title2.text = config.title.ToString();
            for (var i = 0; i < config.passing_order.Count; i++)
            {
                var icon = SuperResource.GetInstance("dir_icon");
                icon.GetComponent<DirIcon>().Init(config.passing_order[i]);
                SuperTool.SetParentReset(icon.transform, dirIcons);
            }

            // Centres the icon row on its anchor after the deferred frame, once its size is known.
            // For example, a width of 200 at scale 0.5 gives x = -50.
            SuperTimer.SetFramer(() => { dirIcons.anchoredPosition = dirIcons.anchoredPosition.SetX(-dirIcons.sizeDelta.x / 2 * dirIcons.localScale.x); }, 1);
        }

        SuperTool.Clear(pic);
        // One prefab name is picked at random from config.icon for the picture.
        SuperTool.SetParentLocal(SuperResource.GetInstance(SuperTool.RandomElement(config.icon)).transform, pic);

        cha.SetActive(config.cancel_option);

        bottom.text = config.desc.ToString();

        // The lists are filled only after every child above has been created, so the Alpha setter
        // also fades the icons and picture.
        images.AddRange(transform.GetComponentsInChildren<Image>());
        texts.AddRange(transform.GetComponentsInChildren<Text>());

        costTime.text = config.time_cost.ToString();

        var store = StoreManager.Instance.storeExplore;

        float dis;
        if (config.site == null)
        {
            dis = 0;
        }
        else
        {
            // The site bonus is the entry at the number of times this site has been counted in the
            // current mission. For example, with values [0.2, 0.1]: count 0 shows 20%, and count 2
            // runs past the end and shows 0%.
            var count = store.GetSiteCount(store.missionKey, config.site.key);

            if (count <= config.site.value.Count - 1)
                dis = config.site.value[count];
            else
                dis = 0;
        }

        disAdd.text = dis.ToString("P0");

        Alpha = alpha;
        // A red background marks a slot whose exploreProgressAdd entry is 0, meaning that using it
        // does not advance mission progress.
        bg.color = store.exploreProgressAdd[pos] == 0 ? Color.red : Color.white;

        // This one option key records a statistics key and plays a guide sound when the card is
        // set up.
        if (config.key == "option_迷之巢穴_入口")
        {
            DataStatistics.Instance.recorder.AddKeyOnce("迷之巢穴_入口");
            SoundMgr.Instance.TryPlay("event:/UI引导/龙穴");
        }
    }

    /// <summary>
    /// alpha is a public field, so an animator can drive it. The setter runs only when the value
    /// changes, which avoids recolouring every child on every frame.
    /// </summary>
    private void Update()
    {
        if (alpha != lastAlpha)
        {
            lastAlpha = alpha;
            Alpha = alpha;
        }
    }

    public override IEnumerator Intro()
    {
        // Clicks are ignored until the fade-in animator sends MSG_Animate.Done with itself as the
        // payload.
        cantClick = true;
        fadeAni.SetBool("in", true);
        yield return SuperTimer.WaitMsg(MSG_Animate.Done, o => o.Equals(fadeAni));
        cantClick = false;
    }

    public override IEnumerator Outtro()
    {
        // cantClick is never cleared after this, so the card cannot be clicked again while it
        // fades out. Next runs before Destroy, so the replacement is built while this card still
        // exists.
        cantClick = true;
        fadeAni.SetBool("out", true);
        yield return SuperTimer.WaitMsg(MSG_Animate.Done, o => o.Equals(fadeAni));
        Next();
        Destroy(gameObject);
    }

    public void Next()
    {
        OptionManager.Instance.AddOption(pos);
    }

    /// <summary>
    /// The effect object is spawned under effectPos and removed when the timer fires. The null
    /// check covers an effect that was already destroyed together with its parent.
    /// </summary>
    public void PlayEffect()
    {
        var effect = SuperResource.GetInstance("探索项附着状态");
        SuperTool.SetParentLocal(effect.transform, effectPos);

        SuperTimer.SetTimer(() =>
            {
                if (effect != null)
                    Destroy(effect);
            }
            , 2);
    }

    public void OnClick()
    {
        // A locked card only plays its shake animation and does nothing else.
        if (cantClick) return;

        if (Locked)
        {
            lockAni.SetBool("ani", true);
            return;
        }

        // Recorded before any branch, so it is stored even when a dialog is then closed without
        // choosing.
        LastClickIndex = pos;

        switch (config.explore_type)
        {
            case e_ExploreType.Fight:
                // Battle settings come from the config: one random map and one random enemy group,
                // arg_int[0] as the enemy level and arg_int[1] as the brightness.
                Daily.Instance.TimePass(config.time_cost);
                var battle = GameDispatcher.Instance.GetGameStateInstance("Battle") as GameStateBattle;
                battle.map = SuperTool.RandomElement(config.arg_map);
                battle.extraEvents = config.arg_event;
                battle.createEnemyRandomPosition = config.arg_bool;
                battle.playerCharacters = StoreManager.Instance.GetTripHero();
                battle.enemyGroup = SuperTool.RandomElement(config.arg_unit);
                battle.enemyLv = config.arg_int[0];
                battle.brightness = config.arg_int[1];
                battle.bgm = config.bgm;
                GameDispatcher.Instance.Switch("Battle", true);

                if (config.key == "option_第一章BOSS")
                {
                    DataStatistics.Instance.recorder.AddKeyEvent("旱魃开始");
                }

                if (config.key == "option_迷之巢穴_战斗4")
                    DataStatistics.Instance.recorder.AddKeyEvent("骨龙开始");

                break;
            case e_ExploreType.Box:
                if (config.key == "option_罗杰的宝藏")
                    DataStatistics.Instance.recorder.AddKeyEvent("luojie");

                OptionTipsManager.Instance.OpenDialog(config, (index, itemData) =>
                {
                    // The second drop table is used only when the player supplies the item named
                    // by arg_item and the config defines at least two drop tables. Otherwise the
                    // first table is used. Any habits the drop yields are added to the current
                    // character.
                    if (index == 1) //开启
                    {
                        Dictionary<c_Item, int> drop;
                        Dictionary<c_HabitWithLevel, int> habit;
                        if (itemData != null && config.arg_drop.Count > 1 && itemData.config == config.arg_item)
                        {
                            ConfigExtend.Drop(config.arg_drop[1], out drop, out habit);
                            OpenBoxManager.Instance.Open(drop, SuperConfig.ConfigDataBase<c_Language>.Get("text_获得物品").ToString(), config.arg_drop[1].lv);
                        }
                        else
                        {
                            ConfigExtend.Drop(config.arg_drop[0], out drop, out habit);
                            OpenBoxManager.Instance.Open(drop, SuperConfig.ConfigDataBase<c_Language>.Get("text_获得物品").ToString(), config.arg_drop[0].lv);
                        }

                        foreach (var keyValuePair in habit)
                        {
                            Debug.Log(string.Format("<color=yellow>获得恶习：{0},{1}个</color>", keyValuePair.Key, keyValuePair.Value));
                            ExploreCharacerManager.Instance.CurrentCha.habitContainer.AddHabit(keyValuePair.Key, keyValuePair.Value);
                        }

                        // Same closing order as the other branches: spend time, run the option's
                        // execute hooks, store the slot's next option, then fade out. Outtro's
                        // rebuild reads that stored option, so it must be saved first.
                        Daily.Instance.TimePass(config.time_cost);
                        ConfigExtend.OnExecute(config, pos);
                        OptionDataMgr.Instance.CreateOptionWithExecute(pos);
                        FadeOut();
                    }
                });

                break;
            case e_ExploreType.Mine:
                // Random.Range on ints leaves out its upper bound; one more lets the maximum be drawn.
                var count = Random.Range(config.arg_int[0], config.arg_int[1] + 1);
                MineManager.Instance.AddMine(config.arg_mine, count);
                MsgBox.Instance.Notice("text_获得矿藏", null,
                    s => s.Replace("%mineType%", c_Language._(config.arg_mine.ToString())).Replace("%mineNum%", count.ToString()));
                Daily.Instance.TimePass(config.time_cost);
                ConfigExtend.OnExecute(config, pos);
                OptionDataMgr.Instance.CreateOptionWithExecute(pos);
                FadeOut();
                break;
            case e_ExploreType.AddState:
                // With the Help flag, arg_bool chooses between showing the effect on every hero
                // box and showing it only on the current hero's box.
                StoreManager.Instance.storeExplore.AddBattleState(config, ExploreCharacerManager.Instance.CurrentCha);

                if (config.target_select.HasFlag(e_TargetSelect.Help))
                {
                    if (config.arg_bool)
                        foreach (var heroBox in ExploreCharacerManager.Instance.heroBox)
                            EffectOnHero(heroBox);
                    else
                        EffectOnHero(ExploreCharacerManager.Instance.CurrentHeroBox);
                }

                Daily.Instance.TimePass(config.time_cost);
                ConfigExtend.OnExecute(config, pos);
                OptionDataMgr.Instance.CreateOptionWithExecute(pos);
                FadeOut();
                break;
            case e_ExploreType.Passing:
                Daily.Instance.TimePass(config.time_cost);
                ConfigExtend.OnExecute(config, pos);
                OptionDataMgr.Instance.CreateOptionWithExecute(pos);
                FadeOut();
                break;
            case e_ExploreType.Rocks:
                OptionTipsManager.Instance.OpenDialog(config, (index, itemData) =>
                {
                    if (index == 1)
                    {
                        // Without the required item the time cost is multiplied by arg_int[0]. For
                        // example, a time_cost of 2 and arg_int[0] = 3 pass 6.
                        if (itemData == null || itemData.config != config.arg_item)
                        {
                            Daily.Instance.TimePass(config.time_cost * config.arg_int[0]);
                        }
                        else
                        {
                            Daily.Instance.TimePass(config.time_cost);
                        }

                        ConfigExtend.OnExecute(config, pos);
                        OptionDataMgr.Instance.CreateOptionWithExecute(pos);
                        FadeOut();
                    }
                });
                break;
            case e_ExploreType.Property:
                // Each arg_rpn entry becomes an RPN expression. Every expression runs on every
                // selected character: all trip heroes when arg_bool is set, otherwise only the
                // current character.
                var rpnList = new List<RPN>();
                foreach (var item in config.arg_rpn)
                {
                    rpnList.Add(new RPN(item.ToArray()));
                }

                var characters = new List<Character>();


                if (config.arg_bool)
                {
                    characters.AddRange(StoreManager.Instance.GetTripHero());
                    foreach (var heroBox in ExploreCharacerManager.Instance.heroBox)
                        EffectOnHero(heroBox);
                }
                else
                {
                    characters.Add(ExploreCharacerManager.Instance.CurrentCha);
                    EffectOnHero(ExploreCharacerManager.Instance.CurrentHeroBox);
                }

                foreach (Character character in characters)
                {
                    foreach (var rpn in rpnList)
                    {
                        rpn.Execute(character, null);
                    }
                }

                Daily.Instance.TimePass(config.time_cost);
                ConfigExtend.OnExecute(config, pos);
                OptionDataMgr.Instance.CreateOptionWithExecute(pos);
                FadeOut();
                break;
            case e_ExploreType.Waste:
                Daily.Instance.TimePass(config.time_cost);
                ConfigExtend.OnExecute(config, pos);
                OptionDataMgr.Instance.CreateOptionWithExecute(pos);
                FadeOut();
                break;
            case e_ExploreType.Dialog:
                // Dialog options neither create a next option nor fade out. The card stays in
                // place and the dialog manager takes over.
                Daily.Instance.TimePass(config.time_cost);
                ConfigExtend.OnExecute(config, pos);

                DialogMgr.Instance.Init(config.arg_dialog);

                break;
            case e_ExploreType.Door:
                // Door options leave the exploration through ExploreManager.BackToCity after
                // running their hooks.
                Daily.Instance.TimePass(config.time_cost);
                ConfigExtend.OnExecute(config, pos);
                ExploreManager.BackToCity();
              
                break;
        }
    }

    /// <summary>
    /// arg_string[0], when present and non-empty, names the effect prefab. It is attached to the
    /// hero box's first child and destroyed when the timer fires.
    /// </summary>
    private void EffectOnHero(HeroBoxBottom heroBox)
    {
        if (config.arg_string != null && config.arg_string.Count > 0 && !string.IsNullOrEmpty(config.arg_string[0]))
        {
            var effect = SuperResource.GetInstance(config.arg_string[0]);
            SuperTool.SetParentReset(effect.transform, heroBox.transform.GetChild(0));
            SuperTimer.SetTimer(() =>
            {
                if (effect != null)
                    Destroy(effect);
            }, 3);
        }
    }

    /// <summary>
    /// Cancel skips the cantClick check. It replaces the slot through the discard path, so no time
    /// is spent and no execute hooks run.
    /// </summary>
    public void OnCancel()
    {
        if (Locked)
        {
            lockAni.SetBool("ani", true);
            return;
        }

        OptionDataMgr.Instance.CreateOptionWithDiscard(pos);
        FadeOut();
    }
}
