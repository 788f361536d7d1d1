/*
 * Manages the game calendar. DayPass advances the saved day and then runs the daily steps in a
 * fixed order. On day 1 it creates the starting heroes. On refresh days it replaces the
 * unrecruited heroes in the hall. It heals heroes, brings back explorers whose time is up,
 * advances exploration, saves a backtracking point and updates statistics. Last, it posts
 * MSG_Daily.DayPass with the new day. storeUnitDaily is static and must be assigned before any
 * member here is used.
 */
using LegendWarProConfigCenter;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;


///<summary>单位日常管理</summary>
public class Daily
{

    public static StoreUnitDaily storeUnitDaily;

    private static Daily _instance;

    public int Today { get { return storeUnitDaily.today; } }

    public static Daily Instance
    {
        get
        {
            return _instance == null ? _instance = new Daily() : _instance;
        }
    }

    protected Daily()
    {
        if (_instance != null)
        {
            throw new System.ArgumentException("单利模式不能使用new，使用Instance访问唯一对象" +
                "\nError@" + typeof(Daily));
        }
    }

    /// <summary>进入下一天</summary>
    public void DayPass(int num = 1)
    {
        storeUnitDaily.today += num;
        storeUnitDaily.Change = true;
        CityTitle.Instance?.Fresh();

        // Day 1 is checked by equality, so a jump from day 0 to day 2 with num = 2 never creates
        // the starting heroes.
        if (storeUnitDaily.today == 1)
        {
            FirstDayHeroCreate();
        }
        // With hero_refresh_day 3, the refresh runs on days 1, 4 and 7, because (4 − 1) % 3 = 0; a
        // multi-day jump past such a day skips that refresh.
        if (storeUnitDaily.today == 1 || (storeUnitDaily.today - 1) % SuperConfig.ConfigDataBase<c_Parameters>.First.hero_refresh_day == 0)
        {
            RefreshHero();
        }

        // Healing runs before returns, so a hero coming home this day still heals at the natural
        // rate.
        HeroRecovery();
        HeroReturn();

        StoreManager.Instance.storeExplore.ExploreDayPass();


        Backtracking.Instance.Save();

        DataStatistics.Instance.recorder.dayNun = storeUnitDaily.today;
        DataStatistics.Instance.recorder.Change = true;

        MessengerBulider.Post(MSG_Daily.DayPass, storeUnitDaily.today, MessengerMode.DONT_REQUIRE_LISTENER);
    }

    /// <summary>第一天创建英雄</summary>
    private void FirstDayHeroCreate()
    {
        // Creates one hero per init_hero entry, each with a random name and a random soul block
        // config, and adds it straight to the roster.
        foreach (var item in SuperConfig.ConfigDataBase<c_Parameters>.First.init_hero)
        {
            StoreHero nh = StoreManager.Instance.Get<StoreHero>();
            nh.heroName = item.RandomName();
            nh.configKey = item.key;
            nh.storeBlocker.soulBlockConfigKey = SuperTool.RandomElement(item.soul_blocks).key;
            StoreManager.Instance.AddHero(nh).NewHero();
        }
        StoreManager.Instance.storeGame.Change = true;
    }

    /// <summary>刷新英雄</summary>
    private void RefreshHero()
    {
        // The previous unrecruited candidates are deleted from the store before new ones are made;
        // notRecruitedKey tracks them so the next refresh can find them.
        foreach (var item in StoreManager.Instance.storeGame.notRecruitedKey)
        {
            StoreManager.Instance.Delete(item);
        }
        StoreManager.Instance.storeGame.notRecruitedKey.Clear();

        // Range's upper bound is exclusive for ints, so the +1 makes it inclusive: refresh_num [2,
        // 4] yields 2, 3 or 4 candidates.
        int num = UnityEngine.Random.Range(SuperConfig.ConfigDataBase<c_Parameters>.First.refresh_num[0], SuperConfig.ConfigDataBase<c_Parameters>.First.refresh_num[1] + 1);
        for (int i = 0; i < num; i++)
        {
            c_PlayerUnit randomhero = SuperConfig.ConfigDataBase<c_Parameters>.First.hero_in_hall.RandomElement();
            StoreHero nh = StoreManager.Instance.Get<StoreHero>();
            nh.heroName = randomhero.RandomName();
            nh.configKey = randomhero.key;
            nh.storeBlocker.soulBlockConfigKey = SuperTool.RandomElement(randomhero.soul_blocks).key;
            StoreManager.Instance.storeGame.notRecruitedKey.Add(nh.Key);
        }
        StoreManager.Instance.storeGame.Change = true;
    }

    /// <summary>英雄日志休息</summary>
    private void HeroRecovery()
    {
        foreach (var item in StoreManager.Instance.GetAliveHero())
        {
            if (item.storeHero.state == HeroState.InTherapy)
            {
                // Current HP and MP are set to max × hospital_recovery[0] rather than increased by
                // it; with a factor of 1, a 200 max sets 200.
                item.SetProperty(e_GameProperty.CurrentHp, item.GetProperty(e_GameProperty.MaxHp, true) * SuperConfig.ConfigDataBase<c_Parameters>.First.hospital_recovery[0], true);
                item.SetProperty(e_GameProperty.CurrentMp, item.GetProperty(e_GameProperty.MaxMp, true) * SuperConfig.ConfigDataBase<c_Parameters>.First.hospital_recovery[0], true);
                // The hero leaves the hospital only once both HP and MP are within 1 of their
                // maximum.
                if (Math.Abs(item.GetProperty(e_GameProperty.CurrentHp, true) - item.GetProperty(e_GameProperty.MaxHp, true)) < 1 &&
                    Math.Abs(item.GetProperty(e_GameProperty.CurrentMp, true) - item.GetProperty(e_GameProperty.MaxMp, true)) < 1)
                {
                    item.storeHero.state = HeroState.Free;
                    item.storeHero.Change = true;
                }
            }
            else
            {
                // Every other living hero, including those exploring, is set to max ×
                // natural_recovery.
                item.SetProperty(e_GameProperty.CurrentHp, item.GetProperty(e_GameProperty.MaxHp, true) * SuperConfig.ConfigDataBase<c_Parameters>.First.natural_recovery, true);
                item.SetProperty(e_GameProperty.CurrentMp, item.GetProperty(e_GameProperty.MaxMp, true) * SuperConfig.ConfigDataBase<c_Parameters>.First.natural_recovery, true);
            }

        }
    }

    /// <summary>英雄探索返回</summary>
    private void HeroReturn()
    {
        var heroes = StoreManager.Instance.GetAliveHero().FindAll(c => c.storeHero.state == HeroState.OnExplore);

        foreach (var item in heroes)
        {
            // With exploreDay 5 and exploreBackPassDate 3, the hero returns on day 8, because 8 −
            // 5 ≥ 3.
            if (Today - item.storeHero.exploreDay >= item.storeHero.exploreBackPassDate)
            {
                item.storeHero.state = HeroState.Free;
                item.storeHero.Change = true;
            }
        }
    }


    public int ExploreTime
    {
        get
        {
            return storeUnitDaily.exploreTime;
        }
        set
        {
            storeUnitDaily.exploreTime = value;
            storeUnitDaily.Change = true;
        }
    }

    public void TimePass(int value)
    {
        // Zero and negative amounts are ignored, so exploreTime never decreases through this
        // method.
        if (value <= 0) { return; }
        ExploreTime += value;
    }
}
