/*
 * Shows and animates a range overlay of tinted grid masks around an object, plus a growing spread
 * sprite. A Pervasion overload or AutoPervasion clears the old masks, builds new ones at alpha 0
 * and sets the fade state. Update then fades them in, keeps them breathing and scales them by
 * distance to an optional reference transform. Stop starts the fade-out, after which the masks are
 * cleared and the object may be destroyed. A static list gives each live instance its own pair of
 * sorting orders.
 */
using System.Collections.Generic;
using UnityEngine;

public class CarryMasker : MonoBehaviour
{
    public GameObject spread;
    public GameObject maskRed;
    public GameObject maskYellow;
    public GameObject maskGreen;
    public bool spreadAnim = true;

    /// <summary>
    /// Fade speed is alpha per second, so a full fade in or out takes about 0.1 seconds.
    /// </summary>
    private const float FateSpeed = 10f;
    private const float BreatheSpeed = 0.1f;
    private const float SpreadSpeed = 4f;

    private Transform referObj;
    private Vector2 disArg;

    private float w_mask;
    private float h_mask;

    private float deltaSize = 0f;
    private SpriteRenderer spreadRender;
    private float spreadAlpha;
    private int radius;

    /// <summary>
    /// Multipliers on the red template's alpha that bound the breathing pulse.
    /// </summary>
    private readonly Vector2 colorBreathRange = new Vector2(0.8f, 1.2f);
    private readonly List<SpriteRenderer> maskList = new List<SpriteRenderer>();
    private Vector2 maskAlphaRange;
    private float maskDeltaAlpha;
    private bool deltaPlus = true;

    private float alphaFate;
    private float alphaDis;

    /// <summary>
    /// 0 idle, 1 fading in, 2 fully shown, 3 fading out, 4 clear at once.
    /// </summary>
    private byte state;
    private int sortingOrder;
    private bool destroy;


    // 做個自動排列系統，用來喬元件的 SortingLayer， 以免元件發生衝突
    private static readonly List<int> orderIndexList = new List<int>();

    /// <summary>
    /// 初始化
    /// </summary>
    private void Awake()
    {
        // One unit of local space matches one map grid cell, so the cell offsets in GetPos scale
        // with the configured grid size.
        transform.localScale = new Vector3(SuperConfig.ConfigDataBase<LegendWarProConfigCenter.c_Parameters>.First.map_grid_size[0], SuperConfig.ConfigDataBase<LegendWarProConfigCenter.c_Parameters>.First.map_grid_size[1], 1);
        maskRed.SetActive(false);
        maskYellow.SetActive(false);
        spread.SetActive(false);

        SpriteRenderer baseMask = maskRed.GetComponent<SpriteRenderer>();

        // With a template alpha of 0.5 the pulse runs from 0.4 to 0.6; at 0.1 per second each half
        // cycle takes about 2 seconds.
        maskAlphaRange = new Vector2(baseMask.color.a * colorBreathRange.x, baseMask.color.a * colorBreathRange.y);
        maskDeltaAlpha = maskAlphaRange.x;

        spreadRender = spread.GetComponent<SpriteRenderer>();
        spreadAlpha = spreadRender.color.a;

        // Cell size in the mask's own units; only the local-position overload uses it.
        w_mask = baseMask.sprite.bounds.size.x * baseMask.transform.localScale.x;
        h_mask = baseMask.sprite.bounds.size.y * baseMask.transform.localScale.y;
        // Must run after spreadRender is set, because SetMaskLayer writes its sorting order.
        SetOrderLayer();
    }

    /// <summary>
    /// 摧毀時清除此層
    /// </summary>
    void OnDestroy()
    {
        // Frees this instance's order slot so a later instance can reuse it.
        orderIndexList.Remove(sortingOrder);
    }

    /// <summary>
    /// 更新
    /// </summary>
    private void Update()
    {
        if(state == 1)
        {
            // Scaled time from SuperTimer drives every animation here.
            alphaFate += FateSpeed * SuperTimer.DeltaTime;
            if (alphaFate > 1f)
            {
                alphaFate = 1f;
                state = 2;
            }
        }
        else if(state == 2)
        {
            alphaFate = 1f;
        }
        else if(state == 3)
        {
            alphaFate -= FateSpeed * SuperTimer.DeltaTime;
            if(alphaFate < 0f)
            {
                alphaFate = 0f;
                state = 0;
                // Once faded out, the masks are destroyed; the object itself goes only if Stop
                // asked for it.
                ClearMask();

                if (destroy)
                    Destroy(gameObject);
            }
        }
        else if(state == 4)
        {
            alphaFate = 0f;
            state = 0;
            ClearMask();

            if (destroy)
                Destroy(gameObject);
        }

        // Idle with a zero distance factor means nothing is visible, so the frame's work is
        // skipped.
        if (alphaDis == 0 && state == 0)
            return;

        alphaDis = CountAlphaDis();

        if (spreadAnim)
        {
            deltaSize += SpreadSpeed * SuperTimer.DeltaTime;

            spreadRender.size = new Vector2(deltaSize, deltaSize);

            // The spread grows 4 units per second and restarts once it passes the diameter; with
            // radius 3 that is 8 units, about 2 seconds.
            if(deltaSize > (radius+1) * 2)
            {
                deltaSize = 0;
            }
        }
        else
        {
            spreadRender.size = Vector2.zero;
        }

        if (deltaPlus)
        {
            maskDeltaAlpha += BreatheSpeed * SuperTimer.DeltaTime;

            if(maskDeltaAlpha > maskAlphaRange.y)
            {
                maskDeltaAlpha = maskAlphaRange.y;
                deltaPlus = false;
            }
        }
        else
        {
            maskDeltaAlpha -= BreatheSpeed * SuperTimer.DeltaTime;

            if (maskDeltaAlpha < maskAlphaRange.x)
            {
                maskDeltaAlpha = maskAlphaRange.x;
                deltaPlus = true;
            }
        }

        foreach (SpriteRenderer render in maskList)
        {
            // Final alpha is breath times fade times distance factor, so any of the three at 0
            // hides the masks.
            render.color = render.color.SetW(maskDeltaAlpha * alphaFate * alphaDis);
        }
        spreadRender.color = spreadRender.color.SetW(spreadAlpha * alphaFate * alphaDis);
    }

    /// <summary>
    /// 設置參考物件
    /// </summary>
    public void SetReferObj(Transform refer, float minDis, float maxDis)
    {
        // Only the reference's distance is used, through CountAlphaDis, to dim the overlay.
        referObj = refer;
        disArg.x = minDis;
        disArg.y = maxDis;
    }

    /// <summary>
    /// 遍佈
    /// </summary>
    public void Pervasion(int range)
    {
        ClearMask();
        state = 1;
        alphaFate = 0;

        deltaSize = 0;

        spread.SetActive(true);

        radius = range;

        // Fills a diamond of cells with |x| + |y| <= range; y == 0 is added once so the middle row
        // has no duplicates. Range 1 gives 5 masks, range 2 gives 13.
        for (int x = -range; x <= range; x++)
        {
            for (int y = 0; y <= range - Mathf.Abs(x); y++)
            {
                if (y == 0)
                {
                    CreatAndAdd(x, y);
                }
                else
                {
                    CreatAndAdd(x, y);
                    CreatAndAdd(x, -y);
                }
            }
        }
    }

    /// <summary>
    /// 遍佈
    /// </summary>
    public List<StageGrid> Pervasion(int range, StageGrid start, out List<StageGrid> moveGrids)
    {
        ClearMask();
        state = 1;
        alphaFate = 0;

        deltaSize = 0;

        spread.SetActive(true);

        radius = range;

        List<StageGrid> grids = new List<StageGrid>();

        moveGrids = new List<StageGrid>();

        // Sets the shared path type before querying reachable nodes.
        StageGrid.FindPathType = 3;
        foreach (AStarNode node in AStarManager.GetPathMap(start.node, range))
        {
            StageGrid g = node.GetComponent<StageGrid>();
            grids.Add(g);
            // Every reachable grid is returned, but only hidden or empty ones get a green mask and
            // count as move targets.
            if (!g.Visible || g.IsEmpty)
            {
                maskList.Add(CreatMask(g.transform.position, true, "green"));

                moveGrids.Add(g);
            }
        }
        return grids;
    }

    /// <summary>
    /// 自動搬送
    /// </summary>
    public void AutoPervasion(Character cha)
    {

        int maxRange = 0;
        ActiveSkill bestSkill = null;
        int moveRange = 0;

        // Only skills off cooldown that target helpers or enemies and do not have the NoCharacter
        // flag are candidates.
        foreach (ActiveSkill skill in cha.ActiveSkills)
        {
            if (skill.Gcd == false && skill.CurrentCd <= 0)
            {
                if (skill.config.target_select.HasFlag(LegendWarProConfigCenter.e_TargetSelect.Help)
                    || skill.config.target_select.HasFlag(LegendWarProConfigCenter.e_TargetSelect.Enemy))
                {
                    if (!skill.config.target_select.HasFlag(LegendWarProConfigCenter.e_TargetSelect.NoCharacter))
                    {
                        // Move range is the AP left after the skill's cost divided by the move
                        // cost, truncated: MaxAp 10, ApCost 4, MoveCost 2 gives 3; with Carry[1]
                        // of 2 the total reach is 5.
                        int skillMoveRange = (int)((Property.worldPropertys[LegendWarProConfigCenter.e_GameProperty.MaxAp] - skill.ApCost) / cha.GetProperty(LegendWarProConfigCenter.e_GameProperty.MoveCost));
                        if (skillMoveRange < 0)
                        {
                            skillMoveRange = 0;
                        }

                        int maxCarry = skill.Carry[1];
                        // Because the test is >=, a later skill with equal reach replaces an
                        // earlier one.
                        if (maxCarry + skillMoveRange >= maxRange)
                        {
                            bestSkill = skill;
                            maxRange = maxCarry + skillMoveRange;
                            moveRange = skillMoveRange;
                        }
                    }
                }
            }
        }

        if (bestSkill == null)
        {
            // With no usable skill, the overlay shows plain movement reach from the unit's grid
            // using all of MaxAp.
            int range = (int)(Property.worldPropertys[LegendWarProConfigCenter.e_GameProperty.MaxAp] / cha.GetProperty(LegendWarProConfigCenter.e_GameProperty.MoveCost));
            Pervasion(range, cha.Unit.Blow, out List<StageGrid> moveGrids);
        }
        else
        {
            Pervasion(moveRange, bestSkill, out List<StageGrid> moveGrids, out List<StageGrid> carryGrids);
        }
    }

    /// <summary>
    /// 遍佈 (技能專用，扣除範圍技能物件)
    /// </summary>
    public void Pervasion(int range, ActiveSkill skill, out List<StageGrid> moveGrids, out List<StageGrid> carryGrids)
    {
        ClearMask();
        state = 1;
        alphaFate = 0;

        deltaSize = 0;

        spread.SetActive(true);

        // The spread animation covers movement plus the skill's outer carry distance.
        radius = range + skill.Carry[1];

        moveGrids = new List<StageGrid>();
        carryGrids = new List<StageGrid>();

        StageGrid.FindPathType = 3;
        List<AStarNode> nodeList = AStarManager.GetPathMap(skill.user.Unit.Blow.node, range);
        foreach (AStarNode node in nodeList)
        {
            StageGrid g = node.GetComponent<StageGrid>();
            // The user's own grid is never a move target.
            if(g != skill.user.Unit.Blow)
            {
                if (!g.Visible || g.IsEmpty)
                {
                    maskList.Add(CreatMask(g.transform.position, true, "green"));
                    moveGrids.Add(g);
                }
            }
        }

        string color = "red";
        // Carry grids are every grid within the skill's Carry distances of any reachable node,
        // minus move grids and duplicates.
        foreach (AStarNode node in nodeList)
        {
            foreach (StageGrid g in node.GetComponent<StageGrid>().GetDistance(skill.Carry))
            {
                if(!carryGrids.Contains(g) && !moveGrids.Contains(g))
                    carryGrids.Add(g);
            }
        }

        // A minimum carry above 0 removes grids closer than that to the user: Carry[0] = 2 drops
        // grids at distance 0 or 1 from the user's grid.
        if (skill.Carry[0] > 0)
        {
            int[] diss = { 0, skill.Carry[0] - 1 };

            List<StageGrid> innerList = skill.user.Unit.Blow.node.GetComponent<StageGrid>().GetDistance(diss);
            for(int i = 0; i < carryGrids.Count; i++)
            {
                if (innerList.Contains(carryGrids[i]))
                {
                    // Decrementing i keeps the loop from skipping the element that shifts into the
                    // removed slot.
                    carryGrids.RemoveAt(i--);
                }
            }
        }


        carryGrids.ForEach(g => maskList.Add(CreatMask(g.transform.position, true, color)));
    }

    /// <summary>
    /// 停止
    /// </summary>
    /// <param name="destroy">是否摧毀</param>
    /// <param name="imm">是否立刻停止</param>
    public void Stop(bool destroy, bool imm = false)
    {
        // Immediate stop is handled on the next Update as state 4, so clearing and destruction
        // still happen there.
        state = (byte)(imm ? 4 : 3);
        this.destroy = destroy;
    }

    /// <summary>
    /// 依距離參考物件改變透明度
    /// </summary>
    private float CountAlphaDis()
    {
        // With no reference, the distance factor stays 1 and the overlay is never dimmed.
        if (referObj == null)
        {
            return 1;
        }

        Vector2 pos = transform.position;
        Vector2 referPos = referObj.position;
        float dis = Vector2.Distance(pos, referPos) - disArg.x;
        // Alpha is 1 at minDis and 0 at maxDis, with Lerp clamping in between: minDis 2, maxDis 6
        // and distance 4 give 0.5.
        return Mathf.Lerp(1f, 0, dis / (disArg.y - disArg.x));
    }

    /// <summary>
    /// 創建遮罩並添加至清單(分格)
    /// </summary>
    private void CreatAndAdd(int w, int h)
    {
        maskList.Add(CreatMask(GetPos(w, h)));
    }

    private Vector2 GetPos(int offsetX, int offsetY)
    {
        // Offsets are in cells, turned into local units by the mask sprite's size.
        return new Vector2() { x = offsetX * w_mask, y = offsetY * h_mask };
    }

    /// <summary>
    /// 創建遮罩
    /// </summary>
    private SpriteRenderer CreatMask(Vector2 pos, bool world = false, string color = "red")
    {
        GameObject mask = null;

        // The color string picks which template is copied: red, yellow or green.
        if (color.Equals("red"))
            mask = Instantiate(maskRed);
        else if(color.Equals("yellow"))
            mask = Instantiate(maskYellow);
        else if (color.Equals("green"))
            mask = Instantiate(maskGreen);

        mask.transform.SetParentReset(transform);

        // Grid-based overloads pass world positions; the cell diamond uses local offsets.
        if (world)
        {
            mask.transform.position = mask.transform.position.SetVector(pos.x, pos.y);
        }
        else
        {
            mask.transform.localPosition = mask.transform.localPosition.SetVector(pos.x, pos.y);
        }
        mask.SetActive(true);

        SpriteRenderer render = mask.GetComponent<SpriteRenderer>();
        // Starting at alpha 0 lets Update fade each new mask in.
        render.color = render.color.SetW(0);

        return render;
    }

    /// <summary>
    /// 清除遮罩
    /// </summary>
    private void ClearMask()
    {

        foreach (SpriteRenderer render in maskList)
        {
            if (render == null)
                break;

            Destroy(render.gameObject);
        }

        maskList.Clear();
    }

    /// <summary>
    /// 設置層級
    /// </summary>
    void SetOrderLayer()
    {
        // Starting from 0 and stepping by 2, each instance takes the first free even order,
        // leaving the next odd one for the masks' front order.
        while (true)
        {
            if (!orderIndexList.Contains(sortingOrder))
            {
                orderIndexList.Add(sortingOrder);
                break;
            }
            else
            {
                sortingOrder += 2;
            }
        }

        SetMaskLayer(maskRed.GetComponent<SpriteMask>());
        SetMaskLayer(maskYellow.GetComponent<SpriteMask>());
        SetMaskLayer(maskGreen.GetComponent<SpriteMask>());
    }

    /// <summary>
    /// 設置遮罩的層級
    /// </summary>
    void SetMaskLayer(SpriteMask sm)
    {
        // Each mask's back/front sorting range spans this instance's two orders, and the spread
        // sprite is drawn at the lower one.
        sm.frontSortingOrder = sortingOrder + 1;
        sm.backSortingOrder = sortingOrder;
        spreadRender.sortingOrder = sortingOrder;
    }
}
