/*
 * Asset lookup by short name. LoadAsync gathers, on the next frame, every asset under the
 * Resources folder except the text assets (the config tables), keyed by file name without folder;
 * IsDone tells when that is over. GetObject hands out the asset itself (or a component on a
 * prefab's root), GetInstance a new copy of a prefab. An unknown name throws.
 */
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public static class SuperResource
{
    static ILookup<string, Object> assets;

    public static bool IsDone => assets != null;

    public static void LoadAsync()
    {
        SuperTimer.SetFramer(() => assets = Resources.LoadAll("").Where(a => !(a is TextAsset)).ToLookup(a => a.name));
    }

    /// <summary>
    /// 实例化预制体
    /// </summary>
    public static GameObject GetInstance(string name)
    {
        return Object.Instantiate(GetObject<GameObject>(name));
    }

    public static T GetObject<T>(string name) where T : Object
    {
        var asset = assets[name].Select(a => a as T ?? (a as GameObject)?.GetComponent<T>()).FirstOrDefault(a => a != null);
        if (asset == null)
        {
            throw new ArgumentException("SuperResource: no " + typeof(T).Name + " named " + name);
        }
        return asset;
    }
}
