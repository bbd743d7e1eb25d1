using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PixelCrushers.DialogueSystem;
using Restory.Data.Localization;
using RestoryThai;
using TMPro;
using UnityEngine;
using Xunit;

// The plugin's state and patches are process-wide: it starts once, and the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PluginTests
{
    static PluginTests() => new GameObject("BepInEx_Manager").AddComponent<Plugin>();

    static TextMeshProUGUI Label(string name, Transform parent = null)
    {
        var t = new GameObject(name).AddComponent<TextMeshProUGUI>();
        t.transform.parent = parent;
        return t;
    }

    [Fact]
    public void Start_LoadsTablesWritesSettingsAndPatches()
    {
        Assert.Equal(("New Game", "The shop opens at nine.", "GAME OVER"), (Plugin.UI.Keys.First(), Plugin.DLG.Keys.ElementAt(1), Plugin.TANKS.Keys.ElementAt(1)));
        var cfg = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "BepInEx", "config", "selbevik.restory.thai.cfg"));
        foreach (var setting in new[] { "[Voice]", "Enabled = True", "Volume = 1", "UseMasterBus = False", "[Tanks]", "TranslateArcade = True" })
            Assert.Contains(setting, cfg);
        Assert.True(TMP_Settings.getFontFeaturesAtRuntime);
    }
}
