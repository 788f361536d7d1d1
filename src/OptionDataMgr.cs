/*
 * Keeps the explore store's per-slot option keys and progress flags in step as options are
 * generated, reused, replaced or discarded. Init must supply the current mission before any option
 * is created. GetOptions(count) either creates a fresh set of slots or rebuilds them from saved
 * keys. CreateOptionWithExecute and CreateOptionWithDiscard choose a slot's successor, update
 * mission progress and save the choice through SaveExploreOptions.
 */
using System.Collections.Generic;
using LegendWarProConfigCenter;

public class OptionDataMgr
{
    private static OptionDataMgr _instance;

    private c_Mission currentMission;

    public static OptionDataMgr Instance
    {
        // Created lazily on first access. The constructor throws if an instance already exists.
        get { return _instance ?? (_instance = new OptionDataMgr()); }
    }

    protected OptionDataMgr()
    {
        if (_instance != null)
        {
            throw new System.ArgumentException(string.Format("单利模式不能使用new，使用Instance访问唯一对象\nError@{0}", typeof(OptionDataMgr)));
        }
    }

    public void Init(c_Mission mission)
    {
        currentMission = mission;
    }

    public List<c_ExploreOption> GetOptions(int count)
    {
        var result = new List<c_ExploreOption>();
        var store = StoreManager.Instance.storeExplore;

        // An empty store means no saved slots, so count new options are drawn. When saved keys
        // exist, count is ignored and one entry is returned per saved key, with null for empty
        // slots.
        if (store.exploreOptions.Count <= 0)
        {
            for (var i = 0; i < count; i++)
            {
                var option = ConfigExtend.GetOption(currentMission, i);
                if (option != null)
                {
                    result.Add(option);
                    store.exploreOptions.Add(option.key);
                    // 1 means using this slot later advances mission progress. Empty slots get 0.
                    store.exploreProgressAdd.Add(1);
                }
                else
                {
                    // The slot stays, empty, so every later write by slot index finds its own.
                    result.Add(null);
                    store.exploreOptions.Add(null);
                    store.exploreProgressAdd.Add(0);
                }
            }

            store.Change = true;
        }
        else
        {
            foreach (var s in store.exploreOptions)
            {
                if (string.IsNullOrEmpty(s))
                {
                    result.Add(null);
                }
                else
                {
                    result.Add(SuperConfig.ConfigDataBase<c_ExploreOption>.Get(s));
                }
            }
        }

        return result;
    }

    public void ProgressPlus(int index)
    {
        var store = StoreManager.Instance.storeExplore;
        // Adds the slot's stored 0 or 1 to mission progress.
        store.missionProgress += store.exploreProgressAdd[index];
        store.Change = true;
    }

    /// <summary>
    /// Skips empty slots, so list positions do not match slot indexes.
    /// </summary>
    public List<c_ExploreOption> GetOptions()
    {
        var store = StoreManager.Instance.storeExplore;
        var result = new List<c_ExploreOption>();
        foreach (var s in store.exploreOptions)
        {
            if (!string.IsNullOrEmpty(s)) result.Add(SuperConfig.ConfigDataBase<c_ExploreOption>.Get(s));
        }

        return result;
    }

    public c_ExploreOption CreateOptionWithExecute(int index, c_ExploreOption force = null)
    {
        var store = StoreManager.Instance.storeExplore;
        // Progress stops growing once it reaches the mission's Len.
        if (store.missionProgress < currentMission.Len)
        {
            ProgressPlus(index);
        }

        if (force != null)
        {
            // A forced successor is saved as it is and never counts toward progress.
            SaveExploreOptions(force, index);
            store.exploreProgressAdd[index] = 0;
            return force;
        }


        // Expects the slot to still hold a key. A null key here would mean no current option.
        var current = SuperConfig.ConfigDataBase<c_ExploreOption>.Get(store.exploreOptions[index]);
        c_ExploreOption option = null;
        if (current.next == null)
        {
            option = ConfigExtend.GetOption(currentMission, index);
            if (option != null)
            {
                store.exploreProgressAdd[index] = 1;
            }
            else
            {
                store.exploreProgressAdd[index] = 0;
            }
        }
        else
        {
            // Walks the current option's next chain and takes the first link that
            // ConfigExtend.CheckLegit accepts. A chained successor is marked 0, so finishing it
            // does not add progress. If no link passes, a new random option is drawn and marked 1.
            var c = current;
            var found = false;
            while (c.next != null)
            {
                c = c.next;
                c_ExploreOption target;

                if (ConfigExtend.CheckLegit(c, index, currentMission, out target))
                {
                    store.exploreProgressAdd[index] = 0;
                    option = c;
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                store.exploreProgressAdd[index] = 1;
                option = ConfigExtend.GetOption(currentMission, index);
            }
        }

        SaveExploreOptions(option, index);
        return option;
    }

    public c_ExploreOption CreateOptionWithDiscard(int index)
    {
        var store = StoreManager.Instance.storeExplore;
        var option = ConfigExtend.GetOption(currentMission, index);
        // Progress uses the discarded slot's old flag, and only when a replacement exists. The
        // flag is then reset for the new option.
        if (option != null)
        {
            ProgressPlus(index);
            store.exploreProgressAdd[index] = 1;
        }
        else
        {
            store.exploreProgressAdd[index] = 0;
        }

        SaveExploreOptions(option, index);
        return option;
    }

    /// <summary>
    /// A null option clears the slot's key, which leaves the slot empty for OptionManager.
    /// </summary>
    public void SaveExploreOptions(c_ExploreOption option, int index)
    {
        var store = StoreManager.Instance.storeExplore;
        if (option == null)
        {
            store.exploreOptions[index] = null;
        }
        else
        {
            store.exploreOptions[index] = option.key;
        }
        store.Change = true;
    }
}
