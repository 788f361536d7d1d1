// The start: does the engine's part of starting the game on the stand-in engine. It opens the
// first scene (Login), creates the screens each scene holds when it loads, runs frames, gives the
// player's click on Login once Login allows it, and runs until the game reaches the City, printing
// the states it passed, the day and the heroes.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Player
{
    /// <summary>The screens a scene holds are the views Resources/Screens/&lt;scene&gt;.</summary>
    public static void OpenScenes()
    {
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            var screens = Resources.Load<GameObject>("Screens/" + scene.name);
            if (screens != null) Object.Instantiate(screens).name = screens.name;
        };
        SceneManager.LoadScene("Login");
    }

    /// <summary>Clicks Login's button each second until the Open state begins.</summary>
    public static bool ClickLogin()
    {
        for (var i = 0; i < 10; i++)
        {
            Engine.RunSeconds(1);
            Object.FindObjectOfType<Login>().GetComponent<Button>().Click();
            Engine.Frame();
            if (GameDispatcher.Instance.Current != null || SceneManager.GetActiveScene().name == "Loading") return true;
        }
        return false;
    }

    /// <summary>Runs frames until the game's current state has the name.</summary>
    public static bool RunUntilState(string state, int maxFrames = 20000)
    {
        return Engine.RunUntil(() => GameDispatcher.Instance.Current?.Name == state, maxFrames);
    }
}

public static class Program
{
    public static int Main()
    {
        string last = null;
        Engine.OnFrame += () =>
        {
            var now = GameDispatcher.Instance.Current?.Name;
            if (now == last) return;
            last = now;
            Console.WriteLine("state: " + now);
        };
        Player.OpenScenes();
        Engine.RunSeconds(1);
        Console.WriteLine("notice: " + Object.FindObjectOfType<Login>().gameNotice.text);
        if (!Player.ClickLogin() || !Player.RunUntilState("City"))
        {
            Console.WriteLine("the game did not reach the City");
            return 1;
        }
        Console.WriteLine("day: " + Daily.storeUnitDaily.today);
        foreach (var hero in StoreManager.Instance.heros)
            Console.WriteLine("hero: " + hero.Name + " lv " + hero.Level);
        return 0;
    }
}
