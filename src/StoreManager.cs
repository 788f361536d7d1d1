/*
 * The game's save store: one StoreCore ("Game") holding every record of the running game, the
 * fixed records each part reads (game info, exploration, battle, enemy attack, bags, mines, the
 * calendar) and the recruited heroes as Characters. Init loads the save, or rebuilds it from a
 * SaveStr snapshot; Clear drops the game, saved copy included, so the next Init starts a new one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LegendWarProConfigCenter;
using SuperConfig;
using UnityEngine;

public class StoreManager
{
    static StoreManager _instance;

    public static StoreManager Instance
    {
        get { return _instance ?? (_instance = new StoreManager()); }
    }

    StoreCore core;
    public StoreUnitGameInf storeGame;
    public StoreUnitExplore storeExplore;
    public StoreUnitBattle storeBattle;
    public StoreUnitAttack storeAttackData;
    public StoreUnitBag storeBag;
    public StoreUnitMine storeUnitMine;
    public List<Character> heros;

    /// <summary>"Login", "City", "Explore" or "Battle": where the saved game was left.</summary>
    public string GameState
    {
        get { return storeGame.gameState; }
        set
        {
            storeGame.gameState = value;
            storeGame.Change = true;
        }
    }

    /// <summary>The whole game store as text, for Init(data).</summary>
    public string SaveStr
    {
        get { return core.Text; }
    }

    /// <summary>A new record under a fresh key.</summary>
    public T Get<T>() where T : StoreUnit<T>, new()
    {
        return core.Get<T>(Guid.NewGuid().ToString("N"));
    }

    public T Get<T>(string key) where T : StoreUnit<T>, new()
    {
        return core.Get<T>(key);
    }

    public void Delete(string key)
    {
        if (core.units.TryGetValue(key, out var unit))
            unit.Delete = true;
    }

    public IEnumerator Init(string data = null)
    {
        core = new StoreCore("Game", data);
        storeGame = Get<StoreUnitGameInf>("game");
        storeExplore = Get<StoreUnitExplore>("explore");
        storeBattle = Get<StoreUnitBattle>("battle");
        storeAttackData = Get<StoreUnitAttack>("attack");
        storeBag = Get<StoreUnitBag>("bag");
        storeUnitMine = Get<StoreUnitMine>("mine");
        Daily.storeUnitDaily = Get<StoreUnitDaily>("daily");
        heros = storeGame.heroKeys.ConvertAll(k => new Character(Get<StoreHero>(k)));
        yield break;
    }

    public void Clear()
    {
        core.Clear();
        heros.ForEach(c => c.Dispose());
        heros = null;
        storeGame = null;
        storeExplore = null;
        storeBattle = null;
        storeAttackData = null;
        storeBag = null;
        storeUnitMine = null;
    }

    /// <summary>
    /// The save grew too large: the game is dropped and every PlayerPrefs key with it; the other
    /// stores (settings, backtracking, statistics) keep their records and write them on their next
    /// change.
    /// </summary>
    public void OverflowProcessing()
    {
        Clear();
        PlayerPrefs.DeleteAll();
    }

    /// <summary>Recruits the hero: next in getting order, shown in the city's hero bar.</summary>
    public Character AddHero(StoreHero hero)
    {
        hero.getIndex = heros.Select(c => c.storeHero.getIndex + 1).DefaultIfEmpty().Max();
        hero.Change = true;
        storeGame.heroKeys.Add(hero.Key);
        storeGame.Change = true;
        var character = new Character(hero);
        heros.Add(character);
        if (HeroBoxBottomManager.Instance != null)
            HeroBoxBottomManager.Instance.Add(character);
        return character;
    }

    /// <summary>Fires the hero: its record and what it holds are deleted.</summary>
    public void RemoveHero(Character character)
    {
        heros.Remove(character);
        storeGame.heroKeys.Remove(character.storeHero.Key);
        storeGame.Change = true;
        character.storeHero.Delete = true;
        MessengerBulider.Post("MSG_RemoveHero", character);
        character.Dispose();
    }

    /// <summary>The party leaves today: each hero is exploring from now on.</summary>
    public void SetTripHero(List<Character> heroes)
    {
        storeGame.tripKeys = heroes.ConvertAll(c => c.storeHero.Key);
        storeGame.Change = true;
        foreach (var c in heroes)
        {
            c.storeHero.state = HeroState.OnExplore;
            c.storeHero.exploreDay = Daily.Instance.Today;
            c.storeHero.Change = true;
        }
    }

    public List<Character> GetAliveHero()
    {
        return heros.FindAll(c => !c.IsDead);
    }

    /// <summary>Living heroes that are neither in therapy nor exploring.</summary>
    public List<Character> GetHealthHero()
    {
        return heros.FindAll(c => !c.IsDead && c.storeHero.state == HeroState.Free);
    }

    /// <summary>The party of the last trip, the dead included.</summary>
    public List<Character> GetTripHero()
    {
        return heros.FindAll(c => storeGame.tripKeys.Contains(c.storeHero.Key));
    }
}

/// <summary>Values of StoreHero.state.</summary>
public static class HeroState
{
    public const int Free = 0, InTherapy = 1, OnExplore = 2;
}

public class StoreUnitGameInf : StoreUnit<StoreUnitGameInf>
{
    /// <summary>Heroes waiting in the hall.</summary>
    public List<string> notRecruitedKey = new List<string>();
    public int sortType;
    /// <summary>The current battle was started from an explore option.</summary>
    public bool battleFormOption;
    public bool firstGame = true;
    /// <summary>Lock flags by building or feature; true = locked.</summary>
    public Dictionary<string, bool> unlockDic = new Dictionary<string, bool>();
    /// <summary>Alchemy levels unlocked.</summary>
    public int eqpLevel = 1;
    public string gameState = "Login";
    public List<string> heroKeys = new List<string>();
    public List<string> tripKeys = new List<string>();
}

public class StoreUnitBattle : StoreUnit<StoreUnitBattle>
{
    /// <summary>Values of btState.</summary>
    public static class BattleState
    {
        public const int NotBattle = 0, InBattle = 1, HaveRusult = 2, Lose = 3;
    }

    public int btState;
    /// <summary>The reward chosen after a win in exploration (1 = the spoils).</summary>
    public int selectIndex;
    /// <summary>Enemies killed: x = c_EnemyUnit id, y = c_EnemyPropertyTemplate id.</summary>
    public List<IntVec> killMonster = new List<IntVec>();

    /// <summary>What the killed enemies drop, at their level.</summary>
    public List<ItemData> Trophy()
    {
        var items = new List<ItemData>();
        foreach (var kill in killMonster)
        {
            var drop = ConfigDataBase<c_EnemyUnit>.Get(kill.x).drop;
            if (drop == null)
                continue;
            drop.Drop(out var dropped, out _);
            var lv = ConfigDataBase<c_EnemyPropertyTemplate>.Get(kill.y).lv;
            foreach (var item in dropped)
            {
                for (int i = 0; i < item.Value; i++)
                {
                    items.Add(new ItemData(item.Key, lv));
                }
            }
        }
        return items;
    }

    /// <summary>Forgets the last battle's results.</summary>
    public void Clear()
    {
        killMonster.Clear();
        selectIndex = 0;
        Change = true;
    }
}

public class StoreUnitBag : StoreUnit<StoreUnitBag>
{
    /// <summary>Item keys by bag name; null is an empty slot.</summary>
    public Dictionary<string, List<string>> bags = new Dictionary<string, List<string>>();
}
