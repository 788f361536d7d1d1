// The hospital, the warehouse, the mines and alchemy, played from the City
// once their buildings are unlocked, with the refusals the code checks.
using System.Linq;
using LegendWarProConfigCenter;
using SuperConfig;
using SuperUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class WorksTests
{
    static void Click(Component c, string child = null)
    {
        var t = child == null ? c.transform : c.transform.Find(child);
        t.GetComponent<IPointerClickHandler>().OnPointerClick(new PointerEventData(null));
        Engine.Frame();
    }

    static string LastTip()
    {
        var tips = Tip.Instance.transform;
        return tips.GetChild(tips.childCount - 1).GetComponent<Text>().text;
    }

    static void Fill(string bag, string item, int count)
    {
        for (var i = 0; i < count; i++)
            BagManager.Instance.GetBag(bag).AddItem(new ItemData(ConfigDataBase<c_Item>.Get(item)));
    }

    // The first mission's dialog unlocks the buildings (Locker.UnlockAfterFirstMission, which
    // needs the mission rows of the trip's area); mine and alchemy nothing unlocks yet. Their flags
    // are cleared here as Locker does.
    static void ToUnlockedCity(string building)
    {
        Play.NewPlayer();
        Play.ToCity();
        Locker.Instance.Set(building, false);
    }

    [Fact]
    public void Hospital_beds_heroes_from_the_list_and_treats_them_for_gold_only_when_paid()
    {
        Play.FirstMissionLooted();
        Assert.Equal(60, MineManager.Instance.GetCurrentMine(e_Mine.Gold));
        Click(Hospital.Instance);
        var page = HospitalPage.Instance;
        var boxes = page.heroPos.GetComponentsInChildren<HeroBoxLeft>();
        Assert.Equal(3, boxes.Length);

        Click(boxes[0]);
        Click(boxes[1]);
        Assert.True(boxes[0].IsOn);
        Assert.Same(boxes[1].cha, page.heroIcons[1].Character);
        Engine.Frame();
        Assert.Equal("花费：100", page.cost.text);
        Click(page.treatment);
        Assert.Equal("金币不足", LastTip());
        Assert.Equal(HeroState.Free, boxes[0].cha.storeHero.state);

        // The second taken out of his bed, one is paid for.
        Click(boxes[1]);
        Assert.Null(page.heroIcons[1].Character);
        Engine.Frame();
        Click(page.treatment);
        Assert.Equal(HeroState.InTherapy, boxes[0].cha.storeHero.state);
        Assert.Equal(10, MineManager.Instance.GetCurrentMine(e_Mine.Gold));
        Assert.Equal(2, page.heroPos.GetComponentsInChildren<HeroBoxLeft>().Length);

        Click(page, "Close");
        Assert.False(page.gameObject.activeInHierarchy);
        Assert.Equal(1, Hospital.Instance.headIconPos.childCount);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void Warehouse_shows_both_bags_filters_and_picks_trophies_until_the_inventory_is_full()
    {
        Play.FirstMission();
        Fill("battle", "iron_sword", 1);
        Fill("battle", "bone", 1);
        Fill("inventory", "bone", 48);
        Click(Object.FindObjectOfType<WarehouseCard>());
        var w = Warehouse.Instance;
        Assert.Equal(2, w.trophy.bagGrids.Count(g => g.Item != null));
        Assert.Equal(48, w.inventory.bagGrids.Count(g => g.Item != null));

        Click(w, "Next");
        Assert.Equal("1/1", w.pageText.text);

        Click(w.t2);
        Item Icon(string key) => w.trophy.bagGrids.First(g => g.Item != null && g.Item.data.config.key == key).Item;
        Assert.NotEqual(Color.white, Icon("iron_sword").iconPos.GetComponentInChildren<Image>().color);
        Assert.Equal(Color.white, Icon("bone").iconPos.GetComponentInChildren<Image>().color);

        // A bone dropped on the last grid (the grids overlap here, so the drop names it) leaves the
        // first for the sword picked next; the bag keeps both where they are shown.
        w.inventory.bagGrids[0].Item.OnDropTo(new System.Collections.Generic.List<SuperDragReceiver> { w.inventory.bagGrids[48].GetComponent<SuperDragReceiver>() });
        Engine.Frame();
        Click(w, "PickAll");
        Assert.Equal("背包已满", LastTip());
        Engine.RunFrames(2);
        Assert.Equal("iron_sword", w.inventory.bagGrids[0].Item.data.config.key);
        Assert.Equal(w.inventory.bagGrids.Select(g => g.Item?.data.store.Key), StoreManager.Instance.storeBag.bags["inventory"]);
        Assert.Equal(1, BagManager.Instance.GetBag("battle").ItemCount);
        Assert.Equal(49, BagManager.Instance.GetBag("inventory").ItemCount);
        Click(w, "Close");
        Assert.False(w.gameObject.activeInHierarchy);
        Assert.Empty(Debug.Errors);

        Play.Restart();
        Play.ToCity();
        Assert.True(BagManager.Instance.GetBag("inventory").Exist(ConfigDataBase<c_Item>.Get("iron_sword")));
        Assert.Equal(1, BagManager.Instance.GetBag("battle").ItemCount);
    }

    static void Key(KeyCode key)
    {
        Engine.RunFrames(30);
        Input.PressKey(key);
        Engine.Frame();
        Engine.RunUntil(() => ClickLimit.AlowClick, 600);
    }

    /// <summary>A new game's first trip: in the bandits' fight each hero's turn strikes at the bandit
    /// (key 1, a click on its grid) until the win, whose third choice puts the beaten to work in the
    /// mines; then the stranger's map and home. The mine stays locked, so it is opened by hand.</summary>
    static void ToCityWithWorkers()
    {
        Play.NewPlayer();
        Play.ToCity();
        Play.Trip("mission_first");
        OptionManager.Instance.options[2].GetComponent<Button>().Click();
        Assert.True(Player.RunUntilState("Battle"));
        while (Engine.RunUntil(() => Settlement.Instance.IsShow || CharacterUnit.CurrentUnit != null && CharacterUnit.CurrentUnit.CanControl && ClickLimit.AlowClick, 1200)
               && !Settlement.Instance.IsShow)
        {
            Key(KeyCode.Alpha1);
            Input.mousePosition = Camera.main.WorldToScreenPoint(Stage.Instance.GetGridByIndex(1, 1).transform.position);
            Input.SetMouseButton(0, true);
            Engine.Frame();
            Input.SetMouseButton(0, false);
            Key(KeyCode.Space);
        }
        var win = Settlement.Instance.winInExplore.GetComponent<WinInExplore>();
        Click(win.group.triggers[2]);
        Engine.RunSeconds(2);
        Click(win.selectButton);
        Assert.True(Player.RunUntilState("Explore"));
        Engine.RunFrames(30);
        Play.HomeWithTheMap();
        Locker.Instance.Set("mine", false);
    }

    [Fact]
    public void Mines_take_workers_by_step_upgrade_from_reserves_and_mine_them_each_day()
    {
        ToCityWithWorkers();
        Click(MineCard.Instance);
        var mine = Object.FindObjectOfType<Mine>();
        var item = mine.items.GetComponentInChildren<ResourceItem>();
        Assert.Equal("20", item.reserves.text);
        Assert.Equal("1/1000", mine.works.text);

        // A step of ten takes the one worker the fight gave.
        Click(mine.toggle.triggers[1]);
        Click(item, "Add");
        Assert.Equal("1", item.exploit.text);
        Assert.Equal("0/1000", mine.works.text);
        Click(item, "Add");
        Assert.Equal("无法调整工人数量", LastTip());

        Click(item, "Upgrade");
        var up = MineUpgrade.Instance;
        Assert.Equal("10 (20)", up.cost.text);
        Click(up, "Content/Upgrade");
        Assert.Equal("30", item.increase.text);
        Assert.Equal("10", item.reserves.text);
        Click(up, "Content/Upgrade");
        Assert.Equal("资源存量不足", LastTip());

        // A day adds the level's 30 to the reserves, then the worker mines 10 of them.
        Play.NextDay();
        Assert.Equal("10", item.current.text);
        Assert.Equal("30", item.reserves.text);
        Assert.Equal("1", item.exploit.text);
        Assert.Equal("0.90~1.10%", item.deathRate.text);

        Click(item, "Upgrade");
        Click(up, "Content/Upgrade");
        Assert.Equal("40", item.increase.text);
        Click(up, "Content/Upgrade");
        Assert.Equal("无法再升级", LastTip());
        Assert.Equal("--", up.after.text);
        Assert.Empty(Debug.Errors);

        // The death rate's formula reads its decimals the same under a culture with a decimal comma.
        var rate = MineManager.Instance.GetDeathRate(e_Mine.Gold);
        Play.UnderDecimalComma(() => Assert.Equal(rate, MineManager.Instance.GetDeathRate(e_Mine.Gold)));
    }

    [Fact]
    public void A_mine_with_inputs_uses_up_the_gold_its_forecast_shows()
    {
        ToCityWithWorkers();
        // A day of the one worker in the gold mine gives gold, then he leaves it.
        Click(MineCard.Instance);
        Click(Object.FindObjectOfType<Mine>().items.GetComponentInChildren<ResourceItem>(), "Add");
        Play.NextDay();
        Click(Object.FindObjectOfType<Mine>().items.GetComponentInChildren<ResourceItem>(), "Remove");
        BuildingPage.Instance.mask.GetComponent<Button>().Click();

        // The wild's ore vein gives iron reserves; home again, the worker goes to the iron.
        Play.Trip("mission_wild");
        OptionManager.Instance.options.First(o => o.config.key == "opt_mine").GetComponent<Button>().Click();
        Engine.RunFrames(10);
        MsgBox.Instance.ok2.GetComponent<Button>().Click();
        Engine.RunFrames(10);
        Click(ExploreManager.Instance.backButton);
        MsgBox.Instance.ok1.GetComponent<Button>().Click();
        Assert.True(Player.RunUntilState("City"));
        Engine.RunFrames(5);
        Click(MineCard.Instance);
        var items = Object.FindObjectOfType<Mine>().items.GetComponentsInChildren<ResourceItem>();
        Click(items.Single(i => i.mineName.text == c_Language._("Iron_1")), "Add");
        Engine.Frame();
        var gold = items.Single(i => i.mineName.text == c_Language._("Gold"));
        Assert.Equal("<color=red>-1</color> (0)", gold.production.text);

        // Two iron from one worker take the one gold the forecast shows.
        var before = MineManager.Instance.StoreUnitMine.mineCurrent["Gold"];
        Play.NextDay();
        Assert.Equal(before - 1, MineManager.Instance.StoreUnitMine.mineCurrent["Gold"]);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void Alchemy_crafts_the_picked_equipment_into_the_bag_only_with_resources_and_room()
    {
        ToUnlockedCity("alchemy");
        Click(Object.FindObjectOfType<AlchemyCard>());
        var page = Object.FindObjectOfType<AlchemyPage>();
        var level = page.lvPos.GetComponentInChildren<AlchemyLevelItem>();
        Assert.Equal("1级", level.text.text);
        Click(level);
        Click(page.eqpItemPos.GetComponentInChildren<EqpSelectItem>());
        Assert.Equal("铁剑", page.eqpTemplate.eqpName.text);
        var costs = page.costPos.GetComponentsInChildren<EqpCost>();
        Assert.Equal(new[] { "金币", "铁矿" }, costs.Select(c => c.res.text));
        Assert.Equal("<color=red>30</color>/0", costs[0].num.text);

        var inventory = BagManager.Instance.GetBag("inventory");
        Click(page.b1);
        Assert.Equal("资源不足", LastTip());
        Assert.Equal(0, inventory.ItemCount);

        MineManager.Instance.AddCurrentMine(e_Mine.Gold, 70);
        MineManager.Instance.AddCurrentMine(e_Mine.Iron_1, 10);
        Click(page.b1);
        Engine.RunFrames(3);
        Assert.Equal(1, inventory.ItemCount);
        Assert.NotNull(page.createGirdPos.GetComponentInChildren<BagGird>().Item);
        Assert.Equal(40, MineManager.Instance.GetCurrentMine(e_Mine.Gold));

        Fill("inventory", "bone", 48);
        Click(page.b1);
        Assert.Equal("背包已满", LastTip());
        Assert.Equal(40, MineManager.Instance.GetCurrentMine(e_Mine.Gold));
        Assert.Empty(Debug.Errors);
    }
}
