/*
 * Implements a recruitable hero box in the hall. Init fills the portrait, class, name and level
 * from the stored hero and its config, registers the box in a static list, and keeps an onBuy
 * callback. OnClick selects only this box among the registered ones and sets the static Selected,
 * which posts HeroBoxSelect. Update eases the Animator's "Blend" toward 1 or 0 and refreshes the
 * level text. OnBuy runs the callback and, on success, marks the box sold and clears the
 * selection.
 */
using System;
using System.Collections.Generic;

using LegendWarProConfigCenter;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 大厅场景中玩家可点击的英雄框
/// </summary>
public class HeroBoxInHall : MonoBehaviour
{
    /// <summary>
    /// 当前被点击的大厅场景中玩家可点击的英雄框
    /// </summary>
    private static HeroBoxInHall selected;

    /// <summary>
    /// 当前被点击的大厅场景中玩家可点击的英雄框
    /// 不在City场景时一律返回null
    /// </summary>
    public static HeroBoxInHall Selected
    {
        get
        {
            // Depends on the current game state's name; the stored field is kept but hidden
            // outside City.
            if (GameDispatcher.Instance.Current.Name != "City")
            {
                return null;
            }

            return selected;
        }
        set
        {
            // Assigning the same value posts nothing, so clicking the selected box again sends no
            // new message.
            if (selected == value)
            {
                return;
            }

            selected = value;
            //发送当前被点击框改变的信息，主要用于大厅界面的回调
            MessengerBulider.Post(MSG_BuildingPage.HeroBoxSelect, value);
        }
    }

    /// <summary>
    /// 全部已初始化的英雄框
    /// </summary>
    private static readonly List<HeroBoxInHall> all = new List<HeroBoxInHall>();

    /// <summary>
    /// 玩家头像的图片，Init方法中进行初始化
    /// </summary>
    public Image head;

    /// <summary>
    /// 英雄的职业名，Init方法中进行初始化
    /// </summary>
    public Text heroClass;

    /// <summary>
    /// 英雄名，Init方法中进行初始化
    /// </summary>
    public Text heroName;

    /// <summary>
    /// 英雄等级
    /// </summary>
    public Text heroLevel;

    /// <summary>
    /// 英雄被招募后显示的标记
    /// </summary>
    public GameObject soldObj;

    /// <summary>
    /// 用于记录sold状态
    /// </summary>
    private bool sold;

    /// <summary>
    /// 是否已被招募，设置时同步显示soldObj
    /// </summary>
    public bool Sold
    {
        get { return sold; }
        set
        {
            sold = value;
            // The sold marker always follows the flag.
            soldObj.SetActive(sold);
        }
    }

    /// <summary>
    /// 英雄被选中的状态，用于显示attackAni
    /// 选中的框将被设置为true，其余设置为false，均在选中的框的OnClick方法中进行设置
    /// </summary>
    private bool select;

    /// <summary>
    /// 状态更改时的过渡插值
    /// </summary>
    private float lerp;

    /// <summary>
    /// Attack动画控制器，选中了后会将其Blend调至1，否则调为0，用于控制动画的显示和关闭
    /// </summary>
    /// <returns></returns>
    private Animator animator;

    /// <summary>
    /// 招募时执行的方法，返回一个bool表示
    /// 失败时 = false
    /// 成功时 = true，随后会被转为Selected赋值为null，Sold赋值为true
    /// </summary>
    private Func<bool> onBuy;

    /// <summary>
    /// 对应待招募英雄角色
    /// </summary>
    public Character character;

    /// <summary>
    /// 对应待招募英雄的存储单位
    /// </summary>
    public StoreHero storeHero;

    /// <summary>
    /// 选中动画的过渡速度
    /// </summary>
    private float speed = 10;

    /// <summary>
    /// 用传入的英雄存储数据为英雄名、英雄头像图片、英雄等级赋值
    /// </summary>
    /// <param name="storeHero"></param>
    public void Init(StoreHero storeHero, Func<bool> onBuy = null)
    {
        this.storeHero = storeHero;
        var player = SuperConfig.ConfigDataBase<c_PlayerUnit>.Get(storeHero.configKey);

        this.onBuy = onBuy;
        head.sprite = SuperResource.GetObject<GameObject>(player.face).GetComponent<SpriteRenderer>().sprite;
        heroClass.text = player.class_name.ToString();
        heroName.text = storeHero.heroName;
        heroLevel.text = c_Language._("text_hero_lv").Replace("%n%", storeHero.level.ToString());
        // Every Init resets the box to unsold.
        Sold = false;

        all.Add(this);
        animator = GetComponent<Animator>();
    }

    public void Init(Character hero, Func<bool> onBuy = null)
    {
        character = hero;
        Init(hero.storeHero, onBuy);
    }

    /// <summary>
    /// 基础的Update方法
    /// 如果该英雄处于被选中状态，lerp逐渐趋向1，将Attack动画控制器的Blend调大（动画播放）
    /// 如果该英雄处于未被点击状态，lerp逐渐趋向0，将Attack动画控制器的Blend调小（关闭动画）
    /// 当该英雄存在storeHero时任一时刻均进行对应等级信息刷新
    /// </summary>
    void Update()
    {
        if (select)
        {
            // Moves lerp a fraction speed × DeltaTime of the remaining gap each frame; at a
            // DeltaTime of 0.02 that is 20% per frame.
            lerp = Mathf.Lerp(lerp, 1, speed * SuperTimer.DeltaTime);
        }
        else
        {
            lerp = Mathf.Lerp(lerp, 0, speed * SuperTimer.DeltaTime);
        }

        animator.SetFloat("Blend", lerp);

        if (storeHero != null)
        {
            // Rebuilt every frame, so level changes on the stored hero show without a new Init.
            heroLevel.text = c_Language._("text_hero_lv").Replace("%n%", storeHero.level.ToString());
        }
    }

    /// <summary>
    /// 回收是将自身从集合中移除
    /// </summary>
    void OnDisable()
    {
        all.Remove(this);
    }

    /// <summary>
    /// 直接为 selected 赋值为自身
    /// </summary>
    public void OnClick()
    {
        // Sold boxes ignore clicks.
        if (Sold)
        {
            return;
        }

        foreach (HeroBoxInHall box in all)
        {
            // Every registered box gets select = false except this one.
            box.select = box == this;
        }

        Selected = this;
    }

    /// <summary>
    /// 点击“应征入伍”会执行这个方法（它默认配置为招募，但可以替换成其他方法）
    /// 如果返回true代表当前框已经卖出，其属性设置为没有选中，直接将 Selected 对象设置为null
    /// </summary>
    public void OnBuy()
    {
        // On success, setting Selected to null also posts HeroBoxSelect with null, which resets
        // the hall's panels.
        if (onBuy.Invoke())
        {
            Sold = true;
            select = false;
            Selected = null;
        }
    }
}
