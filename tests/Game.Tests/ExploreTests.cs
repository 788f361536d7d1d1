// The trip from the transmitter through the shop to the Explore scene, the explore
// options of each type, dialogs, loot, potions and the retreat, played through their handlers.
using System.Linq;
using LegendWarProConfigCenter;
using SuperUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class ExploreTests
{
    // The shop sells, for each hero of the party, what his c_ItemSale lists.
    const int Potion = 0, SmokeBomb = 1, Key = 2, Pickaxe = 3;

    /// <summary>
    /// Calls every IPointerClickHandler on the component's object directly, without raycasts, then
    /// runs ten frames so the UI settles before the test reads it.
    /// </summary>
    static void Click(Component c)
    {
        foreach (var h in c.GetComponents<IPointerClickHandler>()) h.OnPointerClick(new PointerEventData(null));
        Engine.RunFrames(10);
    }

    /// <summary>
    /// Puts every logged error into the failure message.
    /// </summary>
    static void AssertClean() => Assert.True(Debug.Errors.Count == 0, string.Join("\n", Debug.Errors));
    /// <summary>
    /// Compares the text of Tip's last child with the language text for the key.
    /// </summary>
    static void AssertTip(string key) => Assert.Equal(c_Language._(key), Tip.Instance.transform.Cast<Transform>().Last().GetComponent<Text>().text);
    static string MsgText => MsgBox.Instance.transform.Find("Container/Text").GetComponent<Text>().text;
    static Option Slot(int i) => OptionManager.Instance.options[i];
    /// <summary>
    /// The dialog's option buttons, in hierarchy order under optionAdd.
    /// </summary>
    static DialogOption[] Shown() => DialogMgr.Instance.optionAdd.GetComponentsInChildren<DialogOption>();

    /// <summary>The player turns down the option in the slot by its hero button.</summary>
    static void TurnDown(int slot)
    {
        // Clicks the button on the slot's cha object, which turns the option down; ten frames let
        // the slot be filled again.
        Slot(slot).cha.GetComponent<Button>().Click();
        Engine.RunFrames(10);
    }
    static BagData Battle => BagManager.Instance.GetBag("battle");
    /// <summary>
    /// First match among the explore bag's grids by item key; First throws when the bag lacks the
    /// item, failing the test.
    /// </summary>
    static Item InBag(string item) => ExploreManager.Instance.bag.bagGrids.Select(g => g.Item).First(i => i != null && i.data.config.key == item);

    /// <summary>A new game in the City.</summary>
    static void NewGame()
    {
        Play.NewPlayer();
        Play.ToCity();
    }

    [Fact]
    public void Trip_takes_the_chosen_heroes_and_mission_through_the_shop_to_Explore()
    {
        // The first mission's gems are 60 gold at home.
        Play.FirstMissionLooted();
        // The door opens the Trip panel on page1 with one box per City hero.
        Click(Object.FindObjectOfType<TransmitterDoor>());
        var trip = Trip.Instance;
        var page1 = trip.page1;
        Assert.True(page1.gameObject.activeInHierarchy);
        var boxes = page1.heroPos.GetComponentsInChildren<HeroBoxLeft>();
        Assert.Equal(3, boxes.Length);
        // The first mission icon is the wild one, named on the trip board.
        Click(page1.missionIconPos.GetChild(0));
        Assert.Equal("荒野", page1.tripBoard.tripName.text);
        foreach (var box in boxes) Click(box);
        Assert.Equal(3, trip.tripList.Count);
        Assert.All(boxes, b => Assert.True(b.IsOn));
        // Closing the second icon in the trip list takes that hero out and switches his box off;
        // he is picked again so the party is three.
        var icon = trip.tripList.add.GetComponentsInChildren<TripHeroIcon>()[1];
        icon.closeButton.GetComponent<Button>().Click();
        Engine.RunFrames(2);
        Assert.Equal(2, trip.tripList.Count);
        Assert.False(boxes[1].IsOn);
        Click(boxes[1]);

        Click(page1.tripBoard.tripButton);
        Assert.True(trip.page2.gameObject.activeInHierarchy);
        // 21 goods are seven per hero for the party of three; Potion, SmokeBomb, Key and Pickaxe
        // index inside the first hero's seven.
        Assert.Equal(21, trip.page2.goodsPos.childCount);
        var potion = trip.page2.goodsPos.GetChild(Potion).GetComponent<Goods>();
        // Buying the potion costs 10 gold, 60 to 50, and lowers its stock from 2 to 1; dragging it
        // onto the seller refunds all 10 and restores the stock, and it is then bought again to
        // carry.
        Click(potion);
        Assert.Equal(50, MineManager.Instance.GetCurrentMine(e_Mine.Gold));
        Assert.Equal("potion", Battle.GetAllItem().Single().c_Item_key);
        Assert.Equal(1, potion.Count);
        Play.Drag(trip.page2.battleBag.bagGrids[0].Item, trip.page2.seller);
        Assert.Equal(60, MineManager.Instance.GetCurrentMine(e_Mine.Gold));
        Assert.Equal(2, potion.Count);
        Assert.Equal(0, Battle.ItemCount);
        Click(potion);

        trip.page2.transform.Find("Go").GetComponent<Button>().Click();
        // Go starts the trip; thirty frames let Explore build its options and hero boxes.
        Assert.True(Player.RunUntilState("Explore"));
        Engine.RunFrames(30);
        var party = StoreManager.Instance.GetTripHero();
        Assert.Equal(3, party.Count);
        Assert.All(party, c => Assert.Equal(HeroState.OnExplore, c.storeHero.state));
        Assert.Equal("mission_wild", StoreManager.Instance.storeExplore.missionKey);
        Assert.Equal("荒野", ExploreManager.Instance.exploreName.text);
        // The wild mission opens with mine, bless and thorns in slots 0 to 2, and the potion
        // bought in the shop is in the battle bag.
        Assert.Equal(new[] { "opt_mine", "opt_bless", "opt_thorns" }, OptionManager.Instance.options.Select(o => o.config.key));
        Assert.Equal(3, ExploreCharacerManager.Instance.heroBox.Count);
        Assert.Equal("potion", Battle.GetAllItem().Single().c_Item_key);
        AssertClean();
    }

    [Fact]
    public void Trip_is_refused_under_attack_and_with_two_heroes_and_the_shop_refuses_without_gold_stock_or_room()
    {
        Play.NewPlayer();
        Play.ToCity();
        var door = Object.FindObjectOfType<TransmitterDoor>();
        // While the City is under attack the door only shows a tip and the trip panel stays
        // closed.
        StoreManager.Instance.storeAttackData.isAttack = true;
        Click(door);
        AssertTip("tip_无法进入");
        Assert.False(BuildingPage.Instance.trip.activeSelf);
        StoreManager.Instance.storeAttackData.isAttack = false;

        Click(door);
        var trip = Trip.Instance;
        Click(trip.page1.missionIconPos.GetChild(0));
        var boxes = trip.page1.heroPos.GetComponentsInChildren<HeroBoxLeft>();
        Click(boxes[0]);
        Click(boxes[1]);
        Assert.Equal(2, trip.tripList.Count);
        // With two heroes picked the trip button does not open page2; picking a third one lets it.
        Click(trip.page1.tripBoard.tripButton);
        Assert.False(trip.page2.gameObject.activeSelf);

        Click(boxes[2]);
        Click(trip.page1.tripBoard.tripButton);
        Assert.True(trip.page2.gameObject.activeSelf);
        var goods = trip.page2.goodsPos;
        // A new game has too little gold for a potion, so the shop refuses and the bag stays
        // empty.
        Click(goods.GetChild(Potion));
        AssertTip("text_insufficient_resources");
        Assert.Equal(0, Battle.ItemCount);

        MineManager.Instance.AddCurrentMine(e_Mine.Gold, 1000);
        // The key's stock is one: the second buy is refused with a stock tip.
        Click(goods.GetChild(Key));
        Click(goods.GetChild(Key));
        AssertTip("text_数量不足");
        Assert.Equal(1, Battle.ItemCount);
        while (Battle.EmptyCount > 0) Click(goods.GetChild(SmokeBomb));
        // Smoke bombs fill every empty grid; one more is refused as the bag is full, without
        // taking gold, leaving 12 items, the key and eleven bombs.
        var gold = MineManager.Instance.GetCurrentMine(e_Mine.Gold);
        Click(goods.GetChild(SmokeBomb));
        AssertTip("text_eqp_bag_full");
        Assert.Equal(gold, MineManager.Instance.GetCurrentMine(e_Mine.Gold));
        Assert.Equal(12, Battle.ItemCount);
    }

    [Fact]
    public void Options_of_each_type_act_as_clicked_and_time_route_and_discovery_follow()
    {
        Play.FirstMission();
        Play.Trip("mission_wild");
        var explore = StoreManager.Instance.storeExplore;
        var party = StoreManager.Instance.GetTripHero();
        Assert.Equal(new[] { "opt_mine", "opt_bless", "opt_thorns" }, OptionManager.Instance.options.Select(o => o.config.key));

        // The mine option puts 3 to 5 Iron_1 in reserves and reports that exact amount; once its
        // message is closed slot 0 holds opt_path and discovery stands at 20%.
        Click(Slot(0));
        var iron = MineManager.Instance.GetReservesMine(e_Mine.Iron_1);
        Assert.InRange(iron, 3, 5);
        Assert.Equal($"发现了{iron}单位{c_Language._("Iron_1")}。", MsgText);
        MsgBox.Instance.ok2.GetComponent<Button>().Click();
        Assert.Equal("opt_path", Slot(0).config.key);
        // Formatting 0.2 with P0 keeps the expected text in the current culture's percent form.
        Assert.Equal(0.2f.ToString("P0"), Object.FindObjectOfType<DiscoveryLevel>().level.text);

        // With the second hero picked, the blessing goes to him alone, three counts long, and is
        // also listed in battleStateToEnemy.
        Click(ExploreCharacerManager.Instance.heroBox[1]);
        Click(Slot(1));
        Assert.Equal(new[] { "state_blessed" }, party[1].storeHero.battleState);
        Assert.Equal(3, party[1].storeHero.battleStateCount[0]);
        Assert.Empty(party[0].storeHero.battleState);
        Assert.Equal(new[] { "state_blessed" }, explore.battleStateToEnemy);
        Assert.Equal("opt_ruins", Slot(1).config.key);

        var hp = party.Select(c => c.GetProperty(e_GameProperty.CurrentHp)).ToList();
        Click(Slot(2));
        // The thorns take 15 HP from each hero.
        Assert.Equal(hp.Select(h => h - 15), party.Select(c => c.GetProperty(e_GameProperty.CurrentHp)));
        Assert.Equal("opt_boulder", Slot(2).config.key);

        Click(Slot(0));
        // The path option records mark 1 in historyMarks and shows one direction icon.
        Assert.Equal(new[] { 1 }, explore.historyMarks);
        Assert.Single(DirMgr.Instance.pos.GetComponentsInChildren<DirIcon>());
        Assert.Equal("opt_crate", Slot(0).config.key);

        Click(Slot(1));
        Assert.Equal("opt_pit", Slot(1).config.key);
        // Turning the pit down brings the wolf; by now 8 explore hours have passed.
        TurnDown(1);
        Assert.Equal("opt_wolf", Slot(1).config.key);
        Assert.Equal(8, Daily.Instance.ExploreTime);

        Click(Slot(2));
        Assert.True(OptionTipsManager.Instance.openLockerDialog.IsOpen);
        // The boulder's lock dialog opens and its Ok moves the boulder, taking the clock from 8 to
        // 14, six hours.
        OptionTipsManager.Instance.openLockerDialog.transform.Find("Ok").GetComponent<Button>().Click();
        Engine.RunFrames(10);
        Assert.Equal(14, Daily.Instance.ExploreTime);
        Assert.Equal("opt_chest", Slot(2).config.key);

        Click(Slot(0));
        var box = OptionTipsManager.Instance.openBoxDialog;
        Assert.True(box.btn2.activeSelf);
        // btn2 opens the crate; PickAll takes both items, two gems, into the battle bag, and
        // closing the bag closes the loot window; the clock moves to 15, shown with the hour word.
        box.btn2.GetComponent<Button>().Click();
        Engine.RunFrames(10);
        Assert.Equal(2, OpenBoxManager.Instance.itemPos.childCount);
        OpenBoxManager.Instance.transform.Find("Content/PickAll").GetComponent<Button>().Click();
        Assert.Equal(2, Battle.GetAllItem().Count(i => i.c_Item_key == "gem"));
        ExploreManager.Instance.bag.transform.Find("Content/Close").GetComponent<Button>().Click();
        Engine.RunFrames(10);
        Assert.False(OpenBoxManager.Instance.IsOpen);
        Assert.Equal(15, Daily.Instance.ExploreTime);
        Assert.Equal("15" + c_Language._("text_hour"), Object.FindObjectOfType<PassTimeMB>().passTimeText.text);

        // The wolf's button is clicked with no frames run, so the Battle state's setup can be read
        // before the scene changes: wild map and group, level 3, brightness 1, the same party, and
        // two more hours to 17.
        Slot(1).GetComponent<Button>().Click();
        var battle = (GameStateBattle)GameDispatcher.Instance.GetGameStateInstance("Battle");
        Assert.Equal("map_wild", battle.map.key);
        Assert.Equal("group_wild", battle.enemyGroup.key);
        Assert.Equal(3, battle.enemyLv);
        Assert.Equal(1, battle.brightness);
        Assert.Equal(party, battle.playerCharacters);
        Assert.Equal(17, Daily.Instance.ExploreTime);
        AssertClean();
        Assert.True(Player.RunUntilState("Battle"));
        // Once in Battle, RunUntil allows a bound of 600 for the first unit to be set.
        Assert.True(Engine.RunUntil(() => CharacterUnit.CurrentUnit != null, 600));
        AssertClean();
    }

    [Fact]
    public void In_the_wild_the_stranger_trades_a_potion_the_key_opens_the_chest_and_his_leave_shows_the_way_home()
    {
        // The first mission's gems pay for the potion and the key; eight options turned down bring
        // the stranger and the chest in sight.
        Play.FirstMissionLooted();
        Play.Trip("mission_wild", Potion, Key);
        // i % 3 cycles through slots 0, 1 and 2, eight refusals in all.
        for (var i = 0; i < 8; i++) TurnDown(i % 3);
        var explore = StoreManager.Instance.storeExplore;
        var dialog = DialogMgr.Instance;
        // The stranger's slot is looked up by key instead of fixed.
        var stranger = OptionManager.Instance.options.FindIndex(o => o.config.key == "opt_trader");
        Click(Slot(stranger));
        Assert.Equal("一个陌生人拦住了你们。", dialog.text.text);
        // The trade line is green here, with a potion carried, where the first mission shows it
        // red without one.
        Assert.Equal(new[] { "<color=green>用药水交换</color>", "告辞" }, Shown().Select(o => o.text.text));

        // The trade takes the potion, leaving only the key, opens a two-item loot window and
        // leaves just the farewell option.
        Click(Shown()[0]);
        Assert.Equal(new[] { "key" }, Battle.GetAllItem().Select(i => i.c_Item_key));
        Assert.Equal(2, OpenBoxManager.Instance.itemPos.childCount);
        Assert.Equal("他收下了药水。", dialog.text.text);
        Assert.Equal(new[] { "dopt_leave" }, explore.optionList);
        OpenBoxManager.Instance.transform.Find("Content/PickAll").GetComponent<Button>().Click();
        ExploreManager.Instance.bag.transform.Find("Content/Close").GetComponent<Button>().Click();
        Engine.RunFrames(3);

        // The farewell closes the dialog, clears dialogText and turns the stranger's slot into
        // opt_door.
        Click(Shown()[0]);
        Assert.False(dialog.container.activeSelf);
        Assert.Null(explore.dialogText);
        Assert.Equal("opt_door", Slot(stranger).config.key);

        // The key on the chest's lock opens its rich side: two gems and a potion.
        Click(OptionManager.Instance.options.First(o => o.config.key == "opt_chest"));
        var box = OptionTipsManager.Instance.openBoxDialog;
        // The key dragged onto the chest's lock slot and btn1 open it; the key is used up.
        Play.Drag(InBag("key"), box.bagGird);
        box.btn1.GetComponent<Button>().Click();
        Engine.RunFrames(10);
        Assert.Equal(new[] { "gem", "gem", "potion" }, OpenBoxManager.Instance.itemPos.GetComponentsInChildren<Item>().Select(i => i.data.config.key).OrderBy(k => k));
        Assert.DoesNotContain(Battle.GetAllItem(), i => i.c_Item_key == "key");
        OpenBoxManager.Instance.transform.Find("Content/PickAll").GetComponent<Button>().Click();
        ExploreManager.Instance.bag.transform.Find("Content/Close").GetComponent<Button>().Click();
        Engine.RunFrames(3);

        // The door in the stranger's old slot ends the trip back in the City.
        Click(Slot(stranger));
        Assert.True(Player.RunUntilState("City"));
        AssertClean();
    }

    [Fact]
    public void On_the_first_mission_the_way_back_is_refused_the_trade_wants_a_potion_and_only_the_map_leads_home()
    {
        NewGame();
        Play.Trip("mission_first");
        var explore = StoreManager.Instance.storeExplore;
        var party = StoreManager.Instance.GetTripHero();
        var dialog = DialogMgr.Instance;
        // On the first mission the back button opens no message box.
        Click(ExploreManager.Instance.backButton);
        Assert.False(MsgBox.Instance.IsActive);
        Click(Slot(0));
        Assert.Equal(new[] { "<color=red>用药水交换</color>", "一起祈祷", "收下地图" }, Shown().Select(o => o.text.text));
        // The red trade line, with no potion carried, only gives a tip: the options stay the same
        // and no loot window opens.
        Click(Shown()[0]);
        AssertTip("text_对话项条件不满足");
        Assert.Equal(new[] { "dopt_trade", "dopt_pray", "dopt_map" }, explore.optionList);
        Assert.False(OpenBoxManager.Instance.IsOpen);

        // The prayer spends 10 MP and heals each hero whole; it offers the map alone.
        Click(Shown()[1]);
        Assert.All(party, c => Assert.Equal(c.GetProperty(e_GameProperty.MaxMp) - 10, c.GetProperty(e_GameProperty.CurrentMp)));
        Assert.All(party, c => Assert.Equal(c.GetProperty(e_GameProperty.MaxHp), c.GetProperty(e_GameProperty.CurrentHp)));
        // The prayer also brings up a plot.
        Assert.True(PlotMgr.Instance.container.activeSelf);
        Assert.Equal(new[] { "收下地图" }, Shown().Select(o => o.text.text));

        Assert.True(Locker.Instance.IsLock("hall"));
        // Taking the map unlocks the wild and raid missions and the hall and leaves only the
        // farewell; GetLife of opt_fight reads -1 afterwards.
        Click(Shown()[0]);
        Assert.Equal(new[] { "mission_wild", "mission_raid" }, explore.unlockMission);
        Assert.False(Locker.Instance.IsLock("hall"));
        Assert.Equal(-1, explore.GetLife("opt_fight"));
        Assert.Equal(new[] { "告辞" }, Shown().Select(o => o.text.text));

        Click(Shown()[0]);
        Assert.False(dialog.container.activeSelf);
        Assert.Equal("opt_door", Slot(0).config.key);
        // The farewell turns slot 0 into the door, which leads home; each hero then has
        // exploreBackPassDate 1 and both mission lines on the door show the 3-day reset text.
        Click(Slot(0));
        Assert.True(Player.RunUntilState("City"));
        Engine.RunFrames(3);
        Assert.All(party, c => Assert.Equal(1, c.storeHero.exploreBackPassDate));
        var shown = Object.FindObjectOfType<TransmitterDoor>().infPos.GetComponentsInChildren<TransDoorInf>();
        Assert.Equal(new[] { "3天后重置", "3天后重置" }, shown.Select(i => i.day.text));

        // What the prayer gave and took is still there after a restart.
        Play.Restart();
        Play.ToCity();
        Assert.All(StoreManager.Instance.heros, c => Assert.Equal(c.GetProperty(e_GameProperty.MaxMp) - 10, c.GetProperty(e_GameProperty.CurrentMp)));
        Assert.All(StoreManager.Instance.heros, c => Assert.Equal(c.GetProperty(e_GameProperty.MaxHp), c.GetProperty(e_GameProperty.CurrentHp)));
        AssertClean();
    }

    [Fact]
    public void Loot_opens_the_chest_moves_the_boulder_and_discovery_pays_the_reward_that_the_City_keeps()
    {
        NewGame();
        Play.Trip("mission_first");
        var explore = StoreManager.Instance.storeExplore;
        Click(Slot(1));
        var box = OptionTipsManager.Instance.openBoxDialog;
        // The chest in slot 1 opens its dialog with btn1 shown and the explore bag open beside it.
        Assert.True(box.btn1.activeSelf);
        Assert.True(ExploreManager.Instance.bag.IsOpen);
        // No gold for the shop's key yet: the chest opened without it holds gems.
        box.btn1.GetComponent<Button>().Click();
        Engine.RunFrames(10);
        Assert.Equal(new[] { "gem", "gem" }, OpenBoxManager.Instance.itemPos.GetComponentsInChildren<Item>().Select(i => i.data.config.key));
        OpenBoxManager.Instance.transform.Find("Content/PickAll").GetComponent<Button>().Click();
        ExploreManager.Instance.bag.transform.Find("Content/Close").GetComponent<Button>().Click();
        Engine.RunFrames(10);
        Assert.Equal(new[] { "gem", "gem" }, Battle.GetAllItem().Select(i => i.c_Item_key));
        // After the chest, discovery of the first mission is 0.2, checked to three decimals, and
        // no reward has been paid yet.
        Assert.Equal(0.2f, explore.GetDiscoveryDegree("mission_first"), 3);
        Assert.Equal(0, explore.missionRewardsGet["mission_first"]);
        Assert.Equal("opt_boulder", Slot(1).config.key);

        Click(Slot(1));
        var locker = OptionTipsManager.Instance.openLockerDialog;
        // A gem dropped on the boulder's lock slot is refused with a tip and the slot stays empty;
        // Ok still moves the boulder, the clock reaching 7.
        Play.Drag(InBag("gem"), locker.bagGird);
        AssertTip("tip_物品不适用");
        Assert.Null(locker.bagGird.Item);
        locker.transform.Find("Ok").GetComponent<Button>().Click();
        Engine.RunFrames(10);
        Assert.Equal(7, Daily.Instance.ExploreTime);
        // Moving it pays the mission reward: the count reaches 1 and the inventory holds the
        // module item.
        Assert.Equal(1, explore.missionRewardsGet["mission_first"]);
        var inventory = BagManager.Instance.GetBag("inventory");
        Assert.Equal("item_module", inventory.GetAllItem().Single().c_Item_key);
        // The reward is a copy of the mission's own, with its level and shape.
        var reward = StoreManager.Instance.Get<StoreItem>(explore.missionRewards["mission_first"][0]);
        // Level and shape are compared as a tuple, so one assertion checks both against the
        // mission's stored reward item.
        Assert.Equal((reward.lv, reward.shapeIndex), (inventory.GetAllItem().Single().lv, inventory.GetAllItem().Single().shapeIndex));
        // No way home comes before the stranger's map.
        Assert.Equal(0, OptionManager.Instance.pos[1].childCount);

        // Home by the stranger's map: the gems turn to gold, the reward stays.
        Play.HomeWithTheMap();
        Engine.RunFrames(5);
        Assert.Equal(60, MineManager.Instance.GetCurrentMine(e_Mine.Gold));
        Assert.Equal("item_module", inventory.GetAllItem().Single().c_Item_key);
        AssertClean();
    }

    [Fact]
    public void A_potion_dropped_on_a_hero_heals_him_adds_its_state_and_is_used_up_while_other_items_and_the_dead_refuse()
    {
        Play.FirstMissionLooted();
        // Potion + 7 lands on the potion in the second hero's block of seven goods, so two potions
        // and a smoke bomb are carried.
        Play.Trip("mission_wild", Potion, Potion + 7, SmokeBomb); // the first and the second hero's potion
        var party = StoreManager.Instance.GetTripHero();
        // The first hero drops to 40 HP and the third to 0, dead.
        party[0].SetProperty(e_GameProperty.CurrentHp, 40, false);
        party[2].SetProperty(e_GameProperty.CurrentHp, 0, false);
        ExploreManager.Instance.transform.Find("BagButton").GetComponent<Button>().Click();
        Engine.RunFrames(3);
        // The bag button shows one ItemUser per hero; ordering by party index lines the users up
        // with the party.
        var users = Object.FindObjectsOfType<ItemUser>().OrderBy(u => party.IndexOf(u.cha)).ToArray();
        Assert.Equal(3, users.Length);

        Play.Drag(InBag("potion"), users[0]);
        // The potion heals 30, 40 to 70, and adds state_blessed for two counts; one potion is
        // left.
        Assert.Equal(70, party[0].GetProperty(e_GameProperty.CurrentHp));
        Assert.Equal(new[] { "state_blessed" }, party[0].storeHero.battleState);
        Assert.Equal(2, party[0].storeHero.battleStateCount[0]);
        Assert.Equal(1, Battle.GetAllItem().Count(i => i.c_Item_key == "potion"));

        Play.Drag(InBag("smoke_bomb"), users[1]);
        AssertTip("tip_物品不适用");
        // A smoke bomb on a living hero and a potion on the dead one are both refused, and neither
        // item is used.
        Play.Drag(InBag("potion"), users[2]);
        AssertTip("tip_物品不适用");
        Assert.Equal(new[] { "potion", "smoke_bomb" }, Battle.GetAllItem().Select(i => i.c_Item_key).OrderBy(k => k));
        Assert.True(party[2].IsDead);
        Assert.Empty(party[2].storeHero.battleState);
        AssertClean();
    }

    [Fact]
    public void Retreat_before_a_fight_uses_up_the_smoke_bombs_and_the_heroes_come_back_lost_or_late()
    {
        // The first mission's gems pay for the goods; nine options turned down bring the wild's wolf
        // in sight and leave the first slot empty.
        Play.FirstMissionLooted();
        Play.Trip("mission_wild", SmokeBomb, Potion);
        // i == 8 sends the ninth refusal to slot 0 instead of slot 2.
        for (var i = 0; i < 9; i++) TurnDown(i == 8 ? 0 : i % 3);
        Assert.Equal("opt_wolf", Slot(2).config.key);
        Assert.Equal(0, OptionManager.Instance.pos[0].childCount);
        // Quit and start again: the game resumes in Explore, the wolf still in sight.
        Play.Restart();
        // OpenScenes and the login click start the game again; the saved trip resumes in Explore.
        Player.OpenScenes();
        Assert.True(Player.ClickLogin());
        Assert.True(Player.RunUntilState("Explore"));
        Engine.RunFrames(30);
        var party = StoreManager.Instance.GetTripHero();
        Click(ExploreManager.Instance.backButton);
        // With the wolf in sight the back button offers a smoke-bomb retreat; ok1 uses up the
        // bomb, keeps the potion and goes home.
        Assert.Equal("使用烟雾弹撤退？队员仍可能失散或晚归。", MsgText);
        MsgBox.Instance.ok1.GetComponent<Button>().Click();
        Engine.RunFrames(3);
        Assert.Equal(new[] { "potion" }, Battle.GetAllItem().Select(i => i.c_Item_key));
        Assert.True(Player.RunUntilState("City"));
        // Retreated heroes are marked unknow and due back after 2 days, where the first mission's
        // return gave 1.
        Assert.All(party, c => Assert.True(c.storeHero.unknow));
        Assert.All(party, c => Assert.Equal(2, c.storeHero.exploreBackPassDate));

        // Still away on the day a normal return comes back; home the day after, unless lost.
        Play.NextDay();
        Assert.All(party, c => Assert.Equal(HeroState.OnExplore, c.storeHero.state));
        Play.NextDay();
        // Heroes marked dead on the trip stay on explore.
        Assert.All(party, c => Assert.Equal(c.storeHero.isDead ? HeroState.OnExplore : HeroState.Free, c.storeHero.state));
        AssertClean();
    }

    [Fact]
    public void Quitting_with_no_fight_in_sight_asks_first_and_a_party_all_dead_is_sent_home()
    {
        Play.FirstMission();
        Play.Trip("mission_wild");
        var party = StoreManager.Instance.GetTripHero();
        Click(ExploreManager.Instance.backButton);
        // With no fight in sight the back button just asks; cancel1 keeps the game in Explore.
        Assert.Equal("要返回城镇吗？", MsgText);
        MsgBox.Instance.cancel1.GetComponent<Button>().Click();
        Engine.RunFrames(3);
        Assert.Equal("Explore", GameDispatcher.Instance.Current.Name);

        var detection = Object.FindObjectOfType<MemberDetection>();
        // Two dead heroes do not bring up the member detection panel; the third death does, and
        // its button sends the party home.
        party.Take(2).ToList().ForEach(c => c.SetProperty(e_GameProperty.CurrentHp, 0, false));
        Engine.RunFrames(2);
        Assert.False(detection.container.activeSelf);
        party[2].SetProperty(e_GameProperty.CurrentHp, 0, false);
        Engine.RunFrames(2);
        Assert.True(detection.container.activeSelf);
        detection.container.GetComponent<Button>().Click();
        Assert.True(Player.RunUntilState("City"));
        // Unlike the smoke-bomb retreat, this return leaves each hero's unknow flag false.
        Assert.All(party, c => Assert.False(c.storeHero.unknow));
        AssertClean();
    }

    [Fact]
    public void The_blessing_clicked_before_a_hero_is_picked_goes_to_the_first_hero()
    {
        Play.FirstMission();
        Play.Trip("mission_wild");
        var party = StoreManager.Instance.GetTripHero();
        // With no hero picked the blessing lands on the first hero, and his box is switched on as
        // the picked one.
        Click(OptionManager.Instance.options.First(o => o.config.key == "opt_bless"));
        Assert.Equal(new[] { "state_blessed" }, party[0].storeHero.battleState);
        Assert.True(ExploreCharacerManager.Instance.heroBox[0].GetComponent<SuperTrigger>().IsOn);
        AssertClean();
    }
}
