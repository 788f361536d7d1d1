// The enemy attack (countdown, sortie, win, game over), rewinding to
// a saved day, the settings, help, building locks, hero sort and the common boxes, the statistics
// row and the notice, touch, drag and key input, and the music and guide voices.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using cn.bmob.api;
using FMOD.Studio;
using LegendWarProConfigCenter;
using SuperUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Each test starts a new or saved game, drives it with simulated clicks, mouse, keys and game
/// time, and asserts on the singletons' state. All tests but two also assert that no error was
/// logged.
/// </summary>
public class MiscTests
{
    /// <summary>
    /// Unlike the hall tests' helper, this runs a single frame after the click; answers the game
    /// delays further are waited for by Answer.
    /// </summary>
    static void Click(Component c)
    {
        c.GetComponent<IPointerClickHandler>().OnPointerClick(new PointerEventData(null));
        Engine.Frame();
    }

    /// <summary>
    /// Clicks a child found by path under the component, for buttons with no field of their own. A
    /// wrong path gives Find's null and the click fails.
    /// </summary>
    static void Click(Component c, string child)
    {
        Click(c.transform.Find(child));
    }

    /// <summary>The player answers the message box and it runs the answer two frames later.</summary>
    static void Answer(bool ok)
    {
        // Click has already run one frame, and three more carry the test past the two-frame delay.
        Click(ok ? MsgBox.Instance.ok1.transform : MsgBox.Instance.cancel1.transform);
        Engine.RunFrames(3);
    }

    static string LastTip()
    {
        // The newest tip is the Tip transform's last child, so this fails when no tip is showing.
        var tips = Tip.Instance.transform;
        return tips.GetChild(tips.childCount - 1).GetComponent<Text>().text;
    }

    /// <summary>Waits while the attack bar moves (the buttons are locked meanwhile).</summary>
    static void Settle()
    {
        // RunUntil gives up after 300, and the assert then fails the test while the bar is still
        // moving.
        Assert.True(Engine.RunUntil(() => !EnemyAttackProgress.Instance.Moving, 300));
    }

    /// <summary>Starts a new game (or the saved one) in the City, once the attack bar has settled.</summary>
    static void ToCity(bool newGame = true)
    {
        if (newGame) Play.NewPlayer();
        else Play.Restart();
        Play.ToCity();
        Settle();
    }

    /// <summary>
    /// Passes days one at a time through Play.NextDay, and does nothing if today is already at or
    /// past the day.
    /// </summary>
    static void ToDay(int day)
    {
        while (Daily.storeUnitDaily.today < day) Play.NextDay();
    }

    /// <summary>A new game played to the first attack's day (day 20), a priest recruited on the
    /// way if asked.</summary>
    static void ToAttackDay(bool priest = false)
    {
        Play.FirstMission();
        if (priest) Play.RecruitPriest();
        ToDay(20);
    }

    /// <summary>The sortie of the hero of that class, the battle played by ending each turn until it
    /// is settled.</summary>
    static void Defend(string heroClass)
    {
        var page = EnemyAttackPage.Instance;
        // First throws if the attack page offers no hero of that class.
        Click(page.heroPos.GetComponentsInChildren<HeroBoxLeft>().First(b => b.cha.config.Key == heroClass));
        Click(page.bt_fight);
        Assert.True(Player.RunUntilState("Battle"));
        // Each pass waits until either the settlement shows or a controllable unit has the turn
        // and clicks are allowed. It then lets 30 frames pass and presses Space to end the turn.
        while (!Settlement.Instance.IsShow)
        {
            Assert.True(Engine.RunUntil(() => Settlement.Instance.IsShow || CharacterUnit.CurrentUnit != null && CharacterUnit.CurrentUnit.CanControl && ClickLimit.AlowClick, 2400));
            Engine.RunFrames(30);
            Input.PressKey(KeyCode.Space);
            Engine.Frame();
        }
        Engine.RunSeconds(2);
    }

    static void WaitCity()
    {
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Loading", 100));
        Assert.True(Player.RunUntilState("City"));
        Engine.RunFrames(5);
    }

    static void Rewind()
    {
        // A rewind goes through the Backtracking state before City returns, and both waits must
        // succeed.
        Assert.True(Player.RunUntilState("Backtracking"));
        Assert.True(Player.RunUntilState("City"));
        Engine.RunFrames(5);
    }

    static List<int> SavedDays()
    {
        // GetStroeData fills the list of saved days; its second output is not used here.
        Backtracking.Instance.GetStroeData(out var days, out _);
        return days;
    }

    static List<string> Texts(Transform list)
    {
        // Reads every Text under the list in hierarchy order, for lists whose rows are buttons.
        return list.GetComponentsInChildren<Text>().Select(t => t.text).ToList();
    }

    [Fact]
    public void Enemy_attack_counts_down_to_its_day_and_the_sortie_hands_the_chosen_hero_to_the_battle()
    {
        // A ring bought on the way waits in the battle bag.
        Play.Shopping(4);
        Settle();
        var progress = EnemyAttackProgress.Instance;
        // The countdown is hidden before day 10 and shows from then on, its color going from
        // yellow at day 10 to red at day 19.
        Assert.False(progress.contain.activeSelf);
        ToDay(10);
        Assert.True(progress.contain.activeSelf);
        Assert.Equal("<color=yellow>10天后敌人来袭</color>", progress.text.text);
        ToDay(19);
        Assert.Equal("<color=red>1天后敌人来袭</color>", progress.text.text);
        Assert.False(EnemyAttackPage.Instance.container.activeSelf);

        // Day 20 is the attack day. The attack page opens on its own, the countdown text hides,
        // the store marks the attack with three heroes' data, and the next-day button is hidden.
        Play.NextDay();
        var page = EnemyAttackPage.Instance;
        var attack = StoreManager.Instance.storeAttackData;
        Assert.True(page.container.activeSelf);
        Assert.False(progress.textContainer.activeSelf);
        Assert.True(attack.isAttack);
        Assert.Equal(3, attack.heroData.Count);
        Assert.False(CityTitle.Instance.nextDay.gameObject.activeSelf);
        var boxes = page.heroPos.GetComponentsInChildren<HeroBoxLeft>();
        Assert.Equal(3, boxes.Length);

        // The page can be closed and opened again from the title.
        Click(page, "Container/Close");
        Assert.True(CityTitle.Instance.openAttack.gameObject.activeSelf);
        Click(CityTitle.Instance.openAttack);
        Assert.True(page.container.activeSelf);
        boxes = page.heroPos.GetComponentsInChildren<HeroBoxLeft>();

        // No hero chosen: the fight button refuses; the party takes one hero only.
        Click(page.bt_fight);
        Assert.False(MsgBox.Instance.IsActive);
        Click(boxes[0]);
        Click(boxes[1]);
        Assert.True(boxes[0].IsOn);
        Assert.False(boxes[1].IsOn);
        Assert.Equal(c_Language._("text_trip_hero_full"), LastTip());
        Assert.Equal(new[] { boxes[0].cha }, page.tripList.Characters);

        // Taking the hero out of the party frees its place for another.
        Click(page.tripList.add.GetChild(0), "Cancel");
        Assert.False(boxes[0].IsOn);
        Assert.Empty(page.tripList.Characters);
        Click(boxes[1]);
        Assert.Equal(new[] { boxes[1].cha }, page.tripList.Characters);
        Assert.Empty(Debug.Errors);

        // With something in the battle bag the sortie asks first; cancel stays in the City.
        Click(page.bt_fight);
        Assert.Equal("战斗背包里的物品将被清空，确定出征吗？", MsgBox.Instance.GetComponentInChildren<Text>().text);
        Answer(false);
        Assert.False(MsgBox.Instance.IsActive);
        Assert.Equal("City", GameDispatcher.Instance.Current.Name);

        // Confirming loads the Battle scene. Its state is set from the attack_1 daily battle: the
        // chosen hero, that config's map and enemy group, enemy level 1 and fixed enemy positions.
        // The store records attack_1 as the battle.
        Click(page.bt_fight);
        Answer(true);
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Battle", 200));
        var config = c_DaliyBattle.Get("attack_1");
        var battle = (GameStateBattle)GameDispatcher.Instance.GetGameStateInstance("Battle");
        Assert.Equal(new[] { boxes[1].cha }, battle.playerCharacters);
        Assert.Same(config.map, battle.map);
        Assert.Same(config.enemy, battle.enemyGroup);
        Assert.Equal(1, battle.enemyLv);
        Assert.False(battle.createEnemyRandomPosition);
        Assert.Equal("attack_1", attack.daliyBattle);
        // The test also waits for a unit to have the turn, so the battle has actually started.
        Assert.True(Player.RunUntilState("Battle"));
        Assert.True(Engine.RunUntil(() => CharacterUnit.CurrentUnit != null, 600));
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void A_warrior_holds_off_the_attack_its_win_drops_the_rewards_and_the_countdown_waits_for_the_next()
    {
        ToAttackDay();
        Defend("warrior");
        var settlement = Settlement.Instance;
        // The win panel shows, not game over. It holds two locked grids, each with war_trophy, and
        // the battle bag holds both.
        Assert.True(settlement.winInAttack.activeSelf);
        Assert.False(settlement.gameOver.activeSelf);
        var grids = settlement.winInAttack.GetComponent<WinInAttack>().grids.GetComponentsInChildren<BagGird>();
        Assert.Equal(2, grids.Length);
        Assert.All(grids, g => Assert.True(g.Locked && g.Item.data.config.key == "war_trophy"));
        Assert.Equal(2, BagManager.Instance.GetBag("battle").ItemCount);
        var attack = StoreManager.Instance.storeAttackData;
        // The win clears the attack flag, counts one clearance and leaves no saved days.
        Assert.False(attack.isAttack);
        Assert.Equal(1, attack.clearance);
        Assert.Empty(SavedDays());

        // Back in the City: the next attack (day 40) is further than the bar shows.
        settlement.winInAttack.GetComponentInChildren<Button>().Click();
        Assert.True(Player.RunUntilState("City"));
        Engine.RunFrames(5);
        Settle();
        Assert.False(EnemyAttackProgress.Instance.contain.activeSelf);
        Assert.False(EnemyAttackPage.Instance.container.activeSelf);
        Assert.True(CityTitle.Instance.nextDay.gameObject.activeSelf);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void A_priest_falls_to_the_attack_and_game_over_takes_the_game_back_to_a_saved_day()
    {
        ToAttackDay(priest: true);
        // The priest loses: the game over panel shows and the stored battle state is Lose.
        Defend("priest");
        var over = Settlement.Instance.gameOver.GetComponent<GameOver>();
        Assert.True(over.gameObject.activeSelf);
        Assert.Equal(StoreUnitBattle.BattleState.Lose, StoreManager.Instance.storeBattle.btState);
        // Game over offers nine saved days; the first row names day 11 and the last day 19.
        var days = Texts(over.opPos);
        Assert.Equal(9, days.Count);
        Assert.Equal("第11天（9天前）", days[0]);
        Assert.Equal("第19天（1天前）", days[8]);

        // Choosing a row asks first. Confirming rewinds to day 11, where no attack is set and the
        // countdown is yellow again.
        Click(over.opPos.GetChild(0));
        Assert.Equal("确定回到这一天吗？", MsgBox.Instance.GetComponentInChildren<Text>().text);
        Answer(true);
        Rewind();
        Assert.Equal(11, Daily.storeUnitDaily.today);
        Assert.False(StoreManager.Instance.storeAttackData.isAttack);
        Settle();
        Assert.Equal("<color=yellow>9天后敌人来袭</color>", EnemyAttackProgress.Instance.text.text);
        // Range(11, 1) is just day 11, so the saved days after it are dropped.
        Assert.Equal(Enumerable.Range(11, 1), SavedDays());
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void Rewind_from_the_settings_lists_the_earlier_days_and_restores_the_chosen_days_store()
    {
        Play.FirstMission();
        var setting = Setting.Instance;
        Play.NextDay();
        Click(HallCard.Instance);
        Click(Hall.Instance.heroPos.GetComponentInChildren<HeroBoxInHall>());
        Click(Hall.Instance.recruit);
        BuildingPage.Instance.mask.GetComponent<Button>().Click();
        // The recruit is made on day 3, after that day's store was saved.
        Assert.Equal(4, StoreManager.Instance.heros.Count);
        Play.NextDay();
        // The saved days include today, day 4, but the rewind list below offers only the three
        // earlier ones, oldest first.
        Assert.Equal(new[] { 1, 2, 3, 4 }, SavedDays());

        Click(setting, "Open");
        Click(setting.backtracking);
        var ui = BacktrackingUi.Instance;
        Assert.True(ui.container.activeSelf);
        Assert.Equal(new[] { "第1天（3天前）", "第2天（2天前）", "第3天（1天前）" }, Texts(ui.opPos));

        // Row 2 is day 3. Cancelling keeps day 4, while confirming restores that day's store from
        // before the recruit: three heroes, the title for day 3, and days 1 to 3 saved.
        Click(ui.opPos.GetChild(2));
        Answer(false);
        Assert.Equal(4, Daily.storeUnitDaily.today);
        Click(ui.opPos.GetChild(2));
        Answer(true);
        Rewind();
        Assert.Equal(3, Daily.storeUnitDaily.today);
        Assert.Equal(3, StoreManager.Instance.heros.Count);
        Assert.Equal("第3天", CityTitle.Instance.todayText.text);
        Assert.Equal(new[] { 1, 2, 3 }, SavedDays());

        // Days go on from there, saved again.
        Play.NextDay();
        Assert.Equal(new[] { 1, 2, 3, 4 }, SavedDays());
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void Rewind_keeps_the_last_ten_days_and_refuses_a_day_not_kept()
    {
        ToCity();
        // A new game saves day 1, and eleven more days make today 12. Only the last ten, days 3
        // through 12, are kept.
        for (var i = 0; i < 11; i++) Daily.Instance.DayPass();
        Settle();
        Assert.Equal(Enumerable.Range(3, 10), SavedDays());
        // Rewinding to a day not kept throws ArgumentException, and the game stays in the City.
        Assert.Throws<ArgumentException>(() => Backtracking.Instance.BacktrackingTo(2));
        Assert.Equal("City", GameDispatcher.Instance.Current.Name);
    }

    [Fact]
    public void Sound_switch_mutes_music_and_voices_and_is_kept_after_a_restart()
    {
        ToCity();
        var setting = Setting.Instance;
        Click(setting, "Open");
        Assert.True(setting.soundTrigger.IsOn);
        // Music starts at volume 1. The switch sets soundOff, brings the playing music to 0 and
        // keeps a guide voice from playing.
        var music = BGMMgr.Instance.Play("event:/BGM/BGM2");
        music.getVolume(out var volume);
        Assert.Equal(1, volume);

        Click(setting.soundTrigger);
        Assert.True(GameManager.Instance.setting.soundOff);
        music.getVolume(out volume);
        Assert.Equal(0, volume);
        SoundMgr.Instance.TryPlay("event:/UI引导/医院");
        Assert.False(SoundMgr.Instance.Playing);

        // After reloading the save, new music still plays but at volume 0 and the switch shows
        // off. Turning it on restores volume 1 and clears soundOff.
        ToCity(false);
        music = BGMMgr.Instance.Play("event:/BGM/BGM2");
        music.getPlaybackState(out var state);
        music.getVolume(out volume);
        Assert.Equal(PLAYBACK_STATE.PLAYING, state);
        Assert.Equal(0, volume);
        Click(Setting.Instance, "Open");
        Assert.False(Setting.Instance.soundTrigger.IsOn);
        Click(Setting.Instance.soundTrigger);
        music.getVolume(out volume);
        Assert.Equal(1, volume);
        Assert.False(GameManager.Instance.setting.soundOff);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void Restart_asks_with_a_warning_and_only_a_long_press_goes_back_to_login_with_the_game_cleared()
    {
        Play.FirstMission();
        Play.NextDay();
        var setting = Setting.Instance;
        Click(setting, "Open");
        Click(setting, "Board/Restart");
        var box = MsgBox.Instance;
        // Restart closes the settings board and opens the message box with its long-press button
        // in place of ok1.
        Assert.False(setting.settingBroad.activeSelf);
        Assert.True(box.IsActive);
        Assert.True(box.bt_longPress.activeSelf);
        Assert.False(box.ok1.activeSelf);
        Assert.Equal("重新开始将清除全部进度", box.GetComponentInChildren<Text>().text);
        Answer(false);
        Assert.Equal("City", GameDispatcher.Instance.Current.Name);

        Click(setting, "Open");
        Click(setting, "Board/Restart");
        // A 0.6-second hold then release goes to Login, with no heroes in the store, no saved days
        // and one restart counted in the statistics.
        var hold = box.bt_longPress.GetComponent<SuperButton>();
        hold.OnPointerDown(new PointerEventData(null));
        Engine.RunSeconds(0.6f);
        hold.OnPointerUp(new PointerEventData(null));
        Assert.True(Player.RunUntilState("Login"));
        Engine.RunFrames(2);
        Assert.NotNull(Object.FindObjectOfType<Login>());
        Assert.Null(StoreManager.Instance.heros);
        Assert.Empty(SavedDays());
        Assert.Equal(1, DataStatistics.Instance.recorder.restartCount);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void Help_lists_a_button_for_each_help_row_and_shows_the_one_selected()
    {
        ToCity();
        Click(Setting.Instance, "Open");
        Click(Setting.Instance, "Board/Help");
        var help = HelpMgr.Instance;
        Assert.True(help.container.activeSelf);
        // There is one button for each help row, two here, and with nothing selected the text is
        // empty.
        Assert.Equal(new[] { "小镇", "来袭" }, Texts(help.btns));
        Assert.Equal("", help.text.text);

        // Selecting a button shows its row's text and sets the group index to it.
        Click(help.btns.GetChild(1));
        Assert.Equal("敌人来袭的当天必须出征迎战。", help.text.text);
        Assert.Equal(1, help.group.OnIndex);
        Click(help.btns.GetChild(0));
        Assert.Equal("每过一天，英雄恢复，矿场产出。", help.text.text);

        // Closing and reopening keeps the two buttons but resets the selection to -1 and empties
        // the text.
        Click(help, "Container/Close");
        Assert.False(help.container.activeSelf);
        Click(Setting.Instance, "Board/Help");
        Assert.Equal(2, help.btns.childCount);
        Assert.Equal(-1, help.group.OnIndex);
        Assert.Equal("", help.text.text);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void Buildings_show_only_once_unlocked_and_a_page_opens_over_the_mask_and_its_close_records_the_visit()
    {
        ToCity();
        var buildings = BuildingLocker.Instance;
        // In a new game the warehouse and hall are hidden and the transmitter is shown; taking the
        // map unlocks the warehouse.
        Assert.False(buildings.warehouse.activeSelf);
        Assert.False(buildings.hall.activeSelf);
        Assert.True(buildings.transmitter.activeSelf);

        Play.TakeTheMap();
        buildings = BuildingLocker.Instance;
        Assert.True(buildings.warehouse.activeSelf);
        var page = BuildingPage.Instance;
        // Opening a building shows the page mask and only that building's panel. Closing it hides
        // both and adds exactly one play-history entry.
        var history = DataStatistics.Instance.recorder.playHistory.Count;
        Click(buildings.warehouse.transform);
        Assert.True(page.mask.activeSelf);
        Assert.True(page.warehouse.activeSelf);
        Assert.False(page.hospital.activeSelf);

        Click(page.warehouse.transform, "Close");
        Assert.False(page.mask.activeSelf);
        Assert.False(page.warehouse.activeSelf);
        Assert.Equal(history + 1, DataStatistics.Instance.recorder.playHistory.Count);

        // The unlock is saved: after the reload the warehouse still shows and the mine stays
        // hidden.
        ToCity(false);
        Assert.True(BuildingLocker.Instance.warehouse.activeSelf);
        Assert.False(BuildingLocker.Instance.mine.activeSelf);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void Sort_switch_cycles_the_hero_cards_order_both_ways_and_keeps_it()
    {
        ToCity();
        var names = StoreManager.Instance.heros.Select(h => h.storeHero.heroName).ToList();
        var sort = SortSwitch.Instance;
        Assert.Equal("最新", sort.text.text);
        List<string> Cards()
        {
            // Cards are the bottom bar's hero cards ordered left to right by local x, read after
            // two frames of layout.
            Engine.RunFrames(2);
            return HeroBoxBottom.All.Where(b => b.transform.parent == HeroBoxBottomManager.Instance.heroAddPos)
                .OrderBy(b => b.transform.localPosition.x).Select(b => b.heroName.text).ToList();
        }

        // Next changes the label and lists cards in the store's hero order, and Prev lists them
        // reversed. A second Prev reaches a third label, saved as sortType 3 and shown again after
        // the reload.
        Click(sort, "Next");
        Assert.Equal("最早", sort.text.text);
        Assert.Equal(names, Cards());
        Click(sort, "Prev");
        Assert.Equal(Enumerable.Reverse(names), Cards());
        Click(sort, "Prev");
        Assert.Equal("职业", sort.text.text);

        ToCity(false);
        Assert.Equal("职业", SortSwitch.Instance.text.text);
        Assert.Equal(3, StoreManager.Instance.storeGame.sortType);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void An_items_tooltip_shows_on_hover_or_long_press_and_each_way_closes_only_its_own()
    {
        // The first mission's reward, a soul module, lies in the warehouse.
        Play.FirstMissionLooted();
        Click(BuildingLocker.Instance.warehouse.transform);
        var grid = Warehouse.Instance.inventory.bagGrids[0].GetComponent<SuperButton>();
        var inform = SimpleInform.Instance;
        var panel = inform.GetComponentInChildren<SoulModuleInf>(true);

        // Hovering shows the module panel with its name and the value 2 but no baffle, and leaving
        // the grid hides it.
        grid.OnPointerEnter(new PointerEventData(null));
        Engine.RunFrames(5);
        Assert.True(panel.gameObject.activeSelf);
        Assert.Equal("精魂块", panel.itemName.text);
        Assert.Equal("2", panel.jin.text);
        Assert.False(inform.baffle.activeSelf);
        grid.OnPointerExit(new PointerEventData(null));
        Assert.False(panel.gameObject.activeSelf);

        // A 0.6-second press, released and then clicked, pins the panel with the baffle. Leaving
        // the grid no longer hides it; only a click on the baffle does, and that hides both.
        grid.OnPointerDown(new PointerEventData(null));
        Engine.RunSeconds(0.6f);
        grid.OnPointerUp(new PointerEventData(null));
        grid.OnPointerClick(new PointerEventData(null));
        Engine.RunFrames(3);
        Assert.True(panel.gameObject.activeSelf);
        Assert.True(inform.baffle.activeSelf);
        grid.OnPointerExit(new PointerEventData(null));
        Assert.True(panel.gameObject.activeSelf);
        Click(inform.baffle.transform);
        Assert.False(panel.gameObject.activeSelf);
        Assert.False(inform.baffle.activeSelf);
        Assert.Empty(Debug.Errors);
    }

    /// <summary>The recorder a statistics row holds (gzip of UTF-16 JSON).</summary>
    static System.Text.Json.JsonElement Sent(System.Text.Json.Nodes.JsonNode row)
    {
        // loginInf is a JSON array of numbers, each cast to a byte. The bytes are gunzipped and
        // read as UTF-16 little-endian (Encoding.Unicode) before parsing.
        var bytes = row["loginInf"].AsArray().Select(b => (byte)(int)b).ToArray();
        using (var zip = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
        using (var text = new StreamReader(zip, System.Text.Encoding.Unicode))
            return System.Text.Json.JsonDocument.Parse(text.ReadToEnd()).RootElement;
    }

    [Fact]
    public void Statistics_keep_one_row_per_device_committed_at_most_every_thirty_seconds_and_updated_on_the_next_start()
    {
        ToCity();
        // Entering the City writes one row, whose recorder has dayNun 0.
        var row = BmobUnity.ReadTable(DataStatistics.TableName).Single();
        Assert.Equal(0, Sent(row).GetProperty("dayNun").GetInt32());

        // A commit soon after the last one is put off: the visit is recorded but not sent.
        Locker.Instance.Set("warehouse", false);
        Click(BuildingLocker.Instance.warehouse.transform);
        Click(BuildingPage.Instance.warehouse.transform, "Close");
        Engine.RunFrames(5);
        // The row's loginInf stays unchanged from the first commit.
        Assert.Equal(row["loginInf"].ToJsonString(), BmobUnity.ReadTable(DataStatistics.TableName).Single()["loginInf"].ToJsonString());

        // The reload updates the same row, with the same objectId, instead of adding one. Its
        // recorder now has dayNun 1 and the system's device id.
        ToCity(false);
        var rows = BmobUnity.ReadTable(DataStatistics.TableName);
        Assert.Single(rows);
        Assert.Equal((string)row["objectId"], (string)rows[0]["objectId"]);
        var sent = Sent(rows[0]);
        Assert.Equal(1, sent.GetProperty("dayNun").GetInt32());
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, sent.GetProperty("deviceId").GetString());
        // Both City starts and the visit were recorded; the last start's came after the commit.
        Assert.Equal(3, DataStatistics.Instance.recorder.playHistory.Count);
        Assert.Equal(2, sent.GetProperty("playHistory").GetArrayLength());
    }

    [Fact]
    public void The_login_notice_is_kept_when_the_cloud_has_none()
    {
        Play.NewPlayer();
        Directory.CreateDirectory(BmobUnity.DataFolder);
        var table = Path.Combine(BmobUnity.DataFolder, "GameNotice.json");
        // A one-row GameNotice table gives the login scene its notice within a second.
        File.WriteAllText(table, "[{\"notice\":\"server up\"}]");
        Player.OpenScenes();
        Engine.RunSeconds(1);
        Assert.Equal("server up", Object.FindObjectOfType<Login>().gameNotice.text);

        Play.Restart();
        // With the table emptied, the login still shows the earlier notice twelve seconds later.
        File.WriteAllText(table, "[]");
        Player.OpenScenes();
        Engine.RunSeconds(12);
        Assert.Equal("server up", Object.FindObjectOfType<Login>().gameNotice.text);
        Assert.Empty(Debug.Errors);
    }

    /// <summary>A touch receiver on the map, as a battle grid is, noting what reaches it.</summary>
    class TouchProbe : MonoBehaviour, ISuperTouchRecever
    {
        /// <summary>
        /// Each callback appends its name, so a test can compare the exact order; a drag only
        /// records its offset.
        /// </summary>
        public readonly List<string> got = new List<string>();
        public Vector2 drag;
        public void On_MouseDown(TouchInfrom tf) { got.Add("down"); }
        public void On_MouseUp(TouchInfrom tf) { got.Add("up"); }
        public void On_Click(TouchInfrom tf) { got.Add("click"); }
        public void On_ClickR(TouchInfrom tf) { got.Add("clickR"); }
        public void On_LongClick(TouchInfrom tf) { got.Add("longClick"); }
        public void On_LongPress(TouchInfrom tf) { got.Add("longPress"); }
        public void On_LongPressR(TouchInfrom tf) { got.Add("longPressR"); }
        public void On_Drag(TouchInfrom tf) { drag = tf.DragOffest; }
        public Transform Transform => transform;
        public bool Occlusion => false;
    }

    static List<string> Press(TouchProbe probe, int button, float seconds, Vector3 move = default)
    {
        // The list is cleared first, so the returned list (the probe's own) holds only this
        // press's events.
        probe.got.Clear();
        Input.SetMouseButton(button, true);
        Engine.RunSeconds(seconds);
        // The pointer moves twice by the given offset, a frame each, while the button is still
        // held; the default offset leaves it in place.
        Input.mousePosition += move;
        Engine.Frame();
        Input.mousePosition += move;
        Engine.Frame();
        Input.SetMouseButton(button, false);
        Engine.RunFrames(2);
        return probe.got;
    }

    [Fact]
    public void Touches_reach_the_receiver_under_the_pointer_unless_a_blocker_is_in_front_or_a_message_box_shows()
    {
        ToCity();
        var thing = new GameObject("Thing");
        // A 2D collider at (2, 1, 0) under the pointer makes the probe a touch target.
        thing.transform.position = new Vector3(2, 1, 0);
        thing.AddComponent<BoxCollider2D>();
        var probe = thing.AddComponent<TouchProbe>();
        Input.mousePosition = Camera.main.WorldToScreenPoint(thing.transform.position);

        // A short left press gives down, up, click; a 0.6-second press adds longPress before up
        // and ends with longClick. The right button reports only clickR or longPressR.
        Assert.Equal(new[] { "down", "up", "click" }, Press(probe, 0, 0.1f));
        Assert.Equal(new[] { "down", "longPress", "up", "longClick" }, Press(probe, 0, 0.6f));
        Assert.Equal(new[] { "clickR" }, Press(probe, 1, 0.1f));
        Assert.Equal(new[] { "longPressR" }, Press(probe, 1, 0.6f));
        // A drag is measured from where it began and ends with no click.
        var start = Input.mousePosition;
        // Two moves of 36 make the press a drag, which ends with no click. The last offset is 0.5
        // on x, compared to three decimal places.
        Assert.Equal(new[] { "down", "up" }, Press(probe, 0, 0.1f, new Vector3(36, 0)));
        Assert.Equal(0.5f, probe.drag.x, 3);
        Input.mousePosition = start;

        // Something off the pointer gets nothing; a blocker in front stops all but the release.
        Input.mousePosition += new Vector3(200, 0);
        Assert.Empty(Press(probe, 0, 0.1f));
        Input.mousePosition = start;
        var blocker = new GameObject("Blocker");
        // At z -1 the blocker sits at the probe's spot, in front of it.
        blocker.transform.position = new Vector3(2, 1, -1);
        blocker.AddComponent<BoxCollider2D>();
        blocker.AddComponent<ClickBlocker>();
        Assert.Equal(new[] { "up" }, Press(probe, 0, 0.1f));
        // Object.Destroy takes effect at the end of the frame, so one frame runs before the next
        // press.
        Object.Destroy(blocker);
        Engine.Frame();

        var noticed = false;
        // A notice box has no cancel button and, while shown, lets only up through. Its ok2 runs
        // the callback, after which presses reach the probe again.
        MsgBox.Instance.Notice("text_trip_hero_full", () => noticed = true);
        Assert.False(MsgBox.Instance.cancel1.activeSelf);
        Assert.Equal(new[] { "up" }, Press(probe, 0, 0.1f));
        Click(MsgBox.Instance.ok2.transform);
        Engine.RunFrames(2);
        Assert.True(noticed);
        Assert.Equal(new[] { "down", "up", "click" }, Press(probe, 0, 0.1f));

        // Keys act only in a battle (they need its skill bar); in the City they do nothing.
        Input.PressKey(KeyCode.Space);
        Input.PressKey(KeyCode.Alpha1);
        Engine.RunFrames(2);
        Assert.Equal("City", GameDispatcher.Instance.Current.Name);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void A_dragged_item_drops_into_the_grid_under_the_pointer_and_elsewhere_goes_back()
    {
        // The first mission's reward, a soul module, lies in the warehouse.
        Play.FirstMissionLooted();
        Click(BuildingLocker.Instance.warehouse.transform);
        var grids = Warehouse.Instance.inventory.bagGrids;
        // The page's grid layout: seven a row, 80 apart.
        for (var i = 0; i < grids.Count; i++) grids[i].transform.localPosition = new Vector3(i % 7 * 80, -(i / 7) * 80);
        var item = grids[0].Item;
        var drag = item.GetComponent<SuperDrag>();
        void DragTo(Vector3 world)
        {
            // Begin, drag and end all use the same screen point, converted from the world point,
            // followed by two frames.
            var e = new PointerEventData(null) { position = Camera.main.WorldToScreenPoint(world) };
            drag.OnBeginDrag(e);
            drag.OnDrag(e);
            drag.OnEndDrag(e);
            Engine.RunFrames(2);
        }

        // Dropped where no grid is, it goes back to its own.
        DragTo(new Vector3(0, 300));
        Assert.Same(item, grids[0].Item);
        Assert.Same(grids[0].transform, item.transform.parent);

        // Dropped on grid 8, the item moves there and grid 0 is left empty.
        DragTo(grids[8].transform.position);
        Assert.Same(item, grids[8].Item);
        Assert.Null(grids[0].Item);
        Assert.Same(grids[8].transform, item.transform.parent);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void Music_plays_one_track_at_a_time_and_a_guide_voice_lowers_it_and_plays_once_when_none_other_does()
    {
        ToCity();
        var bgm = BGMMgr.Instance;
        var city = bgm.Play("event:/BGM/BGM2");
        Assert.Equal("event:/BGM/BGM2", bgm.CurrentBgm);
        // Playing a second track stops the first. Stop by path stops it and clears CurrentBgm, and
        // the guide-voice path is refused with ArgumentException.
        var other = bgm.Play("event:/BGM/BGM1");
        city.getPlaybackState(out var state);
        Assert.Equal(PLAYBACK_STATE.STOPPED, state);
        other.getPlaybackState(out state);
        Assert.Equal(PLAYBACK_STATE.PLAYING, state);
        bgm.Stop("event:/BGM/BGM1");
        other.getPlaybackState(out state);
        Assert.Equal(PLAYBACK_STATE.STOPPED, state);
        Assert.Null(bgm.CurrentBgm);
        Assert.Throws<ArgumentException>(() => bgm.Play("event:/战斗引导/1"));

        city = bgm.Play("event:/BGM/BGM2");
        var voices = SoundMgr.Instance;
        // While a voice plays, the music drops to 0.3. With a second request made at 2 seconds,
        // nothing plays 1.5 seconds later and the music is back at 1.
        voices.TryPlay("event:/UI引导/医院");
        Engine.Frame();
        Assert.True(voices.Playing);
        city.getVolume(out var volume);
        Assert.Equal(0.3f, volume);
        Engine.RunSeconds(2);
        voices.TryPlay("event:/UI引导/3");
        Engine.RunSeconds(1.5f);
        Assert.False(voices.Playing);
        city.getVolume(out volume);
        Assert.Equal(1, volume);

        // With no frame between them, the first two requests leave nothing playing, while the
        // third plays at once.
        voices.TryPlay("event:/UI引导/医院");
        voices.TryPlay("event:/战斗引导/1");
        Assert.False(voices.Playing);
        voices.TryPlay("event:/UI引导/3");
        Assert.True(voices.Playing);
        Assert.Empty(Debug.Errors);
    }
}
