/*
 * Holds a hero's save data: its config key, name, level, current HP and MP, soul stone store,
 * equipment slot keys, habits, talents and town state. The constructor fills in any collection
 * that is still null, so callers can index the slots straight away. One frame later it hooks the
 * soul stone store so that any save there marks this hero as changed. OnDelete removes the store
 * records this hero owns, so nothing is left orphaned.
 */
using System;
using System.Collections.Generic;
using LegendWarProConfigCenter;


[Serializable]
public class StoreHero : StoreUnit<StoreHero>
{
    /// <summary>绑定的配置文件key</summary>
    public string configKey;
    /// <summary>姓名</summary>
    public string heroName;
    /// <summary>等级</summary>
    public int level = 1;
    /// <summary>当前hp</summary>
    public int currentHp;
    /// <summary>当前mp</summary>
    public int currentMp;
    /// <summary>获得序列</summary>
    public int getIndex;
    /// <summary>灵魂炼金石库</summary>
    public SoulBlockerStore storeBlocker;
    /// <summary>
    /// Two slots, each holding the store key of a soul model; an empty entry means the slot is
    /// free.
    /// </summary>
    public string[] standbySoulModel;
    /// <summary>
    /// Four equipment slots, each holding the store key of an item record; empty entries are
    /// skipped on deletion.
    /// </summary>
    public string[] eqp;
    public bool isDead = false;
    public Dictionary<string, double> eqpPro;
    public List<string> battleState = new List<string>();
    public List<int> battleStateCount = new List<int>();

    public Dictionary<string, int> habitWithLevel;
    public Dictionary<string, int> habitWithDate;

    public List<bool> activeTalent;

    /// <summary>
    /// 状态
    /// 0 正常状态
    /// 1 医院状态
    /// 2 探索状态
    /// </summary>
    public int state;
    /// <summary>探索进度</summary>
    public int exploreDay;
    public bool unknow;
    /// <summary>回溯经过天数</summary>
    public int exploreBackPassDate;

    public StoreHero()
    {
        if (storeBlocker == null)
        {
            this.storeBlocker = new SoulBlockerStore();
        }
        if(standbySoulModel==null)
        {
            this.standbySoulModel = new string[2];
        }
        if(eqp==null)
        {
            this.eqp = new string[4];
        }
        if (habitWithLevel == null)
        {
            habitWithLevel = new Dictionary<string, int>();
        }
        if (habitWithDate == null)
        {
            habitWithDate = new Dictionary<string, int>();
        }
        if (eqpPro == null)
        {
            eqpPro = new Dictionary<string, double>();
        }

        if (activeTalent == null)
        {
            // A new hero starts with a single talent, already active.
            activeTalent = new List<bool>() { true };
        }

        // The hook is attached one frame after construction, so it binds to whichever storeBlocker
        // the hero holds at that moment.
        SuperTimer.SetFramer(delegate
        {
            storeBlocker.SetSaveAction(delegate ()
            {
                Change = true;
            });
        }, 1);
    }

    /// <summary>
    /// Deletes every soul block key in the blocker dictionary, then the non-empty soul model and
    /// equipment keys.
    /// </summary>
    public override void OnDelete()
    {
        foreach (var item in storeBlocker.sbDic)
        {
            StoreManager.Instance.Delete(item.Key);
        }
        foreach (var item in standbySoulModel)
        {
            if (!string.IsNullOrEmpty(item))
            {
                StoreManager.Instance.Delete(item);
            }
        }
        foreach (var item in eqp)
        {
            if (!string.IsNullOrEmpty(item))
            {
                StoreManager.Instance.Delete(item);
            }
        }
    }
}
