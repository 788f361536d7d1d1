/*
 * Represents one cell of a grid battle stage. It tracks what stands on the cell, whether the cell
 * blocks, and whether it is visible, and gives its AStarNode a callback whose answer depends on
 * the shared static FindPathType. Changes to IsBlock or Visible set a dirty flag, and the sprite's
 * layer and colour are redrawn on the next Update. Touches are posted as grid messages or used to
 * drag the main camera, and Manhattan-distance helpers gather nearby cells from
 * Stage.Instance.grids. Timed StateOnGrid zones fade effects in and out and apply their states to
 * the character on the cell, keeping permanent ones in haloDic for later removal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LegendWarProConfigCenter;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class StageGrid : MonoBehaviour, ISuperTouchRecever
{
    #region 组

//主格精灵的渲染位置
    public Transform spritePos;

//主格子的渲染器，此处图片统一竖向摆放
    private SpriteRenderer sprite;

    /// <summary>
    /// Everything standing on this cell. The first CharacterUnit found here is the cell's
    /// character, and an empty list makes IsEmpty true.
    /// </summary>
    public List<Onto> ontoList = new List<Onto>();
    /// <summary>
    /// Zones covering this cell. AddState keeps each zone instance in the list only once, and
    /// OnRound counts their round down.
    /// </summary>
    public List<StateOnGrid> stateList = new List<StateOnGrid>();

//一个主格子上的所有特效实例
    private readonly Dictionary<StateOnGrid, GameObject> effectDic = new Dictionary<StateOnGrid, GameObject>();
    /// <summary>
    /// Permanent states that FreshState(false) added to the current character, grouped by zone.
    /// OnRound or OnCharacterOut use this to remove exactly those states.
    /// </summary>
    private readonly Dictionary<StateOnGrid, List<State>> haloDic = new Dictionary<StateOnGrid, List<State>>();

//格子的二维坐标点
    public Vector2 p;

//主格子二维坐标点(ID)，从零开始
    public XY<int, int> pos;

//格子挡位
    private short blockLevel;

//寻路节点
    [HideInInspector]
    public AStarNode node;

//主格子上的高亮板
    public GameObject highLighting;

//高亮框
    public GameObject rangeHighlight;
    private int highlight;

    /// <summary>
    /// The setter assigns the value rather than adding to it. The range frame stays shown while the
    /// value is above zero.
    /// </summary>
    public int Highlight
    {
        get { return highlight; }
        set
        {
            highlight = value;
            rangeHighlight.SetActive(highlight > 0);
        }
    }

    public Transform gridEffectPos;
    /// <summary>
    /// Fade rate per unit of SuperTimer.DeltaTime. At 5, alpha goes from 0 to 1 in about 0.2 time
    /// units.
    /// </summary>
    private const float fideInSpeed = 5;
    private const float fideOutSpeed = 5;

    public Character Character
    {
        get
        {
            if (CharacterUnit != null) return CharacterUnit.Cha;
            return null;
        }
    }

    public CharacterUnit CharacterUnit
    {
        // Returns null when nothing on the cell is a CharacterUnit.
        get { return ontoList.Find(onto => onto is CharacterUnit) as CharacterUnit; }
    }

    private bool isBlock;

    public bool IsBlock
    {
        get { return isBlock; }
        // In the shown code this is set only by Init. It marks the layer dirty so the next Update
        // redraws the sprite.
        private set
        {
            updateLayer = true;
            isBlock = value;
        }
    }


// 影子2——不能看见的影子
/// <summary>
///     隔绝结界
///     <para>被<see cref="StageGrid" />持有，组合实现 影子2——不能看见的影子（视野的明暗）</para>
///     <para>被<see cref="AStarNode" />实现，组合实现 影子2——不能看见的影子（行走，区域选择）</para>
///     0---视野外,        AI状态
///     1---攻击可行走,    攻击区域
///     2---范围搜索,      Debug显示用
///     3---视野内，寻路,   主物件控制人手动操作
/// </summary>
    public static byte FindPathType { get; set; }

    private bool visible;

    public bool Visible
    {
        get { return visible; }
        // Marks the layer dirty so that the next Update moves the sprite between the lit and dark
        // layers.
        set
        {
            updateLayer = true;
            visible = value;
        }
    }

    /// <summary>
    /// Dirty flag set by the IsBlock and Visible setters. Update reads it and clears it through
    /// UpdateLayer.
    /// </summary>
    private bool updateLayer;

    public bool IsEmpty
    {
        get { return ontoList.Count <= 0; }
    }

    public bool Smooth
    {
        // True on an empty cell, because Exists finds nothing. False as soon as any occupant is
        // not Smooth.
        get { return !ontoList.Exists(onto => !onto.Smooth); }
    }

    public bool ForceGetPath { get; set; }

    #endregion


    private void Awake()
    {
        HideHighLight();
        node = gameObject.GetComponent<AStarNode>();
        // A negative result marks the cell impassable and 0 marks it free. The mode comes from the
        // static FindPathType, which is shared by every cell. ForceGetPath makes modes 0, 1 and 3
        // return 0. Mode 2 ignores everything.
        node.blockLevelFun = () =>
        {
            switch (StageGrid.FindPathType)
            {
                case 0: //01_视野外
                    if (ForceGetPath) return 0;
                    // The occupant check comes before the block check, so a blocked cell that has
                    // a non-Smooth occupant returns 10, not -1.
                    if (!Smooth) return 10; //被地块阻止
                    if (IsBlock) return -1; //格子是阻挡
                    return 0;
                case 1: //02_可行走的格子（攻击范围）
                    if (ForceGetPath) return 0;
                    if (!Smooth || IsBlock) return -1;
                    return 0;
                case 2: //04_范围搜索（技能目标选择）
                    return 0;
                case 3: //0_视野内
                    if (ForceGetPath) return 0;
                    // On a hidden cell, occupants are ignored and only terrain blocking counts. A
                    // player therefore cannot path around units they cannot see.
                    if (Visible)
                    {
                        if (!Smooth || IsBlock)
                            return -1;
                    }
                    else if (IsBlock)
                        return -1;
                    return 0;
                default:
                    return 0;
            }
        };
    }


    #region 私

    public void SetHighLight(bool helpful)
    {
        // The colour comes from the config table's help or enemy entry, with alpha forced to 0.7.
        // The plate is shown only when the cell is Visible.
        var spr = highLighting.GetComponent<SpriteRenderer>();
        Color color = Color.black;
        if (helpful)
        {
            // 绿色方格子
            color = SuperTool.CreateColor(SuperConfig.ConfigDataBase<c_Parameters>.First.color_help);
        }
        else
        {
            // 红色方格子
            color = SuperTool.CreateColor(SuperConfig.ConfigDataBase<c_Parameters>.First.color_enemy);
        }

        color.a = 0.7f;
        spr.color = color;
        highLighting.SetActive(Visible);
    }

    public void HideHighLight()
    {
        highLighting.SetActive(false);
    }

    #endregion


    #region 实例化

    /// <summary>
    ///     更改格子状态函数
    /// </summary>
    /// <param name="spritePrefab">格子的贴图预制体</param>
    /// <param name="blockLevel">格子挡位</param>
    /// <param name="order">特效渲染层级</param>
    /// <param name="pos">XY类型的结构体</param>
    public void Init(string spritePrefab, short blockLevel, int order, XY<int, int> pos)
    {
        // Removes any earlier sprite before creating the new one, so calling Init again replaces
        // the sprite instead of stacking them.
        SuperTool.Clear(spritePos);
        GameObject spriteGO = SuperResource.GetInstance(spritePrefab);
        spriteGO.transform.SetParentReset(spritePos);
        sprite = spriteGO.GetComponent<SpriteRenderer>();
        sprite.sortingOrder = order;
        this.blockLevel = blockLevel;
        // A negative block level makes the cell a blocker. The setter also schedules the first
        // layer update.
        IsBlock = blockLevel < 0;
        this.pos = pos;
        // p is the float copy of the integer index, for example pos (3,5) gives p (3.0,5.0).
        p.x = pos.x;
        p.y = pos.y;
    }

    #endregion


    #region 组合 帧

    private void Update()
    {
        // UpdateLayer uses sprite, so Init must have run before the first frame in which the flag
        // is set.
        if (updateLayer) UpdateLayer();
    }

    #endregion

    #region 组合 私方法

    /// <summary>
    ///     制造影子
    /// </summary>
    private void UpdateLayer()
    {
        // Cleared first so that a single change causes a single redraw.
        updateLayer = false;

        if (Visible)
        {
            if (IsBlock)
                sprite.sortingLayerID = SortingLayer.NameToID("Block");
            else
                sprite.sortingLayerID = SortingLayer.NameToID("Floor");
            sprite.color = Color.white;
        }
        else
        {
            if (IsBlock)
                sprite.sortingLayerID = SortingLayer.NameToID("Block2");
            else
                sprite.sortingLayerID = SortingLayer.NameToID("Floor2");
            sprite.color = Color.gray;
            // With blackSheepWall on, hidden cells also become half transparent on top of the grey
            // tint.
            if (GameManager.Instance.blackSheepWall)
            {
                // 偷窥者视角，黑影隔绝
                sprite.color = sprite.color.SetAlpha(0.5f);
            }
        }
    }

    #endregion

    #region 组合 公方法

    public void On_MouseDown(TouchInfrom tf)
    {
    }

    public void On_MouseUp(TouchInfrom tf)
    {
    }

    public void On_LongClick(TouchInfrom tf)
    {
    }

    public void On_LongPressR(TouchInfrom tf)
    {
    }

    public void On_LongPress(TouchInfrom tf)
    {
        if (KeyBoard.NotAlowClick()) return;
        // A long press on a hidden cell is ignored unless blackSheepWall is on.
        if (!Visible && !GameManager.Instance.blackSheepWall) return;
        MessengerBulider.Post(MSG_Grid.LongPress, this, MessengerMode.DONT_REQUIRE_LISTENER);
    }

    public void On_Click(TouchInfrom tf)
    {
        // The click is also dropped while ClickMask.Clicked is set.
        if (KeyBoard.NotAlowClick() || ClickMask.Clicked) return;
        MessengerBulider.Post(MSG_Grid.LeftClick, this, MessengerMode.DONT_REQUIRE_LISTENER);
    }

    public void On_ClickR(TouchInfrom tf)
    {
        if (KeyBoard.NotAlowClick()) return;
        MessengerBulider.Post(MSG_Grid.RightClick, this, MessengerMode.DONT_REQUIRE_LISTENER);
    }

    public void On_Drag(TouchInfrom tf)
    {
        // No camera drag while a tip, the settlement screen or a dialogue is open, or while
        // ClickMask.IsDrag is set.
        if (DynamicTip.Instance.Show
            || Settlement.Instance.IsShow
            || DialogueManager.Instance.IsShow
            || ClickMask.IsDrag)
            return;
        // The camera moves opposite to the drag offset, and the result is clamped by
        // Stage.CamPositionFix. A failure there is logged and the camera stays where it was.
        var newCamPos = Camera.main.transform.position;
        newCamPos.x -= tf.DragOffest.x;
        newCamPos.y -= tf.DragOffest.y;
        try
        {
            Camera.main.transform.position = Stage.Instance.CamPositionFix(newCamPos);
        }
        catch (Exception)
        {
            Debug.LogWarning("移屏出错");
        }

        // Dragging releases the camera from whatever unit it was following.
        CameraFollow.Instance.Unit = null;
    }

    public Transform Transform
    {
        get { return transform; }
    }

    public bool Occlusion { get; }

    #endregion

    public static int Distance(StageGrid a, StageGrid b)
    {
        // Manhattan distance between grid indices, for example (1,2) and (4,0) gives 3 + 2 = 5.
        return Mathf.Abs(a.pos.x - b.pos.x) + Mathf.Abs(a.pos.y - b.pos.y);
    }

    /// <summary>
    /// Level 0 returns only center, and only if it is passable and empty. An odd level picks ring
    /// lv on center's row or column. An even level picks ring lv off both. For example, level 1
    /// gives the 4 orthogonal neighbours, level 2 gives the 4 diagonals at (±1,±1), and level 3
    /// gives (±2,0) and (0,±2). The ring is measured from this cell while the row and column test
    /// uses center. Passability follows whatever FindPathType is set at the time.
    /// </summary>
    public List<StageGrid> GetBornPoint(StageGrid center, int level)
    {
        var linear = level % 2 == 1;
        int lv = level / 2 + 1; //原地踏步则lv = 1,属于特例
        var grids = GetDistance(new[] { lv, lv });
        var res = new List<StageGrid>();

        //优先策略：都得能寻到路
        if (ForceGetPath)
            Debug.LogError("中心点坐标获取时，ForceGetPath为true？？");
        if (level > 0)
            res.AddRange(grids.FindAll(grid =>
            {
                if (linear)
                    return (grid.pos.x == center.pos.x || grid.pos.y == center.pos.y) &&
                           grid.node.blockLevelFun() >= 0 &&
                           grid.ontoList.Count <= 0;
                else
                    return grid.pos.x != center.pos.x &&
                           grid.pos.y != center.pos.y &&
                           grid.node.blockLevelFun() >= 0 &&
                           grid.ontoList.Count <= 0;
            }));
        else if (center.node.blockLevelFun() >= 0 && center.ontoList.Count <= 0) res.Add(center);
        return res;
    }


    /// <summary>
    ///     依据两个范围获取周围的点列表
    /// </summary>
    public List<StageGrid> GetDistance(int low, int far)
    {
        return GetDistance(new[] { low, far });
    }

    /// <summary>
    /// range[0] and range[1] are inclusive Manhattan bounds. For example {1,2} on an open board
    /// gives 4 cells at distance 1 plus 8 at distance 2, so 12 cells.
    /// </summary>
    public List<StageGrid> GetDistance(int[] range)
    {
        // The square of side 2×far+1 around this cell is a superset of the diamond, and the loop
        // below trims it.
        var candidates = GetRange(range[1]);
        var inRange = new List<StageGrid>();
        foreach (var grid in candidates)
        {
            var d = Distance(this, grid);
            if (d >= range[0] && d <= range[1])
                inRange.Add(grid);
        }

        return inRange;
    }

    public List<StageGrid> GetRange(int range)
    {
        var list = new List<StageGrid>();
        // Indices that fall off the board are skipped, so cells on the edge get fewer results. A
        // negative range gives an empty list. The cell itself is included.
        for (var i = -range; i <= range; i++)
            if (pos.x + i >= 0 && pos.x + i < Stage.Instance.grids.GetLength(0))
                for (var j = -range; j <= range; j++)
                    if (pos.y + j >= 0 && pos.y + j < Stage.Instance.grids.GetLength(1))
                    {
                        var grid = Stage.Instance.GetGridByIndex(pos.x + i, pos.y + j);
                        if (grid != null)
                            list.Add(grid);
                    }

        return list;
    }

    /// <summary>
    ///     获取near到center的方位
    ///     0-同一个点
    ///     1-right
    ///     2-down
    ///     3-left
    ///     4-up
    /// </summary>
    /// <param name="center"></param>
    /// <param name="near"></param>
    /// <returns></returns>
    public static int Direction(StageGrid center, StageGrid near)
    {
        if (center == near) return 0;
        if (near.pos.x > center.pos.x && near.pos.y == center.pos.y) return 1;
        // Per this code, a smaller y counts as down. A near cell that is not on the same row or
        // column as center reaches the throw.
        if (near.pos.x == center.pos.x && near.pos.y < center.pos.y) return 2;
        if (near.pos.x < center.pos.x && near.pos.y == center.pos.y) return 3;
        if (near.pos.x == center.pos.x && near.pos.y > center.pos.y) return 4;
        throw new Exception("位置探知错误");
    }

    #region 相应buff

    // 自动调用,state转化为furture的效果
    public void AddState(StateOnGrid sog)
    {
        // A new zone first stops any coroutine keyed by that zone, then starts its fade-in. The
        // states are reapplied whether or not the zone was new.
        if (!stateList.Contains(sog))
        {
            stateList.Add(sog);
            SuperTimer.CoroutineStop(sog);
            SuperTimer.CoroutineStart(GridEffectFadeIn(sog), sog);
        }

        FreshState(false);
    }

    #region 方法

    // 更新状态
    public List<State> FreshState(bool normal)
    {
        var stateAdd = new List<State>();
        if (Character == null) return stateAdd;
        foreach (var sog in stateList)
            if (sog.CheckTarget(Character))
                foreach (var cState in sog.states)
                    if (!normal || cState.round > 0)
                    {
                        var newState = new State(cState, sog.user);
                        var state = Character.stateContainer.AddState(newState);
                        if (state != null)
                        {
                            stateAdd.Add(state);
                            if (state.permanent && !normal)
                            {
                                if (!haloDic.ContainsKey(sog)) haloDic.Add(sog, new List<State>());
                                haloDic[sog].Add(state);
                            }
                        }
                    }

        return stateAdd;
    }

    // 每回合增加后允许触发
    public void OnRound(int roundIndex)
    {
        // Zones that start at round 0 or below are never counted down here. A zone with round 2
        // drops to 1 on the first call and is removed on the second.
        for (var i = 0; i < stateList.Count; i++)
            // 每个状态都得到响应
            if (stateList[i].round > 0)
            {
                var sog = stateList[i];
                var newVal = sog.round - 1;
                sog.round = newVal;
                if (newVal <= 0)
                {
                    SuperTimer.CoroutineStop(stateList[i]);
                    SuperTimer.CoroutineStart(GridEffectFadeOut(stateList[i]), stateList[i]);
                    // On expiry, the zone's permanent states are removed from the current
                    // character before the zone itself is dropped.
                    if (haloDic.ContainsKey(stateList[i]) && Character != null)
                    {
                        Character.stateContainer.Remove(haloDic[stateList[i]]);
                        haloDic.Remove(stateList[i]);
                    }

                    // Stepping i back keeps the next zone, which now sits at index i, from being
                    // skipped.
                    stateList.RemoveAt(i--);
                }
            }

        // Runs after expiry, so zones removed this round do not apply their states again.
        FreshState(true);
    }

    #endregion

    #region 方法工具

    // 状态特效渐入
    private IEnumerator GridEffectFadeIn(StateOnGrid sog)
    {
        // Zones with no effect name get no visual. A zone that already has an instance reuses it
        // instead of creating a second one.
        if (string.IsNullOrEmpty(sog.effect))
            yield break;
        GameObject gridEffectGo;
        if (effectDic.ContainsKey(sog))
            gridEffectGo = effectDic[sog];
        else
            gridEffectGo = SuperResource.GetInstance(sog.effect);

        effectDic[sog] = gridEffectGo;

        gridEffectGo.transform.SetParentReset(gridEffectPos);
        var renderers = gridEffectGo.GetComponentsInChildren<SpriteRenderer>();
        var alphas = new float[renderers.Length];
        // Each child renderer's own alpha is the target, and the fade scales it by deltaAlpha from
        // 0 up toward 1.
        for (var i = 0; i < alphas.Length; i++) alphas[i] = renderers[i].color.a;

        var deltaAlpha = 0f;
        while (deltaAlpha < 1)
        {
            for (var i = 0; i < renderers.Length; i++)
                renderers[i].color = SuperTool.SetW(renderers[i].color, alphas[i] * deltaAlpha);

            deltaAlpha += fideInSpeed * SuperTimer.DeltaTime;
            yield return SuperTimer.WaitFrame(1);
        }
    }

    // 状态特效渐出
    private IEnumerator GridEffectFadeOut(StateOnGrid sog)
    {
        // The base alphas are read at the current values, so fading out a half-faded effect scales
        // down from where it is.
        if (string.IsNullOrEmpty(sog.effect) || !effectDic.ContainsKey(sog))
            yield break;
        var gridEffectGo = effectDic[sog];

        var renderers = gridEffectGo.GetComponentsInChildren<SpriteRenderer>();
        var alphas = new float[renderers.Length];
        for (var i = 0; i < alphas.Length; i++) alphas[i] = renderers[i].color.a;


        var deltaAlpha = 1f;
        while (deltaAlpha > 0)
        {
            for (var i = 0; i < renderers.Length; i++)
                renderers[i].color = SuperTool.SetW(renderers[i].color, alphas[i] * deltaAlpha);

            deltaAlpha -= fideOutSpeed * SuperTimer.DeltaTime;
            yield return SuperTimer.WaitFrame(1);
        }

        // Destroyed only after the loop ends, and the dictionary entry goes with it so a later
        // fade-in creates a fresh instance.
        Destroy(gridEffectGo);
        effectDic.Remove(sog);
    }

    #endregion

    #region 响应状态

    public void OnCharacterIn(Character cha)
    {
        if (stateList.Count <= 0) return;
        // A character that enters gets every zone's states again, and the permanent ones are
        // tracked in haloDic.
        FreshState(false);
    }

    public void OnCharacterOut(Character cha)
    {
        if (stateList.Count <= 0) return;
        if (haloDic.Count <= 0) return;
        // Removes every tracked permanent state from the leaving character, then forgets them all.
        foreach (var kv in haloDic) cha.stateContainer.Remove(kv.Value);
        haloDic.Clear();
    }


    public static bool CheckTarget(e_TargetSelect targetSelect, StageGrid center, StageGrid tar)
    {
        // ExceptSelf rejects a target on the caster's own cell.
        if (targetSelect.HasFlag(e_TargetSelect.ExceptSelf) && center == tar) return false;

        if ((targetSelect & (e_TargetSelect.OnlyCharacter | e_TargetSelect.NoBlock |
                             e_TargetSelect.LightGrid | e_TargetSelect.DarkGrid |
                             e_TargetSelect.NoCharacter |
                             e_TargetSelect.ExceptSelf |
                             e_TargetSelect.ExceptSoulless |
                             e_TargetSelect.NoEmpty)) > 0)
        {
            if (tar.IsBlock && targetSelect.HasFlag(e_TargetSelect.NoBlock))
                return false;
            // The light and dark cell filters apply only when the cell at center holds a
            // Player-camp character.
            if (center.Character != null && center.Character.CharacterCamp == CharacterCamp.Player)
            {
                if (!tar.Visible && targetSelect.HasFlag(e_TargetSelect.LightGrid))
                    return false;
                if (tar.Visible && targetSelect.HasFlag(e_TargetSelect.DarkGrid))
                    return false;
            }
        }

        if ((targetSelect & (e_TargetSelect.Help | e_TargetSelect.Enemy | e_TargetSelect.NoSelf)) > 0)
        {
            // Help, Enemy and NoSelf all require characters on both cells.
            if (center.Character == null || tar.Character == null) return false;
            if (center.Character.Unit.CanControl && !tar.Visible)
                return false;
            if (targetSelect.HasFlag(e_TargetSelect.NoCharacter) && tar.Character != null)
                return false;
            // If both Help and Enemy are set, only Help is checked: same camp passes and a
            // different camp fails.
            if (targetSelect.HasFlag(e_TargetSelect.Help))
            {
                if (center.Character.CharacterCamp != tar.Character.CharacterCamp) return false;
            }
            else if (targetSelect.HasFlag(e_TargetSelect.Enemy))
            {
                if (center.Character.CharacterCamp == tar.Character.CharacterCamp) return false;
            }
        }

        return true;
    }

    #endregion

    #endregion

    public override string ToString()
    {
        return pos.ToString();
    }
}

/// <summary>
///     状态的覆盖格子上特效
/// </summary>
public class StateOnGrid
{
    /// <summary>
    ///     格子上携带的状态
    /// </summary>
    public List<c_State> states;

    /// <summary>
    ///     释放者
    /// </summary>
    public Character user;

    /// <summary>
    ///     剩余回合数
    /// </summary>
    public int round;

    /// <summary>
    ///     特效物体
    /// </summary>
    public string effect;

    /// <summary>
    ///     谁能触发
    /// </summary>
    public e_TargetSelect targetSelect;

    public StateOnGrid(List<c_State> states, Character user, int round, string effect, e_TargetSelect targetSelect)
    {
        // Stores the arguments as given. OnRound later changes round on this instance directly.
        this.states = states;
        this.user = user;
        this.round = round;
        this.effect = effect;
        this.targetSelect = targetSelect;
    }

    public bool CheckTarget(Character tar)
    {
        // Whether a character triggers the zone is decided by Character.CheckCamp, using the
        // caster and this zone's flags.
        return Character.CheckCamp(targetSelect, user, tar);
    }
}
