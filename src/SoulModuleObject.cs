/*
 * Displays a SoulModule's shape as a grid that can be selected, long-pressed and dragged onto
 * receivers. Init builds one grid image for each non-zero cell, adds a light overlay and links to
 * right or upper neighbours, sizes the rect to the shape, registers the object in the static
 * module list and dims it. It then starts CalculateCenter, which runs a frame later. Clicking
 * makes one module active and turns off the rest. A drag follows this order: DragBegin records the
 * position and selects the module, OnDrag follows the pointer and colours it by whether the first
 * receiver would accept it, and OnDropTo either commits through DropDown or snaps back.
 */
using LegendWarProConfigCenter;
using SuperUI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SuperConfig;

[RequireComponent(typeof(SuperDrag))]
[RequireComponent(typeof(SuperButton))]
[RequireComponent(typeof(BrightControl))]
public class SoulModuleObject : MonoBehaviour
{
    #region 点击逻辑
    private static readonly List<SoulModuleObject> modules = new List<SoulModuleObject>();
    /// <summary>
    /// Returns the first registered module whose Active flag is set; OnClick clears every other
    /// flag first.
    /// </summary>
    public static SoulModuleObject ActiveModuleObject { get { return modules.Find(m => m.Active); } }
    #endregion

    private readonly List<Image> images = new List<Image>();
    public List<GameObject> grids = new List<GameObject>();
    public List<Vector2> gridPos = new List<Vector2>();
    /// <summary>
    /// Rows are laid out upward from row 0 and columns run left to right, so the first non-zero
    /// cell found is the leftmost cell of the lowest occupied row.
    /// </summary>
    bool first = true;

    /// <summary>
    /// 左下角的格子位置
    /// </summary>
    public Vector2 FirstPos
    {
        get
        {
            return firstGrid.transform.position;
        }
        set
        {
            // The whole object is moved by the gap between the first grid and the target. For
            // example, a first grid at (2,3) and a value of (5,3) shift the transform by 3 in x,
            // and z is kept.
            Vector2 firstPosOld = firstGrid.transform.position;
            Vector2 off = value - firstPosOld;
            Vector3 pos = transform.position;
            pos.x += off.x;
            pos.y += off.y;
            transform.position = pos;
        }
    }

    public System.Action OnStartDrag;
    public System.Action OnEndDrag;
    bool draging;
    public bool Draging
    {
        get
        {
            return draging;
        }
        set
        {
            // The callback fires before the field changes, and setting true again fires
            // OnStartDrag again.
            if (value)
            {
                if (OnStartDrag != null) OnStartDrag();
            }
            else if (OnEndDrag != null)
            {
                OnEndDrag();
            }
            draging = value;
        }
    }

    BrightControl brightControl;
    //界面显示相关-begain
    public Transform offset;
    public Transform gridAddPos;
    public Transform linkAddPos;
    public Transform lightAddPos;
    /// <summary>
    /// This is static, so the grid prefab and its size are loaded once by the first Init and shared
    /// by every instance.
    /// </summary>
    static GameObject basicGrid;
    static Vector2 basicSize;
    //界面显示相关-end

    public LegendWarProConfigCenter.c_SoulModule config;
    Vector2 recordPos;

    public Color normalColor;
    public Color illegColor;

    private const float Dark = .7f;
    bool active;
    public bool Active
    {
        get
        {
            return active;
        }
        set
        {
            active = value;
            // An active module shows at full brightness, and an inactive one at 0.7.
            brightControl.bright = value ? 1 : Dark;
        }
    }

    public SoulModule module;
    public IModulReceiver receiver;
    GameObject firstGrid;
    /// <summary>
    /// 初始化
    /// </summary>
    /// <param name="module"></param>
    /// <param name="displayOnly">如果为真,则该模块只做展示用</param>
    public void Init(SoulModule module, bool displayOnly = false)
    {
        this.module = module;
        config = module.config;
        brightControl = GetComponent<BrightControl>();
        if (basicGrid == null)
        {
            basicGrid = SuperResource.GetObject<GameObject>("grid_radius");
            basicSize = basicGrid.GetComponent<RectTransform>().sizeDelta;
        }
        //显示相关初始化
        List<List<int>> shape = config.shape[module.ShapeIndex].shape;
        RectTransform containerRect = GetComponent<RectTransform>();
        // The rect is the cell size times the columns and rows. For example, 50x50 cells in a
        // shape of 3 rows by 2 columns give 100x150. The offset is then (25,50), so cell (j=1,i=2)
        // sits at (50,100)-(25,50) = (25,50).
        containerRect.sizeDelta = new Vector2(basicSize.x * shape[0].Count, basicSize.y * shape.Count);
        //显示的偏移
        Vector2 displayOffset = (containerRect.sizeDelta - basicSize) / 2;
        SuperTool.Clear(gridAddPos);
        SuperTool.Clear(linkAddPos);
        SuperTool.Clear(lightAddPos);
        // The selection lights are created hidden, and only the light container is switched off.
        lightAddPos.gameObject.SetActive(false);
        for (int i = 0; i < shape.Count; i++)
        {
            for (int j = 0; j < shape[i].Count; j++)
            {
                if (shape[i][j] > 0)
                {
                    GameObject grid = Instantiate(basicGrid);
                    grids.Add(grid);
                    gridPos.Add(new Vector2(j, i));
                    if (first)
                    {
                        first = false;
                        firstGrid = grid;
                    }
                    images.Add(grid.GetComponent<Image>());
                    SuperTool.SetParentReset(grid.transform, gridAddPos, 0, true);
                    Vector2 pos = new Vector2(j * basicSize.x, i * basicSize.y) - displayOffset;
                    grid.transform.localPosition = pos;
                    //选中的亮光
                    GameObject light = SuperResource.GetInstance("grid_radius_light");
                    SuperTool.SetParentLocal(light.transform, lightAddPos);
                    light.transform.localPosition = pos;
                    images.Add(light.GetComponent<Image>());
                    //右边格子存在则画右箭头
                    if (j < shape[i].Count - 1 && shape[i][j + 1] > 0)
                    {
                        GameObject link = SuperResource.GetInstance("link_right");
                        SuperTool.SetParentLocal(link.transform, linkAddPos);
                        link.transform.position = grid.transform.position;
                        images.Add(link.GetComponent<Image>());
                    }
                    //有上格子存在则画上箭头
                    if (i < shape.Count - 1 && shape[i + 1][j] > 0)
                    {
                        GameObject link = SuperResource.GetInstance("link_up");
                        SuperTool.SetParentLocal(link.transform, linkAddPos);
                        link.transform.position = grid.transform.position;
                        images.Add(link.GetComponent<Image>());
                    }
                }
            }
        }
        SetColor(normalColor);
        modules.Add(this);
        brightControl.Reset();
        Active = false;
        //只是用作展示
        if (displayOnly)
        {
            // A display-only module still registers in modules and builds its visuals, but it can
            // neither be dragged nor clicked.
            GetComponent<SuperDrag>().enabled = false;
            GetComponent<SuperButton>().enabled = false;
        }
        SuperTimer.CoroutineStart(CalculateCenter());
    }

    IEnumerator CalculateCenter()
    {
        // Waiting one frame lets the grids reach their final local positions before the bounding
        // box is measured.
        yield return SuperTimer.WaitFrame(1);
        float xMin = float.MaxValue;
        float xMax = float.MinValue;
        float yMax = float.MinValue;
        float yMin = float.MaxValue;
        foreach (GameObject g in grids)
        {
            if (g.transform.localPosition.x < xMin) xMin = g.transform.localPosition.x;
            if (g.transform.localPosition.x > xMax) xMax = g.transform.localPosition.x;
            if (g.transform.localPosition.y > yMax) yMax = g.transform.localPosition.y;
            if (g.transform.localPosition.y < yMin) yMin = g.transform.localPosition.y;
        }
        // The offset moves by minus the centre of the grid bounds. For example, x from -25 to 25
        // and y from -50 to 0 give a localPosition of (0,25).
        offset.localPosition = -new Vector2((xMin + xMax) / 2, (yMax + yMin) / 2);
    }

    void OnDestroy()
    {
        // Unregistering here keeps destroyed objects out of ActiveModuleObject and out of the
        // OnClick loop.
        modules.Remove(this);
    }

    void SetColor(Color c)
    {
        foreach (Image image in images)
        {
            image.color = c;
        }
    }

    public void OnDrag(PointerEventData e, List<SuperDragReceiver> receivers)
    {
        float z = transform.position.z;
        // The screen point is mapped through Camera.main, and the object's own z is put back so
        // its depth does not change.
        Vector3 pos = Camera.main.ScreenToWorldPoint(e.position);
        pos.z = z;
        transform.position = pos;
        SetColor(CheckLanding(receivers) ? normalColor : illegColor);
    }

    bool CheckLanding(List<SuperDragReceiver> receivers)
    {
        // Only the first receiver is considered, and it must carry an IModulReceiver that accepts
        // the module through Land.
        if (receivers.Count <= 0) return false;
        IModulReceiver modulReceiver = receivers[0].GetComponent<IModulReceiver>();
        if (modulReceiver == null) return false;
        return modulReceiver.Land(this);
    }

    public void OnClick()
    {
        modules.ForEach(m => { if (m.Active) m.Active = false; });
        Active = true;
    }

    public void OnLongPress()
    {
        SimpleInform.Instance.Show(this);
    }

    public void DragBegin(PointerEventData e)
    {
        recordPos = transform.position;
        Draging = true;
        OnClick();
    }

    public void OnDropTo(List<SuperDragReceiver> receivers)
    {
        if (receivers.Count > 0)
        {
            IModulReceiver modulReceiver = receivers[0].GetComponent<IModulReceiver>();
            // A missing receiver component or a rejected DropDown puts the module back where the
            // drag started; on success the receiver is remembered.
            if (modulReceiver == null || !modulReceiver.DropDown(this))
            {
                transform.position = recordPos;
            }
            else
            {
                receiver = modulReceiver;
            }
        }
        else
        {
            transform.position = recordPos;
        }
        SetColor(normalColor);
        // Setting Draging to false here fires OnEndDrag after the colour has been reset.
        Draging = false;
    }
}
