/*
 * Singleton that builds the battle grid from a c_Map, links neighbouring grids for A* pathfinding,
 * keeps the camera over the map, and places units. Awake sets the A* costs and forwards each round
 * message to every grid, which needs grids already built by SetStage; IsDone stays false until
 * SetStage ends. All placement searches rings of free grids around a centre through GetBornPoint
 * at a growing distance, while Summon and Departure pause the AI and lock clicks until their intro
 * or outro animations have ended.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LegendWarProConfigCenter;

/// <summary>
/// 游戏场景
/// </summary>
public class Stage : MonoBehaviour
{
    #region 单例模式
    private static Stage _instance;
    public static Stage Instance
    {
        get
        {
            return _instance;
        }
    }
    private void Awake()
    {
        // A second Stage destroys itself, so the first one stays the instance.
        if (_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning($"出现多个对象\nError@{typeof(Stage)}");
            Destroy(gameObject);
        }
        else
        {
            _instance = GetComponent<Stage>();
            // Every step costs 1 and the estimate is the grid distance, so paths come out shortest
            // in steps.
            AStarManager.EvaluateG = (AStarNode node1, AStarNode node2) =>
            {
                return 1;
            };
            AStarManager.EvaluateH = (AStarNode node1, AStarNode node2) =>
            {
                StageGrid grid1 = node1.GetComponent<StageGrid>();
                StageGrid grid2 = node2.GetComponent<StageGrid>();
                return StageGrid.Distance(grid1, grid2);
            };
            MessengerBulider mb = new MessengerBulider(this);
            mb.AddListener<int>(MSG_Rounder.OnRound, (r) =>
            {
                StageGrid[,] array = grids;
                int x = array.GetUpperBound(0);
                int y = array.GetUpperBound(1);
                for (int i = array.GetLowerBound(0); i <= x; ++i)
                {
                    for (int j = array.GetLowerBound(1); j <= y; ++j)
                    {
                        array[i, j].OnRound(r);
                    }
                }
            });
            IsDone = false;
        }
    }
    #endregion
    private void Start()
    {
        GameManager.Instance.onGameViewChange += CamPositionFix;
    }
    private void OnDestroy()
    {
        MessengerBulider.DisposeWith(this);
        // Tears down the battle events that SetStage loaded; a second Stage that destroyed itself
        // in Awake loaded none and leaves them to the first.
        if (_instance == this)
            EventManager.Instance.Destruct();
    }

    #region 初始化
    //参数
    public float leftReserved;
    public float rightReserved;
    public float upReserved;
    public float bottonReserved;

    public Transform gridPos, characterPos;//父亲!!直接从child上面找回来了
    public StageGrid[,] grids;//所有的地图，

    /// <summary>
    /// 作战台的样子，而不是范围，不能动他的坐标！会影响父亲的局部坐标！
    /// 可以取x，y，分别等于横坐标和纵坐标
    /// </summary>
    [HideInInspector]
    public Vector2 size;

    public c_Map config;//地图配置信息

    int brightness;//边界的地方能照到哪里
    /// <summary>
    /// 地图的亮度
    /// </summary>
    public int Brightness
    {
        get => brightness;
        set
        {
            // Brightness below 2 hides every grid; 2 or more shows them all.
            if (value < 2)
            {
                Visible = false;
            }
            else
            {
                Visible = true;
            }
            brightness = value;
        }
    }
    /// <summary>
    /// 显示所有的格子和上面的地图
    /// </summary>
    public bool Visible
    {
        // Write-only; it sets the same visibility on every grid.
        set
        {
            StageGrid[,] array = grids;
            int x = array.GetUpperBound(0);
            int y = array.GetUpperBound(1);
            for (int i = array.GetLowerBound(0); i <= x; ++i)
            {
                for (int j = array.GetLowerBound(1); j <= y; ++j)
                {
                    array[i, j].Visible = value;
                }
            }
        }
    }
    /// <summary>
    /// 设置地图
    /// </summary>
    /// <param name="configMap"></param>
    public IEnumerator SetStage(c_Map configMap, List<c_Event> extraEvent)
    {
        config = configMap;
        //删除旧的
        SuperTool.Clear(gridPos);
        // The two values are the horizontal and vertical step between neighbouring grids.
        var gridSize = SuperConfig.ConfigDataBase<c_Parameters>.First.map_grid_size;
        float gridW = gridSize[0], gridH = gridSize[1];
        // Rows come from config.grids and columns from its first row, so every row must be as long
        // as the first; an empty grid list throws here.
        grids = new StageGrid[config.grids.Count, config.grids[0].Count];
        for (int i = 0; i < config.grids.Count; i++)
        {
            for (int j = 0; j < config.grids[i].Count; j++)
            {
                GameObject grid = SuperResource.GetInstance("Grid");

                StageGrid stageGrid = grid.GetComponent<StageGrid>();
                // The third argument counts rows from the far end: with 10 rows, row 0 gets 10 and
                // row 9 gets 1.
                stageGrid.Init(config.grids[i][j], config.blocks[i][j], config.grids.Count - i, new XY<int, int>(i, j));
                SuperTool.SetParentReset(grid.transform, gridPos);
                grid.transform.localPosition = new Vector3(j * gridW, i * gridH);
                grids[i, j] = stageGrid;
                AStarNode gridStarNode = grid.GetComponent<AStarNode>();
                // Each grid links both ways to its left and lower neighbours, so every adjacent
                // pair is linked once and the graph connects along four directions.
                if (j > 0)
                {
                    AStarNode last = grids[i, j - 1].GetComponent<AStarNode>();
                    gridStarNode.linkNode.Add(last);
                    last.linkNode.Add(gridStarNode);
                }
                if (i > 0)
                {
                    AStarNode last = grids[i - 1, j].GetComponent<AStarNode>();
                    gridStarNode.linkNode.Add(last);
                    last.linkNode.Add(gridStarNode);
                }
            }
        }
        size.x = config.grids[0].Count * gridW;
        size.y = config.grids.Count * gridH;
        // Centres the map on the parent: 10 columns of width 1 give size.x 10 and an offset of
        // -4.5, so column centres run from -4.5 to 4.5.
        gridPos.localPosition = new Vector3(-size.x / 2 + 0.5f * gridW, -size.y / 2 + 0.5f * gridH);
        CamPositionFix();
        var gameEvent = new List<c_Event>();
        if (config.events != null)
            gameEvent.AddRange(config.events);
        if (extraEvent != null)
            gameEvent.AddRange(extraEvent);
        EventManager.Instance.Init();
        EventManager.Instance.AddEvent(gameEvent);
        Ai.Reset();
        // One frame is allowed to pass before IsDone turns true and the init message goes out.
        yield return SuperTimer.WaitFrame();
        IsDone = true;
        //主要是加载一下那个是实物体
        MessengerBulider.Post(MSG_Stage.Init);
    }
    /// <summary>
    /// 固定相机的位置
    /// </summary>
    public void CamPositionFix()
    {
        Camera.main.transform.position = CamPositionFix(Camera.main.transform.position);
    }
    public Vector3 CamPositionFix(Vector3 p)
    {
        float camHeight = Camera.main.orthographicSize * 2;
        float camWidth = Camera.main.aspect * camHeight;
        // A camera wider than the map plus both margins is centred at (right - left) / 2;
        // otherwise x is clamped so neither camera edge passes a margin. Example: size.x 10,
        // margins 1 and 1, camWidth 8 keep x between -2 and 2.
        if (camWidth > Instance.size.x + Instance.leftReserved + Instance.rightReserved)
        {
            p.x = (-Instance.leftReserved + Instance.rightReserved) / 2;
        }
        else
        {
            if (p.x < camWidth / 2 - Instance.size.x / 2 - Instance.leftReserved)
            {
                p.x = camWidth / 2 - Instance.size.x / 2 - Instance.leftReserved;
            }
            if (p.x > -camWidth / 2 + Instance.size.x / 2 + Instance.rightReserved)
            {
                p.x = -camWidth / 2 + Instance.size.x / 2 + Instance.rightReserved;
            }
        }
        // Height uses the same rule, with the bottom margin below and the top margin above.
        if (camHeight > Instance.size.y + Instance.upReserved + Instance.bottonReserved)
        {
            p.y = (-Instance.bottonReserved + Instance.upReserved) / 2;
        }
        else
        {
            if (p.y < camHeight / 2 - Instance.size.y / 2 - Instance.bottonReserved)
            {
                p.y = camHeight / 2 - Instance.size.y / 2 - Instance.bottonReserved;
            }
            if (p.y > -camHeight / 2 + Instance.size.y / 2 + Instance.upReserved)
            {
                p.y = -camHeight / 2 + Instance.size.y / 2 + Instance.upReserved;
            }
        }
        return p;
    }



    /// <summary>
    /// 刷新方法，用来出生和刷新
    /// </summary>
    public void SetPlayer(Queue<Onto> ontos)
    {
        //设置玩家
        int successBorn = 0;
        // One unit goes to each entrance in order; when the entrances run out, the remaining units
        // stay in the queue.
        while (ontos.Count > 0)
        {
            if (successBorn >= config.entrance.Count)
                break;
            StageGrid born = GetGridByIndex(config.entrance[successBorn][0], config.entrance[successBorn][1]);
            if (born == null)
                throw new System.NullReferenceException("玩家出生点错误");
            SetOnto(born, ontos.Dequeue());
            successBorn++;
        }
    }
    public void SetEnemy(Queue<Onto> ontos,int bornIndex)
    {
        // The index wraps, so with 3 spawn points index 4 uses point 1.
        bornIndex %= config.spawn_point.Count;
        StageGrid born = GetGridByIndex(config.spawn_point[bornIndex][0], config.spawn_point[bornIndex][1]);
        if (born == null)
            throw new System.NullReferenceException("敌人出生点错误");
        SetOnto(born, ontos);
    }
    /// <summary>
    /// The last born-point ring that can still reach a grid: two rings per step of distance, and no
    /// distance on the map is longer than its width plus its height.
    /// </summary>
    int LastRing => 2 * (grids.GetLength(0) + grids.GetLength(1));
    public IEnumerator ReinforceAndWait(Queue<Onto> queue, Vector2 pos)
    {
        yield return Summon(queue, pos);
    }
    /// <summary>
    /// 召唤单位，并加载
    /// </summary>
    /// <param name="ontos"></param>
    /// <param name="pos"></param>
    /// <returns></returns>
    public IEnumerator Summon(Queue<Onto> ontos, Vector2 pos)
    {
        //停止操作
        Ai.Pause = true;
        ClickLimit.AddLock(this, 1);
        //开始出生
        StageGrid center = GetGridByIndex((int)pos.x, (int)pos.y);
        int disLevel = 0;
        List<CharacterUnit> waits = new List<CharacterUnit>();
        // Rings past the far side of the map hold no grid, so units left over then stay unplaced.
        while (ontos.Count > 0 && disLevel <= LastRing)
        {
            // Each ring's grids are handed out in random order before moving one step further out.
            List<StageGrid> res = center.GetBornPoint(center, disLevel);
            while (res.Count > 0 && ontos.Count > 0)
            {
                CharacterUnit new_born = (ontos.Dequeue() as CharacterUnit);
                StageGrid sg = res.RandomPopElement();
                new_born.Blow = sg;
                // Only units landing on visible grids play their intro and are waited for, with a
                // 0.1 to 0.3 second gap between them.
                if (sg.Visible)
                {
                    new_born.PlayIntro();
                    waits.Add(new_born);
                    yield return SuperTimer.WaitTime(Random.Range(0.1f, 0.3f));
                }
            }
            disLevel++;
        }
        //等到全都出生完再继续
        yield return SuperTimer.WaitUntil((_)=>
        {
            // Waiting ends early if any waited unit has been destroyed, or otherwise once none is
            // still in its intro.
            if (waits.Exists(cu => cu == null))
                return true;
            return !waits.Exists(cu => cu.Intro);
        });
        //进行下一轮
        Ai.Pause = false;
        CharacterUnit.CurrentUnit.ShowMoveRange();
        ClickLimit.UnLock(this, false);
    }
    public IEnumerator Departure(List<CharacterUnit> outtro)
    {
        //停止操作
        Ai.Pause = true;
        ClickLimit.AddLock(this, 1);
        // Outros start one after another with a short random gap, and the wait below lasts until
        // every listed unit has been destroyed.
        foreach (CharacterUnit c in outtro)
        {
            c.PlayOutro();
            yield return SuperTimer.WaitTime(Random.Range(0.1f, 0.3f));
        }
        //等到全都离开再继续
        yield return SuperTimer.WaitUntil((_) =>
        {
            foreach (CharacterUnit c in outtro)
            {
                if (c != null)
                    return false;
            }
            return true;
        });
        //进行下一轮
        Ai.Pause = false;
        CharacterUnit.CurrentUnit.ShowMoveRange();
        ClickLimit.UnLock(this, false);
    }
    /// <summary>
    /// 一批单位出生
    /// </summary>
    /// <param name="center"></param>
    /// <param name="ontos"></param>
    private void SetOnto(StageGrid center, Queue<Onto> ontos)
    {
        int disLevel = 0;
        // Rings past the far side of the map hold no grid, so units left over then stay unplaced.
        while (ontos.Count > 0 && disLevel <= LastRing)
        {
            List<StageGrid> res = center.GetBornPoint(center, disLevel++);
            while (res.Count > 0 && ontos.Count > 0)
            {
                Onto new_born = ontos.Dequeue();
                StageGrid sg = res.RandomPopElement();
                new_born.Blow = sg;
            }
        }
    }
    /// <summary>
    /// Tries distances 0 to 9 and takes a random free grid from the first ring that has one; if all
    /// ten are empty, the unit is left unplaced.
    /// </summary>
    public void SetOnto(StageGrid center, Onto onto)
    {
        int disLevel = 0;
        while (disLevel<10)
        {
            List<StageGrid> res = center.GetBornPoint(center, disLevel++);
            if (res.Count > 0)
            {
                StageGrid sg = res.RandomPopElement();
                onto.Blow = sg;
                return;
            }
        }
    }

    /// <summary>
    /// 找到附近最近的一块没有单位的地图，若有趋势的话，会遵循趋势靠近
    /// </summary>
    /// <param name="center"></param>
    /// <param name="trend">作为比较的参照点</param>
    /// <returns></returns>
    public StageGrid FindNear(StageGrid center,StageGrid trend=null)
    {
        int disLevel = 0;
        List<StageGrid> sgs;
        do
        {
            sgs = center.GetBornPoint(center, disLevel++);
        } while (sgs.Count <= 0);
        if(trend== null)
            return sgs.RandomElement();
        // With a trend, the nearest ring's grids are ordered by their distance to the trend grid
        // and the closest is returned; ties may come back in any order.
        sgs.Sort((StageGrid l, StageGrid r) =>
        {
            int dl = StageGrid.Distance(trend, l);
            int dr = StageGrid.Distance(trend, r);
            if (dl < dr)
                return -1;
            else if (dl > dr)
                return 1;
            return 0;
        });
        return sgs[0];
    }
    /// <summary>
    /// 通过行列获得地图，不存在时会返回null
    /// </summary>
    /// <param name="row"></param>
    /// <param name="col"></param>
    /// <returns></returns>
    public StageGrid GetGridByIndex(int row, int col)
    {
        // Indexes outside the grid return null instead of throwing.
        if (row < 0 || row >= grids.GetLength(0))
            return null;
        if (col < 0 || col >= grids.GetLength(1))
            return null;
        return grids[row, col];
    }

    /// <summary>
    /// False from Awake until SetStage has finished building the map.
    /// </summary>
    public bool IsDone
    {
        get; private set;
    }
    #endregion
}
