/*
 * A hero card in a list: it shows the portrait, class, name, level, HP/MP bars, soul block and
 * habits of one Character. Init binds the card to the character and resets its state, and Update
 * then redraws the bars every frame. A click asks message listeners whether it may toggle the
 * selection mark. SortCompear orders cards using the sort type stored in the game save.
 */
using UnityEngine;
using UnityEngine.UI;
using SuperUI;

public class HeroBoxLeft : MonoBehaviour, ISupperLayoutComparer
{
    public Image headIcon;

    public Text heroClass;
    public Text heroName;
    public Text heroLv;

    public ProgressBar hpBar;
    public ProgressBar mpBar;
    public SoulBlocker soulBlocker;

    public HabitPlayer habitPlayer;

    public GameObject selectMark;

    /// <summary>
    /// Save record of the bound hero; it holds the config key, name, level and pickup index that
    /// Init and SortCompear read.
    /// </summary>
    StoreHero storeHero;
    public Character cha;

    public bool IsOn
    {
        get => selectMark.activeSelf;
        set => selectMark.SetActive(value);
    }

    public void Init(Character cha)
    {
        this.cha = cha;
        // Every later lookup uses the hero's save record, so Init has to run before Update or
        // SortCompear.
        storeHero = cha.storeHero;
        var player = LegendWarProConfigCenter.c_PlayerUnit.Get(storeHero.configKey);

        headIcon.sprite = SuperResource.GetObject<GameObject>(player.face).GetComponent<SpriteRenderer>().sprite;

        heroClass.text = player.class_name.ToString();
        heroName.text = storeHero.heroName;
        heroLv.text = LegendWarProConfigCenter.c_Language._("text_hero_lv").Replace("%n%", cha.Level.ToString());

        hpBar.gameObject.SetActive(true);
        // The MP bar is shown only for heroes whose MaxMp is above zero.
        mpBar.gameObject.SetActive(cha.GetProperty(LegendWarProConfigCenter.e_GameProperty.MaxMp, true) > 0);

        // Battle states are cleared and habits refreshed before PropertyInit, so properties start
        // from a clean state.
        cha.stateContainer.Clear();

        cha.habitContainer.RefreshHabitState();
        cha.PropertyInit();

        soulBlocker.Init(LegendWarProConfigCenter.c_SoulBlock.Get(storeHero.storeBlocker.soulBlockConfigKey));
        habitPlayer.SetContainer(cha.habitContainer);
    }

    /// <summary>
    /// Writes "current/max" labels, cut down to whole numbers, and bar fill ratios for HP and MP.
    /// </summary>
    public void MpHpRefresh()
    {
        hpBar.GetComponentInChildren<Text>().text =
            $"{LegendWarProConfigCenter.c_Language.Get("CurrentHp")}: {(int)cha.GetProperty(LegendWarProConfigCenter.e_GameProperty.CurrentHp, true)}/{(int)cha.GetProperty(LegendWarProConfigCenter.e_GameProperty.MaxHp, true)}";

        mpBar.GetComponentInChildren<Text>(true).text =
            $"{LegendWarProConfigCenter.c_Language.Get("CurrentMp")}: {(int)cha.GetProperty(LegendWarProConfigCenter.e_GameProperty.CurrentMp, true)}/{(int)cha.GetProperty(LegendWarProConfigCenter.e_GameProperty.MaxMp, true)}";

        hpBar.SetPercent(cha.GetProperty(LegendWarProConfigCenter.e_GameProperty.CurrentHp, true) / cha.GetProperty(LegendWarProConfigCenter.e_GameProperty.MaxHp, true));
        float maxMp = cha.GetProperty(LegendWarProConfigCenter.e_GameProperty.MaxMp, true);
        // MP is guarded against a zero max, so a hero without MP gets an empty bar rather than
        // dividing by zero.
        mpBar.SetPercent(maxMp <= 0 ? 0 : cha.GetProperty(LegendWarProConfigCenter.e_GameProperty.CurrentMp, true) / maxMp);
    }

    public void OnClick()
    {
        // The listener answers through the callback, and the mark flips only when it replies true;
        // REQUIRE_LISTENER means a listener is expected.
        MessengerBulider.Post<HeroBoxLeft, bool>("MSG_HeroBoxLeftClick", this, (b) =>
         {
             if(b)
                IsOn = !IsOn;
         }, MessengerMode.REQUIRE_LISTENER);
    }

    public void OnLongPress()
    {
        UnitInf.Instance.Set(cha);
    }

    void Update()
    {
        MpHpRefresh();
    }

    /// <summary>
    /// 如果排序物体在当前物体之前为true, 反之为false
    /// </summary>
    public bool SortCompear(GameObject compearObj)
    {
        var game = StoreManager.Instance.storeGame;
        HeroBoxLeft box = compearObj.GetComponent<HeroBoxLeft>();
        // Modes: 0 by pickup index ascending, 1 descending, 2 by level descending, 3 by player
        // config id ascending and then by level descending. Any other value returns false.
        switch (game.sortType)
        {
            case 0:
                if (box.storeHero.getIndex > storeHero.getIndex)
                    return true;
                break;
            case 1:
                if (box.storeHero.getIndex < storeHero.getIndex)
                    return true;
                break;
            case 2:
                if (box.storeHero.level < storeHero.level)
                    return true;
                break;
            case 3:
                var boxPlayer = LegendWarProConfigCenter.c_PlayerUnit.Get(box.storeHero.configKey);
                var player = LegendWarProConfigCenter.c_PlayerUnit.Get(storeHero.configKey);
                // Example for mode 3: ids 5 and 7 are decided by id alone, and level only breaks a
                // tie on equal ids.
                if (boxPlayer.id > player.id)
                    return true;
                if (boxPlayer.id < player.id)
                    return false;
                if (box.storeHero.level < storeHero.level)
                    return true;
                break;
        }
        return false;
    }
}
