/*
 * Drives the tavern page, where the player inspects heroes, slots soul modules, learns or forgets
 * talents and dismisses heroes. Open resets to the first tab and rebuilds the hero list, whose
 * first box is clicked a frame later. That click raises the hero-select message, which rebuilds
 * the soul block, standby modules, properties, talents and sale item. The listeners registered in
 * OnEnable, and the learn and forget buttons, recompute leftSoul and the costEnough and lvEnough
 * flags that OnLearnClick checks. Hero properties are redrawn by a coroutine named "TavernaPage",
 * which is stopped before each restart so only one run is pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LegendWarProConfigCenter;
using SuperConfig;
using SuperUI;
using UnityEngine;
using UnityEngine.UI;

public class TavernaPage : MonoBehaviour
{
    public Transform heroPos;
    public Transform soulBlock;
    public Transform modelDownPos;
    public Transform modelUpPos;

    public Text heroNum;

    public Transform dragArea;
    public Text pageText;
    /// <summary>
    /// Two standby slots. Index 0 is filled by Drop1 and index 1 by Drop2, matching standbyLanders
    /// and the slot index given to SetStandby.
    /// </summary>
    private readonly SoulModuleObject[] standbyObj = new SoulModuleObject[2];

    public Transform characterProperty;

    public Text jin;
    public Text po;
    public Text hun;
    public List<SoulModelLander> standbyLanders;

    public SuperToggleGroup group;
    public GameObject[] pages;
    public int pageIndex;

    public Transform talentPos;
    public ProgressBar[] progressBar;
    public Text[] souls;
    public Text talentName;
    public Transform talentIcon;
    public Text talentDesc;
    public Text reqireLv;
    public Text[] talentCost;

    public SuperButton bt_learn;
    public SuperButton bt_forget;
    public SuperButton bt_fireHero;

    public BagGird itemSale;

    /// <summary>
    /// Remaining spirit, vigor and soul points, in that order, after the costs of the selected
    /// hero's learned talents. RefreshTotleSoul fills it and then passes it to Talent.CheckPlus.
    /// </summary>
    private int[] leftSoul = new int[3];

    private static TavernaPage _instance;

    /// <summary>
    /// Inventory items of soul-module type, in inventory order. A module bound to the hero is set
    /// to null here rather than removed, so the other modules keep their page positions.
    /// </summary>
    private readonly List<StoreItem> storeModules = new List<StoreItem>();

    /// <summary>
    /// Set by RefreshTotleSoul. With a talent selected, it says whether that talent's due cost fits
    /// in leftSoul. With none selected, it says whether the learned talents stay within the hero's
    /// maxima.
    /// </summary>
    private bool costEnough;
    private readonly List<StoreItem> allItem = new List<StoreItem>();
    /// <summary>
    /// Only updated by RefreshTotleSoul when a talent is selected.
    /// </summary>
    private bool lvEnough;
    private int page;
    private const int PageItemCount = 6;

    public static TavernaPage Instance
    {
        get { return _instance; }
    }

    private void Awake()
    {
        // Unity's overloaded == treats a destroyed object as null, so a destroyed earlier page
        // does not block this one from becoming the instance.
        if (_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning("出现多个对象\nError@" + typeof (TavernaPage));
            Destroy(gameObject);
            return;
        }
        _instance = GetComponent<TavernaPage>();
    }

    public void Open()
    {
        // Starts with no hero chosen; CreateHero then clicks the first hero box one frame later.
        HeroBoxInHall.Selected = null;
        RefreshPage1();
    }

    private void RefreshPage1()
    {
        group.TurnOnByIndex = 0;
        ChangeToPage(0);
        SuperTool.Clear(soulBlock);
        bt_learn.gameObject.SetActive(true);
        bt_forget.gameObject.SetActive(false);
        // Learning stays disabled until a talent is clicked.
        bt_learn.ButtonState = SupperButtonState.Failure;
        CreateHero();
        CreateSoulModule();
        SuperTool.Clear(talentPos);
        RefreshTotleSoul(null);
        RefreshTalentInf(null, null);
        // Shows alive heroes over the first entry of max_hero_num, for example "3/8".
        heroNum.text = StoreManager.Instance.GetAliveHero().Count + "/" +
                       ConfigDataBase<c_Parameters>.First.max_hero_num[0];
    }

    /// <summary>
    /// Copies each lander's bound module, or null for an empty lander, into the selected hero's
    /// standby slot with the same index.
    /// </summary>
    private IEnumerator WaitAndSetStandby()
    {
        yield return SuperTimer.WaitFrame(1);
        for (int a = 0; a < standbyLanders.Count; a++)
        {
            SoulModule module = standbyLanders[a].Bind == null ? null : standbyLanders[a].Bind.module;
            HeroBoxInHall.Selected.character.SetStandby(module, a);
        }
    }

    private void OnEnable()
    {
        var messenger = new MessengerBulider(this);
        #region HeroBox点击

        messenger.AddListener<HeroBoxInHall>(MSG_BuildingPage.HeroBoxSelect,
            boxInHall =>
            {
                // The previous hero's soul block and standby objects are removed before the newly
                // selected hero's are built.
                SuperTool.Clear(soulBlock);
                InitStandby();
                if (boxInHall != null)
                {
                    //INSTAN
                    GameObject go = SuperResource.GetInstance("脑洞");
                    SuperTool.SetParentReset(go.transform, soulBlock, 0f, true);
                    SoulBlocker blocker = go.GetComponent<SoulBlocker>();
                    // Built from the hero's stored blocker config key. While dragging, a module
                    // sits under dragArea, and afterwards it returns under modelUpPos.
                    blocker.Init(ConfigDataBase<c_SoulBlock>.Get(boxInHall.storeHero.storeBlocker.soulBlockConfigKey));
                    blocker.SoulBlockStartDrag = smo => { smo.transform.SetParent(dragArea); };
                    blocker.SoulBlockEndDrag = smo => { smo.transform.SetParent(modelUpPos); };
                    //ENDINSTAN
                    blocker.Store = boxInHall.storeHero.storeBlocker;
                    bt_fireHero.ButtonState = boxInHall.storeHero.state == HeroState.OnExplore
                        ? SupperButtonState.Normal
                        : SupperButtonState.Failure;
                }
                else
                {
                    bt_fireHero.ButtonState = SupperButtonState.Failure;
                    // With no hero selected, only the fire button changes; the other panels keep
                    // their current contents.
                    return;
                }
                // Stopping the named run first means only the latest selection's properties are
                // drawn.
                SuperTimer.CoroutineStop("TavernaPage", CoroutineStopMode.Normal);
                SuperTimer.CoroutineStart(RefreshHeroProperty(), "TavernaPage");
                RefreshTalent(boxInHall);
                RefreshTotleSoul(boxInHall.character);
                bt_learn.gameObject.SetActive(true);
                bt_forget.gameObject.SetActive(false);
                bt_learn.ButtonState = SupperButtonState.Failure;
                RefreshItemSale(boxInHall.character);
            },0);

        #endregion

        #region 魂块和标签绑定
        messenger.AddListener<SoulModuleObject, IModulReceiver>("MSG_ModuleBind", (moduleObject, receiver) =>
        {//到(register&&update）后执行
            //因为register在unregister后会执行，而bind执行时调用GetComponent会报错，因为叫后一帧执行该方法
            SuperTimer.CoroutineStart(WaitAndSetStandby());

            //判断是否为背包中的item，移除它
            int ind = storeModules.FindIndex(item => item == moduleObject.module.Store);
            if (ind >= 0)
            {
                BagManager.Instance.GetBag("inventory").RemoveItem(moduleObject.module.Store, false);
                storeModules[ind] = null;
            }
            SuperTimer.CoroutineStop("TavernaPage", CoroutineStopMode.Normal);//这里会有一个顺序问题，因为到这里时魂块已经脱离模块，因此刷新时降不会计算它的东西
            SuperTimer.CoroutineStart(RefreshHeroProperty(), "TavernaPage");
            // Properties are recomputed before RefreshTotleSoul so that the soul maxima and
            // costEnough reflect the changed modules.
            HeroBoxInHall.Selected.character.RefreshPro();
            RefreshTotleSoul(HeroBoxInHall.Selected.character);

            if (!costEnough)
            {//移除魂块后会魂量不够，那么需要忘记天赋
                HeroBoxInHall.Selected.character.ForgetModel();
            }

            HeroBoxInHall.Selected.character.RefreshSkill();
            },10);
        #endregion

        //click
        #region Talent点击
        messenger.AddListener<Talent>(MSG_Talent.Click, talent =>
        {
            // Talent clicks are ignored on the property tab (page 0).
            if (pageIndex <= 0)
            {
                return;
            }
            talent.IsSelect = true;
            RefreshTalentInf(talent.config, HeroBoxInHall.Selected.character.config.GetPlayer().skill_tree);
            StoreHero store = HeroBoxInHall.Selected.storeHero;
            int[] cost;
            // Finds the talent's position in the hero's skill tree. An activeTalent list shorter
            // than that index counts the talent as not learned.
            int index = ConfigExtend.FindSkill(ConfigDataBase<c_PlayerUnit>.Get(store.configKey).skill_tree,
                talent.config, out cost);
            if (index >= 0)
            {
                bool active = false;
                if (index < store.activeTalent.Count)
                {
                    active = store.activeTalent[index];
                }
                // A learned talent offers Forget, and an unlearned one offers Learn.
                if (active)
                {
                    bt_forget.gameObject.SetActive(true);
                    bt_learn.gameObject.SetActive(false);
                    bt_forget.ButtonState = SupperButtonState.Normal;
                }
                else
                {
                    bt_learn.gameObject.SetActive(true);
                    bt_forget.gameObject.SetActive(false);
                    bt_learn.ButtonState = SupperButtonState.Normal;
                }
            }
            else
            {
                throw new ArgumentException("发生一个理论上不可能的错误...");
            }
            // Recomputed so that costEnough and lvEnough describe the newly selected talent.
            RefreshTotleSoul(HeroBoxInHall.Selected.character);
        }, 0);
        #endregion
    }

    private void OnDisable()
    {
        MessengerBulider.DisposeWith(this, MessengerMode.DONT_REQUIRE_LISTENER);
    }

    /// <summary>
    /// Creates one box per alive hero. The first box is clicked on the next frame so that the
    /// selection message arrives after all boxes exist. With no alive heroes, no hero ends up
    /// selected.
    /// </summary>
    private void CreateHero()
    {
        SuperTool.Clear(heroPos);
        HeroBoxInHall.Selected = null;
        HeroBoxInHall first = null;
        List<Character> aliveHero = StoreManager.Instance.GetAliveHero();
        for (int a = 0; a < aliveHero.Count; a++)
        {
            Character character = aliveHero[a];
            GameObject go = SuperResource.GetInstance("英雄框(招募)");
            SuperTool.SetParentLocal(go.transform, heroPos);
            HeroBoxInHall box = go.GetComponent<HeroBoxInHall>();
            box.Init(character, null);
            if (a == 0)
            {
                first = box;
            }
        }
        if (first != null)
        {
            SuperTimer.SetFramer(() => first.OnClick(), 1);
        }
    }

    //魂块赋予了英雄属性，因此魂块需要在属性他之前更新
    private IEnumerator RefreshHeroProperty()
    {
        //一帧更新不完,所以下一帧刷新
        yield return SuperTimer.WaitFrame(2);

        // Old rows are cleared even when no hero is selected, which leaves the property list
        // empty.
        SuperTool.Clear(characterProperty);
        if (HeroBoxInHall.Selected == null)
        {
            yield break;
        }
        var character = HeroBoxInHall.Selected.character;
        if (character == null)
        {
            yield break;
        }

        bt_fireHero.ButtonState = character.storeHero.state == HeroState.OnExplore
            ? SupperButtonState.Normal
            : SupperButtonState.Failure;

        jin.text = character.GetProperty(e_GameProperty.Spirit, true).ToString("F0");
        po.text = character.GetProperty(e_GameProperty.Vigor, true).ToString("F0");
        hun.text = character.GetProperty(e_GameProperty.Soul, true).ToString("F0");
        // Each CreatePair appends a row, so the order of these calls is the display order.
        CreatePair().Init(c_Language._("CurrentHp"), string.Format("{0:F0}", character.GetProperty(e_GameProperty.MaxHp, true)));
        CreatePair().Init(c_Language._("CurrentMp"), string.Format("{0:F0}", character.GetProperty(e_GameProperty.MaxMp, true)));

        CreatePair().Init(c_Language._("BaseDamage"), character.GetProperty(e_GameProperty.BaseDamage, true).ToString("F0")); //基础攻击力
        CreatePair().Init(c_Language._("Physical"), character.GetProperty(e_GameProperty.Physical, true).ToString("F0")); //物理强度
        CreatePair().Init(c_Language._("Magic"), character.GetProperty(e_GameProperty.Magic, true).ToString("F0")); //魔法强度
        CreatePair().Init(c_Language._("Defense"), character.GetProperty(e_GameProperty.Defense, true).ToString("F0")); //防御
        CreatePair().Init(c_Language._("Resistance"), character.GetProperty(e_GameProperty.Resistance, true).ToString("F0")); //抗性
        CreatePair().Init(c_Language._("Lucky"), character.GetProperty(e_GameProperty.Lucky, true).ToString("F0")); //幸运
        CreatePair().Init(c_Language._("Speed"), character.GetProperty(e_GameProperty.Speed, true).ToString("F0")); // 速度
        CreatePair().Init(c_Language._("MoveCost"), character.GetProperty(e_GameProperty.MoveCost, true).ToString("F0")); //移动消耗
        CreatePair().Init(c_Language._("Vision"), character.GetProperty(e_GameProperty.Vision, true).ToString("F0")); // 视野
    }

    /// <summary>
    /// Rebuilds one talent node per skill in the hero's tree. Any missing activeTalent entries are
    /// added as false and Change is set. A non-negative select is a skill-tree index to select
    /// again after the rebuild.
    /// </summary>
    private void RefreshTalent(HeroBoxInHall boxInHall, int select = -1)
    {
        SuperTool.Clear(talentPos);
        // The cleared nodes stay listed until the end of the frame; the new ones follow them.
        int first = Talent.talents.Count;
        if (boxInHall != null)
        {
            c_PlayerUnit player = boxInHall.character.config.GetPlayer();
            StoreHero stroeHero = boxInHall.storeHero;
            for (int a = 0; a < player.skill_tree.skills.Count; a++)
            {
                GameObject go = SuperResource.GetInstance("天赋点");
                Talent talent = go.GetComponent<Talent>();
                if (stroeHero.activeTalent.Count <= a)
                {//初始化新的启动状态
                    stroeHero.activeTalent.Add(false);
                    stroeHero.Change = true;
                }
                talent.Init(player.skill_tree.skills[a], boxInHall.character, player.skill_tree.reqire_level[a],
                    stroeHero.activeTalent[a]);
                talent.cost = player.skill_tree.cost[a].ToArray();
                SuperTool.SetParentLocal(go.transform, talentPos);
            }
        }
        if (select > -1)
        {
            // For example, with 4 cleared nodes still listed and select 2, AutoSelect(6) picks the
            // third new node.
            Talent.AutoSelect(first + select);
        }
        else
        {
            // Without a selection, the detail panel is emptied.
            SuperTool.Clear(talentIcon);
            talentName.text = "";
            talentDesc.text = "";
            foreach (Text t in talentCost)
            {
                t.text = "";
            }
        }
    }

    /// <summary>
    /// For each soul kind, leftSoul is the hero's property value minus the summed cost of learned
    /// talents. For example, Spirit 10 with learned costs 3 and 4 leaves 3, shown as "3/10" with
    /// the bar at 0.3. A null character shows "--" and empty bars.
    /// </summary>
    private void RefreshTotleSoul(Character character)
    {
        if (character == null)
        {
            foreach (ProgressBar bar in progressBar)
            {
                bar.SetPercent(0);
            }
            foreach (Text t in souls)
            {
                t.text = "--";
            }
        }
        else
        {
            // The cast truncates fractional property values.
            int maxSpiritSoul = (int) character.GetProperty(e_GameProperty.Spirit, true);
            int maxVigorSoul = (int) character.GetProperty(e_GameProperty.Vigor, true);
            int maxSoulSoul = (int) character.GetProperty(e_GameProperty.Soul, true);

            int initSpirit = 0;
            int initVigor = 0;
            int initSoul = 0;
            c_SkillTree tree = character.config.GetPlayer().skill_tree;
            StoreHero stroeHero = character.storeHero;
            for (int a = 0; a < tree.skills.Count; a++)
            {
                if (a >= stroeHero.activeTalent.Count)
                {//初始化新的启动状态
                    stroeHero.activeTalent.Add(false);
                    stroeHero.Change = true;
                }
                if (stroeHero.activeTalent[a])
                {
                    initSpirit += tree.cost[a][0];
                    initVigor += tree.cost[a][1];
                    initSoul += tree.cost[a][2];
                }
            }

            leftSoul[0] = maxSpiritSoul - initSpirit;
            leftSoul[1] = maxVigorSoul - initVigor;
            leftSoul[2] = maxSoulSoul - initSoul;

            //文本
            souls[0].text = string.Format("{0}/{1}", leftSoul[0], maxSpiritSoul);
            souls[1].text = string.Format("{0}/{1}", leftSoul[1], maxVigorSoul);
            souls[2].text = string.Format("{0}/{1}", leftSoul[2], maxSoulSoul);

            //进度条
            progressBar[0].SetPercent(maxSpiritSoul <= 0 ? 0 : ((float) leftSoul[0] / maxSpiritSoul));
            progressBar[1].SetPercent(maxVigorSoul <= 0 ? 0 : ((float) leftSoul[1] / maxVigorSoul));
            progressBar[2].SetPercent(maxSoulSoul <= 0 ? 0 : ((float) leftSoul[2] / maxSoulSoul));

            if (Talent.Select != null)
            {
                // The level label is shown only when the hero's level is below the talent's
                // required level.
                lvEnough = HeroBoxInHall.Selected.character.Level >= Talent.Select.reqireLv;
                reqireLv.color = Color.red;
                reqireLv.text = c_Language._("text_lv_limit").Replace("%lv%", Talent.Select.reqireLv.ToString());
                reqireLv.gameObject.SetActive(!lvEnough);

                int[] cost;
                int index =
                    ConfigExtend.FindSkill(
                        ConfigDataBase<c_PlayerUnit>.Get(HeroBoxInHall.Selected.storeHero.configKey).skill_tree,
                        Talent.Select.config,
                        out cost);
                if (index < 0)
                {
                    throw new ArgumentException("发生一个理论上不可能的错误...");
                }
                // An already learned talent's cost is paid out of leftSoul already.
                int[] due = Talent.Select.Active ? new int[cost.Length] : cost;
                costEnough = true;
                // For example, an unlearned cost {2,0,1} against leftSoul {1,5,5} makes costEnough
                // false and turns only the first cost red. For a learned talent, due is all zero,
                // so only a negative leftSoul fails, and the text stays white.
                if (due[0] > leftSoul[0])
                {
                    costEnough = false;
                    if (Talent.Select.Active)
                    {
                        talentCost[0].color = Color.white;
                    }
                    else
                    {
                        talentCost[0].color = Color.red;
                    }
                }
                else
                {
                    talentCost[0].color = Color.white;
                }
                if (due[1] > leftSoul[1])
                {
                    costEnough = false;
                    if (Talent.Select.Active)
                    {
                        talentCost[1].color = Color.white;
                    }
                    else
                    {
                        talentCost[1].color = Color.red;
                    }
                }
                else
                {
                    talentCost[1].color = Color.white;
                }
                if (due[2] > leftSoul[2])
                {
                    costEnough = false;
                    if (Talent.Select.Active)
                    {
                        talentCost[2].color = Color.white;
                    }
                    else
                    {
                        talentCost[2].color = Color.red;
                    }
                }
                else
                {
                    talentCost[2].color = Color.white;
                }
            }
            else
            {
                costEnough = true;
                reqireLv.gameObject.SetActive(false);
                // Any learned-talent total above its maximum, meaning a negative leftSoul, clears
                // costEnough. The module-bind listener then makes the hero forget talents.
                if (initSpirit > maxSpiritSoul || initVigor > maxVigorSoul || initSoul > maxSoulSoul)
                {
                    costEnough = false;
                }
            }
        }
        // The talent nodes receive the remaining points after every refresh.
        Talent.CheckPlus(leftSoul);
    }

    /// <summary>
    /// Shows the container's name, description, icon and three costs, or clears the panel for null.
    /// Costs are read from the skill tree row at the container's position, and the method throws if
    /// the container is not in the tree.
    /// </summary>
    private void RefreshTalentInf(c_SkillContainer container, c_SkillTree skillTree)
    {
        SuperTool.Clear(talentIcon);
        if (container == null)
        {
            talentName.text = "";
            talentDesc.text = "";
            foreach (Text t in talentCost)
            {
                t.text = "";
            }
            return;
        }
        talentName.text = container.name.ToString();
        talentDesc.text = container.desc.ToString();
        GameObject icon = SuperResource.GetInstance(container.icon);
        SuperTool.SetParentLocal(icon.transform, talentIcon);
        // The container is matched by reference.
        int index = skillTree.skills.FindIndex(s => s == container);
        if (index < 0)
        {
            throw new ArgumentException();
        }
        talentCost[0].text = skillTree.cost[index][0].ToString("F0");
        talentCost[1].text = skillTree.cost[index][1].ToString("F0");
        talentCost[2].text = skillTree.cost[index][2].ToString("F0");
    }

    private void RefreshItemSale(Character character)
    {
        // The slot is locked and emptied first, so a hero without an item_sale config shows an
        // empty slot.
        itemSale.Locked = true;
        itemSale.DestroyItem();
        c_ItemSale config = character != null ? character.config.GetPlayer().item_sale : null;
        if (config == null)
        {
            return;
        }
        Item item = SuperResource.GetInstance("bag_item").GetComponent<Item>();
        // A temporary item is made from the first id in the sale config.
        ItemData data = ItemData.CreateTempData(config.item[0], 1, 0);
        item.Init(data);
        itemSale.Item = item;
    }

    /// <summary>
    /// Adds one property row under characterProperty and returns its ProPair for Init.
    /// </summary>
    private ProPair CreatePair()
    {
        GameObject go = SuperResource.GetInstance("ProPair");
        SuperTool.SetParentLocal(go.transform, characterProperty);
        return go.GetComponent<ProPair>();
    }

    /// <summary>
    /// Destroys the current standby objects and recreates one for each non-empty standby slot of
    /// the selected hero. Each new object starts inactive under modelUpPos, is bound to the lander
    /// with the same index, and is shown by InitModule two frames later.
    /// </summary>
    private void InitStandby()
    {
        if (HeroBoxInHall.Selected == null)
        {
            return;
        }
        for (int a = 0; a < standbyObj.Length; a++)
        {
            //移除原有魂块，停止协程
            if (standbyObj[a] != null)
            {
                Destroy(standbyObj[a].gameObject);
                standbyObj[a] = null;
            }

            //移除魂块后调用魂块detech以及背包从魂块赋于的物体回调函数的解绑操作，这样才可不回调直接销毁魂块
            //重新创建魂块
            SoulModule sm = HeroBoxInHall.Selected.character.GetStandby(a);
            if (sm != null)
            {
                //INSTAN
                var model = SuperResource.GetInstance("魂块");
                model.SetActive(false);
                SuperTool.SetParentLocal(model.transform, modelUpPos);
                var smo = model.GetComponent<SoulModuleObject>();
                standbyObj[a] = smo;
                standbyLanders[a].Bind = smo;
                smo.OnStartDrag = () => { smo.transform.SetParent(dragArea); };
                // A dropped module that no receiver took goes back under modelDownPos, and
                // otherwise under modelUpPos.
                smo.OnEndDrag = () => { smo.transform.SetParent(smo.receiver == null ? modelDownPos : modelUpPos); };
                //ENDINSTAN

                SuperTimer.CoroutineStart(InitModule(smo, sm));
            }
        }
    }

    /// <summary>
    /// Snapshots the inventory, keeps only the soul-module items and shows the first page.
    /// </summary>
    private void CreateSoulModule()
    {
        storeModules.Clear();
        allItem.Clear();
        allItem.AddRange(BagManager.Instance.GetBag("inventory").GetAllItem(false));
        foreach (StoreItem item in allItem)
        {
            if (item.GetConfig().item_type == e_ItemType.SoulModule)
            {
                storeModules.Add(item);
            }
        }
        page = 0;
        ShowPage(page);
    }

    public void ShowPage(int page)
    {
        // The page count is (n - 1) / 6 + 1. With 13 modules this gives 3, and with none, integer
        // division gives 0 + 1, showing "1/1".
        pageText.text = string.Format("{0}/{1}", page + 1, (storeModules.Count - 1)/PageItemCount+1);
        SuperTool.Clear(modelDownPos);
        int index = -1;
        // Covers slots page*6 through page*6+5 and stops early at the end of the list.
        for (int moduleInd = page*PageItemCount; moduleInd < (page + 1)*PageItemCount; moduleInd++)
        {
            if (moduleInd >= storeModules.Count)
            {
                break;
            }
            // Null slots still advance the index, so each module keeps a fixed x position within
            // its page.
            index++;
            if (storeModules[moduleInd] != null)
            {
                //INSTAN
                GameObject model = SuperResource.GetInstance("魂块");
                model.SetActive(false);
                SuperTool.SetParentReset(model.transform, modelDownPos, 0f, true);
                // x is index*1.7 - 2.1, so slot 0 is at -2.1 and slot 5 at 6.4.
                model.transform.position = SuperTool.SetX(model.transform.position, index*1.7f - 2.1f);
                SoulModuleObject smo = model.GetComponent<SoulModuleObject>();
                smo.OnStartDrag = () => { smo.transform.SetParent(dragArea); };
                smo.OnEndDrag = () => { smo.transform.SetParent(smo.receiver == null ? modelDownPos : modelUpPos); };
                //ENDINSTAN

                SuperTimer.CoroutineStart(InitModule(model.transform.position, smo, storeModules[moduleInd]));
            }
        }
    }

    /// <summary>
    /// Clamps the target page to the range 0 through lastPage. For example, with 13 modules
    /// lastPage is 2, and adding 1 on page 2 clamps back to 2 and returns without redrawing.
    /// </summary>
    public void NextPage(int add)
    {
        int index = page + add;
        int lastPage = (storeModules.Count - 1)/PageItemCount;
        if (index < 0)
        {
            index = 0;
        }
        else if (index > lastPage)
        {
            index = lastPage;
        }
        if (index == page)
        {
            return;
        }
        ShowPage(page = index);
    }

    /// <summary>
    /// Requires a selected hero and talent. It relies on the costEnough and lvEnough values from
    /// the latest RefreshTotleSoul, checking the soul cost before the level.
    /// </summary>
    public void OnLearnClick()
    {
        if (HeroBoxInHall.Selected == null || Talent.Select == null)
        {
            return;
        }
        StoreHero storeHero = HeroBoxInHall.Selected.storeHero;
        int[] cost;
        int index =
            ConfigExtend.FindSkill(
                ConfigDataBase<c_PlayerUnit>.Get(storeHero.configKey).skill_tree,
                Talent.Select.config,
                out cost);
        if (!costEnough)
        {
            Tip.Instance.Tips("tip_soul_not_enough");
            return;
        }
        if (!lvEnough)
        {
            Tip.Instance.Tips("tip_lv_not_enough");
            return;
        }
        storeHero.activeTalent[index] = true;
        storeHero.Change = true;
        // Passing index selects the same talent again, so its detail panel and flags are
        // recomputed.
        RefreshTalent(HeroBoxInHall.Selected, index);
        RefreshTotleSoul(HeroBoxInHall.Selected.character);
        HeroBoxInHall.Selected.character.RefreshSkill();
    }

    /// <summary>
    /// Marks the selected talent as not learned, then rebuilds the talents, souls and skills in the
    /// same order as OnLearnClick.
    /// </summary>
    public void OnForgetClick()
    {
        if (HeroBoxInHall.Selected == null)
        {
            return;
        }
        StoreHero storeHero = HeroBoxInHall.Selected.storeHero;
        int[] cost;
        int index =
            ConfigExtend.FindSkill(ConfigDataBase<c_PlayerUnit>.Get(storeHero.configKey).skill_tree, Talent.Select.config,
                out cost);
        if (index < 0)
        {
            throw new ArgumentException("发生一个理论上不可能的错误...");
        }
        storeHero.activeTalent[index] = false;
        storeHero.Change = true;
        RefreshTalent(HeroBoxInHall.Selected, index);
        RefreshTotleSoul(HeroBoxInHall.Selected.character);
        HeroBoxInHall.Selected.character.RefreshSkill();
    }

    /// <summary>
    /// The module is initialised while its object is inactive. Two frames later, the position
    /// computed in ShowPage is applied again and the object is shown.
    /// </summary>
    private IEnumerator InitModule(Vector3 pos, SoulModuleObject smo, StoreItem item)
    {
        smo.Init(new SoulModule(item), false);
        yield return SuperTimer.WaitFrame(2);
        smo.transform.position = pos;
        smo.gameObject.SetActive(true);
    }

    private IEnumerator InitModule(SoulModuleObject smo, SoulModule sm)
    {
        smo.Init(sm, false);
        yield return SuperTimer.WaitFrame(2);
        smo.gameObject.SetActive(true);
    }

    /// <summary>
    /// Records the object so that the next InitStandby destroys it.
    /// </summary>
    private void ToHeroStandby(int index, SoulModuleObject smo)
    {
        HeroBoxInHall.Selected.character.SetStandby(smo.module, index);
        standbyObj[index] = smo;
    }

    /// <summary>
    /// Drop target for standby slot 0.
    /// </summary>
    public void Drop1(SuperDrag sd)
    {
        SoulModuleObject smo = sd.GetComponent<SoulModuleObject>();
        ToHeroStandby(0, smo);
    }

    /// <summary>
    /// Drop target for standby slot 1.
    /// </summary>
    public void Drop2(SuperDrag sd)
    {
        SoulModuleObject smo = sd.GetComponent<SoulModuleObject>();
        ToHeroStandby(1, smo);
    }

    /// <summary>
    /// Activates only the page at index. Tab 0 restarts the property coroutine. Tab 1 refreshes
    /// souls, talents and the sale item, or clears souls and the sale item when no hero is
    /// selected.
    /// </summary>
    public void ChangeToPage(int index)
    {
        pageIndex = index;
        for (int a = 0; a < pages.Length; a++)
        {
            pages[a].SetActive(a == index);
        }
        if (index == 0)
        {
            SuperTimer.CoroutineStop("TavernaPage", CoroutineStopMode.Normal);
            SuperTimer.CoroutineStart(RefreshHeroProperty(), "TavernaPage");
        }
        else if (index == 1)
        {
            if (HeroBoxInHall.Selected == null)
            {
                RefreshTotleSoul(null);
                RefreshItemSale(null);
                return;
            }
            RefreshTotleSoul(HeroBoxInHall.Selected.character);
            RefreshTalent(HeroBoxInHall.Selected);
            RefreshItemSale(HeroBoxInHall.Selected.character);
        }
    }

    /// <summary>
    /// Refuses while one or fewer heroes are alive. After confirmation, it removes the hero
    /// selected at that moment and rebuilds the first tab.
    /// </summary>
    public void FireHero()
    {
        if (HeroBoxInHall.Selected == null)
        {
            return;
        }
        if (StoreManager.Instance.GetAliveHero().Count <= 1)
        {
            Tip.Instance.Tips("tip_无法解雇");
            return;
        }
        MsgBox.Instance.AskWithWarning(
            "text_解雇提示",
            () =>
            {
                StoreManager.Instance.RemoveHero(HeroBoxInHall.Selected.character);
                RefreshPage1();
            });
    }
}
