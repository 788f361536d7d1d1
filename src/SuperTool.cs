/*
 * Small helpers used all over the game, each callable as SuperTool.X(a, ...) or as the extension
 * a.X(...): parenting and clearing transforms, copies of vectors and colours with one part set,
 * world-to-canvas positions and tooltip placement, random picks from lists, and the unit-filter
 * RPN. ToolPackage.SuperConfig adds key.Get<T>() for config rows.
 */
using System;
using System.Collections.Generic;
using LegendWarProConfigCenter;
using UnityEngine;
using Random = UnityEngine.Random;

public static class SuperTool
{
    /// <summary>
    /// 删除所有子物体（帧末销毁）
    /// </summary>
    public static void Clear(this Transform t)
    {
        foreach (Transform child in t)
        {
            UnityEngine.Object.Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Puts the child under the parent at local (0, 0, z) with no rotation and, unless keepScale,
    /// scale one.
    /// </summary>
    public static void SetParentReset(this Transform child, Transform parent, float z = 0, bool keepScale = false)
    {
        child.SetParent(parent, false);
        child.localPosition = new Vector3(0, 0, z);
        child.localRotation = Quaternion.identity;
        if (!keepScale)
        {
            child.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Puts the child under the parent keeping its local position, rotation and scale.
    /// </summary>
    public static void SetParentLocal(this Transform child, Transform parent)
    {
        child.SetParent(parent, false);
    }

    public static Vector2 SetX(this Vector2 v, float x) => new Vector2(x, v.y);
    public static Vector2 SetY(this Vector2 v, float y) => new Vector2(v.x, y);
    public static Vector3 SetX(this Vector3 v, float x) => new Vector3(x, v.y, v.z);
    public static Vector3 SetY(this Vector3 v, float y) => new Vector3(v.x, y, v.z);
    public static Vector3 SetZ(this Vector3 v, float z) => new Vector3(v.x, v.y, z);
    public static Vector3 SetVector(this Vector3 v, float x, float y) => new Vector3(x, y, v.z);
    public static Vector4 SetW(this Vector4 v, float w) => new Vector4(v.x, v.y, v.z, w);
    public static Color SetW(this Color c, float a) => new Color(c.r, c.g, c.b, a);
    public static Color SetAlpha(this Color c, float a) => new Color(c.r, c.g, c.b, a);

    /// <summary>
    /// Scales r, g and b by bright; alpha stays.
    /// </summary>
    public static Color SetBright(this Color c, float bright) => new Color(c.r * bright, c.g * bright, c.b * bright, c.a);

    public static Color CreateColor(string html)
    {
        ColorUtility.TryParseHtmlString(html, out var color);
        return color;
    }

    /// <summary>
    /// Places the panel beside the target, on the side that faces the middle of the view, top
    /// edges level, and keeps it inside the view of cam (the main camera when null).
    /// </summary>
    public static void Align(RectTransform panel, Transform target, Camera cam = null)
    {
        var view = GetOrthogonalCameraCorners(cam != null ? cam : Camera.main);
        // World corners run bottom-left, top-left, top-right, bottom-right.
        var p = new Vector3[4];
        var t = new Vector3[4];
        panel.GetWorldCorners(p);
        if (target is RectTransform rect)
        {
            rect.GetWorldCorners(t);
        }
        else
        {
            t[0] = t[1] = t[2] = target.position;
        }
        float x = t[0].x + t[2].x > view[0].x + view[3].x ? t[0].x - p[2].x : t[2].x - p[0].x;
        panel.position += new Vector3(Mathf.Clamp(x, view[0].x - p[0].x, view[3].x - p[2].x),
            Mathf.Clamp(t[1].y - p[1].y, view[3].y - p[0].y, view[0].y - p[1].y));
    }

    /// <summary>
    /// A world point (in the world the canvas is in) as a position in the canvas.
    /// </summary>
    public static Vector2 ToCanvasPostion(this Canvas canvas, Vector3 world) => canvas.transform.InverseTransformPoint(world);

    /// <summary>
    /// A world point seen by cam as a position in the canvas, through the screen point.
    /// </summary>
    public static Vector2 ToCanvasPostion(RectTransform canvas, Camera cam, Vector3 world)
    {
        Vector3 screen = cam.WorldToScreenPoint(world);
        Camera canvasCam = canvas.GetComponentInParent<Canvas>().worldCamera;
        return canvas.InverseTransformPoint(canvasCam == null ? screen : canvasCam.ScreenToWorldPoint(screen));
    }

    /// <summary>
    /// The world corners of the camera's view: top-left, top-right, bottom-left, bottom-right.
    /// </summary>
    public static Vector3[] GetOrthogonalCameraCorners(Camera cam)
    {
        return new[]
        {
            cam.ViewportToWorldPoint(new Vector3(0, 1)), cam.ViewportToWorldPoint(new Vector3(1, 1)),
            cam.ViewportToWorldPoint(new Vector3(0, 0)), cam.ViewportToWorldPoint(new Vector3(1, 0))
        };
    }

    public static T RandomElement<T>(this List<T> list) => list[Random.Range(0, list.Count)];

    public static T RandomPopElement<T>(this List<T> list)
    {
        int i = Random.Range(0, list.Count);
        T item = list[i];
        list.RemoveAt(i);
        return item;
    }

    /// <summary>
    /// Removes and returns the last element.
    /// </summary>
    public static T Pop<T>(this List<T> list)
    {
        T item = list[list.Count - 1];
        list.RemoveAt(list.Count - 1);
        return item;
    }

    public static void Swap<T>(this List<T> list, int a, int b)
    {
        T item = list[a];
        list[a] = list[b];
        list[b] = item;
    }

    public static string Show<T>(List<T> list, string sep) => string.Join(sep, list);

    public static bool CheckDelegate(Delegate d) => MessengerInternal.CheckDelegate(d);

    /// <summary>
    /// A unit filter in RPN: each e_UnitFlag name stands for 1 if the unit has that flag, else 0
    /// (so "*" is and, "+" is or, "1 X -" is not). With a comparison ("=", ">" ...) the filter
    /// is that comparison; without one the unit passes when the value is not 0.
    /// </summary>
    public static bool RpnCalculate(this string[] rpn, e_UnitFlag flags)
    {
        var calc = new RPN(rpn);
        foreach (e_UnitFlag flag in Enum.GetValues(typeof(e_UnitFlag)))
        {
            calc.BandValue(flag.ToString(), () => (flags & flag) != 0 ? 1 : 0);
        }
        return Array.Exists(rpn, s => s.Length > 0 && "=<>!".IndexOf(s[0]) >= 0) ? calc.Compare() : calc.ExecuteForecast() != 0;
    }

    /// <summary>
    /// 有则替换，无则添加
    /// </summary>
    public static void Update<TK, TV>(this Dictionary<TK, TV> dic, TK key, TV value) => dic[key] = value;
}

namespace ToolPackage.SuperConfig
{
    public static class ConfigTool
    {
        /// <summary>
        /// 按key取配置行
        /// </summary>
        public static T Get<T>(this string key) where T : global::SuperConfig.ConfigDataBase<T> => global::SuperConfig.ConfigDataBase<T>.Get(key);
    }
}
