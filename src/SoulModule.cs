/*
 * Holds the runtime data of one soul module: its config, quality, level, shape index, three
 * property sets, passive affixes and level-up counts. It is built either fresh from a config and a
 * level, or restored from a StoreItem through the Store setter. The fresh path picks a random
 * shape, rolls the base values and scales them by the level template, copies the inherent values,
 * and draws extra_num extra properties. Both paths finish in Legend, which appends the passive
 * affixes and the level-up container counts from the config.
 */
using System;
using System.Collections.Generic;
using SuperConfig;
using UnityEngine;

public class SoulModule
{
    /// <summary>
    /// 配置文件指针
    /// </summary>
    public LegendWarProConfigCenter.c_SoulModule config;
    /// <summary>
    /// 品质
    /// </summary>
    public int quality;

    public int Lv { get; private set; }
    public int ShapeIndex { get; private set; }
    public Property baseProperty = new Property();
    public Property inherentProperty = new Property();
    public Property extraProperty = new Property();
    public List<LegendWarProConfigCenter.c_PassiveSkill> passiveAffixs = new List<LegendWarProConfigCenter.c_PassiveSkill>();
    public Dictionary<LegendWarProConfigCenter.c_SkillContainer, int> lvDic = new Dictionary<LegendWarProConfigCenter.c_SkillContainer, int>();
    
    private StoreItem store;

    public StoreItem Store
    {
        get
        {
            return store;
        }
        set
        {
            store = value;
            this.Lv = store.lv;
            config = store.GetConfig().arg_modle;
            // A saved shape index that is out of range is rerolled, and the store is marked
            // changed so the new index is saved. For example, a saved 4 with 3 shapes becomes 0, 1
            // or 2.
            if (store.shapeIndex >= config.shape.Count)
            {
                //可能有阵型配置修改过，做一次保护
                store.shapeIndex = UnityEngine.Random.Range(0, config.shape.Count);
                store.Change = true;
            }
            this.ShapeIndex = store.shapeIndex;
            this.quality = store.quality;
            baseProperty.DicInt = store.sb_BasePropertys;
            inherentProperty.DicDouble = store.sb_InherentPropertys;
            extraProperty.DicDouble = store.sb_EtraPropertys;
            Legend();
        }
    }

    /// <summary>
    /// The private parameterless constructor leaves the two public constructors as the only way to
    /// build one from outside.
    /// </summary>
    SoulModule() { }
    public SoulModule(LegendWarProConfigCenter.c_SoulModule config, int lv)
    {
        this.config = config;
        this.quality = config.quality;
        this.Lv = lv;
        this.ShapeIndex = UnityEngine.Random.Range(0, config.shape.Count);
        for (int i = 0; i < config.property.Count; i++)
        {
            float multiple = LegendWarProConfigCenter.c_ModulePropertyTemplate.GetValue(Lv, config.property[i]);
            // Each base value is a roll between value[i][0] and value[i][1] times the template
            // multiplier, cut down by the int cast. For example, a roll of 15 times 1.5 gives 22.
            baseProperty[config.property[i]] = (int)(UnityEngine.Random.Range(config.value[i][0], config.value[i][1]) * multiple);
        }
        // A null Inherent_property list skips this loop; Inherent_value is indexed in parallel
        // with it.
        for (int i = 0; config.Inherent_property != null && i < config.Inherent_property.Count; i++)
        {
            inherentProperty[config.Inherent_property[i]] = config.Inherent_value[i];
        }
        if (config.extra_num > 0)
        {
            // The weighting covers extra_property; the drawn index picks both the property and its
            // value range in extra_value.
            WeightSection ws = new WeightSection(config.extra_property.Count);
            for (int i = 0; i < config.extra_num; i++)
            {
                int index = ws.RanPoint(false);
                List<float> range = config.extra_value[index];
                LegendWarProConfigCenter.e_GameProperty property = config.extra_property[index];
                extraProperty[property] = UnityEngine.Random.Range(range[0], range[1]);
            }
        }
        Legend();
    }

    void Legend()
    {
        if (config.passive_affix != null)
        {
            passiveAffixs.AddRange(config.passive_affix);
        }
        if (config.lv_up_containers != null)
        {
            for (int i = 0; i < config.lv_up_containers.Count; i++)
            {
                // lv_up_num is parallel to lv_up_containers, and a container must not appear
                // twice, because Dictionary.Add throws on a duplicate key.
                lvDic.Add(config.lv_up_containers[i], config.lv_up_num[i]);
            }
        }
    }

    //服务器数据还原
    public SoulModule(StoreItem store)
    {
        // Assigning through the Store setter runs the same restore steps, including the
        // shape-index guard and Legend.
        Store = store;
    }
}
