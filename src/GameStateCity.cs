/*
 * City state: swaps sound banks, starts the city BGM, and marks the store as in the city. It
 * clears battleFormOption so that a battle begun from here resumes to City on the next login, then
 * loads the City scene. On the first game it plays the first plot and unlocks the starting
 * buildings and buttons. It also plays guide sounds when fallBack is unlocked or an unlocked
 * mission has been explored.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameStateCity : GameState
{
    public GameStateCity(string name) : base(name) { }

    public override IEnumerator Enter()
    {
        SoundMgr.Instance.UnloadBank("战斗引导");
        SoundMgr.Instance.LoadBank("UI引导");
        BGMMgr.Instance.Play("event:/BGM/BGM2");

        StoreManager.Instance.GameState = "City";
        StoreManager.Instance.storeGame.battleFormOption = false;
        StoreManager.Instance.storeGame.Change = true;
        var async = SceneManager.LoadSceneAsync("City");
        yield return SuperTimer.WaitUntil(_ => async.isDone);

        var store = StoreManager.Instance.storeGame;
        if (store.firstGame)
        {
            // Cleared and flagged before the plot plays, so the unlocks below happen only once per
            // save.
            store.firstGame = false;
            store.Change = true;
            Daily.Instance.DayPass();
            LegendWarProConfigCenter.ConfigExtend.Play(SuperConfig.ConfigDataBase<LegendWarProConfigCenter.c_Plot>.First, () =>
            {
                SoundMgr.Instance.TryPlay("event:/UI引导/1");
            });
            //解锁建筑
            Locker.Instance.Set("hall", true);
            Locker.Instance.Set("tavern", true);
            Locker.Instance.Set("mine", true);
            Locker.Instance.Set("alchemy", true);
            Locker.Instance.Set("warehouse", true);
            Locker.Instance.Set("hospital", true);

            Locker.Instance.Set("dailyButton", true);
            Locker.Instance.Set("fallBack", true);
            Locker.Instance.Set("backtracking", true);
        }
        //留念
        if (!Locker.Instance.IsLock("fallBack"))
        {
            // Plays on every city entry once fallBack is unlocked, which the first-game branch
            // does.
            SoundMgr.Instance.TryPlay("event:/UI引导/首次回归时间");
        }
        //事件
        if (StoreManager.Instance.storeExplore.discoveryDegree.Any(p => StoreManager.Instance.storeExplore.unlockMission.Contains(p.Key) && p.Value > 0))
        {
            // Plays when any discoveryDegree key that is also in unlockMission has a value above
            // 0.
            SoundMgr.Instance.TryPlay("event:/UI引导/首次完成探索");
        }
    }

    public override IEnumerator Quit()
    {
        yield break;
    }
}
