// The start from Login to the City, resuming a saved game, going back to Login, and
// the save store across a restart.
using System.Linq;
using cn.bmob.api;
using LegendWarProConfigCenter;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void A_new_game_reaches_the_city_on_day_one_with_the_first_heroes_and_the_notice()
    {
        // NewPlayer gives each test an empty data folder, so the cloud folder must be created
        // before the notice file can be written into it; the file is in place before the scenes
        // open.
        Play.NewPlayer();
        System.IO.Directory.CreateDirectory(BmobUnity.DataFolder);
        System.IO.File.WriteAllText(System.IO.Path.Combine(BmobUnity.DataFolder, "GameNotice.json"), "[{\"notice\":\"server up\"}]");
        Player.OpenScenes();
        // A second of play passes before the notice text is checked.
        Engine.RunSeconds(1);
        Assert.Equal("server up", Object.FindObjectOfType<Login>().gameNotice.text);
        Assert.True(Player.ClickLogin());
        Assert.True(Player.RunUntilState("City"));

        Assert.Equal(1, Daily.storeUnitDaily.today);
        Assert.Equal(3, StoreManager.Instance.heros.Count);
        Assert.True(Locker.Instance.IsLock("hall"));
        Assert.True(PlotMgr.Instance.container.activeSelf);
        // Single fails on zero or several rows, so a fresh start writes exactly one statistics
        // row, tagged with this device.
        var row = BmobUnity.ReadTable(DataStatistics.TableName).Single();
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, (string)row["deviceId"]);
        // Restart clears the error list, so only errors logged during this test count.
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void A_second_start_resumes_the_saved_game()
    {
        Play.NewPlayer();
        Play.ToCity();
        // The names are taken in the first run, so the check after Restart shows the heroes come
        // back from the save.
        var names = StoreManager.Instance.heros.Select(h => h.Name).ToList();
        Play.TakeTheMap();

        Play.Restart();
        Play.ToCity();
        Assert.Equal(names, StoreManager.Instance.heros.Select(h => h.Name).ToList());
        // TakeTheMap returns to the City without passing a day, so the resumed game is still on
        // day 1, yet the hall stays unlocked.
        Assert.Equal(1, Daily.storeUnitDaily.today);
        Assert.False(Locker.Instance.IsLock("hall"));
        Assert.False(PlotMgr.Instance.container.activeSelf);
    }

    [Fact]
    public void BackToLogin_with_clearData_returns_to_login_and_the_next_start_is_a_new_game()
    {
        Play.NewPlayer();
        Play.ToCity();
        GameManager.Instance.BackToLogin(true);
        Assert.True(Player.RunUntilState("Login"));
        Engine.RunFrames(2);
        Assert.NotNull(Object.FindObjectOfType<Login>());
        Assert.Null(StoreManager.Instance.heros);

        Assert.True(Player.ClickLogin());
        Assert.True(Player.RunUntilState("City"));
        Assert.Equal(1, Daily.storeUnitDaily.today);
        Assert.True(StoreManager.Instance.storeGame.unlockDic["hall"]);
    }

    [Fact]
    public void A_record_saved_in_one_run_is_read_back_after_a_restart_and_SaveStr_gives_back_its_day()
    {
        Play.NewPlayer();
        Play.ToCity();
        // The snapshot is taken on day 1, before the edits below, so Init(snapshot) can later be
        // shown to restore that day.
        var snapshot = StoreManager.Instance.SaveStr;
        var hero = StoreManager.Instance.heros[0].storeHero;
        hero.heroName = "Kept";
        hero.Change = true;
        Daily.storeUnitDaily.today = 5;
        Daily.storeUnitDaily.Change = true;
        // Both records are marked changed and a frame is run before Restart drops the in-memory
        // store; the reads after Restart expect both changes.
        Engine.Frame();

        Play.Restart();
        // No scene is opened here: Init alone reloads the store from the kept folder.
        SuperTimer.CoroutineStart(StoreManager.Instance.Init());
        Assert.Equal("Kept", StoreManager.Instance.Get<StoreHero>(hero.Key).heroName);
        Assert.Equal(5, Daily.storeUnitDaily.today);

        // Loading the earlier snapshot replaces the reloaded records: day 1 again and the hero's
        // old name.
        SuperTimer.CoroutineStart(StoreManager.Instance.Init(snapshot));
        Assert.Equal(1, Daily.storeUnitDaily.today);
        Assert.NotEqual("Kept", StoreManager.Instance.Get<StoreHero>(hero.Key).heroName);
    }

    [Fact]
    public void OverflowProcessing_drops_the_saved_game_and_keeps_the_save_version()
    {
        Play.NewPlayer();
        Play.ToCity();
        Play.TakeTheMap();
        GameManager.Instance.OverflowProcessing();
        Assert.Equal(GameManager.Instance.saveVer, PlayerPrefs.GetInt("saveVer"));

        // After the restart the game starts anew: the hall is locked again and the day is 1,
        // though TakeTheMap had unlocked it.
        Play.Restart();
        Play.ToCity();
        Assert.True(Locker.Instance.IsLock("hall"));
        Assert.Equal(1, Daily.storeUnitDaily.today);
    }
}
