/*
 * Rolls the save back: data must be set before switching here, and Enter empties StoreManager,
 * waits one frame, then rebuilds the store from that data.
 */
using System.Collections;
using UnityEngine;

public class GameStateBacktracking : GameState
{
    public string data;

    public GameStateBacktracking(string name) : base(name)
    {

    }

    public override IEnumerator Enter()
    {
        StoreManager.Instance.Clear();
        yield return SuperTimer.WaitFrame(1);
        yield return StoreManager.Instance.Init(data);
    }

    public override IEnumerator Quit()
    {
        yield break;
    }
}
