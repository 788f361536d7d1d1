/*
 * Runs the hospital page: healthy heroes appear as left-side cards, and up to Capacity bed icons
 * hold the heroes picked for treatment. Open sets three beds, fills them with heroes already in
 * therapy, and registers handlers for left-card clicks and bed cancels. Each frame, Update charges
 * 50 gold for every bed holding a hero not yet in therapy and enables the treatment button only if
 * there is at least one. OnTreatment pays that cost and puts every bed's hero into therapy. Close
 * returns to BuildingPage and refreshes the hospital portraits.
 */
using LegendWarProConfigCenter;
using SuperConfig;
using SuperUI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class HospitalPage : MonoBehaviour
{
    private static HospitalPage _instance;
    public static HospitalPage Instance
    {
        get
        {
            return _instance;
        }
    }
    void Awake()
    {
        if (_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning("出现多个对象\n" + "Error@" + typeof(HospitalPage));
            Destroy(this.gameObject);
            return;
        }
        _instance = GetComponent<HospitalPage>();
    }
    public Transform heroPos;
    public HospitalHeroIcon[] heroIcons;

    int capacity;

    /// <summary>
    /// 装填医院病床位（不需要分配病床）
    /// </summary>
    public int Capacity
    {
        get { return capacity; }
        set
        {
            capacity = value;
            for (int i = 0; i < heroIcons.Length; i++)
            {
                heroIcons[i].gameObject.SetActive(i < capacity);
            }
        }
    }
    public Text cost;
    int costGold;
    public SuperButton treatment;

    void Update()
    {
        // Example: two beds with newly placed heroes and one with a hero already in therapy cost
        // 100 gold and the button is Normal. With no new heroes the cost is 0 and the button is in
        // the Failure state.
        int n = 0;
        bool on = false;
        for (int i = 0; i < Capacity; i++)
        {
            HospitalHeroIcon hi = heroIcons[i];
            if (hi.Character != null && hi.Character.storeHero.state != HeroState.InTherapy)
            {
                n += 50;
                on = true;
            }
        }
        costGold = n;
        cost.text = ConfigDataBase<c_Language>.Get("text_cost").ToString().Replace("%n%", costGold.ToString());
        treatment.ButtonState = on ? SupperButtonState.Normal : SupperButtonState.Failure;
    }

    /// <summary>
    ///刷新出战栏英雄
    /// </summary>
    void RefreshHero()
    {
        SuperTool.Clear(heroPos);
        // Rebuilt after treatment so the cards reflect the heroes' new states.
        List<Character> chas = StoreManager.Instance.GetHealthHero();
        for (int i = 0; i < chas.Count; i++)
        {
            Character item = chas[i];
            GameObject go = SuperResource.GetInstance("英雄框(出征)");
            SuperTool.SetParentReset(go.transform, heroPos);
            HeroBoxLeft hl = go.GetComponent<HeroBoxLeft>();
            hl.Init(item);
        }
    }

    public void Open()
    {
        SoundMgr.Instance.TryPlay("event:/UI引导/医院");
        Capacity = 3;
        RefreshHero();
        List<Character> hospitalizedHero = Hospital.Hospitalized();
        // Dead heroes are dropped before filling beds so they take no slot.
        hospitalizedHero.RemoveAll(h => h.IsDead);
        MessengerBulider mb = new MessengerBulider(this);
        // Cancelling a bed icon unchecks the left card showing the same character.
        mb.AddListener<TripHeroIcon>("MSG_HeroBoxCancel", (TripHeroIcon icon) =>
        {
            for (int j = 0; j < heroPos.childCount; j++)
            {
                HeroBoxLeft hbl = heroPos.GetChild(j).GetComponent<HeroBoxLeft>();
                if (hbl.cha == icon.Character)
                {
                    hbl.IsOn = false;
                    break;
                }
            }
        });
        for (int i = 0; i < Capacity; i++)
        {
            // Beds past the number of hospitalized heroes are emptied; hospitalized heroes beyond
            // the capacity get no bed.
            heroIcons[i].Character = i < hospitalizedHero.Count ? hospitalizedHero[i] : null;
        }
        // The bool result tells the sender whether to accept the click. Heroes already in therapy
        // are refused. A card that is on has its hero removed from every bed. Otherwise the hero
        // takes the first empty bed, or a tip is shown and false returned when all beds are full.
        mb.AddListener<HeroBoxLeft, bool>("MSG_HeroBoxLeftClick", (HeroBoxLeft hb) =>
        {

            if (hb.cha.storeHero.state == HeroState.InTherapy)
            {
                return false;
            }
            else
            {
                if (hb.IsOn)
                {
                    for (int i = 0; i < Capacity; i++)
                    {
                        if (hb.cha == heroIcons[i].Character)
                        {
                            heroIcons[i].Character = null;
                        }
                    }
                    return true;
                }
                else
                {
                    int i = FindEmpty();
                    if (i < 0)
                    {//没有空余医院床位
                        Tip.Instance.Tips("text_hospital_hero_full");
                        return false;
                    }
                    heroIcons[i].Character = hb.cha;
                    return true;
                }
            }
        });
    }
    /// <summary>
    /// Returns the first empty bed index below Capacity, or -1 when every bed is filled.
    /// </summary>
    int FindEmpty()
    {
        for (int j = 0; j < Capacity; j++)
        {
            if (heroIcons[j].Character == null)
            {
                return j;
            }
        }
        return -1;
    }

    public void OnTreatment()
    {
        // Uses the cost computed by the latest Update, checked against the current gold.
        if (costGold > MineManager.Instance.GetCurrentMine(e_Mine.Gold))
        {
            Tip.Instance.Tips("text_not_enough_gold");
            return;
        }
        MineManager.Instance.Cost(e_Mine.Gold, costGold);
        for (int i = 0; i < Capacity; i++)
        {
            // Empty beds return early inside SetHeroHospitalized.
            heroIcons[i].SetHeroHospitalized();
        }
        RefreshHero();
    }
    public void Close()
    {
        BuildingPage.Instance.OnClose();
        SoundMgr.Instance.TryPlay("event:/UI引导/日期流逝");
		Locker.Instance.Set("dailyButton",false);
		Hospital.Instance.FreshIcon();
    }

    private void OnDisable()
    {
        // Disposing the handlers registered in Open lets the next Open register a fresh set.
        MessengerBulider.DisposeWith(this);
    }
}
