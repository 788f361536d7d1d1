/*
 * Explore state: swaps sound banks as City does and marks the store as exploring. It sets
 * battleFormOption so that a battle started from exploration returns to Explore on the next login,
 * then loads the Explore scene.
 */
using System.Collections;
using UnityEngine.SceneManagement;

public class GameStateExplore : GameState
{
    public GameStateExplore(string name) : base(name)
    {

    }

    public override IEnumerator Enter()
    {
        SoundMgr.Instance.UnloadBank("战斗引导");
        SoundMgr.Instance.LoadBank("UI引导");

        StoreManager.Instance.GameState = "Explore";
        StoreManager.Instance.storeGame.battleFormOption = true;
        StoreManager.Instance.storeGame.Change = true;
        var async = SceneManager.LoadSceneAsync("Explore");
        yield return SuperTimer.WaitUntil(_ => async.isDone);
    }

    public override IEnumerator Quit()
    {
        yield break;
    }
}
