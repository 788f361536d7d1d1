/*
 * Login state: records "Login" as the store's game state and loads the Login scene; Quit does
 * nothing.
 */
using System.Collections;
using UnityEngine.SceneManagement;

class GameStateLogin : GameState
{
    public GameStateLogin(string name) : base(name) { }

    public override IEnumerator Enter()
    {
        StoreManager.Instance.GameState = "Login";
        var async = SceneManager.LoadSceneAsync("Login");
        yield return SuperTimer.WaitUntil(_ => async.isDone);
    }

    public override IEnumerator Quit()
    {
        yield break;
    }

}
