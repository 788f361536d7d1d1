// Test support: each test plays on a fresh player. Restart does what quitting and starting the
// program again would: the engine's objects, and the game's static singletons and shared lists,
// are dropped, while the saved data (PlayerPrefs, cloud tables) stays in its folder; NewPlayer
// also gives the player an empty data folder and the same random draws each time.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
    public static void NewPlayer()
    {
        var folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        PlayerPrefs.Folder = folder;
        cn.bmob.api.BmobUnity.DataFolder = Path.Combine(folder, "bmob");
        UnityEngine.Random.InitState(1);
        Restart();
    }

    public static void Restart()
    {
        Engine.Reset();
        PlayerPrefs.Reload();
        Debug.Errors.Clear();
        // The builders still listening let go first, so none is left to unsubscribe from the
        // cleared tables when it is finalized.
        var builders = (IDictionary)typeof(MessengerBulider).GetField("AllBulider", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        foreach (var builder in builders.Values.Cast<MessengerBulider>().ToList())
        {
            // A builder whose listener the messenger already dropped (its owner was destroyed)
            // cannot unsubscribe; it is let go without its finalizer.
            try { builder.Dispose(); }
            catch (System.Exception) { System.GC.SuppressFinalize(builder); }
        }
        foreach (var type in typeof(GameManager).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
        {
            foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (f.IsLiteral) continue;
                var value = f.GetValue(null);
                if (value is IDictionary d) d.Clear();
                else if (value is IList l && !l.IsFixedSize) l.Clear();
                else if (value is IEnumerable && !(value is string) && value.GetType().GetMethod("Clear", Type.EmptyTypes) is MethodInfo clear) clear.Invoke(value, null);
                else if (!f.IsInitOnly && (f.Name.TrimStart('_').ToLowerInvariant() == "instance" || f.Name == "<Instance>k__BackingField"
                                           || typeof(Delegate).IsAssignableFrom(f.FieldType)))
                    f.SetValue(null, null);
            }
        }
    }

    /// <summary>Starts the game as the host does and plays until the City.</summary>
    public static void ToCity()
    {
        Player.OpenScenes();
        Assert.True(Player.ClickLogin(), "Login took no click");
        Assert.True(Player.RunUntilState("City"), "the game did not reach the City");
        Engine.RunFrames(5);
    }

    /// <summary>The player clicks the view and waits for what follows.</summary>
    public static void Click(Component c)
    {
        foreach (var h in c.GetComponents<IPointerClickHandler>()) h.OnPointerClick(new PointerEventData(null));
        Engine.RunFrames(10);
    }

    /// <summary>The player drags the view onto what lies at the target.</summary>
    public static void Drag(Component what, Component target)
    {
        var drag = what.GetComponent<SuperUI.SuperDrag>();
        var e = new PointerEventData(null) { position = Camera.main.WorldToScreenPoint(target.transform.position) };
        drag.OnBeginDrag(e);
        drag.OnDrag(e);
        drag.OnEndDrag(e);
        Engine.RunFrames(3);
    }

    /// <summary>A hole of the tavern's soul block that no module covers.</summary>
    public static Transform EmptyHole(TavernaPage page)
    {
        var blocker = page.soulBlock.GetComponentInChildren<SoulBlocker>();
        return blocker.transform.Cast<Transform>().First(t => t.GetComponent<Image>().color == blocker.emptyColor);
    }

    /// <summary>Runs the step on a machine whose culture writes decimals with a comma.</summary>
    public static void UnderDecimalComma(Action step)
    {
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try { step(); }
        finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
    }

    /// <summary>The player passes a day by the title's button.</summary>
    public static void NextDay()
    {
        var day = Daily.storeUnitDaily.today;
        Click(CityTitle.Instance.nextDay);
        Assert.True(Engine.RunUntil(() => Daily.storeUnitDaily.today == day + 1 && !EnemyAttackProgress.Instance.Moving, 300));
    }

    /// <summary>A priest recruited from the hall, back in the City.</summary>
    public static void RecruitPriest()
    {
        Click(HallCard.Instance);
        Click(Hall.Instance.heroPos.GetComponentsInChildren<HeroBoxInHall>().First(b => b.storeHero.configKey == "priest"));
        Click(Hall.Instance.recruit);
        BuildingPage.Instance.mask.GetComponent<Button>().Click();
        Engine.RunFrames(10);
    }

    /// <summary>Through the transmitter with every healthy hero to the mission, past its shop (buying
    /// the goods at these indexes).</summary>
    public static void Trip(string mission, params int[] goods)
    {
        Click(UnityEngine.Object.FindObjectOfType<TransmitterDoor>());
        var page1 = global::Trip.Instance.page1;
        Click(page1.missionIconPos.GetComponentsInChildren<MissionIcon>().First(i => i.config.key == mission));
        foreach (var box in page1.heroPos.GetComponentsInChildren<HeroBoxLeft>()) Click(box);
        Click(page1.tripBoard.tripButton);
        var page2 = global::Trip.Instance.page2;
        foreach (var g in goods) Click(page2.goodsPos.GetChild(g));
        if (page2.gameObject.activeInHierarchy) page2.transform.Find("Go").GetComponent<Button>().Click();
        Assert.True(Player.RunUntilState("Explore"));
        Engine.RunFrames(30);
    }

    /// <summary>A new game's first mission: the stranger's talk (pray, then take his map, which
    /// opens the next missions and the buildings), the door home, and the next day, when the
    /// party is back.</summary>
    public static void FirstMission()
    {
        NewPlayer();
        ToCity();
        TakeTheMap();
        NextDay();
    }

    /// <summary>The first mission's talk and door, back to the City.</summary>
    public static void TakeTheMap()
    {
        Trip("mission_first");
        HomeWithTheMap();
    }

    /// <summary>The first mission as FirstMission plays it, with the chest opened without a key (two
    /// gems: gold once home) and the boulder moved by hand on the way: the discovery pays the
    /// mission's reward.</summary>
    public static void FirstMissionLooted()
    {
        NewPlayer();
        ToCity();
        Trip("mission_first");
        Click(OptionManager.Instance.options[1]);
        OptionTipsManager.Instance.openBoxDialog.btn1.GetComponent<Button>().Click();
        Engine.RunFrames(10);
        OpenBoxManager.Instance.transform.Find("Content/PickAll").GetComponent<Button>().Click();
        ExploreManager.Instance.bag.transform.Find("Content/Close").GetComponent<Button>().Click();
        Engine.RunFrames(10);
        Click(OptionManager.Instance.options[1]);
        OptionTipsManager.Instance.openLockerDialog.transform.Find("Ok").GetComponent<Button>().Click();
        Engine.RunFrames(10);
        HomeWithTheMap();
        NextDay();
    }

    /// <summary>The first mission's talk (pray, then take the map) and its door, back to the City.</summary>
    public static void HomeWithTheMap()
    {
        Click(OptionManager.Instance.options[0]);
        for (var i = 0; i < 3; i++) Click(DialogMgr.Instance.optionAdd.GetComponentsInChildren<DialogOption>()[i == 0 ? 1 : 0]);
        Click(OptionManager.Instance.options[0]);
        Assert.True(Player.RunUntilState("City"));
        Engine.RunFrames(5);
    }

    /// <summary>After the first mission, a trip to the wild buys the goods with the gems' 60 gold
    /// and goes straight home; the next day the party is back, the goods in the battle bag.</summary>
    public static void Shopping(params int[] goods)
    {
        FirstMissionLooted();
        Trip("mission_wild", goods);
        Click(ExploreManager.Instance.backButton);
        MsgBox.Instance.ok1.GetComponent<Button>().Click();
        Assert.True(Player.RunUntilState("City"));
        NextDay();
    }

    /// <summary>The shop's soul module, three rings and two helmets (the goods' seventh, fifth and
    /// sixth), moved by the warehouse from the trophies into the inventory.</summary>
    public static void Treasure()
    {
        Shopping(6, 4, 4, 4, 5, 5);
        Click(UnityEngine.Object.FindObjectOfType<WarehouseCard>());
        Click(Warehouse.Instance.transform.Find("PickAll"));
        BuildingPage.Instance.mask.GetComponent<Button>().Click();
        Engine.RunFrames(10);
    }
}
