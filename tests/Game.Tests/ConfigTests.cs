// J3: the config tables load as ConfigManager reads them (gzip of UTF-16LE JSON, listed in the
// ConfigPath index), at once or over frames, and fill ConfigDataBase lookups.
using LegendWarProConfigCenter;
using SuperConfig;
using UnityEngine;
using Xunit;

public class ConfigTests
{
    [Fact]
    public void TestMain2_loads_the_tables_when_it_starts()
    {
        Play.NewPlayer();
        new GameObject("main").AddComponent<TestMain2>();
        Engine.Frame();
        Assert.Equal(49, ConfigDataBase<c_Parameters>.First.normal_bag_max_count);
    }

    [Fact]
    public void LoadInUnityAsync_fills_the_tables_over_frames()
    {
        Play.NewPlayer();
        ConfigManager.LoadInUnityAsync("Config\\ConfigPath");
        Assert.False(ConfigManager.IsDone);
        Assert.True(Engine.RunUntil(() => ConfigManager.IsDone, 100));
        Assert.Equal(12, ConfigDataBase<c_Parameters>.First.battle_bag_max_count);
        Assert.Empty(Debug.Errors);
    }
}
