/*
 * Base for the named game states: GameDispatcher calls Init once at registration, then yields on
 * Quit of the old state and Enter of the new one, so each runs as a coroutine to completion.
 */
using System.Collections;

public abstract class GameState
{
    /// <summary>
    /// 状态名称
    /// </summary>
    public string Name { get; private set; }

    /// <summary>
    /// 构造一个游戏状态
    /// </summary>
    /// <param name="name">状态名称</param>
    protected GameState(string name)
    {
        Name = name;
    }

    /// <summary>
    /// 初始化
    /// </summary>
    public void Init()
    {

    }

    /// <summary>
    /// 无限循环可以防止异常结束
    /// </summary>
    /// <returns></returns>
    public abstract IEnumerator Enter();

    /// <summary>
    /// 无限循环可以防止异常结束
    /// </summary>
    /// <returns></returns>
    public abstract IEnumerator Quit();
}
