/*
 * Tavern equipment page for the selected hall hero: it shows a filtered page of the equipment bag,
 * the hero's four equipment slots, its property list and an upgrade button. Slots take drops only
 * when the item is equipment allowed at that position and meets the level check. An accepted drop
 * is written into the hero's save through the MSG_Item.SetItem listener. Filter toggles, position
 * toggles, paging, hero selection and upgrades each restart the RefreshEqp coroutine, and most of
 * them also restart RefreshHeroProperty. Listeners are added in OnEnable and removed in OnDisable.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SuperUI;

public class TavernPage3 : MonoBehaviour
{

    public Bag bag;

    public Transform characterProperty;
    public int page;
    public Text pageText;

    public SuperToggleGroup group;

    public SuperTrigger trigger1;
    public SuperTrigger trigger2;
    public SuperTrigger trigger3;
    public SuperTrigger trigger4;
    /// <summary>
    /// Position filter flags that mirror trigger1..trigger4; IsEqpVisible reads them.
    /// </summary>
    bool p1, p2, p3, p4;

    public List<BagGird> eqps;

    public SuperButton upgradeButton;
    /// <summary>
    /// Filter tab index set by OnFilter; RefreshEqp does not read it.
    /// </summary>
    int selectIndex = 0;
    private static TavernPage3 _instance;

    public static TavernPage3 Instance { get { return _instance; } }

    void Awake()
    {
        // A second page destroys its own object and returns before Init, so the first instance
        // keeps ownership.
        if (_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning("出现多个对象" + "\nError@" + typeof(TavernPage3));
            Destroy(this.gameObject);
            return;
        }
        _instance = this.GetComponent<TavernPage3>();
        Init();
    }

    private void Init()
    {
        for (int i = 0; i < eqps.Count; i++)
        {
            // The loop variable of a for loop is shared by all lambdas, so each slot's check keeps
            // its own copy of the index.
            int index = i;
            eqps[index].Locked = true;
            eqps[index].legFunc = (item, g) =>
            {
                var data = item.data.config;
                if (data.item_type != LegendWarProConfigCenter.e_ItemType.Eqp)
                {
                    Tip.Instance.Tips("text_not_eqp");
                    return false;
                }

                LegendWarProConfigCenter.e_EqpPosition pos = 0;
                // Slots 0 to 3 map to positions p1 to p4.
                switch (index)
                {
                    case 0:
                        pos = LegendWarProConfigCenter.e_EqpPosition.p1;
                        break;
                    case 1:
                        pos = LegendWarProConfigCenter.e_EqpPosition.p2;
                        break;
                    case 2:
                        pos = LegendWarProConfigCenter.e_EqpPosition.p3;
                        break;
                    case 3:
                        pos = LegendWarProConfigCenter.e_EqpPosition.p4;
                        break;
                }
                if (!data.arg_eqp.position_restriction.HasFlag(pos))
                {
                    Tip.Instance.Tips("text_eqp_pos_leg");
                    return false;
                }
                Character cha = HeroBoxInHall.Selected.character;
                // The drop is rejected when the item's level is below the selected hero's level.
                if (data.arg_eqp.level < cha.Level)
                {
                    Tip.Instance.Tips("tip_item_lv_not_enough");
                    return false;
                }
                return true;
            };
        }
    }

    void OnEnable()
    {
        page = 0;

        // Every opening starts on the first page and tab with all four position filters on.
        group.TurnOnByIndex = selectIndex = 0;
        trigger1.IsOn = p1 = true;
        trigger2.IsOn = p2 = true;
        trigger3.IsOn = p3 = true;
        trigger4.IsOn = p4 = true;

        // first = true makes this refresh sort the bag before opening it.
        SuperTimer.CoroutineStart(RefreshEqp(true));
        SuperTimer.CoroutineStart(RefreshHeroProperty());

        RefreshButtonState();

        // Listeners are tied to this page, so the DisposeWith call in OnDisable removes them.
        MessengerBulider builder = new MessengerBulider(this);
        builder.AddListener<HeroBoxInHall>(MSG_BuildingPage.HeroBoxSelect, boxInHall =>
        {
            SuperTimer.CoroutineStart(RefreshEqp(true));
            SuperTimer.CoroutineStart(RefreshHeroProperty());

            RefreshButtonState();
        });

        builder.AddListener<Item, BagGird>(MSG_Item.SetItem, (it, gd) =>
        {
            // Drops into ordinary bag grids are ignored; only the four equipment slots update the
            // hero.
            if (eqps.Contains(gd))
            {
                ItemMove(it, gd);
                RefreshButtonState();
            }
        });
    }

    void OnDisable()
    {
        MessengerBulider.DisposeWith(this, MessengerMode.DONT_REQUIRE_LISTENER);
    }

    public void ItemMove(Item it, BagGird gd)
    {
        // The slot found in eqps gives the index into the hero's eqp key array; any other grid is
        // ignored.
        int index = -1;
        if (gd == eqps[0]) index = 0;
        else if (gd == eqps[1]) index = 1;
        else if (gd == eqps[2]) index = 2;
        else if (gd == eqps[3]) index = 3;
        if (index < 0) return;

        HeroBoxInHall.Selected.storeHero.eqp[index] = it.data.store.Key;
        // Marks the hero's save record as changed after storing the new item key.
        HeroBoxInHall.Selected.storeHero.Change = true;

        SuperTimer.CoroutineStart(RefreshHeroProperty());
    }

    ProPair CreatePair()
    {
        var go = SuperResource.GetInstance("ProPair");
        SuperTool.SetParentLocal(go.transform, characterProperty);
        return go.GetComponent<ProPair>();
    }

    /// <summary>
    /// The panel is cleared first, so it stays empty when no hero or character is selected.
    /// </summary>
    IEnumerator RefreshHeroProperty()
    {
        SuperTool.Clear(characterProperty);

        if (HeroBoxInHall.Selected == null)
            yield break;

        Character cha = HeroBoxInHall.Selected.character;
        if (cha == null) yield break;

        // Properties are recomputed so the rows include the current equipment.
        cha.RefreshPro();

        // The HP and MP rows show the maximum values, rounded to whole numbers by F0.
        CreatePair().Init(LegendWarProConfigCenter.c_Language._("CurrentHp"), $"{cha.GetProperty(LegendWarProConfigCenter.e_GameProperty.MaxHp, true):F0}");
        CreatePair().Init(LegendWarProConfigCenter.c_Language._("CurrentMp"), $"{cha.GetProperty(LegendWarProConfigCenter.e_GameProperty.MaxMp, true):F0}");
        CreatePair().Init(LegendWarProConfigCenter.c_Language._("BaseDamage"), $"{cha.GetProperty(LegendWarProConfigCenter.e_GameProperty.BaseDamage, true):F0}");
        CreatePair().Init(LegendWarProConfigCenter.c_Language._("Physical"), $"{cha.GetProperty(LegendWarProConfigCenter.e_GameProperty.Physical, true):F0}");
        CreatePair().Init(LegendWarProConfigCenter.c_Language._("Magic"), $"{cha.GetProperty(LegendWarProConfigCenter.e_GameProperty.Magic, true):F0}");
        CreatePair().Init(LegendWarProConfigCenter.c_Language._("Defense"), $"{cha.GetProperty(LegendWarProConfigCenter.e_GameProperty.Defense, true):F0}");
        CreatePair().Init(LegendWarProConfigCenter.c_Language._("Resistance"), $"{cha.GetProperty(LegendWarProConfigCenter.e_GameProperty.Resistance, true):F0}");
        CreatePair().Init(LegendWarProConfigCenter.c_Language._("Lucky"), $"{cha.GetProperty(LegendWarProConfigCenter.e_GameProperty.Lucky, true):F0}");
        CreatePair().Init(LegendWarProConfigCenter.c_Language._("Speed"), $"{cha.GetProperty(LegendWarProConfigCenter.e_GameProperty.Speed, true):F0}");
        CreatePair().Init(LegendWarProConfigCenter.c_Language._("MoveCost"), $"{cha.GetProperty(LegendWarProConfigCenter.e_GameProperty.MoveCost, true):F0}");
        CreatePair().Init(LegendWarProConfigCenter.c_Language._("Vision"), $"{cha.GetProperty(LegendWarProConfigCenter.e_GameProperty.Vision, true):F0}");
    }

    public void OnFilter(int index)
    {
        selectIndex = index;
        SuperTimer.CoroutineStart(RefreshEqp());
    }

    public void OnTrigger1(bool isOn)
    {
        p1 = isOn;
        SuperTimer.CoroutineStart(RefreshEqp());
    }
    public void OnTrigger2(bool isOn)
    {
        p2 = isOn;
        SuperTimer.CoroutineStart(RefreshEqp());
    }
    public void OnTrigger3(bool isOn)
    {
        p3 = isOn;
        SuperTimer.CoroutineStart(RefreshEqp());
    }
    public void OnTrigger4(bool isOn)
    {
        p4 = isOn;
        SuperTimer.CoroutineStart(RefreshEqp());
    }
    public void PageChange(int change)
    {
        if (page <= 0 && change < 0) return;
        // Pages run from 0 to bag.bagData.MaxPage inclusive, and a change past either end is
        // ignored.
        if (page >= bag.bagData.MaxPage && change > 0) return;
        page += change;
        SuperTimer.CoroutineStart(RefreshEqp());
    }

    public IEnumerator RefreshEqp(bool first = false)
    {
        // Waits a frame and then until a hall hero is selected, so callers may start it before the
        // selection exists.
        yield return SuperTimer.WaitFrame(1);

        yield return SuperTimer.WaitUntil(_ =>
        {
            return HeroBoxInHall.Selected != null;
        });

        HeroBoxInHall.Selected.character.config.GetPlayer();

        if (first) bag.bagData.Sort(false);

        // The bag shows only items that pass IsEqpVisible for the current position toggles.
        bag.Open(page, IsEqpVisible);

        // Shown as one-based, e.g. page 0 with MaxPage 2 gives "1/3".
        pageText.text = string.Format("{0}/{1}", page + 1, bag.bagData.MaxPage + 1);

        // Slot contents are rebuilt from the hero's saved eqp keys; empty keys leave a slot empty.
        eqps.ForEach(eqp =>
        {
            eqp.DestroyItem();
        });

        for (int i = 0; i < eqps.Count; i++)
        {
            if (!string.IsNullOrEmpty(HeroBoxInHall.Selected.storeHero.eqp[i]))
            {
                StoreItem storeItem = StoreManager.Instance.Get<StoreItem>(HeroBoxInHall.Selected.storeHero.eqp[i]);
                ItemData itemData = new ItemData(storeItem);
                Item item = SuperResource.GetInstance("bag_item").GetComponent<Item>();
                item.Init(itemData);

                eqps[i].Item = item;
                // Equipped items are locked in their slots.
                eqps[i].Item.locked = true;
            }
        }

        HeroBoxInHall.Selected.character.RefreshPro();
    }

    /// <summary>
    /// Upgrade is enabled only when a hero is selected and all its eqp keys are filled.
    /// </summary>
    void RefreshButtonState()
    {
        if (HeroBoxInHall.Selected == null)
        {
            upgradeButton.ButtonState = SupperButtonState.Failure;
            return;
        }
        bool hasEmptySlot = false;
        foreach (var key in HeroBoxInHall.Selected.storeHero.eqp)
        {
            if (string.IsNullOrEmpty(key))
            {
                hasEmptySlot = true;
                break;
            }
        }
        upgradeButton.ButtonState = hasEmptySlot ? SupperButtonState.Failure : SupperButtonState.Normal;
    }

    public void OnHeroUpgrade()
    {
        HeroBoxInHall.Selected.character.Upgrage();

        SuperTimer.CoroutineStart(RefreshEqp());
        SuperTimer.CoroutineStart(RefreshHeroProperty());

        RefreshButtonState();
    }

    /// <summary>
    /// Non-equipment is hidden; equipment shows if any toggled-on position is among its allowed
    /// positions, e.g. an item for p2 or p3 still shows with p2 off and p3 on.
    /// </summary>
    bool IsEqpVisible(ItemData data)
    {
        LegendWarProConfigCenter.c_Eqp eqp = data.config.arg_eqp;
        if (data.config.item_type != LegendWarProConfigCenter.e_ItemType.Eqp) return false;

        if ((p1 && eqp.position_restriction.HasFlag(LegendWarProConfigCenter.e_EqpPosition.p1)) ||
            (p2 && eqp.position_restriction.HasFlag(LegendWarProConfigCenter.e_EqpPosition.p2)) ||
            (p3 && eqp.position_restriction.HasFlag(LegendWarProConfigCenter.e_EqpPosition.p3)) ||
            (p4 && eqp.position_restriction.HasFlag(LegendWarProConfigCenter.e_EqpPosition.p4)))
        {
            return true;
        }
        return false;
    }
}
