/*
 * Lazily created singleton that turns grid clicks and keyboard keys into battle actions. Init
 * subscribes to grid click messages and registers Update with SuperTimer, and Dispose removes
 * both. A left click on another visible unit enters a range-view state that shows that unit's
 * range, and the next click or key leaves it. Update polls the keys once per frame and hands a key
 * name to KeyDown, which acts only when counter has reached ClickFrameLimit and no blocking panel
 * is open.
 */
using System;
using UnityEngine;

public class KeyBoard : IDisposable
{
    /// <summary>
    /// Frames since the last key action; Update raises it by one per frame up to ClickFrameLimit,
    /// and KeyDown ignores keys until it gets there.
    /// </summary>
    private int counter;
    private int ClickFrameLimit = 15;
    private static KeyBoard _instance;
    public static KeyBoard Instance
    {
        get { return _instance ?? (_instance = new KeyBoard()); }
    }
    protected KeyBoard()
    {
        // Throws if an instance already exists, so once Instance has built one, any further
        // construction fails.
        if (null != _instance)
        {
            throw new ArgumentException(string.Format("单利模式不能使用new，使用Instance访问唯一对象\nError@{0}", typeof(KeyBoard)));
        }
    }

    #region IDisposable接口
    bool _isDisposed = false;
    protected virtual void Dispose(bool disposing)
    {
        // _isDisposed ensures the unsubscriptions happen only once, even if both Dispose and the
        // finalizer run.
        if (!_isDisposed)
        {
            MessengerBulider.DisposeWith(this);
            SuperTimer.LogoutUpdate(Update);
        }
        _isDisposed = true;
    }
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    ~KeyBoard()
    {
        Dispose(false);
    }
    #endregion
    #region 初始
    public void Init()
    {
        MessengerBulider mb = new MessengerBulider(this);
        mb.AddListener<StageGrid>(MSG_Grid.LeftClick, (grid) =>
        {
            if (!showRange)
            {
                // Range view needs a visible grid holding a unit, no skill being aimed, and a unit
                // other than the current one; anything else goes to the current unit as a normal
                // click.
                if (grid.Visible && grid.CharacterUnit != null && !CharacterUnit.SkillState && grid.CharacterUnit != CharacterUnit.CurrentUnit)
                {
                    lastRangeUnit = grid.CharacterUnit;
                    lastRangeUnit.AutoRange();
                    showRange = true;
                    // Clears the current unit's display so that only the viewed unit's range
                    // remains.
                    if (CharacterUnit.CurrentUnit != null)
                        CharacterUnit.CurrentUnit.Cancel();
                }
                else if (CharacterUnit.CurrentUnit != null)
                    CharacterUnit.CurrentUnit.OnActiveLeftClick(grid);
            }
            else
                Cancel();
        });
        mb.AddListener<StageGrid>(MSG_Grid.RightClick, GridRightClickOrLongPress);
        mb.AddListener<StageGrid>(MSG_Grid.LongPress, GridRightClickOrLongPress);
        SuperTimer.RegisterUpdate(Update);
    }
    #endregion


    /// <summary>
    /// True while clicks are locked or any dialogue, tip, notice, settlement or settings panel is
    /// showing; KeyDown drops every key while it is true.
    /// </summary>
    public static bool NotAlowClick()
    {
        return  !ClickLimit.AlowClick || DynamicTip.Instance.Show
            || DialogueManager.Instance.IsShow || SimpleInform.Instance.Display
            || Settlement.Instance.IsShow || BattleSetting.Instance.IsShow;
    }

    #region 按键
    //是否进入了范围查看的状态
    bool showRange;
    /// <summary>
    /// Kept so that Cancel can clear the display of the unit that was being viewed.
    /// </summary>
    CharacterUnit lastRangeUnit;//上一个查阅的单位，因为无法确认是否在查阅的时候有其他活动
    /// <summary>
    /// 解除查看范围的状态
    /// </summary>
    public void Cancel(bool showMoveRange = true)
    {
        if (showRange)
        {
            showRange = false;
            if (lastRangeUnit != null)
                lastRangeUnit.Cancel();
            if (CharacterUnit.CurrentUnit != null &&showMoveRange)
                CharacterUnit.CurrentUnit.ShowMoveRange();
        }
    }
    //按键响应
    /// <summary>
    /// 键盘短按方法，可用于非unicode字符
    /// <para>可用快捷键，数字1、2、3……</para>
    /// </summary>
    /// <param name="kc"></param>
    private void KeyDown(string kc)
    {
        // Range view is left on every key, even when the key is then ignored below.
        Cancel();
        if(SkillManager.Instance != null && !NotAlowClick() && counter >= ClickFrameLimit)
        {
            switch (kc)
            {
                case "ESC":
                    if (CharacterUnit.CurrentUnit != null)
                    {
                        CharacterUnit.CurrentUnit.ShowMoveRange();
                        // Resetting to 0 means the next key needs another 15 frames.
                        if (counter > 0)
                            counter = 0;
                    }
                    break;
                case "Space":
                    if (CharacterUnit.CurrentUnit != null)
                    {
                        if (CharacterUnit.CurrentUnit.CanControl)
                            CharacterUnit.CurrentUnit.Cha.End();
                        //保证刚点击的时候不会快捷开启！目前先暂时防止出问题
                        counter = -10;
                    }
                    break;
                default:
                    //数字
                    int num;
                    // Only digit keys parse, so "0" is passed on as 0; Q, W, E, R and Enter fail
                    // to parse and only reset counter.
                    if (int.TryParse(kc, out num))
                    {
                        Cancel(false);
                        SkillManager.Instance.OnShortKey(num);
                    }
                    if (counter > 0)
                        counter = 0;
                    break;
            }
        }
    }
    /// <summary>
    /// The on-screen button goes through the same gating as the keyboard space key.
    /// </summary>
    public void OnSpaceButton()
    {
        KeyDown("Space");
    }
    /// <summary>
    /// Right click and long press both show the info panel for the unit on the grid, and do nothing
    /// on an empty grid.
    /// </summary>
    private void GridRightClickOrLongPress(StageGrid grid)
    {
        CharacterUnit cu = grid.CharacterUnit;
        if (cu != null)
            UnitInf.Instance.Set(cu.Cha);
    }
    /// <summary>
    /// 按键检测
    /// </summary>
    bool Update()
    {
        if (counter < ClickFrameLimit)
            counter++;
        string key;
        // An else-if chain, so at most one key is handled per frame and the earliest key in this
        // order wins.
        if (Input.GetKeyDown("1"))
            key = "1";
        else if (Input.GetKeyDown("2"))
            key = "2";
        else if (Input.GetKeyDown("3"))
            key = "3";
        else if (Input.GetKeyDown("4"))
            key = "4";
        else if (Input.GetKeyDown("5"))
            key = "5";
        else if (Input.GetKeyDown("6"))
            key = "6";
        else if (Input.GetKeyDown("7"))
            key = "7";
        else if (Input.GetKeyDown("8"))
            key = "8";
        else if (Input.GetKeyDown("9"))
            key = "9";
        else if (Input.GetKeyDown("0"))
            key = "0";
        else if (Input.GetKeyDown(KeyCode.Escape))
            key = "ESC";
        else if (Input.GetKeyDown(KeyCode.Q))
            key = "Q";
        else if (Input.GetKeyDown(KeyCode.W))
            key = "W";
        else if (Input.GetKeyDown(KeyCode.E))
            key = "E";
        else if (Input.GetKeyDown(KeyCode.R))
            key = "R";
        else if (Input.GetKeyDown(KeyCode.Space))
            key = "Space";
        else if(Input.GetKeyDown(KeyCode.KeypadEnter))
            key = "Enter";
        else
            key = null;
        if (!string.IsNullOrEmpty(key))
            KeyDown(key);
        return false;
    }
    #endregion
}
