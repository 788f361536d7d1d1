/*
 * Fills the hero hall page. Open builds a recruit box for each not-yet-recruited hero key, clears
 * the detail panels and the selection, and subscribes to HeroBoxSelect. Each selection message
 * updates the recruit button, soul block, sale item slot, property list, talent tree and the
 * alive/maximum hero count. Recruiting goes through the selected box's OnBuy, which runs the
 * callback set in CreateHero: that callback checks the hero cap and moves the hero from the
 * not-recruited list into the roster. OnDisable removes the listener.
 */
using System;
using System.Collections;

using LegendWarProConfigCenter;

using SuperUI;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 英雄大厅相关的脚本
/// </summary>
public class Hall : MonoBehaviour
{
    /// <summary>
    /// 招募框显示位置
    /// </summary>
    public Transform heroPos;

    /// <summary>
    /// 招募按钮
    /// </summary>
    public SuperButton recruit;

    /// <summary>
    /// 英雄数量
    /// </summary>
    public Text heroNum;

    /// <summary>
    /// 大厅等级，当前环境为固定参数
    /// </summary>
    private int hallLv;

    /// <summary>
    /// 脑洞父节点
    /// </summary>
    public Transform soulBlock;

    /// <summary>
    /// 英雄属性父节点
    /// </summary>
    public Transform propertyPos;

    /// <summary>
    /// 英雄天赋父节点
    /// </summary>
    public Transform talentPos;

    /// <summary>
    /// 草稿物品展示页面
    /// </summary>
    public BagGird itemSale;

    /// <summary>
    /// 游戏初始化设置单一实例
    /// </summary>
    private static Hall _instance;

    /// <summary>
    /// 游戏初始化设置单一实例Get
    /// </summary>
    /// <value></value>
    public static Hall Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// 游戏初始化时调用
    /// </summary>
    void Awake()
    {
        // A second live instance destroys its own GameObject and leaves the registered one in
        // place.
        if (_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning("出现多个对象\nError@" + typeof(Hall));
            GameObject.Destroy(this.gameObject);
            return;
        }

        _instance = GetComponent<Hall>();
    }

    /// <summary>
    /// 场景初始化多少次调用多少次
    /// </summary>
    public void Open()
    {
        CreateHero();

        SuperTool.Clear(talentPos);
        SuperTool.Clear(soulBlock);
        SuperTool.Clear(propertyPos);

        // Runs before the listener below is added, so the sale slot is cleared directly by the
        // next call.
        HeroBoxInHall.Selected = null;
        RefreshItemSale(null);

        // Each Open adds a listener with this page as owner, and OnDisable removes them.
        MessengerBulider builder = new MessengerBulider(this);
        builder.AddListener<HeroBoxInHall>(MSG_BuildingPage.HeroBoxSelect, (box) =>
        {
            // The soul block is cleared in both branches and rebuilt only for a real box.
            SuperTool.Clear(soulBlock);
            if (box == null)
            {
                recruit.ButtonState = SupperButtonState.Failure;
                RefreshItemSale(null);
            }
            else
            {
                recruit.ButtonState = SupperButtonState.Normal;

                GameObject go = SuperResource.GetInstance("脑洞");
                SuperTool.SetParentReset(go.transform, soulBlock);
                // The soul block config is looked up by the key stored on the hero's blocker data.
                go.GetComponent<SoulBlocker>().Init(SuperConfig.ConfigDataBase<c_SoulBlock>.Get(box.storeHero.storeBlocker.soulBlockConfigKey));

                RefreshItemSale(box.storeHero);
            }

            // Both coroutines read HeroBoxInHall.Selected, which the setter assigns before it
            // posts this message.
            SuperTimer.CoroutineStart(RefreshHeroProperty());
            SuperTimer.CoroutineStart(CreateTalent());

            // Shown as alive/max, for example "3/8".
            heroNum.text = StoreManager.Instance.GetAliveHero().Count + "/" + SuperConfig.ConfigDataBase<c_Parameters>.First.max_hero_num[hallLv];

        }, 0);

        heroNum.text = StoreManager.Instance.GetAliveHero().Count + "/" + SuperConfig.ConfigDataBase<c_Parameters>.First.max_hero_num[hallLv];
    }

    /// <summary>
    /// 刷新英雄属性值的方法，由BoxSelect回调处调用
    /// </summary>
    private IEnumerator RefreshHeroProperty()
    {
        SuperTool.Clear(propertyPos);
        // Selected is null outside the City state, so the panel then stays empty.
        if (HeroBoxInHall.Selected == null)
        {
            yield break;
        }

        // Values come from the hero's config unit, not from its stored state; "F0" rounds to whole
        // numbers, so 123.6 shows as "124".
        var pro = ConfigExtend.InitProperty(SuperConfig.ConfigDataBase<c_PlayerUnit>.Get(HeroBoxInHall.Selected.storeHero.configKey));

        CreatePair().Init(c_Language._("CurrentHp"), pro[e_GameProperty.MaxHp].ToString("F0"));
        CreatePair().Init(c_Language._("CurrentMp"), pro[e_GameProperty.MaxMp].ToString("F0"));
        CreatePair().Init(c_Language._(e_GameProperty.BaseDamage.ToString()), pro[e_GameProperty.BaseDamage].ToString("F0"));
        CreatePair().Init(c_Language._(e_GameProperty.Physical.ToString()), pro[e_GameProperty.Physical].ToString("F0"));
        CreatePair().Init(c_Language._(e_GameProperty.Magic.ToString()), pro[e_GameProperty.Magic].ToString("F0"));
        CreatePair().Init(c_Language._(e_GameProperty.Defense.ToString()), pro[e_GameProperty.Defense].ToString("F0"));
        CreatePair().Init(c_Language._(e_GameProperty.Resistance.ToString()), pro[e_GameProperty.Resistance].ToString("F0"));
        CreatePair().Init(c_Language._(e_GameProperty.Lucky.ToString()), pro[e_GameProperty.Lucky].ToString("F0"));
        CreatePair().Init(c_Language._(e_GameProperty.Speed.ToString()), pro[e_GameProperty.Speed].ToString("F0"));
        CreatePair().Init(c_Language._(e_GameProperty.MoveCost.ToString()), pro[e_GameProperty.MoveCost].ToString("F0"));
        CreatePair().Init(c_Language._(e_GameProperty.Vision.ToString()), pro[e_GameProperty.Vision].ToString("F0"));

        yield break;
    }

    /// <summary>
    /// 创建天赋的方法，由BoxSelect回调处调用
    /// </summary>
    private IEnumerator CreateTalent()
    {
        SuperTool.Clear(talentPos);
        if (HeroBoxInHall.Selected == null)
        {
            yield break;
        }

        var player = SuperConfig.ConfigDataBase<c_PlayerUnit>.Get(HeroBoxInHall.Selected.storeHero.configKey);

        c_SkillTree tree = player.skill_tree;
        // One talent node is created per skill in the tree, each initialised with false.
        for (int i = 0; i < tree.skills.Count; i++)
        {
            GameObject obj = SuperResource.GetInstance("天赋点");
            obj.GetComponent<Talent>().Init(tree.skills[i], player, false);
            SuperTool.SetParentLocal(obj.transform, talentPos);
        }
    }

    /// <summary>
    /// 创建属性标签的方法，由RefreshHeroProperty调用
    /// </summary>
    /// <returns></returns>
    private ProPair CreatePair()
    {
        GameObject obj = SuperResource.GetInstance("ProPair");
        SuperTool.SetParentLocal(obj.transform, propertyPos);
        return obj.GetComponent<ProPair>();
    }

    /// <summary>
    /// 停止激活时调用的方法
    /// </summary>
    void OnDisable()
    {
        MessengerBulider.DisposeWith(this, MessengerMode.DONT_REQUIRE_LISTENER);
    }

    /// <summary>
    /// 创建英雄方法
    /// </summary>
    private void CreateHero()
    {
        SuperTool.Clear(heroPos);
        // Boxes follow the order of notRecruitedKey.
        for (int i = 0; i < StoreManager.Instance.storeGame.notRecruitedKey.Count; i++)
        {
            GameObject obj = SuperResource.GetInstance("英雄框(招募)");
            SuperTool.SetParentLocal(obj.transform, heroPos);
            HeroBoxInHall box = obj.GetComponent<HeroBoxInHall>();
            string key = StoreManager.Instance.storeGame.notRecruitedKey[i];
            StoreHero storeHero = StoreManager.Instance.Get<StoreHero>(key);
            // key and storeHero are declared inside the loop, so each callback captures its own
            // hero.
            box.Init(storeHero, () =>
            {
                // When the number of alive heroes has reached the cap, a tip is shown and false is
                // returned, so the box stays unsold; for example, 8 alive with a cap of 8 refuses
                // the recruit.
                if (StoreManager.Instance.GetAliveHero().Count >= SuperConfig.ConfigDataBase<c_Parameters>.First.max_hero_num[hallLv])
                {
                    Tip.Instance.Tips("tip_hero_max", null);
                    return false;
                }

                // The key leaves the not-recruited list and the change is flagged before the hero
                // joins the roster.
                StoreManager.Instance.storeGame.notRecruitedKey.Remove(key);
                StoreManager.Instance.storeGame.Change = true;
                StoreManager.Instance.AddHero(storeHero).NewHero();
                return true;
            });
        }
    }

    /// <summary>
    /// 刷新草稿物品展示框的方法，由BoxSelect回调处调用
    /// </summary>
    /// <param name="store">英雄的储存信息</param>
    private void RefreshItemSale(StoreHero store)
    {
        // The slot is locked and emptied first, so a null hero or a missing sale leaves it empty.
        itemSale.Locked = true;
        itemSale.DestroyItem();

        if (store == null)
        {
            return;
        }

        c_ItemSale sale = SuperConfig.ConfigDataBase<c_PlayerUnit>.Get(store.configKey).item_sale;
        if (sale == null)
        {
            return;
        }

        Item item = SuperResource.GetInstance("bag_item").GetComponent<Item>();
        // Only the first item of the sale is shown, as temporary data with a count of 1.
        ItemData data = ItemData.CreateTempData(sale.item[0], 1);
        item.Init(data);
        itemSale.Item = item;
    }

    /// <summary>
    /// “应征入伍”按钮的回调
    /// </summary>
    public void OnRecruitClick()
    {
        // Does nothing when there is no selection, which includes any state other than City.
        HeroBoxInHall.Selected?.OnBuy();
    }
}
