/*
 * Tests a Thai translation plugin against the game's localization, dialogue, arcade and
 * TextMeshPro types. The static constructor starts the plugin once. Each test then reads or
 * changes Plugin's static state, such as the UI, DLG and TANKS tables, config entries and font
 * flags, and checks what the patched game calls return. That state is shared across tests, so a
 * test that changes a setting or a patch puts it back before it ends. Time.Run moves the game
 * clock forward so that the plugin's timed work can run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;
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
    /// <summary>
    /// A game font goes into the fallback list before the plugin starts, so a later test can show
    /// that the Thai font is put in front of it, not appended.
    /// </summary>
    static PluginTests()
    {
        TMP_Settings.fallbackFontAssets.Add(new TMP_FontAsset { name = "Game fallback" });
        // Adding the Plugin component starts it, and the static constructor runs only once, so
        // every test shares one started plugin.
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }

    /// <summary>
    /// With a null parent the label is a root object with no ancestors.
    /// </summary>
    static TextMeshProUGUI Label(string name, Transform parent = null)
    {
        var t = new GameObject(name).AddComponent<TextMeshProUGUI>();
        t.transform.parent = parent;
        return t;
    }

    [Fact]
    public void Start_LoadsTablesWritesSettingsAndPatches()
    {
        Assert.Equal(("เกมใหม่", "ขอบคุณ", "จบเกม"), (Plugin.UI["New Game"], Plugin.DLG["Thank you."], Plugin.TANKS["GAME OVER"]));
        // The asserted lines are the default settings the plugin writes to its config file under
        // the test output directory.
        var cfg = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "BepInEx", "config", "selbevik.restory.thai.cfg"));
        foreach (var setting in new[] { "[Voice]", "Enabled = True", "Volume = 1", "UseMasterBus = False", "[Tanks]", "TranslateArcade = True" })
            Assert.Contains(setting, cfg);
        Assert.True(TMP_Settings.getFontFeaturesAtRuntime);
    }

    [Fact]
    public void MenuText_PortugueseSlotGetsThaiOrEnglish()
    {
        // Only the Portuguese slot is redirected: keys with Thai come back in Thai, keys without
        // Thai get the English value, and keys that only Portuguese has stay Portuguese.
        LocalizationDataBase.Initialize(new Dictionary<string, Dictionary<string, string>>
        {
            ["English"] = new() { ["ID"] = "en", ["ISO"] = "English", ["NEW"] = "New Game", ["QUIT"] = "Don\u2019t  save \u2013 quit ", ["CREDITS"] = "Credits" },
            ["Portuguese"] = new() { ["ID"] = "pt", ["ISO"] = "Português", ["NEW"] = "Novo jogo", ["QUIT"] = "Sair", ["CREDITS"] = "Créditos", ["PT_ONLY"] = "Só" },
        });
        string Pt(string key) => LocalizationDataBase.GetTranslation(key, "Portuguese");
        Assert.Equal(Plugin.UI["New Game"], Pt("NEW"));
        // The English QUIT value has a curly apostrophe, an en dash and extra spaces, yet it
        // matches a plain key, so lookups fold the English text first.
        Assert.Equal(Plugin.UI["Don't save - quit"], Pt("QUIT"));
        Assert.Equal(("Credits", "pt", "Só"), (Pt("CREDITS"), Pt("ID"), Pt("PT_ONLY")));
        // ID keeps "pt", but the language name and the selector entry both read as Thai.
        Assert.Equal(("ไทย", "ไทย"), (Pt("ISO"), Pt("UI_LANGUAGE_SELECTOR")));
        Assert.StartsWith("ภาษา", Pt("UI_MAIN_MENU_LANGUAGE"));
    }

    [Fact]
    public void Dialogue_PtReadsThaiOfTheEnglishLine()
    {
        // The entry's current-language field "pt" holds Portuguese, yet the result comes from the
        // Thai for the "en" field, or for Dialogue Text when "en" has none.
        string Line(string en, string dialogueText = "Dialogue") => new DialogueEntry
        { fields = { new Field("Dialogue Text", dialogueText), new Field("en", en), new Field("pt", "Português") } }.currentDialogueText;
        Localization.language = "pt";
        Assert.Equal(Plugin.DLG["Thank you."], Line("Thank you."));
        Assert.Equal("No Thai for this", Line("No Thai for this"));
        Assert.Equal(Plugin.DLG["Thank you."], Line("Несовпадение", "Thank you."));
        // Under "en" the patched getter returns the English line unchanged.
        Localization.language = "en";
        Assert.Equal("Thank you.", Line("Thank you."));
    }

    [Fact]
    public void Arcade_LabelsUnderTanksTranslatedOnceGameAsksForPortuguese()
    {
        var screen = new GameObject("TanksBattle").transform;
        string Set(string text, Transform parent) { var t = Label("Label", parent); t.text = text; return t.text; }
        // With UILanguage null, arcade labels stay English until the game looks something up in
        // Portuguese; an English lookup does not switch them.
        Plugin.UILanguage = null;
        Assert.Equal("GAME OVER", Set("GAME OVER", screen));
        LocalizationDataBase.Initialize(new() { ["English"] = new() { ["ID"] = "en" }, ["Portuguese"] = new() { ["ID"] = "pt" } });
        LocalizationDataBase.GetTranslation("ID", "English");
        Assert.Equal("GAME OVER", Set("GAME OVER", screen));
        LocalizationDataBase.GetTranslation("ID", "Portuguese");
        Assert.Equal(Plugin.TANKS["GAME OVER"], Set("GAME OVER", screen));
        // A label that starts with a table key gets the translated prefix, and the rest, "SLOT 2",
        // is kept as it is.
        Assert.Equal(Plugin.TANKS["SAVE AS NEW: "] + "SLOT 2", Set("SAVE AS NEW: SLOT 2", screen));
        Assert.Equal("GAME OVER", Set("GAME OVER", null));
        // Turning TanksThai off stops translation; the test sets it back to true so later tests
        // see the default.
        Plugin.TanksThai.Value = false;
        Assert.Equal("GAME OVER", Set("GAME OVER", screen));
        Plugin.TanksThai.Value = true;
    }

    [Fact]
    public void ThaiFont_FirstFallbackAfterFourSeconds()
    {
        // 4.5 seconds is just past the four-second delay before the font is added.
        Time.Run(4.5f);
        Assert.True(Plugin.FontAdded);
        Assert.Same(Plugin.ThaiFont, TMP_Settings.fallbackFontAssets[0]);
    }

    /// <summary>
    /// Reflection reads TMP_Text's private per-text list of active font features.
    /// </summary>
    static List<OTL_FeatureTag> Features(TMP_Text t) => (List<OTL_FeatureTag>)AccessTools.Field(typeof(TMP_Text), "m_ActiveFontFeatures").GetValue(t);

    [Fact]
    public void MarkPlacement_EveryTextGetsMarkAndMkmk_FeaturesReimportedAsGlyphsGrow()
    {
        var before = Label("Before");
        before.text = "ภาษาไทย";
        // Stripping everything but kern shows that the plugin puts the mark features back on a
        // text that already exists.
        Features(before).RemoveAll(f => f != OTL_FeatureTag.kern);
        Time.Run(10);
        foreach (var t in Resources.FindObjectsOfTypeAll<TMP_Text>())
            Assert.Equal(Plugin.MarkFeatures, Features(t).Intersect(Plugin.MarkFeatures));
        Assert.Equal(Plugin.MarkFeatures, TMP_Settings.fontFeatures.Intersect(Plugin.MarkFeatures));
        // A text made later gets them from LoadDefaultSettings itself, even where the settings lack them.
        var harmony = new Harmony("selbevik.restory.thai");
        harmony.Unpatch(AccessTools.PropertyGetter(typeof(TMP_Settings), "fontFeatures"), HarmonyPatchType.Postfix, harmony.Id);
        TMP_Settings.fontFeatures.RemoveAll(Plugin.MarkFeatures.Contains);
        Assert.Equal(Plugin.MarkFeatures, Features(Label("Later")).Intersect(Plugin.MarkFeatures));
        harmony.CreateClassProcessor(typeof(Patch_SettingsFontFeatures)).Patch();

        // The same list instance after two seconds shows that nothing is re-imported while the
        // glyph set has not grown.
        var records = Plugin.ThaiFont.fontFeatureTable.MarkToBaseAdjustmentRecords;
        Time.Run(2);
        Assert.Same(records, Plugin.ThaiFont.fontFeatureTable.MarkToBaseAdjustmentRecords);
        var grown = Label("Grown");
        grown.text = "ฐานะ ฎีกา";
        // Forcing the mesh update makes the font fetch the new glyphs now.
        grown.ForceMeshUpdate(true, true);
        Time.Run(2);
        Assert.Contains(((uint)'ฎ', (uint)'ี'), Plugin.ThaiFont.fontFeatureTable.MarkToBaseAdjustmentRecords);
    }

    [Fact]
    public void Norm_FoldsTypographicPunctuationAndSpacing()
    {
        // Curly quotes become straight quotes, em and en dashes become hyphens, no-break and
        // repeated spaces become one space, and the ends are trimmed.
        Assert.Equal("\"Don't\" - it's 'fine' - ok", Plugin.Norm(" \u201CDon\u2019t\u201D \u2014\u00A0it\u2019s   \u2018fine\u2019 \u2013 ok "));
        Assert.Null(Plugin.Norm(null));
        Assert.Equal("", Plugin.Norm(""));
    }

    [Fact]
    public void LookupTanks_ExactEntryThenPrefix_NothingOver64Characters()
    {
        Assert.Equal(Plugin.TANKS["SAVE AS NEW: "], Plugin.LookupTanks("SAVE AS NEW: "));
        Assert.Equal(Plugin.TANKS["SAVE AS NEW: "] + "X", Plugin.LookupTanks("SAVE AS NEW: X"));
        // A 13-character prefix plus 52 characters gives 65, which is over the 64-character limit,
        // so the result is null even though the prefix matches.
        Assert.Null(Plugin.LookupTanks("SAVE AS NEW: " + new string('X', 52)));
        // Matching is case-sensitive.
        Assert.Null(Plugin.LookupTanks("save as new: X"));
        Assert.Null(Plugin.LookupTanks(null));
    }

    [Fact]
    public void IsTanksText_ClassifiedOnce()
    {
        var screen = new GameObject("TanksScreen").transform;
        var inside = Label("Label", Label("Row", screen).transform);
        var outside = Label("Label");
        Assert.Equal((true, false), (Plugin.IsTanksText(inside), Plugin.IsTanksText(outside)));
        (inside.transform.parent, outside.transform.parent) = (null, screen);
        // Each text keeps its first answer after the parents are swapped, so the result is worked
        // out once per text.
        Assert.Equal((true, false), (Plugin.IsTanksText(inside), Plugin.IsTanksText(outside)));
    }

    [Fact]
    public void EnableMarkFeatures_AddsOnlyWhatIsMissing()
    {
        var list = new List<OTL_FeatureTag> { OTL_FeatureTag.mkmk, OTL_FeatureTag.kern };
        Plugin.EnableMarkFeatures(list);
        // The second call adds nothing; mark is appended once, the existing order is kept, and a
        // null list is accepted.
        Plugin.EnableMarkFeatures(list);
        Assert.Equal(new[] { OTL_FeatureTag.mkmk, OTL_FeatureTag.kern, OTL_FeatureTag.mark }, list);
        Plugin.EnableMarkFeatures(null);
    }

    [Fact]
    public void MissingFontFile_FontStaysUnadded()
    {
        // The shared state is saved here and restored at the end.
        var (dir, added, font) = (Plugin.PluginDir, Plugin.FontAdded, Plugin.ThaiFont);
        // The new empty temporary directory has no font file.
        Plugin.PluginDir = Directory.CreateTempSubdirectory().FullName;
        Plugin.FontAdded = false;
        Plugin.EnsureFont();
        Assert.False(Plugin.FontAdded);
        // A failed load leaves the font that was already loaded in place.
        Assert.Same(font, Plugin.ThaiFont);
        (Plugin.PluginDir, Plugin.FontAdded) = (dir, added);
    }
}
