// The battles a player reaches from a new game (the first mission's bandits; the raid
// mission the stranger's map opens), fought by clicks and keys: setup, turns, moves and skills,
// states, the enemy's turn, battle events, settings and results.
using System.Linq;
using LegendWarProConfigCenter;
using SuperConfig;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BattleTests
{
    // The raid's options by slot: the dusk ambush, the chief's camp, the camp's way out.
    const int Ambush = 0, Camp = 1, WayOut = 2;

    /// <summary>The player clicks the explore option in the slot; the battle runs to the heroes' first
    /// turn, or to the words that hold it.</summary>
    static void Fight(int slot)
    {
        OptionManager.Instance.options[slot].GetComponent<Button>().Click();
        Assert.True(Player.RunUntilState("Battle"), string.Join("\n", Debug.Errors));
        Assert.True(Engine.RunUntil(() => DialogueManager.Instance.IsShow || CharacterUnit.CurrentUnit != null && CharacterUnit.CurrentUnit.CanControl && ClickLimit.AlowClick, 1200));
        Engine.RunFrames(5);
    }

    /// <summary>A new game's first trip, and its bandits.</summary>
    static void Bandits()
    {
        Play.NewPlayer();
        Play.ToCity();
        Play.Trip("mission_first");
        Fight(2);
    }

    /// <summary>After the first mission, the party (with a priest from the hall if asked) sets out
    /// on the raid and fights the option in the slot.</summary>
    static void Raid(int slot, bool priest = false)
    {
        Play.FirstMission();
        if (priest) Play.RecruitPriest();
        Play.Trip("mission_raid");
        Fight(slot);
    }

    static StageGrid Grid(int row, int col) { return Stage.Instance.GetGridByIndex(row, col); }

    /// <summary>The player clicks a grid with the mouse (SuperTouch) and waits for what follows.</summary>
    static void Click(StageGrid grid)
    {
        Engine.RunFrames(20);
        Input.mousePosition = Camera.main.WorldToScreenPoint(grid.transform.position);
        Input.SetMouseButton(0, true);
        Engine.Frame();
        Input.SetMouseButton(0, false);
        Engine.Frame();
        Engine.RunUntil(() => ClickLimit.AlowClick && !CharacterUnit.CurrentUnit.moving, 600);
        Engine.RunFrames(5);
    }

    static void Press(KeyCode key)
    {
        Engine.RunFrames(30);
        Input.PressKey(key);
        Engine.Frame();
        Engine.RunUntil(() => ClickLimit.AlowClick, 600);
    }

    /// <summary>Ends the turn and waits for the next one the player has (the enemy's in between).</summary>
    static void EndTurn()
    {
        Press(KeyCode.Space);
        Assert.True(Engine.RunUntil(() => Settlement.Instance.IsShow || CharacterUnit.CurrentUnit.CanControl && ClickLimit.AlowClick, 1200));
    }

    /// <summary>Space shows the chief's words' second line, then closes them; the heroes' turn follows.</summary>
    static void CloseWords()
    {
        Press(KeyCode.Space);
        Press(KeyCode.Space);
        Assert.False(DialogueManager.Instance.IsShow);
        Assert.True(Engine.RunUntil(() => CharacterUnit.CurrentUnit.CanControl && ClickLimit.AlowClick, 1200));
    }

    /// <summary>The result's choice taken, back to the options.</summary>
    static void BackToExplore()
    {
        Engine.RunSeconds(2);
        Settlement.Instance.winInExplore.GetComponent<WinInExplore>().selectButton.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
        Assert.True(Player.RunUntilState("Explore"));
        Engine.RunFrames(30);
    }

    static string TipText() { return Tip.Instance.GetComponentsInChildren<Text>().Last().text; }

    static float Hp(Character c) { return c.GetProperty(e_GameProperty.CurrentHp); }
    static float Ap(Character c) { return c.GetProperty(e_GameProperty.CurrentAp); }
    static Character Enemy(string key) { return CharacterUnit.units.Select(u => u.Cha).First(c => c.config.Key == key); }

    [Fact]
    public void The_bandits_option_places_the_party_and_the_bandit_and_gives_the_heroes_their_turn()
    {
        Bandits();
        var party = StoreManager.Instance.GetTripHero();
        Assert.Equal(3, party.Count);
        Assert.Equal(new[] { Grid(0, 0), Grid(0, 1), Grid(1, 0) }, party.Select(h => h.Unit.Blow));
        Assert.Equal("enemy_bandit", Grid(1, 1).Character.config.Key);
        Assert.Same(party[0].Unit, CharacterUnit.CurrentUnit);
        Assert.Equal(new[] { "event_all_dead", "event_heroes_fall" }, EventManager.Instance.GetActiveEvent().Select(e => e.config.key).OrderBy(k => k));
        Assert.Equal(StoreUnitBattle.BattleState.InBattle, StoreManager.Instance.storeBattle.btState);
        // The hero's panel and skill bar (the slash on key 1).
        Assert.Equal("100 / 100", CharacterStatement.Instance.hpText.text);
        Assert.Equal("1", SkillManager.Instance.framePos.GetComponentInChildren<UseSkillFrame>().shortcutKey.text);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void The_end_turn_button_or_space_ends_a_turn_and_a_round_passes_once_every_unit_has_acted()
    {
        Bandits();
        var party = StoreManager.Instance.GetTripHero();
        var rounds = new System.Collections.Generic.List<int>();
        new MessengerBulider(rounds).AddListener<int>(MSG_Rounder.OnRound, rounds.Add);

        // The skill bar's end-of-turn button ends the first turn, the Space key the second.
        Engine.RunFrames(30);
        SkillManager.Instance.transform.Find("EndTurn").GetComponent<Button>().Click();
        Assert.True(Engine.RunUntil(() => CharacterUnit.CurrentUnit == party[1].Unit, 100));
        EndTurn();
        Assert.Same(party[2].Unit, CharacterUnit.CurrentUnit);
        Assert.Equal(0, RoundCounter.Totle_Round);
        EndTurn();
        Assert.Equal(new[] { 1 }, rounds);
        Assert.Equal(1, RoundCounter.Totle_Round);
        Assert.Equal(10, Ap(CharacterUnit.CurrentUnit.Cha));
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void A_long_press_on_a_unit_shows_its_information_until_closed()
    {
        Bandits();
        Engine.RunFrames(20);
        Input.mousePosition = Camera.main.WorldToScreenPoint(Grid(1, 1).transform.position);
        Input.SetMouseButton(0, true);
        Engine.RunSeconds(1);
        Input.SetMouseButton(0, false);
        Engine.Frame();
        var inf = UnitInf.Instance;
        Assert.True(inf.container.activeSelf);
        Assert.Equal("强盗", inf.unitName.text);
        var hp = inf.propertyPos.GetChild(0).GetComponent<ProPair>();
        Assert.Equal("36", hp.value.text);
        inf.container.transform.Find("Close").GetComponent<Button>().Click();
        Assert.False(inf.container.activeSelf);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void A_hero_walks_around_the_bandit_paying_ap_strikes_with_the_number_key_and_is_refused_when_short()
    {
        Bandits();
        var hero = StoreManager.Instance.GetTripHero()[1];
        var bandit = Grid(1, 1).Character;
        EndTurn();
        Assert.Same(hero.Unit, CharacterUnit.CurrentUnit);

        // The bandit and the third hero block the short ways to (2, 1): 4 steps, 1 AP each.
        Click(Grid(2, 1));
        Assert.Same(hero, Grid(2, 1).Character);
        Assert.Null(Grid(0, 1).Character);
        Assert.Equal(6, Ap(hero));

        // Key 1 aims the slash; a click on the bandit strikes it for Physical 12, and it strikes back.
        var hp = Hp(hero);
        Press(KeyCode.Alpha1);
        Assert.True(CharacterUnit.SkillState);
        Click(Grid(1, 1));
        Assert.True(Engine.RunUntil(() => ClickLimit.AlowClick && Hp(hero) < hp, 600));
        Assert.Equal(36 - 12, Hp(bandit));
        Assert.Equal(hp - 10, Hp(hero));
        Assert.Equal(4, Ap(hero));

        // Three steps leave 1 AP: the slash is refused and nothing changes.
        Click(Grid(0, 2));
        Assert.Equal(1, Ap(hero));
        Press(KeyCode.Alpha1);
        Assert.False(CharacterUnit.SkillState);
        Assert.Equal("行动力不足", TipText());
        Click(Grid(1, 1));
        Assert.Equal(24, Hp(bandit));
        Assert.Equal(1, Ap(hero));
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void A_heal_is_capped_then_cools_down_and_a_bolt_lands_when_its_hit_plays()
    {
        Raid(Ambush, priest: true);
        var party = StoreManager.Instance.GetTripHero();
        var priest = party.Single(h => h.config.Key == "priest");
        var goblin = Enemy("goblin_raider");
        while (CharacterUnit.CurrentUnit != priest.Unit) EndTurn();
        var warrior = Grid(1, 0).Character;
        var mp = priest.GetProperty(e_GameProperty.CurrentMp);
        Assert.Equal(100, Hp(warrior));

        // The heal (its frame clicked) of 2 x Magic 10 leaves the unhurt warrior at his MaxHp, for
        // 2 AP and 5 MP; then it cools down for 2 rounds.
        var healFrame = SkillManager.Instance.framePos.GetChild(1).GetComponent<SuperUI.SuperButton>();
        healFrame.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
        Click(warrior.Unit.Blow);
        Assert.Equal(100, Hp(warrior));
        Assert.Equal(mp - 5, priest.GetProperty(e_GameProperty.CurrentMp));
        Assert.Equal(8, Ap(priest));
        Press(KeyCode.Alpha2);
        Assert.Equal("技能冷却中", TipText());
        Assert.False(CharacterUnit.SkillState);
        Assert.Equal(8, Ap(priest));
        // The heal's tooltip, on hover, shows its cost and the rounds it still cools down.
        healFrame.OnPointerEnter(new UnityEngine.EventSystems.PointerEventData(null));
        Engine.RunFrames(5);
        var skillInf = SimpleInform.Instance.GetComponentInChildren<ActiveSkillInf>();
        Assert.Equal("消耗行动力：2", skillInf.cost.text);
        Assert.Equal("冷却：2", skillInf.cd.text);
        healFrame.OnPointerExit(new UnityEngine.EventSystems.PointerEventData(null));

        // The bolt flies (bullet_bolt) and hits (effect_burst, whose clip sends OnExplosion): Magic
        // 10 at a rate capped to 1 fells the goblin, whose claws the warriors struck back.
        Assert.Equal(5, Hp(goblin));
        Press(KeyCode.Alpha1);
        Click(goblin.Unit.Blow);
        Assert.True(Engine.RunUntil(() => Settlement.Instance.IsShow, 600));
        Assert.True(goblin.IsDead);
        Assert.Equal(5, Ap(priest));

        // Back in the raid, the ambush's slot is spent and the other two fights wait.
        BackToExplore();
        Assert.Null(OptionManager.Instance.options[Ambush]);
        Assert.Equal(new[] { "option_raid_camp", "option_raid_exit" }, OptionManager.Instance.options.Skip(1).Select(o => o.config.key));
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void The_chiefs_rage_ends_after_its_rounds_while_his_halo_stays_on_those_near_him()
    {
        Raid(Camp);
        CloseWords();
        var chief = Enemy("goblin_chief");
        var raider = Enemy("goblin_raider");
        // Rage: Physical +5 for 2 rounds; the war cry's guard: Defense +4 within 2 grids.
        Assert.Equal(10 + 5, chief.GetProperty(e_GameProperty.Physical));
        Assert.Equal(4 + 4, raider.GetProperty(e_GameProperty.Defense));
        while (RoundCounter.Totle_Round < 2) EndTurn();
        Engine.Frame();
        Assert.Equal(10, chief.GetProperty(e_GameProperty.Physical));
        Assert.DoesNotContain(chief.stateContainer.StateList, s => s.config.key == "state_rage");
        Assert.Equal(4 + 4, raider.GetProperty(e_GameProperty.Defense));
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void A_formula_keeps_the_sign_written_before_a_bound_value()
    {
        var rpn = new RPN(new[] { "2", "-round", "*" });
        rpn.BandValue("round", () => 3);
        Assert.Equal(-6, rpn.ExecuteForecast());
    }

    [Fact]
    public void The_bandits_turn_closes_on_the_heroes_and_strikes_while_they_strike_back()
    {
        Bandits();
        var party = StoreManager.Instance.GetTripHero();
        var bandit = Grid(1, 1).Character;
        // It came from (2, 2) to the grid beside two heroes; each of its slashes of 10 was struck
        // back with 12.
        Assert.Equal(1, StageGrid.Distance(bandit.Unit.Blow, party[1].Unit.Blow));
        Assert.Contains(bandit.Unit.ai.HateList[0], party);
        Assert.Equal(new[] { 100f, 80, 90 }, party.Select(Hp));
        Assert.Equal(72 - 36, Hp(bandit));
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void Closing_the_chiefs_words_enrages_the_heroes_and_reinforcements_come_on_their_round()
    {
        Raid(Camp);
        CloseWords();
        // The words' event gives every hero the rage (Physical +5).
        var party = StoreManager.Instance.GetTripHero();
        Assert.All(party, h => Assert.Equal(12 + 5, h.GetProperty(e_GameProperty.Physical)));

        while (Grid(4, 0).Character == null) EndTurn();
        Assert.Equal("goblin_raider", Grid(4, 0).Character.config.Key);
        Assert.Equal(1, RoundCounter.Totle_Round);
        Assert.Equal(3, CharacterUnit.units.Count(u => u.Cha.CharacterCamp == CharacterCamp.Enemy));
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void The_chiefs_words_show_line_by_line_on_the_key_and_hold_the_battle_until_they_end()
    {
        Raid(Camp);
        var dialogue = DialogueManager.Instance;
        Assert.True(dialogue.IsShow);
        Assert.Equal("交出你们的金子！", dialogue.content.text);
        Assert.True(dialogue.aniTg.activeSelf);
        Assert.Equal(1, dialogue.p1.childCount);
        Assert.False(ClickLimit.AlowClick);

        // A key in its first frames does not skip the first line.
        Input.PressKey(KeyCode.Space);
        Engine.RunFrames(2);
        Assert.Equal("交出你们的金子！", dialogue.content.text);

        Engine.RunFrames(15);
        Input.PressKey(KeyCode.Space);
        Engine.Frame();
        Assert.Equal("<color=#808080>交出你们的金子！\r\n\r\n</color>那就打过去。", dialogue.content.text);
        Assert.Equal(1, dialogue.p2.childCount);
        Assert.False(dialogue.aniTg.activeSelf);

        Input.PressKey(KeyCode.Space);
        Engine.Frame();
        Assert.False(dialogue.IsShow);
        Assert.False(dialogue.bg.gameObject.activeSelf);
        Engine.RunFrames(6);
        Assert.True(ClickLimit.AlowClick);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void The_priests_wolf_on_the_marked_grid_draws_the_enemies_hate()
    {
        // The first mission's reward module on a recruited priest pays for his summon talent.
        Play.FirstMissionLooted();
        Play.RecruitPriest();
        Play.Click(Object.FindObjectOfType<TavernCard>());
        var page = TavernaPage.Instance;
        Play.Click(page.heroPos.GetComponentsInChildren<HeroBoxInHall>().First(b => b.storeHero.configKey == "priest"));
        Play.Drag(page.modelDownPos.GetComponentInChildren<SoulModuleObject>(), Play.EmptyHole(page));
        Play.Click(page.group.triggers[1]);
        Play.Click(page.talentPos.GetComponentsInChildren<Talent>()[1]);
        Play.Click(page.bt_learn);
        var priest = StoreManager.Instance.heros.Single(h => h.config.Key == "priest");
        Assert.Equal(new[] { true, true }, priest.storeHero.activeTalent);
        BuildingPage.Instance.mask.GetComponent<Button>().Click();
        Play.Trip("mission_raid");
        Fight(WayOut);

        var goblin = Enemy("goblin_raider");
        while (CharacterUnit.CurrentUnit != priest.Unit) EndTurn();
        Press(KeyCode.Alpha3);
        Click(Grid(1, 0));
        var wolf = Grid(1, 0).Character;
        Assert.Equal("dire_wolf", wolf.config.Key);
        Assert.Equal(CharacterCamp.Player, wolf.CharacterCamp);
        Assert.False(wolf.Unit.CanControl);
        // The wolf stands on the event's grid: MSG_Character.Hatred (an int) reaches the goblin's AI.
        Assert.True(Engine.RunUntil(() => goblin.Unit.ai.HateList.Contains(wolf), 60));
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void Heroes_escape_at_the_way_out_when_all_are_out_the_battle_is_won_and_their_states_work_in_the_next_fight()
    {
        Raid(WayOut);
        var party = StoreManager.Instance.GetTripHero();
        Assert.True(Grid(0, 5).rangeHighlight.activeSelf);
        foreach (var hero in party)
        {
            while (CharacterUnit.CurrentUnit != hero.Unit) EndTurn();
            Click(Grid(0, 5));
            Assert.True(Engine.RunUntil(() => hero.Unit == null, 600));
        }
        Assert.True(Engine.RunUntil(() => Settlement.Instance.IsShow, 600));
        Assert.Equal(StoreUnitBattle.BattleState.HaveRusult, StoreManager.Instance.storeBattle.btState);
        Assert.Equal(3, EventManager.Instance.HelpEscapeNum);
        Assert.All(party, h => Assert.False(h.IsDead));

        // The heroes who got out fight the chief's camp next: its rage lifts them and ends.
        BackToExplore();
        Fight(Camp);
        CloseWords();
        Assert.All(party, h => Assert.Equal(12 + 5, h.GetProperty(e_GameProperty.Physical)));
        while (RoundCounter.Totle_Round < 2) EndTurn();
        Engine.Frame();
        Assert.All(party.Where(h => !h.IsDead), h => Assert.Equal(12, h.GetProperty(e_GameProperty.Physical)));
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void Killing_the_bandit_wins_records_the_kill_and_resting_heals_on_the_way_back()
    {
        Bandits();
        var party = StoreManager.Instance.GetTripHero();
        var bandit = Grid(1, 1).Character;
        EndTurn();
        while (!bandit.IsDead)
        {
            Press(KeyCode.Alpha1);
            Click(Grid(1, 1));
        }
        Assert.True(Engine.RunUntil(() => Settlement.Instance.IsShow, 600));

        var battle = StoreManager.Instance.storeBattle;
        var win = Settlement.Instance.winInExplore.GetComponent<WinInExplore>();
        Assert.True(win.gameObject.activeSelf);
        Assert.Equal(StoreUnitBattle.BattleState.HaveRusult, battle.btState);
        var kill = Assert.Single(battle.killMonster);
        Assert.Equal(ConfigDataBase<c_EnemyUnit>.Get("enemy_bandit").id, kill.x);
        Assert.Equal(2, ConfigDataBase<c_EnemyPropertyTemplate>.Get(kill.y).lv);
        Assert.Equal("击败了1个敌人", win.notice.text);
        Assert.Equal(3, win.heroPos.childCount);

        // Rest: each living hero gets back 0.6 of the beaten enemies' average MaxHp (72 -> 43).
        win.group.triggers[0].OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
        Assert.Equal("休整：恢复生命和法力", win.notice.text);
        Engine.RunSeconds(2);
        var before = party.Select(Hp).ToList();
        win.selectButton.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
        Assert.Equal(before.Select(h => System.Math.Min(100, h + 43)), party.Select(Hp));
        Assert.Equal(0, battle.selectIndex);
        Assert.True(Player.RunUntilState("Explore"));
        Engine.RunFrames(30);
        Assert.Equal("opt_boulder", OptionManager.Instance.options[2].config.key);

        Engine.Frame();
        Play.Restart();
        SuperTimer.CoroutineStart(StoreManager.Instance.Init());
        Assert.Single(StoreManager.Instance.storeBattle.killMonster);
        Assert.Equal("Explore", StoreManager.Instance.GameState);
    }

    [Fact]
    public void The_settings_show_the_conditions_toggle_the_sound_and_retreat_to_the_city()
    {
        Raid(Ambush);
        var setting = BattleSetting.Instance;
        setting.transform.Find("Open").GetComponent<Button>().Click();
        Assert.True(setting.IsShow);
        Assert.Contains("1. 消灭所有敌人", setting.victoryFailureCondition.text);
        Assert.Contains("1. 所有英雄倒下", setting.victoryFailureCondition.text);
        Assert.Contains("2. 天黑之前", setting.victoryFailureCondition.text);
        Assert.True(setting.fallBackBt.activeSelf);
        Assert.False(setting.backBt.activeSelf);

        setting.soundTrigger.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
        Assert.True(GameManager.Instance.setting.soundOff);
        Assert.True(BGMMgr.Instance.Mute);

        setting.fallBackBt.GetComponent<Button>().Click();
        MsgBox.Instance.ok1.GetComponent<Button>().Click();
        Assert.True(Player.RunUntilState("City"));
        Assert.All(StoreManager.Instance.GetTripHero(), h => Assert.True(h.storeHero.unknow));
    }

    [Fact]
    public void Dusk_loses_the_ambush_shows_the_defeat_and_closes_back_to_explore()
    {
        Raid(Ambush);
        // Dusk falls as round 1 begins.
        while (!Settlement.Instance.IsShow) EndTurn();
        Assert.Equal(1, RoundCounter.Totle_Round);
        Assert.True(Settlement.Instance.lose.activeSelf);
        Assert.False(Settlement.Instance.winInExplore.activeSelf);
        Assert.Equal(StoreUnitBattle.BattleState.Lose, StoreManager.Instance.storeBattle.btState);
        Engine.RunSeconds(2);
        Settlement.Instance.lose.GetComponentInChildren<Button>().Click();
        Assert.True(Player.RunUntilState("Explore"));
    }
}
