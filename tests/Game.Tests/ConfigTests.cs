// The config tables load as ConfigManager reads them (gzip of UTF-16LE JSON, listed in the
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
        // Adding TestMain2 to a new GameObject is enough: one frame later c_Parameters is loaded
        // and its normal_bag_max_count can be read.
        new GameObject("main").AddComponent<TestMain2>();
        Engine.Frame();
        Assert.Equal(49, ConfigDataBase<c_Parameters>.First.normal_bag_max_count);
    }

    [Fact]
    public void LoadInUnityAsync_fills_the_tables_over_frames()
    {
        Play.NewPlayer();
        ConfigManager.LoadInUnityAsync("Config\\ConfigPath");
        // IsDone is false right after the call, so loading goes on over later frames; RunUntil
        // allows a bound of 100 for it to finish.
        Assert.False(ConfigManager.IsDone);
        Assert.True(Engine.RunUntil(() => ConfigManager.IsDone, 100));
        Assert.Equal(12, ConfigDataBase<c_Parameters>.First.battle_bag_max_count);
        Assert.Empty(Debug.Errors);
    }
}

/// <summary>The rules a table's text is read by, on tables written for the test.</summary>
public class ConfigRuleTests
{
    /// <summary>
    /// Writes each name and JSON pair of nameAndRows the way ConfigManager reads it: UTF-16LE text
    /// gzipped into Config/LegendWarProConfigCenter.&lt;name&gt;.bytes under a new temp folder,
    /// with Config/ConfigPath.json listing every table; Resources.Root points there only while the
    /// test runs and is reset to null even if it throws.
    /// </summary>
    static void WithTables(System.Action test, params string[] nameAndRows)
    {
        // A GUID folder keeps each call's tables apart from any other test's.
        var root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests", System.Guid.NewGuid().ToString("N"));
        var paths = new System.Collections.Generic.List<string>();
        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(root, "Config"));
        for (var i = 0; i < nameAndRows.Length; i += 2)
        {
            // Index entries are JSON strings with forward slashes and no .bytes extension.
            paths.Add("\"Config/LegendWarProConfigCenter." + nameAndRows[i] + "\"");
            // The nested usings close the gzip stream before the next table, so each file is
            // complete on disk before anything loads it.
            using (var file = System.IO.File.Create(System.IO.Path.Combine(root, "Config", "LegendWarProConfigCenter." + nameAndRows[i] + ".bytes")))
            using (var gz = new System.IO.Compression.GZipStream(file, System.IO.Compression.CompressionLevel.Optimal))
            {
                // Encoding.Unicode gives the UTF-16LE bytes the loader expects.
                var bytes = System.Text.Encoding.Unicode.GetBytes(nameAndRows[i + 1]);
                gz.Write(bytes, 0, bytes.Length);
            }
        }
        System.IO.File.WriteAllText(System.IO.Path.Combine(root, "Config", "ConfigPath.json"), "{\"path\":[" + string.Join(",", paths) + "]}");
        // NewPlayer runs before Root is set, so the test body loads from the written folder.
        Play.NewPlayer();
        Resources.Root = root;
        try { test(); }
        finally { Resources.Root = null; }
    }

    [Fact]
    public void Cells_become_enums_flags_nested_lists_and_references_to_other_rows_under_any_culture()
    {
        WithTables(() =>
        {
            // A culture with a decimal comma reads the tables as any other.
            Play.UnderDecimalComma(() => ConfigManager.LoadInUnity("Config\\ConfigPath"));
            // Plot texts hold c_Language keys: "t1" comes back as its chinese text, and a null
            // pics cell stays null.
            Assert.Equal("甲", ConfigDataBase<c_Plot>.Get("p").texts[0].ToString());
            Assert.Null(ConfigDataBase<c_Plot>.Get("p").pics);
            // The string "Help, Enemy" becomes both flags, and the empty alert_range string
            // becomes 0.
            Assert.Equal(e_TargetSelect.Help | e_TargetSelect.Enemy, ConfigDataBase<c_Ai>.First.care);
            Assert.Equal(0, ConfigDataBase<c_Ai>.First.alert_range);
            var mine = ConfigDataBase<c_Mine>.First;
            // Enum cells take a number or a name: 3 reads as Crystal_1 and the list ["Gold", 2] as
            // Gold and Iron_1; need_num mixes 1.5 with the string "0.5".
            Assert.Equal(e_Mine.Crystal_1, mine.mine);
            Assert.Equal(new[] { e_Mine.Gold, e_Mine.Iron_1 }, mine.need_mines);
            Assert.Equal(new[] { 1.5f, 0.5f }, mine.need_num);
            // datas is a list of lists, so [[1,0],[0,1]] at [1][1] gives 1.
            Assert.Equal(1, ConfigDataBase<c_SoulBlock>.Get("b").datas[1][1]);
            Assert.Equal(7, ConfigDataBase<c_SoulBlock>.Get("b").id);
            // The row after an explicit id takes the next one; an empty list keeps its two levels.
            Assert.Equal(8, ConfigDataBase<c_SoulBlock>.Get("c").id);
            Assert.Empty(ConfigDataBase<c_SoulBlock>.Get("c").datas);
        },
        "c_Language", "[{\"key\":\"t1\",\"chinese\":\"甲\",\"english\":\"A\"}]",
        "c_Plot", "[{\"key\":\"p\",\"texts\":[\"t1\"],\"pics\":null}]",
        "c_Ai", "[{\"care\":\"Help, Enemy\",\"damage_hate_mul\":1,\"therapy_hate_mul\":1,\"enemy_dis_mul\":1,\"enemy_hp_mul\":1,\"help_dis_mul\":1,\"help_hp_mul\":1,\"additional_distance\":1,\"alert_range\":\"\",\"call_range\":1,\"wake_round\":0}]",
        "c_Mine", "[{\"mine\":3,\"daily_capacity\":1,\"need_mines\":[\"Gold\",2],\"need_num\":[1.5,\"0.5\"],\"upgrade_cost\":[],\"daliy_Increase\":[],\"death_rate\":[],\"synergia\":1,\"stage\":[]}]",
        "c_SoulBlock", "[{\"id\":7,\"key\":\"b\",\"empty_num\":0,\"datas\":[[1,0],[0,1]]},{\"key\":\"c\",\"empty_num\":0,\"datas\":[]}]");
    }

    [Fact]
    public void A_row_without_a_column_fails_naming_the_table_the_row_and_the_column()
    {
        WithTables(() =>
        {
            // The one row lacks english; the message carries the table name, the row key in
            // parentheses and the column in parentheses.
            var e = Assert.Throws<ConfigException>(() => ConfigManager.LoadInUnity("Config\\ConfigPath"));
            Assert.Contains("c_Language", e.Message);
            Assert.Contains("(t1)", e.Message);
            Assert.Contains("(english)", e.Message);
        },
        "c_Language", "[{\"key\":\"t1\",\"chinese\":\"甲\"}]");
    }

    [Fact]
    public void Loading_again_replaces_the_rows()
    {
        WithTables(() =>
        {
            ConfigManager.LoadInUnity("Config\\ConfigPath");
            ConfigManager.LoadInUnity("Config\\ConfigPath");
            // Loading the same one-row table twice leaves one row, so a load replaces rows rather
            // than adding to them.
            Assert.Single(ConfigDataBase<c_Language>.All);
        },
        "c_Language", "[{\"key\":\"t1\",\"chinese\":\"甲\",\"english\":\"A\"}]");
    }
}
