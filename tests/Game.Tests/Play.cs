// Test support: each test plays on a fresh player. Restart does what quitting and starting the
// program again would: the engine's objects, and the game's static singletons and shared lists,
// are dropped, while the saved data (PlayerPrefs, cloud tables) stays in its folder; NewPlayer
// also gives the player an empty data folder and the same random draws each time.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
    public static void NewPlayer()
    {
        var folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        PlayerPrefs.Folder = folder;
        cn.bmob.api.BmobUnity.DataFolder = Path.Combine(folder, "bmob");
        UnityEngine.Random.InitState(1);
        Restart();
    }

    public static void Restart()
    {
        Engine.Reset();
        PlayerPrefs.Reload();
        Debug.Errors.Clear();
        // The builders still listening let go first, so none is left to unsubscribe from the
        // cleared tables when it is finalized.
        var builders = (IDictionary)typeof(MessengerBulider).GetField("AllBulider", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        foreach (var builder in builders.Values.Cast<MessengerBulider>().ToList())
        {
            // A builder whose listener the messenger already dropped (its owner was destroyed)
            // cannot unsubscribe; it is let go without its finalizer.
            try { builder.Dispose(); }
            catch (System.Exception) { System.GC.SuppressFinalize(builder); }
        }
        foreach (var type in typeof(GameManager).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
        {
            foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (f.IsLiteral) continue;
                var value = f.GetValue(null);
                if (value is IDictionary d) d.Clear();
                else if (value is IList l && !l.IsFixedSize) l.Clear();
                else if (value is IEnumerable && !(value is string) && value.GetType().GetMethod("Clear", Type.EmptyTypes) is MethodInfo clear) clear.Invoke(value, null);
                else if (!f.IsInitOnly && (f.Name.TrimStart('_').ToLowerInvariant() == "instance" || f.Name == "<Instance>k__BackingField"
                                           || typeof(Delegate).IsAssignableFrom(f.FieldType)))
                    f.SetValue(null, null);
            }
        }
    }

    /// <summary>Starts the game as the host does and plays until the City.</summary>
    public static void ToCity()
    {
        Player.OpenScenes();
        Assert.True(Player.ClickLogin(), "Login took no click");
        Assert.True(Player.RunUntilState("City"), "the game did not reach the City");
        Engine.RunFrames(5);
    }
}
