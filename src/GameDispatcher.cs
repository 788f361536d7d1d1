/*
 * Owns the six named game states and moves between them one at a time. Switch looks up a state by
 * name and runs a coroutine that quits the current state, optionally passes through the Loading
 * scene, and enters the new state. It then records the new state as Current and calls the caller's
 * callback. A guard flag drops any Switch request made while a switch is running, and unused
 * assets are unloaded after each change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public sealed class GameDispatcher
{
    /// <summary>
    /// 获取当前的状态
    /// </summary>
    public GameState Current
    {
        get;
        private set;
    }

    private readonly Dictionary<string, GameState> stateDic = new Dictionary<string, GameState>();

    private bool switchProtect;

    #region 单例模式
    private static GameDispatcher _instance;
    /// <summary>
    /// Created lazily on first access; the constructor throws if an instance already exists.
    /// </summary>
    public static GameDispatcher Instance => _instance ?? (_instance = new GameDispatcher());

    protected GameDispatcher()
    {
        if (_instance != null)
        {
            throw new System.ArgumentException("单利模式不能使用new，使用Instance访问唯一对象" + "\nError@" + typeof(GameDispatcher));
        }
        Init();
    }
    #endregion
    /// <summary>
    /// 初始化
    /// </summary>
    void Init()
    {
        // These string names are the keys that Switch and GetGameStateInstance take.
        AddState(new GameStateInit("Open"));
        AddState(new GameStateCity("City"));
        AddState(new GameStateBattle("Battle"));
        AddState(new GameStateExplore("Explore"));
        AddState(new GameStateLogin("Login"));
        AddState(new GameStateBacktracking("Backtracking"));
    }

    public GameState GetGameStateInstance(string key)
    {
        if (stateDic.ContainsKey(key) == false)
            throw new System.NullReferenceException("不存在" + key + "的游戏状态！");
        return stateDic[key];
    }

    public T GetCurrent<T>() where T : GameState
    {
        // Returns null when Current is null or is not of type T.
        return Current as T;
    }

    /// <summary>
    /// 切换游戏状态
    /// </summary>
    /// <param name="stateName">状态名称</param>
    /// <param name="changeScene">是否更换当前场景</param>
    /// <param name="success">成功后回调</param>
    public void Switch(string stateName, bool changeScene = true, System.Action success = null)
    {
        // A request made during another switch is dropped silently, and its callback never runs.
        if (switchProtect) return;

        GameState state;
        if (stateDic.TryGetValue(stateName, out state) == false)
            throw new System.NullReferenceException("不存在游戏状态<" + stateName + ">");

        SuperTimer.CoroutineStart(Coroutine(state, changeScene, success));
    }

    IEnumerator Coroutine(GameState gs, bool changeScene, System.Action success)
    {
        switchProtect = true;

        // Current is still the old state while the new one enters, so GetCurrent called inside
        // Enter returns the previous state.
        if (Current != null) yield return Current.Quit();
        if (changeScene)
        {
            // Skipped when the Loading scene is already active, so back-to-back switches don't
            // reload it.
            if (SceneManager.GetActiveScene().name.Equals("Loading") == false)
            {
                AsyncOperation async = SceneManager.LoadSceneAsync("Loading");
                yield return SuperTimer.WaitUntil(_ => async.isDone);
            }
        }
        yield return gs.Enter();    //确保新状态内部不允许进行状态切换！否则会引发Bug！

        Current = gs;
        // Cleared before the callback, so a callback may itself call Switch, as Login.OnClick does
        // to chain states.
        switchProtect = false;

        success?.Invoke();

        //GC
        yield return Resources.UnloadUnusedAssets();
    }

    void AddState(GameState state)
    {
        if (stateDic.ContainsKey(state.Name))
        {
            throw new System.ArgumentException();
        }

        state.Init();
        stateDic.Add(state.Name, state);
    }
}
