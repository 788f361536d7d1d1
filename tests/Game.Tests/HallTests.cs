// The hall (choosing and recruiting a hero, the hall's hero limit) and the tavern (soul
// modules dragged onto the soul block and a standby slot, learning and forgetting talents,
// equipment folded into the hero's level, firing a hero, the list of heroes away), played from
// the City's building cards.
using System.Linq;
using LegendWarProConfigCenter;
using SuperConfig;
using SuperUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class HallTests
{
    /// <summary>
    /// Sends the click straight to the component's IPointerClickHandler, with no raycast, then runs
    /// three frames so that effects the handlers apply in later frames are in place before the test
    /// asserts. A component without such a handler fails here with a null reference.
    /// </summary>
    static void Click(Component c)
    {
        c.GetComponent<IPointerClickHandler>().OnPointerClick(new PointerEventData(null));
        Engine.RunFrames(3);
    }

    /// <summary>
    /// Counts the tip texts under the Tip instance that equal the localized string for the key. A
    /// tip shown twice counts twice, which lets a test match one tip to each refusal.
    /// </summary>
    static int Tips(string key)
    {
        return Tip.Instance.GetComponentsInChildren<Text>().Count(t => t.text == c_Language._(key));
    }

    /// <summary>The hall, opened once the first mission's map has unlocked it.</summary>
    static void OpenHall()
    {
        Play.FirstMission();
        Click(HallCard.Instance);
    }

    /// <summary>
    /// Scans the equipment page's bag grids, skips empty ones and returns the first item whose
    /// config key matches. First throws when there is no such item, so each caller expects the item
    /// to be in the bag.
    /// </summary>
    static Item BagItem(string key)
    {
        return TavernPage3.Instance.bag.bagGrids.Select(g => g.Item).First(i => i != null && i.data.config.key == key);
    }

    [Fact]
    public void A_recruit_chosen_in_the_hall_becomes_a_hero_and_leaves_the_list()
    {
        OpenHall();
        // ToList copies the keys before the recruit, so the later counts compare against the list
        // as it stood when the hall opened.
        var recruits = StoreManager.Instance.storeGame.notRecruitedKey.ToList();
        var hall = Hall.Instance;
        var boxes = hall.heroPos.GetComponentsInChildren<HeroBoxInHall>();
        // The hall shows one box for each unrecruited key, in the same order, and the City card
        // shows one head icon for each.
        Assert.Equal(recruits, boxes.Select(b => b.storeHero.Key));
        Assert.Equal(recruits.Count, HallCard.Instance.headIconPos.childCount);

        Click(boxes[0]);
        // Selecting a box fills the detail panel: 11 property rows, the first reading 100, a soul
        // block, two talents and the potion on sale.
        Assert.Equal(11, hall.propertyPos.childCount);
        Assert.Equal("100", hall.propertyPos.GetChild(0).GetComponent<ProPair>().value.text);
        Assert.NotNull(hall.soulBlock.GetComponentInChildren<SoulBlocker>());
        Assert.Equal(2, hall.talentPos.childCount);
        Assert.Equal("potion", hall.itemSale.Item.data.config.key);

        Click(hall.recruit);
        // The box keeps its store hero after the recruit, so its key can still be read here.
        var key = boxes[0].storeHero.Key;
        // Three starting heroes plus the recruit make four. The count reads 4/6 in the hall and is
        // matched by the bottom bar's cards, while the City card loses one head icon.
        Assert.Equal(4, StoreManager.Instance.heros.Count);
        Assert.DoesNotContain(key, StoreManager.Instance.storeGame.notRecruitedKey);
        Assert.True(boxes[0].soldObj.activeSelf);
        Assert.Equal("4/6", hall.heroNum.text);
        Assert.Equal(4, HeroBoxBottomManager.Instance.heroAddPos.childCount);
        Assert.Equal(recruits.Count - 1, HallCard.Instance.headIconPos.childCount);
        Assert.Empty(Debug.Errors);

        // Restart reloads from the saved store, so the recruit's key and name, appended last, must
        // have been saved and not only held in memory.
        Play.Restart();
        Play.ToCity();
        Assert.Contains(key, StoreManager.Instance.storeGame.heroKeys);
        Assert.Equal(boxes[0].storeHero.heroName, StoreManager.Instance.heros.Last().Name);
    }

    [Fact]
    public void The_hall_refuses_a_recruit_once_the_heroes_reach_its_limit()
    {
        OpenHall();
        // The test takes the first entry of max_hero_num as the hall's limit.
        var max = ConfigDataBase<c_Parameters>.First.max_hero_num[0];
        // Each hall refresh brings two or three recruits; the third refresh is past the limit.
        for (var round = 0; Tips("tip_hero_max") == 0 && round < 3; round++)
        {
            // Later rounds close the hall through the page mask and pass three days before the
            // hall is reopened, so it offers a new set of recruits.
            if (round > 0)
            {
                BuildingPage.Instance.mask.GetComponent<Button>().Click();
                for (var day = 0; day < 3; day++) Daily.Instance.DayPass();
                Click(HallCard.Instance);
            }
            // Every box is selected and recruited. Once the limit is reached, each further recruit
            // shows the max tip instead, and the loop stops after that round.
            foreach (var box in Hall.Instance.heroPos.GetComponentsInChildren<HeroBoxInHall>())
            {
                Click(box);
                Click(Hall.Instance.recruit);
            }
        }
        Assert.Equal(max, StoreManager.Instance.heros.Count);
        // The boxes left unsold are the refused ones: one tip each, their keys still unrecruited,
        // and the bottom bar holds no more cards than the limit.
        var refused = Hall.Instance.heroPos.GetComponentsInChildren<HeroBoxInHall>().Where(b => !b.Sold).ToList();
        Assert.NotEmpty(refused);
        Assert.Equal(refused.Count, Tips("tip_hero_max"));
        Assert.All(refused, b => Assert.Contains(b.storeHero.Key, StoreManager.Instance.storeGame.notRecruitedKey));
        Assert.Equal(max, HeroBoxBottomManager.Instance.heroAddPos.childCount);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void A_module_on_the_soul_block_and_a_learned_talent_change_the_hero_and_are_saved()
    {
        // The first mission's reward and a module from the shop.
        Play.Treasure();
        Click(Object.FindObjectOfType<TavernCard>());
        var page = TavernaPage.Instance;
        // The tavern opens with a hero selected, and the test keeps that hero's store to check
        // every later change against it.
        var hero = HeroBoxInHall.Selected.storeHero;
        var modules = page.modelDownPos.GetComponentsInChildren<SoulModuleObject>();
        // The module keys are read before any drag, because dragging takes the module objects out
        // of modelDownPos.
        var bound = modules.Select(m => m.module.Store.Key).ToList();

        // Play.EmptyHole gives a free hole on the soul block. The dropped module becomes the only
        // key in the hero's soul block dictionary, and the readout shows 2.
        Play.Drag(modules[0], Play.EmptyHole(page));
        Assert.Equal(new[] { bound[0] }, hero.storeBlocker.sbDic.Keys);
        Assert.Equal("2", page.jin.text);
        // A module in standby slot 1 is kept by key in standbySoulModel. With both modules placed,
        // no item_module is left in the inventory bag.
        Play.Drag(modules[1], page.standbyLanders[1].transform);
        Assert.Equal(bound[1], hero.standbySoulModel[1]);
        Assert.DoesNotContain("item_module", BagManager.Instance.GetBag("inventory").GetAllItem().Select(i => i.c_Item_key));

        // The module's spirit pays for the talent the hero starts with; it can be forgotten and learned again.
        Click(page.group.triggers[1]);
        // Forgetting the starting talent raises the first count from 1 to 2 and clears the
        // talent's flag; learning it again sets the flag and lowers the count back to 1.
        Assert.Equal("1/2", page.souls[0].text);
        Click(page.talentPos.GetComponentsInChildren<Talent>()[0]);
        Click(page.bt_forget);
        Assert.False(hero.activeTalent[0]);
        Assert.Equal("2/2", page.souls[0].text);
        Click(page.bt_learn);
        Assert.True(hero.activeTalent[0]);
        Assert.Equal("1/2", page.souls[0].text);
        Assert.Empty(Debug.Errors);

        // After the reload the hero keeps a spirit of 2, the learned talent and the standby
        // module.
        Play.Restart();
        Play.ToCity();
        var again = StoreManager.Instance.heros.Single(h => h.storeHero.Key == hero.Key);
        Assert.Equal(2, again.GetProperty(e_GameProperty.Spirit));
        Assert.True(again.storeHero.activeTalent[0]);
        Assert.Equal(bound[1], again.GetStandby(1).Store.Key);
    }

    [Fact]
    public void Talents_need_the_soul_and_the_level_and_a_module_taken_off_takes_back_its_talent()
    {
        // The first mission's reward is a module.
        Play.FirstMissionLooted();
        Click(Object.FindObjectOfType<TavernCard>());
        var page = TavernaPage.Instance;
        var hero = HeroBoxInHall.Selected.storeHero;
        // This reward gives a single module, which stays off the soul block until it is dragged
        // there.
        var module = page.modelDownPos.GetComponentInChildren<SoulModuleObject>();

        Click(page.group.triggers[1]);
        Click(page.talentPos.GetComponentsInChildren<Talent>()[0]);
        // With the talent forgotten and no module on the soul block, learning it again is refused
        // with one soul tip and the talent stays off.
        Click(page.bt_forget);
        Click(page.bt_learn);
        Assert.Equal(1, Tips("tip_soul_not_enough"));
        Assert.False(hero.activeTalent[0]);
        // The second talent is refused for the hero's level instead, again with one tip.
        Click(page.talentPos.GetComponentsInChildren<Talent>()[1]);
        Click(page.bt_learn);
        Assert.Equal(1, Tips("tip_lv_not_enough"));
        Assert.False(hero.activeTalent[1]);

        // A module taken off the soul block takes back the soul its talent was learned with.
        Click(page.group.triggers[0]);
        // With the module on the soul block, the first talent can be learned.
        Play.Drag(module, Play.EmptyHole(page));
        Click(page.group.triggers[1]);
        Click(page.talentPos.GetComponentsInChildren<Talent>()[0]);
        Click(page.bt_learn);
        Assert.True(hero.activeTalent[0]);
        Click(page.group.triggers[0]);
        // Moving the module to standby slot 0 empties the soul block and turns off the talent it
        // paid for.
        Play.Drag(module, page.standbyLanders[0].transform);
        Assert.Empty(hero.storeBlocker.sbDic);
        Assert.False(hero.activeTalent[0]);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void An_equipment_slot_takes_only_equipment_that_fits_it_and_an_upgrade_folds_four_into_the_heros_level()
    {
        // The first mission's reward (a module) and the shop's rings and helmets.
        Play.Treasure();
        Click(Object.FindObjectOfType<TavernCard>());
        // The third tab opens the equipment page, TavernPage3.
        Click(TavernaPage.Instance.group.triggers[2]);
        var page = TavernPage3.Instance;
        var hero = HeroBoxInHall.Selected.character;
        var defense = hero.GetProperty(e_GameProperty.Defense);
        // With nothing worn, the upgrade button is in its Failure state.
        Assert.Equal(SupperButtonState.Failure, page.upgradeButton.ButtonState);

        // A module is not equipment and a helmet does not fit slot 1; each refusal shows one tip,
        // and every slot stays empty.
        Play.Drag(BagItem("item_module"), page.eqps[0].transform);
        Assert.Equal(1, Tips("text_not_eqp"));
        Play.Drag(BagItem("item_helmet"), page.eqps[1].transform);
        Assert.Equal(1, Tips("text_eqp_pos_leg"));
        Assert.All(hero.storeHero.eqp, Assert.Null);

        // The helmet fits the first slot only, a ring any.
        var worn = new[] { "item_helmet", "item_ring", "item_ring", "item_ring" }.Select((key, slot) =>
        {
            var item = BagItem(key);
            Play.Drag(item, page.eqps[slot].transform);
            return item.data.store;
        }).ToList();
        Assert.Equal(worn.Select(s => s.Key), hero.storeHero.eqp);
        // Together the four pieces add 9 to defense.
        Assert.Equal(defense + 9, hero.GetProperty(e_GameProperty.Defense));

        // The upgrade uses up the four pieces. Level goes to 2 and defense keeps the +9; the
        // hero's eqp entries and the page's slots are cleared, and each piece's store is marked
        // deleted.
        Click(page.upgradeButton);
        Assert.Equal(2, hero.Level);
        Assert.Equal(defense + 9, hero.GetProperty(e_GameProperty.Defense));
        Assert.All(hero.storeHero.eqp, Assert.Null);
        Assert.All(worn, s => Assert.True(s.Delete));
        Assert.All(page.eqps, slot => Assert.Null(slot.Item));

        // The level-1 helmet left no longer fits the level-2 hero.
        Play.Drag(BagItem("item_helmet"), page.eqps[0].transform);
        Assert.Equal(1, Tips("tip_item_lv_not_enough"));
        Assert.Null(hero.storeHero.eqp[0]);
        Assert.Empty(Debug.Errors);

        // The reload must bring back level 2 and the raised defense.
        Play.Restart();
        Play.ToCity();
        var again = StoreManager.Instance.heros.Single(h => h.storeHero.Key == hero.storeHero.Key);
        Assert.Equal(2, again.Level);
        Assert.Equal(defense + 9, again.GetProperty(e_GameProperty.Defense));
    }

    [Fact]
    public void A_hero_away_can_be_fired_from_the_tavern_but_not_the_last_one()
    {
        Play.NewPlayer();
        Play.ToCity();
        // The heroes are copied before firing so the list left afterwards can be compared with it.
        var heroes = StoreManager.Instance.heros.ToList();
        Play.TakeTheMap();
        var card = Object.FindObjectOfType<TavernCard>();
        // After the map is taken, the tavern card's bar shows the localized text with %n% set to 1
        // and holds three entries.
        var away = card.infPos.GetComponentInChildren<HeroBackBar>();
        Assert.Equal(c_Language._("text_出征未回归").Replace("%n%", "1"), away.text.text);
        Assert.Equal(3, away.pos.childCount);

        Click(card);
        var page = TavernaPage.Instance;
        // Firing asks through the message box, whose confirm button acts on a long press. The test
        // presses it down, runs one second of game time, then three frames for the result.
        void Fire()
        {
            Click(page.bt_fireHero);
            Assert.True(MsgBox.Instance.IsActive);
            var ok = MsgBox.Instance.bt_longPress.GetComponent<SuperButton>();
            ok.OnPointerDown(new PointerEventData(null));
            Engine.RunSeconds(1);
            Engine.RunFrames(3);
        }
        var fired = HeroBoxInHall.Selected.character;
        Fire();
        // The fired hero leaves the hero list and the saved keys, and its store is marked deleted.
        // The tavern boxes, the bottom bar cards and the away bar each drop to two.
        Assert.Equal(heroes.Except(new[] { fired }), StoreManager.Instance.heros);
        Assert.DoesNotContain(fired.storeHero.Key, StoreManager.Instance.storeGame.heroKeys);
        Assert.True(fired.storeHero.Delete);
        Assert.Equal(2, page.heroPos.GetComponentsInChildren<HeroBoxInHall>().Length);
        Assert.Equal(2, HeroBoxBottomManager.Instance.heroAddPos.childCount);
        Assert.Equal(2, card.infPos.GetComponentInChildren<HeroBackBar>().pos.childCount);

        // A second firing leaves one hero. Trying to fire that last one shows the refusal tip once
        // and keeps the hero.
        Fire();
        Click(page.bt_fireHero);
        Assert.Equal(1, Tips("tip_无法解雇"));
        Assert.Single(StoreManager.Instance.heros);
        Assert.Empty(Debug.Errors);
    }
}
