/*
 * The save store's base: StoreUnit is one saved record (its public fields, as JSON through
 * LitJson), StoreCore one named store of records kept as a single PlayerPrefs string. A record
 * marked Change is written back with its whole store at the end of the frame; a Delete removes it
 * and runs its OnDelete cascade; a Dirty record (held only by a loot grid, or taken out of a bag and
 * not placed yet) stays in memory but is left out of what is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;

public abstract class StoreUnit
{
    internal StoreCore core;
    bool change;
    bool deleted;
    bool dirty;
    string json;

    public string Key { get; internal set; }

    public bool Change
    {
        get { return change; }
        set
        {
            change = value;
            if (value)
                core?.Touch();
        }
    }

    public bool Delete
    {
        get { return deleted; }
        set
        {
            if (!value || deleted)
                return;
            deleted = true;
            core?.Remove(this);
            OnDelete();
        }
    }

    /// <summary>Entering or leaving this state writes the store again.</summary>
    public bool Dirty
    {
        get { return dirty; }
        set
        {
            if (dirty == value)
                return;
            dirty = value;
            Change = true;
        }
    }

    public virtual void OnDelete()
    {
    }

    /// <summary>
    /// The record's public fields as JSON, with its Key first unless key is false (the cloud
    /// statistics take it without).
    /// </summary>
    public string Serialization(bool key = true)
    {
        var writer = new JsonWriter();
        writer.WriteObjectStart();
        if (key)
        {
            writer.WritePropertyName("Key");
            writer.Write(Key);
        }
        foreach (var field in GetType().GetFields())
        {
            writer.WritePropertyName(field.Name);
            JsonMapper.ToJson(field.GetValue(this), writer);
        }
        writer.WriteObjectEnd();
        return writer.ToString();
    }

    /// <summary>The JSON last written, made again only after a Change.</summary>
    internal string Json
    {
        get
        {
            if (json == null || change)
            {
                json = Serialization();
                change = false;
            }
            return json;
        }
    }
}

public abstract class StoreUnit<T> : StoreUnit where T : StoreUnit<T>, new()
{
}

/// <summary>Marks a record type kept in a store of its own (GameDataRecorder); nothing reads it.</summary>
public class StoreEnableAttribute : Attribute
{
}

public class StoreCore
{
    readonly string name;
    internal readonly Dictionary<string, StoreUnit> units = new Dictionary<string, StoreUnit>();
    bool saving;

    /// <summary>
    /// Loads the store saved under name, or, given data (a snapshot taken from Text), rebuilds it
    /// from that and writes it back as the store's save.
    /// Saved form: {"TypeName":[{"Key":..., fields...}, ...], ...}.
    /// </summary>
    public StoreCore(string name, string data = null)
    {
        this.name = name;
        var saved = JsonMapper.ToObject(data ?? PlayerPrefs.GetString(name, "{}"));
        foreach (var type in saved.Keys)
        {
            foreach (StoreUnit unit in (Array)JsonMapper.ToObject(saved[type].ToJson(), Type.GetType(type).MakeArrayType()))
            {
                Add(unit);
            }
        }
        if (data != null)
            Touch();
    }

    /// <summary>The record under key, created (and marked Change) when the store has none.</summary>
    public T Get<T>(string key) where T : StoreUnit<T>, new()
    {
        if (!units.TryGetValue(key, out var unit))
        {
            Add(unit = new T { Key = key });
            unit.Change = true;
        }
        return (T)unit;
    }

    void Add(StoreUnit unit)
    {
        unit.core = this;
        units[unit.Key] = unit;
    }

    internal void Remove(StoreUnit unit)
    {
        units.Remove(unit.Key);
        Touch();
    }

    /// <summary>Forgets every record and the store's save.</summary>
    internal void Clear()
    {
        units.Clear();
        PlayerPrefs.DeleteKey(name);
    }

    internal string Text
    {
        get
        {
            var types = units.Values.Where(u => !u.Dirty).GroupBy(u => u.GetType().FullName)
                .Select(g => "\"" + g.Key + "\":[" + string.Join(",", g.Select(u => u.Json)) + "]");
            return "{" + string.Join(",", types) + "}";
        }
    }

    /// <summary>Writes the store back once, at the end of the frame; a cleared store writes nothing.</summary>
    internal void Touch()
    {
        if (saving)
            return;
        saving = true;
        SuperTimer.SetEndFramer(() =>
        {
            saving = false;
            if (units.Count == 0)
                return;
            PlayerPrefs.SetString(name, Text);
            PlayerPrefs.Save();
        });
    }
}
