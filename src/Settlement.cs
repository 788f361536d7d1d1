/*
 * Shows the end-of-battle result screen and records the outcome. Show picks a panel from the
 * result and the battle mode, updates the battle state and statistics, and commits them. Close
 * works only from 1.5 seconds after Show and then switches to the Explore or City scene. IsShow
 * blocks another Show until 0.2 seconds after Close.
 */
using UnityEngine;
using LegendWarProConfigCenter;

public class Settlement : MonoBehaviour
{
    private static Settlement _instance;
    public static Settlement Instance => _instance;

    public GameObject bg;
    public GameObject winInExplore,lose,winInAttack;
    public GameObject gameOver;
    public bool IsShow { get; private set; }
    private bool isWin;
    /// <summary>
    /// Show sets this false and a timer sets it true 1.5 seconds later. Until then, Close refuses
    /// and returns false.
    /// </summary>
    private bool alow;
    //为了防止残留的界面上的退出按钮的事件调用
    private int closeMark;

    private void Awake()
    {
        if (_instance != null && _instance.gameObject != null) {
            Debug.LogWarning("出现多个对象\nError@" + typeof(Settlement));
            Destroy(gameObject);
            return;
        }
        _instance = GetComponent<Settlement>();
        Init();
    }

    private void Init()
    {
        winInExplore.SetActive(false);
        winInAttack.SetActive(false);
        lose.SetActive(false);
        gameOver.SetActive(false);
        bg.SetActive(false);
    }

    //界面显示
    public void Show(bool win)
    {
        if (IsShow)
        {
            return;
        }
        var exp = StoreManager.Instance.storeGame.battleFormOption;
        alow = false;
        SuperTimer.SetTimer(()=> { alow = true; }, 1.5f);
        IsShow = true;
        isWin = win;
        bg.SetActive(true);
        var stroeBattle = StoreManager.Instance.storeBattle;
        if (isWin){
            // An explore win applies the option the player last clicked. It executes the option,
            // calls OptionDataMgr.CreateOptionWithExecute for the same index, clears that index's
            // approach effects and marks the explore store as changed.
            if (exp)
            {
                winInExplore.SetActive(true);
                winInExplore.GetComponent<WinInExplore>().Init();
                StoreUnitExplore store = StoreManager.Instance.storeExplore;
                var op = SuperConfig.ConfigDataBase<c_ExploreOption>.Get(store.exploreOptions[Option.LastClickIndex]);
                //继续
                ConfigExtend.OnExecute(op, Option.LastClickIndex);
                OptionDataMgr.Instance.CreateOptionWithExecute(Option.LastClickIndex, null);
                store.approachEffectOptionKey[Option.LastClickIndex].Clear();
                store.Change = true;
                if (op.key == "option_第一章BOSS")
                {
                    DataStatistics.Instance.recorder.AddKeyEvent("旱魃胜利");
                }
                if (op.key == "option_迷之巢穴_战斗4")
                {
                    DataStatistics.Instance.recorder.AddKeyEvent("骨龙胜利");
                }
            } else if (StoreManager.Instance.storeAttackData.isAttack) {
                winInAttack.SetActive(true);
                winInAttack.GetComponent<WinInAttack>().Init(
                    SuperConfig.ConfigDataBase<c_DaliyBattle>.Get(StoreManager.Instance.storeAttackData.daliyBattle));
                DataStatistics.Instance.recorder.passAttack = StoreManager.Instance.storeAttackData.clearance;
                DataStatistics.Instance.recorder.Change = true;
                DataStatistics.Instance.Commit(true);
            }
            // A win in neither mode shows only the background, but it still sets the result state
            // and counts the win.
            stroeBattle.btState = StoreUnitBattle.BattleState.HaveRusult;
            DataStatistics.Instance.recorder.winCount++;
        }
        else{
            // A loss changes the battle state and loseCount only in explore mode or during an
            // attack.
            if (exp)
            {
                lose.SetActive(true);
                stroeBattle.btState = StoreUnitBattle.BattleState.Lose;
                DataStatistics.Instance.recorder.loseCount++;
                var op = SuperConfig.ConfigDataBase<c_ExploreOption>.Get(StoreManager.Instance.storeExplore.exploreOptions[Option.LastClickIndex]);
                if (op.key == "option_第一章BOSS")
                {
                    DataStatistics.Instance.recorder.AddKeyEvent("旱魃战败");
                }
                if (op.key == "option_迷之巢穴_战斗4")
                {
                    DataStatistics.Instance.recorder.AddKeyEvent("骨龙战败");
                }
            }
            else if (StoreManager.Instance.storeAttackData.isAttack)
            {
                gameOver.SetActive(true);
                stroeBattle.btState = StoreUnitBattle.BattleState.Lose;
                DataStatistics.Instance.recorder.loseCount++;
            }
        }
        DataStatistics.Instance.recorder.Change = true;
        DataStatistics.Instance.Commit(false);
        stroeBattle.Change = true;
        // ReduceState runs on every explore result, whether win or loss.
        if (exp)
        {
            StoreManager.Instance.storeExplore.ReduceState();
        }
    }

    public void Bt_Close()
    {
        Close();
    }

    //界面的关闭，并且跳转
    public bool Close()
    {
        // Bt_Close ignores this result. WinInExplore.OnClick uses it to skip its own changes when
        // the close is refused.
        if(!alow)
        {
            return false;
        }
        bg.SetActive(false);
        // The target scene depends on the same battleFormOption flag that Show used. The Explore
        // switch runs ExploreDataInit as its callback.
        if (StoreManager.Instance.storeGame.battleFormOption){
            GameDispatcher.Instance.Switch("Explore", true, () => { TripData.Instance.ExploreDataInit(); });
        }
        else{
            GameDispatcher.Instance.Switch("City");
        }
        SuperTimer.SetTimer(() => { IsShow = false; }, 0.2f);
        return true;
    }

    public static void OnRestart(){
    }

    public static void Backtracking(int day){
    }
}
