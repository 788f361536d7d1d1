/*
 * Battle state: callers fill the map, player characters, enemy group, level, brightness, extra
 * events and an optional bgm before switching to "Battle". Enter swaps sound banks, marks the
 * store as in battle, loads the Battle scene, and resets properties and turn order. It then builds
 * the stage from those fields and starts the turn order. bgm is cleared after use, so a battle
 * without a new value plays no BGM of its own.
 */
using LegendWarProConfigCenter;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameStateBattle : GameState
{
    public c_Map map;
    /// <summary>
    /// 使用随机开始位置
    /// </summary>
    public bool createEnemyRandomPosition;
    public int brightness;

    public List<Character> playerCharacters;
    public c_EnemyGroup enemyGroup;
    public int enemyLv;

    public List<c_Event> extraEvents;
    public string bgm;

    public GameStateBattle(string name) : base(name)
    {

    }

    public override IEnumerator Enter()
    {
        SoundMgr.Instance.UnloadBank("UI引导");
        SoundMgr.Instance.LoadBank("战斗引导");

        RoundCounter.Totle_Round = 0;
        // Stored so that Login can tell, on the next start, that the game was left in a battle.
        StoreManager.Instance.GameState = "Battle";
        AsyncOperation async = SceneManager.LoadSceneAsync("Battle");
        yield return SuperTimer.WaitUntil(_ => async.isDone);
        Property.Init();
        OrderManager.Instance.Init();
        yield return SuperTimer.WaitFrame(1);
        yield return CreateStage();
        StoreManager.Instance.storeBattle.btState = StoreUnitBattle.BattleState.InBattle;
        StoreManager.Instance.storeBattle.Clear();
        // Started but not waited on, so Enter finishes while it runs.
        SuperTimer.CoroutineStart(OrderManager.Instance.End());
        SoundMgr.Instance.TryPlay("event:/战斗引导/1");
        DataStatistics.Instance.Commit();

        if (bgm != null)
            BGMMgr.Instance.Play(bgm);
        bgm = null;
    }

    public override IEnumerator Quit()
    {
        yield break;
    }

    IEnumerator CreateStage()
    {
        yield return Stage.Instance.SetStage(map, extraEvents);
        Stage.Instance.Brightness = brightness;

        HpDisplayWithSpriteRenderer.EnemyControlLv = enemyLv;
        // Averages max HP over every player character, dead ones included; LINQ Average throws on
        // an empty sequence, so playerCharacters must not be empty.
        HpDisplayWithSpriteRenderer.HelpAvgHp = (int)playerCharacters.Average(c => c.GetProperty(e_GameProperty.MaxHp, true));

        Queue<Onto> hero = new Queue<Onto>();
        playerCharacters.ForEach(character =>
        {
            // Dead characters get no unit on the stage.
            if (!character.IsDead)
                hero.Enqueue(character.CreateUnit(true));
        });

        Stage.Instance.SetPlayer(hero);

        List<int> groupOrder = new List<int>();
        for (int i = 0; i < enemyGroup.units.Count; i++)
        {
            Queue<Onto> group = new Queue<Onto>();
            List<c_EnemyUnit> units = enemyGroup.units[i];
            for (int j = 0; j < units.Count; j++)
            {
                // Each unit's level is enemyLv plus lv_fix[i][j] when lv_fix exists; for example,
                // enemyLv 10 with lv_fix[1][0] = -2 gives the first unit of group 1 level 8.
                int lvFix = 0;
                if (enemyGroup.lv_fix != null)
                    lvFix = enemyGroup.lv_fix[i][j];

                Character character = new Character(units[j], CharacterCamp.Enemy, enemyLv + lvFix, false);
                CharacterUnit unit = character.CreateUnit(false);
                group.Enqueue(unit);
                //AI重定义
                if (enemyGroup.ai_fix != null && enemyGroup.ai_fix.Count - 1 >= i && enemyGroup.ai_fix[i] != null && enemyGroup.ai_fix[i][j] != null)
                    unit.AiReset(enemyGroup.ai_fix[i][j]);
            }
            // With random placement, each group takes a random spawn index from groupOrder, which
            // is refilled with 0..spawn_point.Count-1 whenever it is empty; otherwise group i uses
            // spawn index i.
            if (createEnemyRandomPosition)
            {
                if (groupOrder.Count <= 0)
                {
                    for (int spawnNum = 0; spawnNum < map.spawn_point.Count; spawnNum++)
                        groupOrder.Add(spawnNum);
                }
                Stage.Instance.SetEnemy(group, groupOrder.RandomPopElement());

            }
            else
                Stage.Instance.SetEnemy(group, i);
        }
    }
}
