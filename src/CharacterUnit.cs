/*
 * Drives one character's piece on a grid board: Init and SetFace bind a Character and its visuals,
 * Blow tracks the StageGrid it stands on, and clicks become moves and skills. Setting Active makes
 * this the current unit, deactivates every other registered unit, and hands control to range
 * display for player-controlled units or to the Ai coroutine otherwise. Move starts a step chain
 * in Moving that recomputes the path each step, then waits for the moving flag the chain clears.
 * Range methods spawn a CarryMasker and fill moveGrids and carryGrids, which OnActiveLeftClick
 * reads and Cancel clears.
 */
using JetBrains.Annotations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static SuperTimer;
using e_GameProperty = LegendWarProConfigCenter.e_GameProperty;
using e_TargetSelect = LegendWarProConfigCenter.e_TargetSelect;



public class CharacterUnit : MonoBehaviour, Onto
{
    [SerializeField] Transform spritePos;
    [SerializeField] GameObject[] meleeEffectPos;
    [SerializeField] HpDisplayWithSpriteRenderer hpDisplayWithSpriteRenderer;
    /// <summary>
    /// Registry filled by SetFace and emptied by OnDisable and PlayOutro; the Active setter walks
    /// it to deactivate the other units.
    /// </summary>
    public static List<CharacterUnit> units = new List<CharacterUnit>();
    [HideInInspector]
    public bool moving = false;

    public const float MoveSpeed = 10f;

    public ProgressBar hpBar;
    public Ai ai;
    public bool showFirstTarget;
    public string firstTarget;
    public GameObject[] classMark;
    private Character cha;
    public Character Cha { get { return this.cha; } }

    public GameObject[] borders;

    private StageGrid blow;
    /// <summary>
    /// Assigning a grid leaves the old one, enters the new one, moves the transform there, rescans
    /// the Ai, lights fog and posts a Move message; assigning null only leaves the old grid.
    /// Lighting reads Blow, so it must run after blow is updated.
    /// </summary>
    public StageGrid Blow
    {
        get { return blow; }
        set
        {
            blow?.ontoList.Remove(this);
            blow?.OnCharacterOut(Cha);
            if (value != null)
            {
                blow = value;
                blow.ontoList.Add(this);
                transform.position = blow.transform.position;
                ai?.Scan();
                transform.position = blow.transform.position;
                blow.OnCharacterIn(Cha);
                //同步到调度器
                Lighting();
                MessengerBulider.Post<CharacterUnit>(MSG_Character.Move, this, MessengerMode.DONT_REQUIRE_LISTENER);
            }
            else
            {
                blow = null;
            }
        }
    }

    public Sprite Sprite
    {
        get
        {
            return spritePos.GetComponentInChildren<SpriteRenderer>().sprite;
        }
    }

    private Animator animator;

    public MoveInf moveInf;
    public int boardIndex;
    public CharacterMark mark;
    public static bool SkillState;
    public GameObject activeEffect;
    private bool canControl;
    public static CharacterUnit CurrentUnit { get; set; }
    public bool CanControl
    {
        // A chaos state overrides the stored flag, so a player unit under chaos counts as
        // uncontrolled.
        get
        {
            if (Cha.stateContainer.Chaos())
            {
                return false;
            }
            return canControl;
        }
        set { canControl = value; }
    }
    private bool active = false;
    public bool Active
    {
        get { return active; }
        set
        {
            if (value)
            {
                // Activation resets the global cooldown first; a unit failing CanControl,
                // including one under chaos, runs its Ai coroutine instead of showing a move
                // range.
                Cha.GcdReset();
                MessengerBulider.Post<CharacterUnit>(MSG_Character.Active, this, MessengerMode.DONT_REQUIRE_LISTENER);
                if (CanControl)
                {
                    ShowMoveRange();
                }
                else
                {
                    if (ai != null)
                    {
                        SuperTimer.CoroutineStart(ai.Execute(), this, null);
                    }
                }
                CurrentUnit = this;
                MessengerBulider.Post<CharacterUnit>(MSG_Character.Move, this, MessengerMode.DONT_REQUIRE_LISTENER);
                //激活后其他单位取消激活
                foreach (var item in units)
                {
                    // Each other unit is deactivated through its own setter, which cancels its
                    // range displays and hides its effect.
                    if (item != this)
                        item.Active = false;
                }
                SuperTimer.CoroutineStart(SkillManager.Instance.SetCharacter(Cha), null, null);
                //控制摄像机
                CameraFollow.Instance.Unit = this;
            }
            else
            {
                Cancel();
                activeEffect.SetActive(false);
            }
            active = value;
        }
    }

    private void Awake()
    {
        animator = GetComponent<Animator>();
        activeEffect.SetActive(false);
    }
    private void Update()
    {
        // Needs cha from Init; the bar gets CurrentHp over MaxHp, so 30 of 120 gives 0.25.
        hpBar.SetPercent(cha.GetProperty(e_GameProperty.CurrentHp) / cha.GetProperty(e_GameProperty.MaxHp));
        if (Blow != null)
        {
            activeEffect.SetActive(Blow.Visible && Active);
        }
        if (showFirstTarget)
        {
            // Needs ai and a non-empty HateList while enabled.
            firstTarget = string.Format("{0} ({1})", ai.HateList[0].Name, ai.HateList[0].Unit.Position);
        }
        // Marks are hidden whenever the unit stands on a fog-covered grid or on no grid.
        if (Blow != null)
        {
            mark.hide = !Blow.Visible;
        }
        else
        {
            mark.hide = true;
        }
    }
    private void OnDisable()
    {
        if (units.Contains(this))
        {
            units.Remove(this);
        }
        // A unit disabled mid-move still posts Gone, as a finished Move would.
        if (moving)
        {
            SuperTimer.PostMsg(MSG_Character.Gone, this);
        }
        // Stops coroutines registered with this unit as owner, such as the Ai run from the Active
        // setter and Move runs from clicks.
        SuperTimer.CoroutineStop(this, CoroutineStopMode.Normal);
        ai?.Dispose();
    }

    //点亮迷雾
    public void Lighting()
    {
        if (CanControl)
        {
            // Only player-controlled units reveal grids, those Blow.GetDistance returns for 0 to
            // the Vision property.
            foreach (var item in Blow.GetDistance(0, (int)Cha.GetProperty(e_GameProperty.Vision)))
            {
                if (!item.Visible)
                { 
                    item.Visible = true;
                }
            }
        }
    }

    public XY<int, int> Position
    {
        get
        {
            // Requires Blow; a unit off the board has no position.
            return new XY<int, int>(this.Blow.pos.x,this.Blow.pos.y);
        }
        set
        {
        }
    }

    public bool Smooth
    {
        get
        {
            if (this.Cha.IsDead)
            {
                return true;
            }
            return false;
        }
        set
        {
        }
    }



    public void Init(Character cha)
    {
        this.cha = cha;
        // The stored hero's HP is copied into the battle character before its states are cleared.
        if (cha.storeHero != null)
        {
            cha.SetProperty(e_GameProperty.CurrentHp, cha.storeHero.currentHp);
        }
        cha.stateContainer.Clear();
        if (cha.habitContainer != null)
        {
            // The habit state refresh waits one frame.
            SuperTimer.CoroutineStart(HabitInit(), null, null);
        }
        int c = cha.config.ClassMark;
        // Only the marker at the ClassMark index is shown; an index outside the array hides all of
        // them.
        for (int i = 0; i < classMark.Length; i++)
        {
            classMark[i].SetActive(i == c);
        }
        foreach (var item in cha.ActiveSkills)
        {
            item.CurrentCd = 0;
            if (!string.IsNullOrEmpty(item.config.mark))
            {
                // An "[auto]" mark reuses the sprite from the Image on the skill's icon prefab;
                // any other value names a prefab that is added as a GameObject mark.
                if (item.config.mark == "[auto]")
                {
                    mark.Add(SuperResource.GetObject<GameObject>(item.config.icon).GetComponent<UnityEngine.UI.Image>().sprite);
                }
                else
                {
                    mark.Add(SuperResource.GetObject<GameObject>(item.config.mark));
                }
            }
        }
        cha.PassiveSkills.ForEach(p => { p.OnCreate(); });
        ai = new Ai(cha, cha.config.Ai);
        hpDisplayWithSpriteRenderer.Init(cha);
    }
    public void AiReset(LegendWarProConfigCenter.c_Ai ai)
    {
        // The old Ai is disposed before replacement, so Init must already have created one.
        this.ai.Dispose();
        this.ai = new Ai(cha, ai);
    }
    IEnumerator HabitInit()
    {
        yield return SuperTimer.WaitFrame(1);
        cha.habitContainer.RefreshHabitState();
        yield break;
    }
    public void SetFace(string face)
    {
        // Swaps the visual child, reparents under the stage's character container and registers
        // the unit in units.
        spritePos.Clear();
        SuperResource.GetInstance(face).transform.SetParentReset(spritePos);
        transform.SetParent(Stage.Instance.characterPos);
        units.Add(this);
    }
    public void SetBorad(int index)
    {
        boardIndex = index;
        // Only the border at index is active, as with class markers.
        for (int i = 0; i < borders.Length; i++)
        {
            borders[i].SetActive(i == index);
        }
    }
    public IEnumerator Move(StageGrid moveGrid, ActiveSkill skill = null, StageGrid skillTar = null)
    {
        // Locks clicks and clears range displays, then runs the Moving chain until it clears
        // moving; a living player unit gets its move range back two frames after unlocking.
        moveInf = MoveInf.Moving;
        Cancel();
        ClickLimit.AddLock(this, 1);
        moving = true;
        SuperTimer.CoroutineStart(Moving(moveGrid, skill, skillTar), null, null);
        yield return SuperTimer.WaitUntil(o => !moving);
        ClickLimit.UnLock(this);
        if (CanControl && !Cha.IsDead)
        {
            yield return SuperTimer.WaitFrame(2);
            ShowMoveRange();
        }
        // Gone is posted however the move ended; moveInf says whether it was Done, Block or
        // UseSkill.
        SuperTimer.PostMsg(MSG_Character.Gone, this);
        yield break;
    }


    /// <summary>
    /// Each call handles one step and is restarted from the tween callback, so the path is
    /// recomputed from the new grid every step.
    /// </summary>
    private IEnumerator Moving(StageGrid moveTarget, ActiveSkill skill, StageGrid skillTarget)
    {
        if (Cha.IsDead)
        {
            moveInf = MoveInf.Done;
            moving = false;
            yield break;
        }
        // A skill that is legal from the current grid is cast before any step, so walking ends as
        // soon as the target is in reach.
        if (skill != null && skill.CheckSkillLegitimacy(skillTarget))
        {
            yield return Skilling(skill, skillTarget);
            moving = false;
            yield break;
        }

        var queue = GetPath(moveTarget);
        // The chain ends when no path remains or AP is below one step's MoveCost.
        if (queue.Count <= 0 || Cha.GetProperty(e_GameProperty.CurrentAp) < Cha.GetProperty(e_GameProperty.MoveCost))
        {
            moveInf = MoveInf.Done;
            moving = false;
            yield break;
        }
        var point = queue.Dequeue();
        StageGrid next = Stage.Instance.grids[point.x, point.y];
        // Uses the raw canControl field: a player unit stepping into a fog grid reveals it and
        // stops there if the revealed grid is impassable.
        if (canControl && !next.Visible)
        {
            next.Visible = true;
            if (!next.Smooth)
            {
                moveInf = MoveInf.Block;
                moving = false;
                yield break;
            }
        }
        // Bumping into a blocked grid still applies the step's AP change; an Ai unit with a skill
        // then tries that skill on the blocking grid, falling back to its normal skill.
        if ((!next.Smooth || next.node.blockLevelFun() < 0))
        {
            Cha.SetProperty(e_GameProperty.CurrentAp, -Cha.GetProperty(e_GameProperty.MoveCost), true);
            //如果有技能并且格子上发生了阻挡,尝试攻击
            if (!canControl && skill != null)
            {
                if (skill.CheckSkillLegitimacy(next))
                {
                    yield return Skilling(skill, next);
                }
                else if (Cha.NomalSkill.CheckSkillLegitimacy(next))
                {
                    yield return Skilling(Cha.NomalSkill, next);
                }
            }
            moveInf = MoveInf.Block;
            moving = false;
            yield break;
        }
        // The callback assigns Blow, which runs the grid enter logic, applies the AP change and
        // starts the next step.
        MoveArgs args = MoveArgs.Create(transform, next.transform.position, MoveSpeed);
        args.Move();
        args.callback = (t) =>//结束
        {
            Blow = next;
            Cha.SetProperty(e_GameProperty.CurrentAp, -Cha.GetProperty(e_GameProperty.MoveCost), true);
            SuperTimer.CoroutineStart(Moving(moveTarget, skill, skillTarget), null, null);
            return;
        };

        yield break;
    }
    /// <summary>
    /// 初始化路径
    /// </summary>
    private Queue<XY<int, int>> GetPath(StageGrid moveTarget)
    {
        // FindPathType is a static on StageGrid, so it is set before every search. ForceGetPath on
        // a non-blocked target applies only for this search and is reset right after.
        StageGrid.FindPathType = (byte)(CanControl ? 3 : 0);
        if (!moveTarget.IsBlock)
        {
            moveTarget.ForceGetPath = true;
        }
        var path = AStarManager.GetPath(Blow.node, moveTarget.node);
        moveTarget.ForceGetPath = false;
        Queue<XY<int, int>> queue = new Queue<XY<int, int>>();
        if (path != null)
        {
            // The first path node is the current grid, so it is dropped; a null path leaves the
            // queue empty, which Moving treats as done.
            path.RemoveAt(0);
            foreach (var item in path)
            {
                var grid = item.GetComponent<StageGrid>();
                queue.Enqueue(grid.pos);
            }
        }
        return queue;
    }

    private IEnumerator Skilling(ActiveSkill skill, StageGrid target)
    {
        moveInf = MoveInf.UseSkill;
        yield return skill.Execute(target);
        yield break;
    }

    //执行近战动画
    public IEnumerator PlayMelee(int dir)
    {
        // Only directions 1 to 4 play, each using meleeEffectPos[dir - 1] and waiting for the Done
        // message from this unit's animator; any other value returns at once.
        if (dir == 1
                 || dir == 2
                 || dir == 3
                 || dir == 4)
        {
            SuperResource.GetInstance("MeleeEffect").transform.SetParentReset(meleeEffectPos[dir - 1].transform);
            animator.SetInteger("dir", dir);
            yield return SuperTimer.WaitMsg(MSG_Animate.Done, o => (Animator)o == animator);
        }
        yield break;
    }

    public bool Intro { get { return animator.GetBool("intro"); } }
    public void PlayIntro()
    {
        animator.SetBool("intro", true);
        MessengerBulider.Post<Character>(MSG_Character.Intro, Cha, MessengerMode.DONT_REQUIRE_LISTENER);
    }

    public bool Outro { get { return animator.GetBool("outro"); } }
    public void PlayOutro()
    {
        animator.SetBool("outro", true);
        // The unit leaves the registry and its grid at once; the Outro message and destruction
        // follow 0.4 seconds later.
        units.Remove(this);
        Blow = null;
        SuperTimer.SetTimer(() =>
        {
            MessengerBulider.Post<Character>(MSG_Character.Outro, Cha, MessengerMode.DONT_REQUIRE_LISTENER);
            Destroy(gameObject);
        }, 0.4f);
        Cha.Outro();
    }

    readonly List<StageGrid> moveGrids = new List<StageGrid>();
    readonly List<StageGrid> carryGrids = new List<StageGrid>(); 
    public void ShowMoveRange()
    {
        Cancel();
        if (Cha.IsDead || Blow == null)
        {
            return;
        }
        usingSkill = null;
        targetGrid = null;
        GameObject go = SuperResource.GetInstance("CarryMasker");
        go.transform.SetParentReset(Blow.transform);
        movingMasker = go.GetComponent<CarryMasker>();
        // Steps are whole moves the current AP pays for: 7 AP with MoveCost 2 gives (int)3.5 = 3.
        movingMasker.Pervasion(
            (int)(Cha.GetProperty(e_GameProperty.CurrentAp) / Cha.GetProperty(e_GameProperty.MoveCost)), Blow, out List<StageGrid> gridList);
        moveGrids.AddRange(gridList);
    }
    public void AutoRange()
    {
        Cancel();
        if (Cha.IsDead || Blow == null)
        {
            return;
        }
        usingSkill = null;
        targetGrid = null;
        GameObject go = SuperResource.GetInstance("CarryMasker");
        go.transform.SetParentReset(Blow.transform);
        movingMasker = go.GetComponent<CarryMasker>();
        // Unlike the other range methods, this fills neither moveGrids nor carryGrids, so clicks
        // on its display neither move nor attack.
        movingMasker.AutoPervasion(cha);
    }
    public void ShowAttRange()
    {
        Cancel();
        if (Cha.IsDead || Blow == null)
        {
            return;
        }
        GameObject go = SuperResource.GetInstance("CarryMasker");
        go.transform.SetParentReset(Blow.transform);
        movingMasker = go.GetComponent<CarryMasker>();
        // AP is reserved for the normal skill first: 7 AP, ApCost 3 and MoveCost 2 give (7 - 3) /
        // 2 = 2 steps.
        int moveGirdNum = (int)((Cha.GetProperty(e_GameProperty.CurrentAp) - Cha.NomalSkill.ApCost)
                            / Cha.GetProperty(e_GameProperty.MoveCost));
        movingMasker.Pervasion(
            moveGirdNum,
            Cha.NomalSkill,
            out List<StageGrid> moveGridList,
            out List<StageGrid> carryGridList);
        moveGrids.AddRange(moveGridList);
        carryGrids.AddRange(carryGridList);
        usingSkill = Cha.NomalSkill;
        HpForecast(carryGrids, usingSkill);
    }

    public void ShowCarry(ActiveSkill skill)
    {
        Cancel();
        if (Cha.IsDead || Blow == null)
        {
            return;
        }
        GameObject go = SuperResource.GetInstance("CarryMasker");
        go.transform.SetParentReset(Blow.transform);
        carryMasker = go.GetComponent<CarryMasker>();
        // Zero steps, so targets are taken from the current grid only. Legal targets are
        // highlighted, passing true when the skill does not target enemies.
        carryMasker.Pervasion(0, skill, out List<StageGrid> gridsList, out List<StageGrid> carryList);
        moveGrids.AddRange(gridsList);
        carryGrids.AddRange(carryList);
        usingSkill = skill;
        HpForecast(carryGrids, usingSkill);
        foreach (var item in carryGrids)
        {
            //带亮颜色
            if (usingSkill.CheckSkillLegitimacy(item))
            {
                item.SetHighLight(!usingSkill.config.target_select.HasFlag(e_TargetSelect.Enemy));
            }
        }
        SkillState = true;
    }
    private CarryMasker movingMasker;
    private CarryMasker carryMasker;
    public void Cancel()
    {
        // Tears down both maskers, ends HP previews on targeted characters and empties both lists;
        // every range method calls this first, so displays never stack.
        if (movingMasker != null)
        {
            movingMasker.Stop(true, false);
            movingMasker = null;
        }
        if (carryMasker != null)
        {
            carryMasker.Stop(true, false);
            carryMasker = null;
        }
        foreach (var item in carryGrids)
        {
            item.Character?.Unit.hpDisplayWithSpriteRenderer.Stop();
            item.HideHighLight();
        }

        moveGrids.Clear();
        carryGrids.Clear();
        SkillState = false;
    }

    private ActiveSkill usingSkill;
    private StageGrid targetGrid;

    public void OnActiveLeftClick(StageGrid grid)
    {
        if (!CanControl)
        {
            return;
        }
        StageGrid.FindPathType = 3;
        //移动
        if (moveGrids.Contains(grid))
        {
            SuperTimer.CoroutineStart(Move(grid), this, null);
            Cancel();
        }
        //攻击
        else if (carryGrids.Contains(grid))
        {
            if (!usingSkill.CheckTargetTypeLegitimacy(grid))
            {
                return;
            }
            // Dark grids accept the skill only with the DarkGrid flag. Move with a skill lets
            // Moving cast at once if in reach, or walk toward the grid and retry each step.
            if (!grid.Visible && !usingSkill.config.target_select.HasFlag(e_TargetSelect.DarkGrid))
            {
                return;
            }
            targetGrid = grid;
            SuperTimer.CoroutineStart(Move(grid, usingSkill, targetGrid), this, null);
            Cancel();
        }
        //取消技能
        else if (usingSkill != null)
        {
            Cancel();
            ShowMoveRange();
        }
        usingSkill = null;
        targetGrid = null;
    }

    /// <summary>
    /// 伤害预估
    /// </summary>
    private void HpForecast(List<StageGrid> tars, ActiveSkill skill)
    {
        foreach (var item in tars)
        {
            Character tar = item.Character;
            if (tar != null)
            {
                float forecastValue = skill.ForecastHp(tar);
                // Changes under one HP are not previewed. The fraction adds the signed forecast:
                // 80 of 100 HP with a forecast of -30 gives 0.5.
                if (Math.Abs(forecastValue) < 1)
                {
                    continue;
                }
                float forecastPercnet = (tar.GetProperty(e_GameProperty.CurrentHp) + forecastValue) / tar.GetProperty(e_GameProperty.MaxHp);
                tar.Unit.hpDisplayWithSpriteRenderer.Expected(forecastPercnet);
            }
        }
    }
    public void UseSkill(ActiveSkill skill)
    {
        // Checks run in the order cooldown, global cooldown, AP, MP, PP, HP; the first failure
        // shows its tip and nothing else happens.
        if (skill.CurrentCd > 0)
        {
            Tip.Instance.Tips("tip_cd");
            return;
        }
        if (skill.Gcd)
        {
            Tip.Instance.Tips("tip_gcd");
            return;
        }
        if (!skill.CheckApCost())
        {
            Tip.Instance.Tips("tip_AP不足");
            return;
        }
        if (!skill.CheckMpCost())
        {
            Tip.Instance.Tips("tip_MP不足");
            return;
        }
        if (!skill.CheckPpCost())
        {
            Tip.Instance.Tips("tip_PP不足");
            return;
        }
        if (!skill.CheckHpCost())
        {
            Tip.Instance.Tips("tip_HP不足");
            return;
        }
        // Skills with several targets or a carry[1] of zero or less run at once, with
        // ShowMoveRange passed as the coroutine callback; the rest wait for a target chosen
        // through ShowCarry.
        if (skill.config.target_num > 1 || skill.config.carry[1] <= 0)
        {
            SuperTimer.CoroutineStart(skill.Execute(), this, ShowMoveRange);
            return;
        }
        ShowCarry(skill);
    }
}
