// J21-J27: a battle as the player fights it: setup, turns, moves and skills, states, the enemy's
// turn, battle events, settings and results.
using System.Collections.Generic;
using System.Linq;
using LegendWarProConfigCenter;
using SuperConfig;
using UnityEngine;
using Xunit;

public class BattleTests
{
    /// <summary>Starts a battle as Option.OnClick does and runs until the first turn is given.</summary>
    static void Fight(string map, string group, List<Character> heroes = null, params string[] events)
    {
        var battle = (GameStateBattle)GameDispatcher.Instance.GetGameStateInstance("Battle");
        battle.map = ConfigDataBase<c_Map>.Get(map);
        battle.enemyGroup = ConfigDataBase<c_EnemyGroup>.Get(group);
        battle.playerCharacters = heroes ?? StoreManager.Instance.heros.Take(2).ToList();
        battle.extraEvents = events.Select(ConfigDataBase<c_Event>.Get).ToList();
        battle.enemyLv = 1;
        battle.brightness = 2;
        GameDispatcher.Instance.Switch("Battle", true);
        Assert.True(Player.RunUntilState("Battle"), string.Join("\n", Debug.Errors));
        Assert.True(Engine.RunUntil(() => CharacterUnit.CurrentUnit != null, 600));
    }

    /// <summary>The heroes set out on the raid mission (as Trip.OnTrip and TripData.ExploreDataInit
    /// do, less the Explore screens) and pick its first option, the raiders' fight.</summary>
    static void Explore(params string[] events)
    {
        var mission = ConfigDataBase<c_Mission>.Get("mission_raid");
        StoreManager.Instance.SetTripHero(StoreManager.Instance.heros.Take(2).ToList());
        StoreManager.Instance.storeExplore.NewMission(mission);
        OptionDataMgr.Instance.Init(mission);
        GameDispatcher.Instance.Switch("Explore");
        Assert.True(Player.RunUntilState("Explore"));
        var option = OptionDataMgr.Instance.GetOptions(1)[0];
        Option.LastClickIndex = 0;
        Fight(option.arg_map[0].key, option.arg_unit[0].key, StoreManager.Instance.GetTripHero(), events);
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

    /// <summary>A priest joins as the first heroes did, with both talents (heal, summon) learnt.</summary>
    static Character Priest()
    {
        var store = StoreManager.Instance.Get<StoreHero>();
        store.heroName = "Priest";
        store.configKey = "priest";
        store.storeBlocker.soulBlockConfigKey = "sb_basic";
        store.activeTalent = new List<bool> { true, true };
        var priest = StoreManager.Instance.AddHero(store);
        priest.NewHero();
        return priest;
    }

    static string TipText() { return Tip.Instance.GetComponentsInChildren<UnityEngine.UI.Text>().Last().text; }

    static float Hp(Character c) { return c.GetProperty(e_GameProperty.CurrentHp); }
    static float Ap(Character c) { return c.GetProperty(e_GameProperty.CurrentAp); }

    [Fact]
    public void J21_entering_a_battle_places_the_heroes_and_enemies_and_gives_the_first_turn()
    {
        Play.NewPlayer();
        Play.ToCity();
        Fight("map_meadow", "group_raiders");
        var heroes = StoreManager.Instance.heros;
        Assert.Same(heroes[0], Grid(0, 0).Character);
        Assert.Same(heroes[1], Grid(0, 1).Character);
        Assert.Equal("goblin_raider", Grid(4, 5).Character.config.Key);
        Assert.Same(heroes[0].Unit, CharacterUnit.CurrentUnit);
        Assert.Equal(new[] { "event_all_dead", "event_heroes_fall" }, EventManager.Instance.GetActiveEvent().Select(e => e.config.key).OrderBy(k => k));
        Assert.Equal(StoreUnitBattle.BattleState.InBattle, StoreManager.Instance.storeBattle.btState);
        // The hero's panel and skill bar (the slash on key 1).
        Engine.Frame();
        Assert.Equal("100 / 100", CharacterStatement.Instance.hpText.text);
        Assert.Equal("1", SkillManager.Instance.framePos.GetComponentInChildren<UseSkillFrame>().shortcutKey.text);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void J22_the_end_turn_button_or_space_ends_a_turn_and_a_round_passes_once_every_unit_has_acted()
    {
        Play.NewPlayer();
        Play.ToCity();
        Fight("map_meadow", "group_raiders");
        var heroes = StoreManager.Instance.heros;
        var rounds = new List<int>();
        new MessengerBulider(rounds).AddListener<int>(MSG_Rounder.OnRound, rounds.Add);

        // The skill bar's end-of-turn button ends the first turn, the Space key the second.
        Engine.RunFrames(30);
        SkillManager.Instance.transform.Find("EndTurn").GetComponent<UnityEngine.UI.Button>().Click();
        Assert.True(Engine.RunUntil(() => CharacterUnit.CurrentUnit == heroes[1].Unit, 100));
        Assert.Equal(0, RoundCounter.Totle_Round);
        Press(KeyCode.Space);
        Assert.True(Engine.RunUntil(() => CharacterUnit.CurrentUnit == heroes[0].Unit, 600));
        Assert.Equal(new[] { 1 }, rounds);
        Assert.Equal(1, RoundCounter.Totle_Round);
        Assert.Equal(10, Ap(heroes[0]));
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void A_long_press_on_a_unit_shows_its_information_until_closed()
    {
        Play.NewPlayer();
        Play.ToCity();
        Fight("map_meadow", "group_raiders");
        Engine.RunFrames(20);
        Input.mousePosition = Camera.main.WorldToScreenPoint(Grid(4, 5).transform.position);
        Input.SetMouseButton(0, true);
        Engine.RunSeconds(1);
        Input.SetMouseButton(0, false);
        Engine.Frame();
        var inf = UnitInf.Instance;
        Assert.True(inf.container.activeSelf);
        Assert.Equal("哥布林劫匪", inf.unitName.text);
        var hp = inf.propertyPos.GetChild(0).GetComponent<ProPair>();
        Assert.Equal("45", hp.value.text);
        inf.container.transform.Find("Close").GetComponent<UnityEngine.UI.Button>().Click();
        Assert.False(inf.container.activeSelf);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void J23_a_hero_walks_around_what_blocks_paying_ap_and_strikes_with_the_number_key()
    {
        Play.NewPlayer();
        Play.ToCity();
        Fight("map_meadow", "group_raiders");
        var heroes = StoreManager.Instance.heros;
        var goblin = Grid(4, 5).Character;

        // The other hero stands on (0, 1), so the way to (0, 2) goes round it: 4 steps, 1 AP each.
        Click(Grid(0, 2));
        Assert.Same(heroes[0], Grid(0, 2).Character);
        Assert.Null(Grid(0, 0).Character);
        Assert.Equal(6, Ap(heroes[0]));
        Press(KeyCode.Space);
        var hero = heroes[1];
        Click(Grid(3, 5));
        Assert.Same(hero, Grid(3, 5).Character);
        Assert.Equal(3, Ap(hero));

        // Key 1 aims the slash; a click on the goblin strikes it for Physical 12 (rate capped at
        // 1), and the goblin strikes back with its claw for its Physical 8.
        Press(KeyCode.Alpha1);
        Assert.True(CharacterUnit.SkillState);
        Click(Grid(4, 5));
        Assert.True(Engine.RunUntil(() => ClickLimit.AlowClick && Hp(hero) < 100, 600));
        Assert.Equal(45 - 12, Hp(goblin));
        Assert.Equal(100 - 8, Hp(hero));
        Assert.Equal(1, Ap(hero));
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void A_skill_short_of_ap_is_refused_and_changes_nothing()
    {
        Play.NewPlayer();
        Play.ToCity();
        Fight("map_meadow", "group_raiders");
        var hero = StoreManager.Instance.heros[0];
        Click(Grid(0, 3));
        Click(Grid(4, 4));
        Assert.Equal(0, Ap(hero));

        Press(KeyCode.Alpha1);
        Assert.False(CharacterUnit.SkillState);
        Assert.Equal("行动力不足", TipText());
        Click(Grid(4, 5));
        Assert.Equal(0, Ap(hero));
        Assert.Equal(45, Hp(Grid(4, 5).Character));
        Assert.Equal(100, Hp(hero));
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void J24_a_heal_is_capped_then_cools_down_and_a_bolt_lands_when_its_hit_plays()
    {
        Play.NewPlayer();
        Play.ToCity();
        var warrior = StoreManager.Instance.heros[0];
        var priest = Priest();
        warrior.SetProperty(e_GameProperty.CurrentHp, 85, false);
        Fight("map_meadow", "group_raiders", new List<Character> { warrior, priest });
        var goblin = Grid(4, 5).Character;
        Press(KeyCode.Space);
        Assert.Same(priest.Unit, CharacterUnit.CurrentUnit);

        // The heal (its frame clicked) gives 2 x Magic 10, no more than the warrior lacks, for 2 AP
        // and 5 MP; then it cools down for 2 rounds.
        SkillManager.Instance.framePos.GetChild(1).GetComponent<SuperUI.SuperButton>().OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
        Click(Grid(0, 0));
        Assert.Equal(100, Hp(warrior));
        Assert.Equal(40 - 5, priest.GetProperty(e_GameProperty.CurrentMp));
        Assert.Equal(8, Ap(priest));
        Press(KeyCode.Alpha2);
        Assert.Equal("技能冷却中", TipText());
        Assert.False(CharacterUnit.SkillState);
        Assert.Equal(40 - 5, priest.GetProperty(e_GameProperty.CurrentMp));
        Assert.Equal(8, Ap(priest));

        // The bolt flies (bullet_bolt) and hits (effect_burst, whose clip sends OnExplosion):
        // Magic 10 at a rate capped to 1.
        Click(Grid(2, 4));
        Press(KeyCode.Alpha1);
        Click(Grid(4, 5));
        Assert.True(Engine.RunUntil(() => Hp(goblin) < 45, 300));
        Assert.Equal(45 - 10, Hp(goblin));
        Assert.Equal(0, Ap(priest));
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void J24_a_state_ends_after_its_rounds_while_a_halo_stays_on_those_near_its_bearer()
    {
        Play.NewPlayer();
        Play.ToCity();
        Fight("map_meadow", "group_warband");
        var chief = Grid(4, 5).Character;
        var raider = CharacterUnit.units.Select(u => u.Cha).Single(c => c.config.Key == "goblin_raider");
        Engine.Frame();
        // Rage: Physical +5 for 2 rounds; the war cry's guard: Defense +4 within 2 grids.
        Assert.Equal(10 + 5, chief.GetProperty(e_GameProperty.Physical));
        Assert.Equal(4 + 4, raider.GetProperty(e_GameProperty.Defense));
        for (var round = 1; round <= 2; round++)
        {
            Press(KeyCode.Space);
            Press(KeyCode.Space);
            Assert.True(Engine.RunUntil(() => RoundCounter.Totle_Round == round, 600));
            Engine.Frame();
        }
        Assert.Equal(10, chief.GetProperty(e_GameProperty.Physical));
        Assert.DoesNotContain(chief.stateContainer.StateList, s => s.config.key == "state_rage");
        Assert.Equal(4 + 4, raider.GetProperty(e_GameProperty.Defense));
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void J25_an_enemy_turn_closes_on_the_nearest_hero_and_claws_it_while_it_strikes_back()
    {
        Play.NewPlayer();
        Play.ToCity();
        Fight("map_ambush", "group_raiders");
        var hero = StoreManager.Instance.heros[1];
        var goblin = Grid(2, 3).Character;
        // The goblin saw the heroes as it came: that sped it up, so it acts first.
        Assert.Same(goblin.Unit, CharacterUnit.CurrentUnit);
        Assert.True(Engine.RunUntil(() => CharacterUnit.CurrentUnit.CanControl, 1200));
        Assert.Equal(1, StageGrid.Distance(goblin.Unit.Blow, hero.Unit.Blow));
        Assert.Same(hero, goblin.Unit.ai.HateList[0]);
        // Three claws of 8 (AP 10 - 3 steps), each struck back by a slash of 12.
        Assert.Equal(100 - 24, Hp(hero));
        Assert.Equal(45 - 36, Hp(goblin));
        Assert.Equal(100, Hp(StoreManager.Instance.heros[0]));
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void J26_a_dialogue_holds_the_battle_its_close_adds_a_state_event_and_reinforcements_come_on_their_round()
    {
        Play.NewPlayer();
        Play.ToCity();
        Fight("map_meadow", "group_raiders", null, "event_greeting", "event_reinforce");
        var heroes = StoreManager.Instance.heros;
        Assert.True(DialogueManager.Instance.IsShow);
        Assert.Equal("交出你们的金子！", DialogueManager.Instance.content.text);
        Assert.False(ClickLimit.AlowClick);

        // Space closes it; the dialogue's event then gives every hero the rage (Physical +5).
        Press(KeyCode.Space);
        Assert.False(DialogueManager.Instance.IsShow);
        Engine.Frame();
        Assert.Equal(12 + 5, heroes[0].GetProperty(e_GameProperty.Physical));
        Assert.Same(heroes[0].Unit, CharacterUnit.CurrentUnit);

        Press(KeyCode.Space);
        Press(KeyCode.Space);
        Assert.True(Engine.RunUntil(() => Grid(4, 0).Character != null && ClickLimit.AlowClick, 1200));
        Assert.Equal("goblin_raider", Grid(4, 0).Character.config.Key);
        Assert.Equal(2, CharacterUnit.units.Count(u => u.Cha.CharacterCamp == CharacterCamp.Enemy));
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void J26_a_hate_injection_makes_the_enemies_hunt_the_summoned_wolf()
    {
        Play.NewPlayer();
        Play.ToCity();
        var priest = Priest();
        Fight("map_meadow", "group_raiders", new List<Character> { StoreManager.Instance.heros[0], priest }, "event_hunt_wolf");
        var goblin = Grid(4, 5).Character;
        Press(KeyCode.Space);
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
    public void J26_heroes_escape_at_the_exit_and_when_all_are_out_the_battle_is_won_and_closes_to_the_city()
    {
        Play.NewPlayer();
        Play.ToCity();
        Fight("map_meadow", "group_raiders", null, "event_exit", "event_all_out");
        var heroes = StoreManager.Instance.heros;
        Assert.True(Grid(0, 5).rangeHighlight.activeSelf);
        Click(Grid(0, 5));
        Assert.True(Engine.RunUntil(() => heroes[0].Unit == null && CharacterUnit.CurrentUnit == heroes[1].Unit, 600));
        Assert.False(Settlement.Instance.IsShow);
        Click(Grid(0, 5));
        Assert.True(Engine.RunUntil(() => Settlement.Instance.IsShow, 600));
        Assert.Equal(StoreUnitBattle.BattleState.HaveRusult, StoreManager.Instance.storeBattle.btState);
        Assert.Equal(2, EventManager.Instance.HelpEscapeNum);

        Engine.RunSeconds(2);
        Settlement.Instance.bg.GetComponent<UnityEngine.UI.Button>().Click();
        Assert.True(Player.RunUntilState("City"));
        Assert.All(heroes, h => Assert.False(h.IsDead));
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void J27_killing_every_enemy_in_exploration_wins_records_the_kill_and_resting_heals_on_the_way_back()
    {
        Play.NewPlayer();
        Play.ToCity();
        Explore();
        var heroes = StoreManager.Instance.heros;
        var goblin = Grid(2, 3).Character;
        Assert.True(Engine.RunUntil(() => CharacterUnit.CurrentUnit.CanControl, 1200));
        Assert.Equal(9, Hp(goblin));
        var near = goblin.Unit.Blow.GetDistance(1, 1).First(g => g.IsEmpty);
        Click(near);
        Press(KeyCode.Alpha1);
        Click(goblin.Unit.Blow);
        Assert.True(Engine.RunUntil(() => Settlement.Instance.IsShow, 600));
        Assert.True(goblin.IsDead);

        var battle = StoreManager.Instance.storeBattle;
        var win = Settlement.Instance.winInExplore.GetComponent<WinInExplore>();
        Assert.True(win.gameObject.activeSelf);
        Assert.Equal(StoreUnitBattle.BattleState.HaveRusult, battle.btState);
        var kill = Assert.Single(battle.killMonster);
        Assert.Equal(ConfigDataBase<c_EnemyUnit>.Get("goblin_raider").id, kill.x);
        Assert.Equal(1, ConfigDataBase<c_EnemyPropertyTemplate>.Get(kill.y).lv);
        Assert.Equal("击败了1个敌人", win.notice.text);
        Assert.Equal(2, win.heroPos.childCount);

        // Rest: each living hero gets back 0.6 of the beaten enemies' average MaxHp (45 -> 27).
        win.group.triggers[0].OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
        Assert.Equal("休整：恢复生命和法力", win.notice.text);
        Engine.RunSeconds(2);
        var before = heroes.Select(Hp).ToList();
        win.selectButton.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
        Assert.Equal(before.Select(h => System.Math.Min(100, h + 27)), heroes.Select(Hp));
        Assert.Equal(0, battle.selectIndex);
        Assert.True(Player.RunUntilState("Explore"));

        Engine.Frame();
        Play.Restart();
        SuperTimer.CoroutineStart(StoreManager.Instance.Init());
        Assert.Single(StoreManager.Instance.storeBattle.killMonster);
        Assert.Equal("Explore", StoreManager.Instance.GameState);
    }

    [Fact]
    public void J27_the_settings_show_the_conditions_toggle_the_sound_and_retreat_to_the_city()
    {
        Play.NewPlayer();
        Play.ToCity();
        Locker.Instance.Action1();
        Explore();
        var setting = BattleSetting.Instance;
        Engine.RunFrames(5);
        setting.transform.Find("Open").GetComponent<UnityEngine.UI.Button>().Click();
        Assert.True(setting.IsShow);
        Assert.Contains("1. 消灭所有敌人", setting.victoryFailureCondition.text);
        Assert.Contains("1. 所有英雄倒下", setting.victoryFailureCondition.text);
        Assert.True(setting.fallBackBt.activeSelf);
        Assert.False(setting.backBt.activeSelf);

        setting.soundTrigger.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
        Assert.True(GameManager.Instance.setting.soundOff);
        Assert.True(BGMMgr.Instance.Mute);

        setting.fallBackBt.GetComponent<UnityEngine.UI.Button>().Click();
        MsgBox.Instance.ok1.GetComponent<UnityEngine.UI.Button>().Click();
        Assert.True(Player.RunUntilState("City"));
        Assert.All(StoreManager.Instance.GetTripHero(), h => Assert.True(h.storeHero.unknow));
    }

    [Fact]
    public void J27_losing_in_exploration_shows_the_defeat_and_closes_back_to_explore()
    {
        Play.NewPlayer();
        Play.ToCity();
        Explore("event_dusk");
        Assert.True(Engine.RunUntil(() => CharacterUnit.CurrentUnit.CanControl, 1200));
        Press(KeyCode.Space);
        Press(KeyCode.Space);
        // Dusk falls as round 1 begins.
        Assert.True(Engine.RunUntil(() => Settlement.Instance.IsShow, 600));
        Assert.True(Settlement.Instance.lose.activeSelf);
        Assert.False(Settlement.Instance.winInExplore.activeSelf);
        Assert.Equal(StoreUnitBattle.BattleState.Lose, StoreManager.Instance.storeBattle.btState);
        Engine.RunSeconds(2);
        Settlement.Instance.lose.GetComponentInChildren<UnityEngine.UI.Button>().Click();
        Assert.True(Player.RunUntilState("Explore"));
    }
}
