/*
 * Draws a unit's health with sprite renderers: the current-health bar, a blinking preview bar for
 * a coming gain or loss, and evenly spaced segment marks. Init binds the Character, and each frame
 * Update works out how much health one segment stands for, rebuilding the marks only when their
 * count changes. Expected compares a new health fraction with the bar's current width to choose
 * which preview to show, and Stop ends the blinking and hides both previews.
 */
using System.Collections;
using UnityEngine;
using LegendWarProConfigCenter;

public class HpDisplayWithSpriteRenderer : MonoBehaviour
{
    //显示生命值
    #region 条
    //关于生命值的三个条
    public SpriteRenderer hpBar;//当前生命值
    public SpriteRenderer plusBar;//将加生命的生命值
    public SpriteRenderer redusBar;//将减生命的生命值
    /// <summary>
    /// Full bar width, captured in Start; Expected measures every fraction against it, so Start
    /// must run before Expected is called.
    /// </summary>
    float maxLen;//生命的开始长度
    #endregion

    #region 小格子
    //小格子
    public Transform rasterPos;//小格子的根
    public GameObject raster;//小格子的实体
    #endregion

    //辅助交战的头像血量显示用
    public static int HelpAvgHp { get; set; }
    public static int EnemyControlLv { get; set; }

    //初始化
    private void Start()
    {
        maxLen = hpBar.size.x;//生命条的初始长度
        plusBar.enabled = false;
        redusBar.enabled = false;
    }
    Character cha;
    public void Init(Character cha)
    {
        this.cha = cha;
    }
    int lastRasterCount;
    const float Bound = 0.7619f;
    const int defalutPart = 4;
    private void Update()
    {
        if (cha == null || cha.IsDead)
            return;
        //处理小格子，应该补在什么地方
        int per;//血量取样得出的分割单位
        if (cha.CharacterCamp == CharacterCamp.Player)
        {
            // A player-camp unit that cannot be controlled is segmented like an enemy, from the
            // template looked up by EnemyControlLv.
            if (cha.Unit == null || cha.Unit.CanControl)
            {
                if (HelpAvgHp <= 0)
                    return;
                else
                    per = HelpAvgHp / defalutPart;
            }
            else
            {
                if (EnemyControlLv <= 0)
                    return;
                per = (int)(SuperConfig.ConfigDataBase<c_EnemyPropertyTemplate>.Get(EnemyControlLv).value[0] / defalutPart);
            }
        }
        else
        {
            if (EnemyControlLv <= 0)
                return;
            per = (int)(SuperConfig.ConfigDataBase<c_EnemyPropertyTemplate>.Get(EnemyControlLv).value[0] / defalutPart);
        }
        // Example: HelpAvgHp 400 gives per 100, so MaxHp 350 gives 3 segments, and the loop below
        // places 2 marks between them.
        int currentRasterCount = (int)(cha.GetProperty(e_GameProperty.MaxHp) / per);
        if (lastRasterCount != currentRasterCount)
        {
            lastRasterCount = currentRasterCount;
            SuperTool.Clear(rasterPos);
            // count - 1 marks split the bar into count equal parts; with 4 segments, marks sit at
            // Bound/4, 2*Bound/4 and 3*Bound/4, and none at the bar's end.
            for (int i = 0; i < lastRasterCount - 1; i++)
            {
                float offset = Bound / currentRasterCount * (i + 1);
                GameObject ras = Instantiate(raster);
                SuperTool.SetParentLocal(ras.transform, rasterPos);
                ras.transform.localPosition = SuperTool.SetX(ras.transform.localPosition, offset);
                ras.SetActive(true);
            }
        }
    }
    //要怎么接受生命衰退的提示
    public void Expected(float percnet)
    {
        // Current fraction of the full width; a request within 0.001 of it is ignored.
        float curPercent = hpBar.size.x / maxLen;
        if (System.Math.Abs(percnet - curPercent) < 0.001)
            return;
        // The last preview and its blink end before this one starts.
        Stop();
        // A drop sizes the reduce bar to the new fraction and blinks the current bar; a rise sizes
        // the plus bar to the new fraction, capped at 1, and blinks the plus bar.
        if (curPercent > percnet)
        {
            float x = maxLen * percnet;
            if (x < 0)
                x = 0;
            redusBar.size = SuperTool.SetX(redusBar.size, x);
            redusBar.enabled = true;
            // The coroutine is tied to this gameObject, so Stop can end it through
            // SuperTimer.CoroutineStop.
            SuperTimer.CoroutineStart(Breath(hpBar), gameObject);
        }
        else
        {
            if (percnet > 1f)
                percnet = 1;
            plusBar.size = SuperTool.SetX(plusBar.size, maxLen * percnet);
            plusBar.enabled = true;
            SuperTimer.CoroutineStart(Breath(plusBar), gameObject);
        }
    }
    /// <summary>
    /// Swings alpha between 0 and 1 at speed units per second, reversing at each end; at the
    /// default 3, one fade takes about a third of a second. It never finishes by itself.
    /// </summary>
    IEnumerator Breath(SpriteRenderer renderer, float speed = 3f)
    {
        float alpha = 1f;
        float changeSpeed = -speed;
        while (true)
        {
            alpha += changeSpeed * SuperTimer.DeltaTime;
            if (alpha < 0)
            {
                alpha = 0;
                changeSpeed *= -1;
            }
            else if (alpha > 1f)
            {
                alpha = 1f;
                changeSpeed *= -1;
            }
            renderer.color = SuperTool.SetW(renderer.color, alpha);
            yield return SuperTimer.WaitFrame();
        }
    }
    /// <summary>
    /// 条结束的时候，加和减的条该什么时候消失
    /// </summary>
    public void Stop()
    {
        SuperTimer.CoroutineStop(gameObject);
        plusBar.enabled = false;
        redusBar.enabled = false;
        // Restores full alpha because Breath may have left the health bar partly faded.
        hpBar.color = SuperTool.SetW(hpBar.color, 1f);
    }
}
