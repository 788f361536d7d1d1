/*
 * Tracks the next scheduled enemy attack against the day counter and animates a progress bar with
 * a moving enemy icon toward it. Awake registers the single instance, and Init hides the bar,
 * checks the current day and subscribes to day-pass messages so that CheckDaily runs again each
 * day. CheckDaily picks the first pending c_DaliyBattle entry, works out how many days the bar
 * spans and how many remain, and starts the Process coroutine. On or after the attack day it
 * snapshots hero data, and Process opens EnemyAttackPage. The Moving flag makes successive Process
 * runs wait for each other, and Dispose, reached from OnDestroy, removes the listener once.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using LegendWarProConfigCenter;

using UnityEngine;
using UnityEngine.UI;

using SuperUI;

/// <summary>
/// 敌人来袭脚本
/// </summary>
public class EnemyAttackProgress : MonoBehaviour, IDisposable
{
    /// <summary>
    /// Awake 设置单一实例
    /// </summary>
    private static EnemyAttackProgress _instance;

    /// <summary>
    /// Awake 设置单一实例Get
    /// </summary>
    /// <value></value>
    public static EnemyAttackProgress Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// 该属性服务于敌人来袭外壳
    /// </summary>
    /// <value></value>
    public bool Moving { get; private set; }



    /// <summary>
    /// 是否已经被回收
    /// </summary>
    private bool _isDisposed;

    /// <summary>
    /// 敌人来袭的外壳
    /// </summary>
    public GameObject contain;

    /// <summary>
    /// 敌人来袭的进度条
    /// </summary>
    public Image progressLine;

    /// <summary>
    /// 移动的图标
    /// </summary>
    public GameObject enemyIcon;

    /// <summary>
    /// 移动图标的图片（文字在此图片内
    /// </summary>
    public GameObject textContainer;

    /// <summary>
    /// 敌人来袭剩余几天的时间文字+颜色
    /// </summary>
    public Text text;

    /// <summary>
    /// 游戏初始化时调用
    /// </summary>
    void Awake()
    {
        // A second live instance destroys its own GameObject and leaves the registered one in
        // place.
        if (_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning("出现多个对象\nError@" + typeof(EnemyAttackProgress));
            GameObject.Destroy(this.gameObject);
            return;
        }

        _instance = GetComponent<EnemyAttackProgress>();
        Init();
    }

    /// <summary>
    /// 全面回收时调用
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        // Destructors runs only on the first call, whether that call comes from Dispose or from
        // the finalizer.
        if (!_isDisposed) Destructors();
        _isDisposed = true;
    }

    /// <summary>
    /// 全面回收
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        // Stops the finalizer from running again after an explicit dispose.
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// 销毁时回收（静态的消息生成器缓存持有本对象，析构函数不会执行）
    /// </summary>
    private void OnDestroy()
    {
        // Removes the day-pass listener when the GameObject is destroyed.
        Dispose();
    }

    /// <summary>
    /// 全面回收
    /// </summary>
    ~EnemyAttackProgress()
    {
        Dispose(false);
    }

    /// <summary>
    /// 初始化方法
    /// </summary>
    private void Init()
    {
        //默认隐藏进度条
        contain.SetActive(false);

        //目前的时间检测
        CheckDaily();

        //添加天数更新时的回调函数
        MessengerBulider builder = new MessengerBulider(this);
        // The day value passed in is ignored; CheckDaily reads Daily.Instance.Today itself.
        builder.AddListener<int>(MSG_Daily.DayPass, (d) =>
        {

            //日期更新时进行检测
            CheckDaily();

        }, 10);
    }

    /// <summary>
    /// 回收方法
    /// </summary>
    private void Destructors()
    {
        // Removes every listener registered with this object as owner.
        MessengerBulider.DisposeWith(this, MessengerMode.DONT_REQUIRE_LISTENER);
    }

    /// <summary>
    /// 检测日期，并根据具体情况进行协程组织
    /// </summary>
    private void CheckDaily()
    {
        int today = Daily.Instance.Today;

        // Takes the first entry whose day is today or later and whose id is at least the stored
        // clearance. For example, with today 7 and entries on days 5 and 10, clearance 0 selects
        // the day-10 entry.
        int index = SuperConfig.ConfigDataBase<c_DaliyBattle>.All.
        FindIndex(c => (c.day >= today) && c.id >= StoreManager.Instance.storeAttackData.clearance);

        //没有待进行的来袭时隐藏进度条
        if (index < 0)
        {
            contain.SetActive(false);
            return;
        }

        // The found position is passed to Get, and the code below reaches the previous entry
        // through config.id - 1.
        var config = SuperConfig.ConfigDataBase<c_DaliyBattle>.Get(index);

        //距离来袭超过最大进度天数时不显示进度条
        if (config.day - today > SuperConfig.ConfigDataBase<c_Parameters>.First.maximum_progress)
        {
            contain.SetActive(false);
            return;
        }

        // The interval is the number of days the bar represents: from the previous attack to this
        // one, or from day 0 for id 0. For example, a previous attack on day 10 and this one on
        // day 18 give 8, capped at maximum_progress.
        int interval;
        //第一次检测解决间隔问题
        if (config.id == 0)
        {
            interval = config.day;
        }
        else
        {
            interval = config.day - SuperConfig.ConfigDataBase<c_DaliyBattle>.Get(config.id - 1).day;
        }

        //强制截取间隔时间
        if (interval > SuperConfig.ConfigDataBase<c_Parameters>.First.maximum_progress)
        {
            interval = SuperConfig.ConfigDataBase<c_Parameters>.First.maximum_progress;
        }

        //检测天数
        int remaining = config.day - today;

        // Started even when remaining is 0 or less, so the icon reaches the end of the bar and
        // Process can open the page.
        SuperTimer.CoroutineStart(Process(interval, remaining, config));

        if (remaining <= 0)
        {
            // From the attack day on, heroes are snapshotted before the battle.
            CheckHeroData();
        }
    }

    /// <summary>
    /// 检测战斗前一周内英雄的状态，以用于重置英雄的hp
    /// </summary>
    private void CheckHeroData()
    {
        // isAttack makes the snapshot a one-time step: heroData is cleared and refilled with the
        // serialized stored data of every hero in StoreManager.heros, and then the flag and Change
        // are set.
        StoreUnitAttack store = StoreManager.Instance.storeAttackData;
        if (!store.isAttack)
        {
            store.heroData.Clear();
            foreach (Character character in StoreManager.Instance.heros)
            {
                store.heroData.Add(character.storeHero.Serialization());
            }

            store.isAttack = true;
            store.Change = true;
        }
    }

    /// <summary>
    /// 进度条移动时的按钮锁定判断，当前不锁定
    /// </summary>
    /// <returns></returns>
    private bool LockButton()
    {
        // Added to SuperUIBase.AlowFun while the bar moves and always returns false.
        return false;
    }

    /// <summary>
    /// 进度条移动协程
    /// </summary>
    private IEnumerator Process(int interval, int remaining, c_DaliyBattle config)
    {
        //上一次检测的移动结束后再移动，以免旧的天数最后显示
        yield return SuperTimer.WaitUntil(_ => !Moving);
        // Set only after the wait, so the icon finishes the previous day's movement before this
        // one starts.
        Moving = true;
        // LockButton stays registered only for the length of this coroutine and is removed at the
        // end.
        SuperUIBase.AlowFun += LockButton;
        //第一次启动首先将进度条出现
        if (contain.activeSelf == false)
        {
            //启动进度条
            contain.SetActive(true);
            //暂时禁用文字和图标
            progressLine.gameObject.SetActive(false);
            // On the first showing, the bar and the text are hidden and the bar is then faded in.
            textContainer.SetActive(false);
            //渐变出现进度条
            yield return ActiveProgressLine();
        }

        //移动进度条上图标，参数用于计算位置
        yield return MoveIcon(interval, remaining);

        // On the attack day, the sortie page opens with this config once the icon has arrived.
        if (remaining <= 0)
        {
            EnemyAttackPage.Instance.Init(config);
        }

        Moving = false;
        SuperUIBase.AlowFun -= LockButton;
    }

    /// <summary>
    /// 启动进度条，使其可现出
    /// </summary>
    /// <returns></returns>
    private IEnumerator ActiveProgressLine()
    {
        //启动进度条
        progressLine.gameObject.SetActive(true);
        //修改透明值
        progressLine.color = SuperTool.SetAlpha(progressLine.color, 0);

        float t = 0;
        float speed = 1;

        // Alpha rises by DeltaTime per frame at speed 1, so the fade takes about one second; the
        // last value set can slightly exceed 1.
        while (t < 1)
        {
            t += speed * SuperTimer.DeltaTime;

            progressLine.color = SuperTool.SetAlpha(progressLine.color, t);

            yield return SuperTimer.WaitFrame(1);
        }
    }

    /// <summary>
    /// 敌人头像移动过程方法
    /// </summary>
    /// <param name="interval"></param>
    /// <param name="remaining"></param>
    /// <returns></returns>
    private IEnumerator MoveIcon(int interval, int remaining)
    {
        // The bar width minus a 35-unit offset is split into interval steps, and the target is
        // width - remaining × step + 35. For example, a sizeDelta.x of 535 gives a width of 500;
        // with interval 10 each step is 50, so 4 days remaining gives 335 and 0 days gives 535.
        float width = progressLine.GetComponent<RectTransform>().sizeDelta.x - 35;
        float intervalWidth = width / interval;
        float targetX = width - remaining * intervalWidth + 35;

        RectTransform icon = enemyIcon.GetComponent<RectTransform>();
        RectTransform container = textContainer.GetComponent<RectTransform>();
        float x = icon.anchoredPosition.x;

        if (remaining <= 0)
        {
            //距离为0时不显示文字
            textContainer.SetActive(false);
        }

        float speed = 600;

        // The icon and text move only rightward, at 600 units per second, and are clamped to
        // targetX; if x is already at or past the target, nothing moves.
        while (x < targetX)
        {

            x += speed * SuperTimer.DeltaTime;
            if (x > targetX)
            {
                x = targetX;
            }

            icon.anchoredPosition = icon.anchoredPosition.SetX(x);
            container.anchoredPosition = container.anchoredPosition.SetX(x);

            yield return SuperTimer.WaitFrame(1);
        }

        // More than 5 days shows yellow; 5 or fewer shows red. The %n% placeholder is replaced
        // with the day count.
        if (remaining > 5)
        {
            //大于5天显示黄色文字
            text.text = "<color=yellow>" + c_Language._("text_来袭倒计时").Replace("%n%", remaining.ToString()) + "</color>";
        }
        else
        {
            //小于5天显示红色文字
            text.text = "<color=red>" + c_Language._("text_来袭倒计时").Replace("%n%", remaining.ToString()) + "</color>";
        }

        // The text is shown again only while days remain.
        if (!textContainer.activeSelf && remaining > 0)
        {
            //文字没出现且天数大于0时续出
            textContainer.SetActive(true);
        }
    }
}
