/*
 * Keeps feature lock flags in the saved game's unlockDic, keyed by building or feature name. A
 * missing key counts as unlocked. Set ignores writes that change nothing. Otherwise it stores the
 * flag, marks the game for saving and makes the town buildings recheck their visibility. Instance
 * creates the single object lazily, and a second direct construction throws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>锁定功能场景</summary>
public class Locker
{
    private static Locker _instance;
    public static Locker Instance
    {
        get
        {
            return _instance == null ? _instance = new Locker() : _instance;
        }
    }

    protected Locker()
    {
        if (_instance != null)
        {
            throw new System.ArgumentException("单利模式不能使用new，使用Instance访问唯一对象" +
                "\nError@" + typeof(Locker));
        }
    }

    public void Set(string bd, bool @lock = true)
    {
        var dic = StoreManager.Instance.storeGame.unlockDic;
        // Only a flag that is already stored with the same value counts as unchanged.
        if (dic.ContainsKey(bd) && dic[bd] == @lock)
        {
            return;
        }
        dic.Update(bd, @lock);
        StoreManager.Instance.storeGame.Change = true;
        // The refresh is skipped when no BuildingLocker exists yet, for example outside the town
        // scene.
        if (BuildingLocker.Instance != null)
            BuildingLocker.Instance.Check();
    }

    public bool IsLock(string bd)
    {
        var dic = StoreManager.Instance.storeGame.unlockDic;

        if (!dic.ContainsKey(bd))
            return false;
        return dic[bd];
    }

    public void UnlockAfterFirstMission()
    {
        // Removes the first mission's key from the explore unlock list before the features are
        // unlocked.
        StoreManager.Instance.storeExplore.unlockMission.Remove(SuperConfig.ConfigDataBase<LegendWarProConfigCenter.c_Mission>.First.key);

        Set("fallBack", false);
        Set("hall", false);
        Set("tavern", false);
        Set("warehouse", false);
        Set("hospital", false);
        Set("backtracking", false);
        Set("dailyButton", false);
        StoreManager.Instance.storeGame.Change = true;

        Debug.Log("<color=yellow>UnlockAfterFirstMission</color>");
    }
}
