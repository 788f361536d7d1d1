/*
 * Stores game properties as a map from the config property enum to float values, where a missing
 * key reads as 0. Callers can replace or copy out the map as float, double or int dictionaries
 * keyed by the enum or by its name. String names are parsed to the enum, and an unknown name
 * throws ArgumentException. The arithmetic operators combine two sets key by key over the union of
 * their keys. The static worldPropertys instance holds shared values that Init fills from the
 * first c_Parameters config entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;


public class Property : IEnumerable<KeyValuePair<LegendWarProConfigCenter.e_GameProperty, float>> {
    /// <summary>
    /// Pairs world_pro with world_pro_values by index, so values needs at least as many items as
    /// pros. Writes go through the indexer: a repeated key keeps its last value, and a second call
    /// overwrites keys without clearing the others.
    /// </summary>
    public static void Init() {
        List<LegendWarProConfigCenter.e_GameProperty> pros = SuperConfig.ConfigDataBase<LegendWarProConfigCenter.c_Parameters>.First.world_pro;
        List<float> values = SuperConfig.ConfigDataBase<LegendWarProConfigCenter.c_Parameters>.First.world_pro_values;
        for (int i = 0; i < pros.Count; i++) {
            worldPropertys[pros[i]] = values[i];
        }
    }

    #region construct
    private readonly Dictionary<LegendWarProConfigCenter.e_GameProperty, float> propertys =
        new Dictionary<LegendWarProConfigCenter.e_GameProperty, float>();

    public Dictionary<LegendWarProConfigCenter.e_GameProperty, float> DicFloat {
        // The getter returns a new dictionary, so edits to it leave this object unchanged. The
        // setter clears this map and then copies the given pairs in.
        get { return propertys.ToDictionary(f=>f.Key,f=>f.Value); }
        set {
            propertys.Clear();
            foreach (var pair in value) {
                propertys.Add(pair.Key, pair.Value);
            }
        }
    }

    public Dictionary<string, double> DicDouble {
        get {
            // Keys become enum names via ToString, and values are widened to double.
            return propertys.ToDictionary(f => f.Key.ToString(), f => (double) f.Value);
        }
        set {
            propertys.Clear();
            foreach (var pair in value) {
                // Each name is parsed with TrasPro after the map was already cleared. An unknown
                // name therefore throws with only the earlier pairs added, and two names parsing
                // to the same enum make Add throw.
                propertys.Add(TrasPro(pair.Key), (float) pair.Value);
            }
        }
    }

    public Dictionary<string, int> DicInt {
        get {
            // The int cast truncates toward zero, so 2.9 becomes 2 and -2.9 becomes -2.
            return propertys.ToDictionary(f => f.Key.ToString(), f => (int) f.Value);
        }
        set {
            propertys.Clear();
            foreach (var pair in value) {
                propertys.Add(TrasPro(pair.Key), (float) pair.Value);
            }
        }
    }
    #endregion

    public static bool IsCurrentPro(string pro) {
        return IsCurrentPro(TrasPro(pro));
    }

    public static bool IsCurrentPro(LegendWarProConfigCenter.e_GameProperty pro) {
        // Current properties are the enum values whose integer lies in [100, 200): 150 qualifies
        // and 200 does not.
        return (int) pro >= 100 &&
               (int) pro < 200;
    }

    public static bool IsPercentPro(string pro) {
        return IsPercentPro(TrasPro(pro));
    }

    public static bool IsPercentPro(LegendWarProConfigCenter.e_GameProperty pro) {
        return LegendWarProConfigCenter.c_Parameters.IsPercent(pro);
    }

    /// <summary>
    /// The DicFloat setter copies each pair into the new instance's own dictionary, so later
    /// changes to either object don't reach the other.
    /// </summary>
    public Property Copy() {
        return new Property {
            DicFloat = propertys
        };
    }

    #region property

    public float this[string name] {
        get { return this[TrasPro(name)]; }
        set { this[TrasPro(name)] = value; }
    }

    /// <summary>
    /// The getter returns 0 for a missing key without adding it. The setter adds the key or
    /// overwrites it.
    /// </summary>
    public float this[LegendWarProConfigCenter.e_GameProperty name] {
        get {
            if (propertys.ContainsKey(name)) {
                return propertys[name];
            }
            return 0;
        }
        set {
            if (propertys.ContainsKey(name)) {
                propertys[name] = value;
            }
            else {
                propertys.Add(name, value);
            }
        }
    }

    public bool ContentKey(string k) {
        return ContentKey(TrasPro(k));
    }

    public bool ContentKey(LegendWarProConfigCenter.e_GameProperty k) {
        return propertys.ContainsKey(k);
    }

    /// <summary>
    /// Enum.TryParse is case-sensitive here and also accepts numeric strings, so a digit string
    /// maps to the enum value with that number.
    /// </summary>
    private static LegendWarProConfigCenter.e_GameProperty TrasPro(string pro) {
        LegendWarProConfigCenter.e_GameProperty temp;
        if (Enum.TryParse(pro, out temp)) {
            return temp;
        }
        throw new ArgumentException("不存在" + pro + "属性");
    }

    public void Clear() {
        propertys.Clear();
    }

    public static Property operator +(Property p1, Property p2) {
        Property p = new Property();
        // Builds the union of keys: p1's keys first, then p2's keys not already present. A key
        // missing on one side reads as 0, so {A:3} + {B:2} gives {A:3, B:2}.
        List<LegendWarProConfigCenter.e_GameProperty> keys = p1.propertys.Keys.ToList();
        foreach (
            LegendWarProConfigCenter.e_GameProperty
                k in p2.propertys.Keys.Where(k => !keys.Contains(k))) {
            keys.Add(k);
        }
        foreach (LegendWarProConfigCenter.e_GameProperty key in keys) {
            p[key] = p1[key] + p2[key];
        }
        return p;
    }

    public static Property operator -(Property p1, Property p2) {
        Property p = new Property();
        List<LegendWarProConfigCenter.e_GameProperty> keys = p1.propertys.Keys.ToList();
        foreach (
            LegendWarProConfigCenter.e_GameProperty
                k in p2.propertys.Keys.Where(k => !keys.Contains(k))) {
            keys.Add(k);
        }
        foreach (LegendWarProConfigCenter.e_GameProperty key in keys) {
            // A key only in p2 comes out negated: {A:3} - {B:2} gives {A:3, B:-2}.
            p[key] = p1[key] - p2[key];
        }
        return p;
    }

    public static Property operator *(Property p1, Property p2) {
        Property p = new Property();
        List<LegendWarProConfigCenter.e_GameProperty> keys = p1.propertys.Keys.ToList();
        foreach (
            LegendWarProConfigCenter.e_GameProperty
                k in p2.propertys.Keys.Where(k => !keys.Contains(k))) {
            keys.Add(k);
        }
        foreach (LegendWarProConfigCenter.e_GameProperty key in keys) {
            // A zero or missing factor in p2 keeps p1's value instead of giving 0. {A:3} * {}
            // gives A:3, while {} * {B:2} gives B:0.
            if (p2[key] == 0) {
                p[key] = p1[key];
                continue;
            }
            p[key] = p1[key]*p2[key];
        }
        return p;
    }

    public static Property operator /(Property p1, Property p2) {
        Property p = new Property();
        List<LegendWarProConfigCenter.e_GameProperty> keys = p1.propertys.Keys.ToList();
        foreach (
            LegendWarProConfigCenter.e_GameProperty
                k in p2.propertys.Keys.Where(k => !keys.Contains(k))) {
            keys.Add(k);
        }
        foreach (LegendWarProConfigCenter.e_GameProperty key in keys) {
            // A zero or missing divisor keeps p1's value, so {A:6} / {A:0} gives A:6 and no
            // division by zero happens.
            if (p2[key] == 0) {
                p[key] = p1[key];
                continue;
            }
            p[key] = p1[key]/p2[key];
        }
        return p;
    }
    #endregion

    public override string ToString() {
        StringBuilder sb = new StringBuilder();
        foreach (KeyValuePair<LegendWarProConfigCenter.e_GameProperty, float> pair in propertys) {
            // Each pair is followed by two spaces, in the dictionary's enumeration order.
            sb.Append(string.Format("{0}:{1}  ", pair.Key, pair.Value));
        }
        return sb.ToString();
    }

    public IEnumerator<KeyValuePair<LegendWarProConfigCenter.e_GameProperty, float>> GetEnumerator() {
        return propertys.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() {
        return GetEnumerator();
    }

    /// <summary>
    /// Shared by every caller; RPN reads and writes it for tokens that have no prefix_ part.
    /// </summary>
    public static Property worldPropertys = new Property();
}
