/*
 * Shows one hero in a bottom roster card: portrait, class, name, level, HP and MP bars, a status
 * badge and a marker for learnable talents. Every live card sits in a shared static list. Init
 * must run before the first Update, because Update reads the character and, when Init got a toggle
 * group, also the trigger and animator. With a group, the card clears the character's states,
 * re-initialises its properties, hides the badge and marker, and eases an animator blend toward
 * the toggle's on or off state. Without one, it shows therapy or away-on-expedition text.
 * SortCompear orders cards by the sort type stored in the saved game data.
 */
using LegendWarProConfigCenter;
using SuperConfig;
using SuperUI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

//队员装备信息展示
public class HeroBoxBottom : MonoBehaviour, ISupperLayoutComparer
{
    /// <summary>
    /// Each card adds itself in Awake and removes itself in OnDestroy, so the list tracks cards
    /// between those two calls.
    /// </summary>
    public static List<HeroBoxBottom> All = new List<HeroBoxBottom>();
    private void Awake()
    {
        All.Add(this);

    }
    private void OnDestroy()
    {
        All.Remove(this);
    }
    public Image headIcon;
    public Text heroClass;
    public Text heroName;
    public Text heroLv;
    public ProgressBar hpBar;
    public ProgressBar mpBar;
    public SoulBlocker soulBlocker;
    public HabitPlayer habitPlayer;
    public GameObject skillMark;

    public GameObject stateIndicator;
    public Text stateIndicatorText;

    StoreHero storeHero;
    Animator ani;
    bool inExplore;
    /// <summary>
    /// Easing rate for the blend in Update, shared by all cards: at 5 and a frame delta of 0.02,
    /// each frame closes 10% of the remaining gap.
    /// </summary>
    static float Speed = 5;
    /// <summary>
    /// Current animator blend value, moved toward 1 while the toggle is on and toward 0 while it is
    /// off.
    /// </summary>
    float lerp;
    SuperTrigger trigger;
    Character cha;
    /// <summary>
    /// A null group gives a display-only roster card. A non-null group gives a selectable card
    /// whose trigger is registered with that group. The MP bar is shown only when the character's
    /// max MP is above zero.
    /// </summary>
    public void Init(Character cha,SuperToggleGroup group = null)
    {
        this.cha = cha;
        this.storeHero = cha.storeHero;
        c_PlayerUnit player = ConfigDataBase<c_PlayerUnit>.Get(storeHero.configKey);
        headIcon.sprite = SuperResource.GetObject<GameObject>(player.face).GetComponent<SpriteRenderer>().sprite;
        heroClass.text = player.class_name.ToString();
        heroName.text = storeHero.heroName;
        heroLv.text = c_Language._("text_hero_lv").Replace("%n%", this.cha.Level.ToString());
        ani = GetComponent<Animator>();
        // This flag decides which branch Update takes for the card's whole life.
        this.inExplore = group != null;
        hpBar.gameObject.SetActive(true);
        mpBar.gameObject.SetActive(cha.GetProperty(e_GameProperty.MaxMp, true) > 0);
        if (group != null)
        {
             
            this.trigger = GetComponent<SuperTrigger>();
            trigger.group = group;
            // In the selectable mode, states are cleared and habit states refreshed before
            // PropertyInit, so properties are rebuilt from that reset state.
            this.cha.stateContainer.Clear();
            this.cha.habitContainer.RefreshHabitState();
            cha.PropertyInit();
        } 
        soulBlocker.Init(ConfigDataBase<c_SoulBlock>.Get(storeHero.storeBlocker.soulBlockConfigKey));
        habitPlayer.SetContainer(cha.habitContainer);
        // The talent marker is computed last, after any property re-initialisation above.
        RefreshSkillMark ();
    }

    /// <summary>
    /// 刷新技能标识
    /// </summary>
    public void RefreshSkillMark()
    {
        if (cha == null)
        {
            skillMark.SetActive(false);
            return;
        }
        int totalSpirit = (int)cha.GetProperty(e_GameProperty.Spirit, true);
        int totalVigor = (int)cha.GetProperty(e_GameProperty.Vigor, true);
        int totalSoul = (int)cha.GetProperty(e_GameProperty.Soul, true);
        int costSpirit = 0;
        int costVigor = 0;
        int costSoul = 0;
        c_SkillTree st = cha.config.GetPlayer().skill_tree;
        StoreHero h = cha.storeHero;
        for (int i = 0; i < st.skills.Count; i++)
        {
            // Pads the saved talent flags with false up to the skill count and marks the hero as
            // changed, because the second loop indexes activeTalent[i] for every skill.
            if (i >= h.activeTalent.Count)
            {
                h.activeTalent.Add(false);
                h.Change = true;
            }
            if (h.activeTalent[i])
            {
                costSpirit += st.cost[i][0];
                costVigor += st.cost[i][1];
                costSoul += st.cost[i][2];
            }
        } 
        // Remaining points can go negative, and then no talent with a positive cost in that column
        // can fit.
        int[] remainSkillPoints = new int[] { totalSpirit - costSpirit, totalVigor - costVigor, totalSoul - costSoul };
        bool canLearn = false;
        for (int i = 0; i < st.skills.Count; i++)
        {
            // A talent already learned is no longer to be learned.
            if (h.activeTalent[i])
                continue;
            List<int> cost = st.cost[i];
            if (remainSkillPoints[0] >= cost[0] &&
                        remainSkillPoints[1] >= cost[1] &&
                            remainSkillPoints[2] >= cost[2])
            {
                canLearn = true;
                break;
            }
        }
        skillMark.SetActive(canLearn);
    }

    /// <summary>
    /// 刷新生命值和魔法值条
    /// </summary>
    public void MpHpRefresh()
    {
        hpBar.GetComponentInChildren<Text>().text = string.Format("{0}: {1}/{2}", ConfigDataBase<c_Language>.Get("CurrentHp"), ((int)cha.GetProperty(e_GameProperty.CurrentHp, true)).ToString(), ((int)cha.GetProperty(e_GameProperty.MaxHp, true)).ToString());
        mpBar.GetComponentInChildren<Text>(true).text = string.Format("{0}: {1}/{2}", ConfigDataBase<c_Language>.Get("CurrentMp"), ((int)cha.GetProperty(e_GameProperty.CurrentMp, true)).ToString(), ((int)cha.GetProperty(e_GameProperty.MaxMp, true)).ToString());
        hpBar.SetPercent(cha.GetProperty(e_GameProperty.CurrentHp, true) / cha.GetProperty(e_GameProperty.MaxHp, true));
        float maxMp = cha.GetProperty(e_GameProperty.MaxMp, true);
        mpBar.SetPercent(maxMp <= 0 ? 0 : cha.GetProperty(e_GameProperty.CurrentMp, true) / maxMp);
    }

    /// <summary>
    /// 长按
    /// </summary>
    public void OnLongPress()
    {
        // Passes this card's character to the UnitInf singleton.
        UnitInf.Instance.Set(cha);
    }
    void Update()
    {
        MpHpRefresh();
        if (inExplore)
        {
            stateIndicator.SetActive(false);
            skillMark.SetActive(false);
            // Lerping with a frame-scaled factor gives an ease-out toward the target, and
            // Mathf.Lerp clamps the factor at 1 on very long frames.
            lerp = Mathf.Lerp(lerp, trigger.IsOn ? 1 : 0, Speed * SuperTimer.DeltaTime);
            ani.SetFloat("Blend", lerp);
        }
        else
        {
            // Roster cards show only therapy or expedition status. Free hides the badge, and any
            // other state leaves the badge as it was.
            switch (cha.storeHero.state)
            {
                case HeroState.Free:
                    stateIndicator.SetActive(false);
                    break;
                case HeroState.InTherapy:
                    stateIndicator.SetActive(true);
                    stateIndicatorText.text =  c_Language._("text_治疗中");
                    break;
                case HeroState.OnExplore:
                    // Days left equals the return period minus the days since departure. Example:
                    // period 5, departed on day 10, today day 12 gives 5 - 2 = 3.
                    int daysLeft = cha.storeHero.exploreBackPassDate - (Daily.Instance.Today - cha.storeHero.exploreDay);
                    stateIndicator.SetActive(true);
                    stateIndicatorText.text =  c_Language._("text_出征未回归").Replace("%n%", daysLeft.ToString());
                    break;
                default:
                    break;
            }
        }
    }

    //排序
    public bool SortCompear(GameObject compearObj)
    {
        StoreUnitGameInf gameInf = StoreManager.Instance.storeGame;
        HeroBoxBottom hb = compearObj.GetComponent<HeroBoxBottom>();
        switch (gameInf.sortType)
        {
            case 0:
                if (hb.storeHero.getIndex > this.storeHero.getIndex)
                {
                    return true;
                }
                break;
            case 1:
                if (hb.storeHero.getIndex < this.storeHero.getIndex)
                {
                    return true;
                }
                break;
            case 2:
                if (hb.storeHero.level < this.storeHero.level)
                {
                    return true;
                }
                break;
            case 3:
                c_PlayerUnit playerUnit = ConfigDataBase<c_PlayerUnit>.Get(hb.storeHero.configKey);
                c_PlayerUnit thisPlayerUnit = ConfigDataBase<c_PlayerUnit>.Get(storeHero.configKey);
                if (playerUnit.id > thisPlayerUnit.id)
                {
                    return true;
                }
                else if (playerUnit.id < thisPlayerUnit.id)
                {
                    return false;
                }
                if (hb.storeHero.level < this.storeHero.level)
                {
                    return true;
                }
                break;
            default:
                break;
        }
        return false;
    }
}
