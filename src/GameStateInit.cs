/*
 * Startup loading state, entered from Login as "Open". It loads config, then resources, the BGM
 * bank and the store, waiting on each in turn because later steps read what earlier ones load.
 * Touch, keyboard and first-run statistics are set up only on the first entry per app run, while
 * bag registration and mine setup repeat on every entry.
 */
using System.Collections;
using SuperConfig;
using UnityEngine;

public class GameStateInit : GameState
{

    bool appFirst = true;

    public GameStateInit(string name) : base(name)
    {

    }

    public override IEnumerator Enter()
    {
        //配置读取
        ConfigManager.LoadInUnityAsync("Config\\ConfigPath");
        yield return SuperTimer.WaitUntil(_ => ConfigManager.IsDone);
        //资源开启异步读取
        SuperResource.LoadAsync();
        yield return SuperTimer.WaitUntil(_ => SuperResource.IsDone);
        BGMMgr.Instance.LoadBank("BGM");
        yield return StoreManager.Instance.Init();
        //非顺序设置
        if (appFirst)
        {
            SuperTouch.Init();
            // Touch input is refused while no message box exists or one is showing.
            SuperTouch.AlowFun = tf =>
            {
                if (MsgBox.Instance == null || MsgBox.Instance.IsActive)
                    return false;
                else
                    return true;
            };
            KeyBoard.Instance.Init();
            appFirst = false;

            DataStatistics.Instance.recorder.deviceId = DataStatistics.Instance.deviceId;
            DataStatistics.Instance.recorder.firstGame = System.DateTime.Now.ToString();
            DataStatistics.Instance.recorder.Change = true;
        }
        //背包注册
        BagManager.Instance.BagReg("inventory", ConfigDataBase<LegendWarProConfigCenter.c_Parameters>.First.normal_bag_max_count, 49);
        // Both bag capacities come from the first c_Parameters config entry, which is why config
        // must be loaded before this point.
        BagManager.Instance.BagReg("battle", ConfigDataBase<LegendWarProConfigCenter.c_Parameters>.First.battle_bag_max_count, 49);
        //矿场
        MineManager.Instance.Init();
    }

    public override IEnumerator Quit()
    {
        yield break;
    }
}
