/*
 * Lets soul modules be placed on a shaped grid and remembers where they sit. SoulBlocker.Init
 * builds the cells from config rows and listens for MSG_ModuleBind. While a module is dragged,
 * Land previews whether its shape fits at the nearest free cell; DropDown binds it there and posts
 * MSG_ModuleBind so other receivers let it go. Binding marks the covered GridInfrom cells through
 * their bind delegate and calls Save, which writes each bound module's store key and anchor cell
 * into a SoulBlockerStore. Assigning Store rebuilds modules from such a record, so Init must run
 * first, because restoring looks cells up in the grid.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using SuperUI;
using UnityEngine;
using UnityEngine.UI;
using System;

[RequireComponent(typeof(SuperDragReceiver))]
public class SoulBlocker : MonoBehaviour, IModulReceiver
{
    /// <summary>
    /// emptyColor paints cells that can take a module, blockColor cells that cannot, and
    /// projectionColor the cells a dragged module would cover.
    /// </summary>
    public Color emptyColor;
    public Color blockColor;
    public Color projectionColor;
    /// <summary>
    /// Invoked from the drag callbacks of modules restored through Store; modules placed by
    /// DropDown do not get these hooks here.
    /// </summary>
    public Action<SoulModuleObject> SoulBlockStartDrag;
    public Action<SoulModuleObject> SoulBlockEndDrag;
    /// <summary>
    /// 存储及读档用信息
    /// </summary>
    private SoulBlockerStore store;
    public SoulBlockerStore Store
    {
        get { return store; }
        set
        {
            store = value;
            // Each saved entry spawns an inactive module object under this grid, wraps the
            // StoreItem with that key in a SoulModule, and defers binding to InitModule; modules
            // already bound are not removed first.
            foreach (KeyValuePair<string,IntVec> p in store.sbDic)
            {
                GameObject go = SuperResource.GetInstance("魂块");
                go.SetActive(false);
                go.transform.SetParentLocal(transform);
                SoulModuleObject moduleObj = go.GetComponent<SoulModuleObject>();
                // The saved position is matched to the cell with the same x and y.
                GridInfrom g = girds.Find(t => t.pos.x == p.Value.x && t.pos.y == p.Value.y);
                SoulModule module = new SoulModule(StoreManager.Instance.Get<StoreItem>(p.Key));
                SuperTimer.CoroutineStart(InitModule(moduleObj, module, g));
            }
        }
    }

    IEnumerator InitModule(SoulModuleObject smo, SoulModule sm, GridInfrom gi)
    {
        smo.Init(sm,false);
        // The module is shown and bound only two frames after Init; BindModule then calls Save,
        // which rewrites the store from the modules bound so far.
        yield return SuperTimer.WaitFrame(2);
        smo.gameObject.SetActive(true);
        BindModule(smo, gi);
        smo.OnStartDrag = () => { SoulBlockStartDrag(smo); };
        smo.OnEndDrag = () => { SoulBlockEndDrag(smo); };
    }


    /// <summary>
    /// A fresh list of the bound module objects, taken from bindDic's keys.
    /// </summary>
    public List<SoulModuleObject> Modules{ get { return bindDic.Keys.ToList(); } }

    /// <summary>
    /// 魂块配置
    /// </summary>
    LegendWarProConfigCenter.c_SoulBlock config;

    /// <summary>
    /// 初始化魂块类
    /// </summary>
    public void Init(LegendWarProConfigCenter.c_SoulBlock config)
    {
        this.config = config;
        //----------------------以下属于格子代码-----------------
        if(basicGrid==null)
        {
            basicGrid = SuperResource.GetObject<GameObject>("grid_radius");
            basicSize = basicGrid.GetComponent<RectTransform>().sizeDelta;
        }
        if(canvas==null)
        {
            canvas = GetComponentInParent<Canvas>();
        }
        List<List<int>> rows = config.datas;
        RectTransform t_rectTrans = GetComponent<RectTransform>();
        // Width uses the length of the first row; for example, 3 columns by 2 rows of 50x50 cells
        // gives 150x100 and an offset of (50, 25), so cell (0,0) sits at (-50, -25) and higher
        // rows sit higher.
        t_rectTrans.sizeDelta = new Vector2(basicSize.x * rows[0].Count, basicSize.y * rows.Count);
        Vector2 offset = (t_rectTrans.sizeDelta - basicSize) / 2;
        for (int i = 0; i < rows.Count; i++)
        {
            for (int j = 0; j < rows[i].Count; j++)
            {
                // A value of zero or less marks a free cell that modules can occupy; a positive
                // value marks a cell that is always blocked.
                GridInfrom inf = new GridInfrom()
                {
                    grid = Instantiate(basicGrid),
                    pos = new Vector2(j, i),
                    initEmpty = rows[i][j] <= 0
                };
                girds.Add(inf);
                inf.grid.GetComponent<Image>().color = (rows[i][j] > 0) ? blockColor : emptyColor;
                inf.grid.transform.SetParentReset(transform);
                inf.grid.transform.localPosition = new Vector2(j * basicSize.x, i * basicSize.y) - offset;
            }
        }
        //----------------------以上属于格子代码-----------------
        MessengerBulider mb = new MessengerBulider(this);
        // When another receiver announces that it took a module, this grid releases that module if
        // it holds it, and saves.
        mb.AddListener<SoulModuleObject,IModulReceiver>("MSG_ModuleBind", (SoulModuleObject sm, IModulReceiver re) =>
        {
            if (re==this)
            {
                return;
            }
            if (bindDic.ContainsKey(sm))
            {
                UnbindModule(sm,true);
            }
        });
    }

    private void OnDestroy()
    {
        MessengerBulider.DisposeWith(this);
        // Module objects still bound are destroyed along with the grid.
        foreach (KeyValuePair<SoulModuleObject, GridInfrom> kvp in bindDic)
        {
            Destroy(kvp.Key.gameObject);
        }
        bindDic.Clear();
    }

    private void BindModule(SoulModuleObject moduleObject, GridInfrom inf)
    {
        // An already bound module is first unbound without saving, since Save runs at the end
        // anyway.
        if (bindDic.ContainsKey(moduleObject))
        {
            UnbindModule(moduleObject,false);
        }
        bindDic.Update(moduleObject, inf);
        // FirstPos becomes the anchor cell's world position, which Inside later measures distances
        // from.
        moduleObject.FirstPos = inf.grid.transform.position;
        moduleObject.transform.localPosition = moduleObject.transform.localPosition.SetZ(0);
        foreach (Vector2 grid in moduleObject.gridPos)
        {
            Vector2 offset = grid - moduleObject.gridPos[0];
            // Each covered cell gets a bind that reports the cell as occupied only while the
            // module is not being dragged, so a module's own cells count as free while it is
            // moved.
            girds.Find(g => g.pos == offset + inf.pos).bind = (() => { return !moduleObject.Draging; });
        }
        Save();
    }

    private void UnbindModule(SoulModuleObject moduleObject,bool save=true)
    {
        // Unbinding a module that is not bound throws.
        if (!bindDic.ContainsKey(moduleObject))
        {
            throw new System.ArgumentNullException();
        }
        Vector2 firstPos = bindDic[moduleObject].pos;
        foreach (Vector2 grid in moduleObject.gridPos)
        {
            Vector2 offset = grid - moduleObject.gridPos[0];
            girds.Find(g => g.pos == offset + firstPos).bind=null;
        }
        bindDic.Remove(moduleObject);
        if (save)
        {
            Save();
        }
    }

    /// <summary>
    /// Drag-time preview: resets all cell colours, then, if the module's first position falls
    /// inside the nearest free cell, highlights the projected cells; returns whether the module
    /// would fit there.
    /// </summary>
    public bool Land(SoulModuleObject sm)
    {
        GridInfrom nearestInf;
        bool inside = Inside(sm, out nearestInf);//每次着陆都有再检测一遍范围，不知道能不能节约性能
        girds.ForEach(f => f.grid.GetComponent<Image>().color = f.Empty ? emptyColor : blockColor);
        if (!inside)
        {
            return inside;
        }
        return Projection(sm, nearestInf);
    }

    /// <summary>
    /// 放置脑洞
    /// </summary>
    /// <param name="sm"></param>
    /// <returns></returns>
    public bool DropDown(SoulModuleObject sm)
    {
        bool result = false;
        GridInfrom nearestInf;
        if (Inside(sm, out nearestInf))
        {
            if (Projection(sm, nearestInf))
            {
                // Placement is refused with a tip when a hero is selected whose Level is below the
                // module's Lv; with no hero selected, no level check is made.
                if (HeroBoxInHall.Selected != null && HeroBoxInHall.Selected.character.Level < sm.module.Lv)
                {
                    Tip.Instance.Tips("tip_lv_not_enough", null);
                }
                else
                {
                    BindModule(sm, nearestInf);
                    // Posted after binding so that other receivers, which ignore messages sent by
                    // themselves, drop their hold on this module.
                    MessengerBulider.Post("MSG_ModuleBind", sm, (IModulReceiver)this);
                    result = true;
                }
            }
        }
        // Colours are reset after the attempt, which clears any projection highlight.
        girds.ForEach(f => f.grid.GetComponent<Image>().color = f.Empty ? emptyColor : blockColor);
        return result;
    }

    /// <summary>
    /// 存储回读档类
    /// </summary>
    public void Save()
    {
        if (Store == null)
        {
            throw new System.ArgumentNullException("脑洞保存前必须先赋值！");
        }
        Store.soulBlockConfigKey = config.key;
        // The whole map is rebuilt from bindDic, keyed by each module's store key, with the anchor
        // cell position converted to integers.
        Store.sbDic.Clear();
        foreach (var kv in bindDic)
        {
            Store.sbDic.Add(kv.Key.module.Store.Key, new IntVec((int)kv.Value.pos.x, (int)kv.Value.pos.y));
        }
        Store.Save();
    }

    private bool Projection(SoulModuleObject sm, GridInfrom inf)
    {
        bool result = true;
        // The offset moves the module's first grid position onto the target cell; for example,
        // shape (0,0),(1,0),(0,1) at target (2,3) covers (2,3), (3,3) and (2,4).
        Vector2 offset = inf.pos - sm.gridPos[0];
        //存储高亮格子
        images.Clear();
        foreach (Vector2 gridPos in sm.gridPos)
        {
            Vector2 goalGridPos = gridPos + offset;
            GridInfrom goalGird = girds.Find(infrom => infrom.pos == goalGridPos);
            // Any covered position with no cell, or with a cell that is not Empty, makes the
            // placement fail, but the loop still checks the rest.
            if (goalGird == null || !goalGird.Empty)
            {
                result = false;
            }
            else
            {
                images.Add(goalGird.grid.GetComponent<Image>());
            }
        }
        // Cells are highlighted only when the whole shape fits.
        if (result)
        {
            images.ForEach(im => im.color = projectionColor);
        }
        return result;
    }


    /// <summary>
    /// 最接近且是空的格子
    /// </summary>
    /// <param name="sm"></param>
    /// <param name="inf"></param>
    /// <returns></returns>
    private bool Inside(SoulModuleObject sm, out GridInfrom inf)
    {
        //获得最近的格子
        float leastLength = float.MaxValue;
        GridInfrom leastGrid = null;
        // Only free cells are searched, by world distance from the module's FirstPos; if no cell
        // is free, leastGrid stays null and the method returns false.
        foreach (GridInfrom grid in girds)
        {
            if (!grid.Empty)
            {
                continue;
            }
            float distance = Vector2.Distance(grid.grid.transform.position, sm.FirstPos);
            if (distance < leastLength)
            {
                leastLength = distance;
                leastGrid = grid;
            }
        }
        // The nearest free cell counts only if FirstPos actually lies within its rectangle, so a
        // module held away from the grid is outside even though some cell is nearest.
        if (leastGrid != null && GridCollider(leastGrid.grid.transform as RectTransform, sm.FirstPos))
        {
            inf = leastGrid;
            return true;
        }
        inf = null;
        return false;
    }

    /// <summary>
    /// Every cell created by Init; cells are found by their pos.
    /// </summary>
    readonly List<GridInfrom> girds = new List<GridInfrom>();
    /// <summary>
    /// Each bound module mapped to the cell under its first grid position.
    /// </summary>
    readonly Dictionary<SoulModuleObject, GridInfrom> bindDic = new Dictionary<SoulModuleObject, GridInfrom>();
    /// <summary>
    /// Buffer of cell images reused by each Projection call.
    /// </summary>
    readonly List<Image> images = new List<Image>();
    #region  格子代码
    private static GameObject basicGrid;
    private static Vector2 basicSize;
    private static Canvas canvas;

    /// <summary>
    /// 使用规定的区域是否含该点，自身的Pivot和自身的坐标确定控制区域
    /// </summary>
    /// <param name="area">限制的规定区域RectTrans</param>
    /// <param name="worldPos">触发碰撞的坐标</param>
    /// <returns>是则返回是，不是则返回否</returns>
    private bool GridCollider(RectTransform area, Vector2 worldPos)
    {
        // Both points are moved into canvas space, and the edges come from the cell's size, pivot
        // and its parent's localScale; for example, width 100, pivot 0.5, scale 1 and centre x 200
        // give left 150 and right 250, so a point at x 260 is outside.
        Vector2 center = SuperTool.ToCanvasPostion(canvas, area.transform.position);//中心点位置
        Vector2 point = SuperTool.ToCanvasPostion(canvas, worldPos); //检测的点

        var left = center.x - area.sizeDelta.x * area.pivot.x * area.transform.parent.localScale.x; //计算最左边的X 
        if (point.x < left) //如果小于最左边
            return false;

        var right = left + area.sizeDelta.x * area.transform.parent.localScale.x; //计算右边的X
        if (point.x > right) //如果大于右边的X 
            return false;

        var down = center.y - area.sizeDelta.y * area.pivot.y * area.transform.parent.localScale.y;//最下面的Y
        if (point.y < down) //如果小于最下面的 Y 
            return false;

        var up = down + area.sizeDelta.y * area.transform.parent.localScale.y; //最上边的Y
        if (point.y > up) //如果大于最上边
            return false;
        return true;
    }
    #endregion
}


/// <summary>
/// 用于脑洞块的格子
/// </summary>
public class GridInfrom
{
    /// <summary>
    /// 格子的游戏对象
    /// </summary>
    public GameObject grid;
    /// <summary>
    /// 格子的坐标
    /// </summary>
    public Vector2 pos;
    /// <summary>
    /// 返回false时格才是真正的Empty，返回null时每个格子处理自己的Empty属性
    /// </summary>
    public Func<bool> bind;
    /// <summary>
    /// 初始化格子状态
    /// </summary>
    public bool initEmpty;
    /// <summary>
    /// 格子状态
    /// </summary>
    public bool Empty
    {
        // Cells blocked by config are never empty; free cells are empty when unbound, or when
        // their bind returns false because the occupying module is being dragged.
        get
        {
            if(bind==null)
            {
                return initEmpty;
            }
            return !bind() && initEmpty;
        }
    }
}

/// <summary>
/// Holds a grid's config key and module positions; Save runs the action passed to SetSaveAction.
/// </summary>
public class SoulBlockerStore
{
    /// <summary>
    /// 魂块栏配置，负责载入block的样式
    /// </summary>
    public string soulBlockConfigKey;
    Action save;
    public void SetSaveAction(Action save)
    {
        this.save = save;
    }
    public void Save()
    {
        save();
    }
    /// <summary>
    /// sb.key对应的对象
    /// </summary>
    public Dictionary<string,IntVec> sbDic = new Dictionary<string, IntVec>();
}

public class IntVec
{
    public IntVec()
    {

    }
    public IntVec(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
    public IntVec(IntVec copy)
    {
        this.x = copy.x;
        this.y = copy.y;
    }

    public int x, y;
    public override string ToString()
    {
        return string.Format("({0},{1})", x, y);
    }

    /// <summary>
    /// Equality compares x and y; null or a non-IntVec object is never equal.
    /// </summary>
    public override bool Equals(object obj)
    {
        IntVec objInt = obj as IntVec;
        if(objInt==null)
        {
            return false;
        }
        return x.Equals(objInt.x) && y.Equals(objInt.y);
    }
}
