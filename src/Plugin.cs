/*
 * Translates the game into Thai by taking over its Portuguese language slot. Awake loads
 * English-to-Thai JSON tables and applies Harmony patches. The patches rewrite the Portuguese UI
 * table, swap dialogue text while the Dialogue System language is "pt", and can translate Tanks
 * minigame labels. FontLoop then waits for a Thai TMP font to be built from a bundled TTF and
 * placed first in the TMP fallback list. From then on, every two seconds it enables mark/mkmk
 * positioning on all TMP texts and reimports the font's GPOS data whenever its glyph table grows.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Newtonsoft.Json;
using Restory.Data.Localization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.TextCore;
using TMPro;
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.UnityGUI;
using FMODUnity;

namespace RestoryThai
{
    /// <summary>
    /// All state is static so the static Harmony patch classes can reach the tables, font and
    /// config entries without an instance.
    /// </summary>
    [BepInPlugin("selbevik.restory.thai", "ReStory Thai", "3.6.0")]
    public class Plugin : BaseUnityPlugin
    {
        internal static ManualLogSource L;
        internal static string PluginDir;
        internal static TMP_FontAsset ThaiFont;
        internal static Dictionary<string, string> UI = new Dictionary<string, string>();
        internal static Dictionary<string, string> DLG = new Dictionary<string, string>();
        /// <summary>
        /// TANKS stays empty when th_tanks.json is absent, which keeps TanksActive false.
        /// </summary>
        internal static Dictionary<string, string> TANKS = new Dictionary<string, string>();
        /// <summary>
        /// Also used as a key in TANKS: its translation replaces only the prefix of dynamic save
        /// labels.
        /// </summary>
        private const string SaveAsNewPrefix = "SAVE AS NEW: ";
        /// <summary>
        /// Hold the same values as UI and DLG, keyed by Norm(key). When two keys normalize alike,
        /// the later entry overwrites the earlier one.
        /// </summary>
        internal static Dictionary<string, string> UI_N = new Dictionary<string, string>();
        internal static Dictionary<string, string> DLG_N = new Dictionary<string, string>();
        internal static bool FontAdded = false;
        internal static ConfigEntry<bool> VoiceEnabled, VoiceUseMaster;
        internal static ConfigEntry<bool> TanksThai;
        internal static ConfigEntry<float> VoiceVolume;
        internal static Plugin Instance;
        /// <summary>
        /// Null until the first GetTranslation call, so Tanks translation stays off before then.
        /// </summary>
        internal static string UILanguage;

        // GPOS features for Thai mark placement, including above/below vowel and tone stacking.
        internal static readonly OTL_FeatureTag[] MarkFeatures = new OTL_FeatureTag[] { OTL_FeatureTag.mark, OTL_FeatureTag.mkmk };

        // ---------- normalize: fold typographic punctuation so quotes/dashes still match ----------
        internal static string Norm(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            // Example: "Don’t   stop — now " becomes "Don't stop - now". The loop is needed
            // because one pass over three spaces leaves two.
            s = s.Replace('\u2019', '\'').Replace('\u2018', '\'').Replace('\u201C', '"').Replace('\u201D', '"')
                 .Replace('\u2013', '-').Replace('\u2014', '-').Replace('\u00A0', ' ');
            while (s.Contains("  ")) s = s.Replace("  ", " ");
            return s.Trim();
        }

        /// <summary>
        /// Tries the exact key, then the normalized one. An empty translation counts as missing,
        /// and null means the caller should keep English.
        /// </summary>
        internal static string LookupUI(string en)
        {
            if (en == null) return null;
            string v;
            if (UI.TryGetValue(en, out v) && !string.IsNullOrEmpty(v)) return v;
            if (UI_N.TryGetValue(Norm(en), out v) && !string.IsNullOrEmpty(v)) return v;
            return null;
        }
        /// <summary>
        /// Same two-step lookup as LookupUI, against the dialogue tables.
        /// </summary>
        internal static string LookupDLG(string en)
        {
            if (en == null) return null;
            string v;
            if (DLG.TryGetValue(en, out v) && !string.IsNullOrEmpty(v)) return v;
            if (DLG_N.TryGetValue(Norm(en), out v) && !string.IsNullOrEmpty(v)) return v;
            return null;
        }

        void Awake()
        {
            L = Logger;
            PluginDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            VoiceEnabled = Config.Bind("Voice", "Enabled", true, "เปิดเสียงพากย์ไทย (ต้องมีโฟลเดอร์ voice ข้างปลั๊กอิน)");
            VoiceVolume = Config.Bind("Voice", "Volume", 1.0f, "ความดังเสียงพากย์ 0.0 - 1.0");
            VoiceUseMaster = Config.Bind("Voice", "UseMasterBus", false, "true = ไม่ผ่านแถบเสียงบทสนทนาของเกม (ใช้ถ้าไม่ได้ยินเสียง)");
            TanksThai = Config.Bind("Tanks", "TranslateArcade", true, "แปลไทยหน้าจอในมินิเกม Tanks Battle (false = คงอังกฤษแบบตู้เกมย้อนยุค)");
            Instance = this;
            try
            {
                // If either required file is missing or malformed, the exception skips the rest of
                // this block, so the normalized copies and TANKS are not built. Patching still
                // goes ahead below, and lookups then return null.
                UI = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(Path.Combine(PluginDir, "th_ui.json")));
                DLG = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(Path.Combine(PluginDir, "th_dlg.json")));
                foreach (var kv in UI) UI_N[Norm(kv.Key)] = kv.Value;
                foreach (var kv in DLG) DLG_N[Norm(kv.Key)] = kv.Value;
                var tanksPath = Path.Combine(PluginDir, "th_tanks.json");
                if (File.Exists(tanksPath)) TANKS = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(tanksPath));
                L.LogInfo($"[ReStoryThai] loaded UI={UI.Count} DLG={DLG.Count} TANKS={TANKS.Count}");
            }
            catch (Exception e) { L.LogError("load json: " + e); }

            Harmony h = new Harmony("selbevik.restory.thai");
            // PatchAll only applies the attribute-marked classes. TanksText has no attribute and
            // is patched by hand on the next lines.
            h.PatchAll(typeof(Plugin).Assembly);
            L.LogInfo("[ReStoryThai] patches applied");
            TanksText.Apply(h);
            StartCoroutine(FontLoop());
        }

        /// <summary>
        /// Portuguese is the slot Thai occupies, so the UI language name is compared against it.
        /// </summary>
        internal static bool TanksActive => TanksThai != null && TanksThai.Value && TANKS.Count > 0 && UILanguage == "Portuguese"; // แปลไทยเฉพาะเมื่อภาษาเกม = ไทย
        // exact match first, then the "SAVE AS NEW: " prefix: translate the prefix and append the rest.
        internal static string LookupTanks(string s)
        {
            // Strings over 64 characters are never looked up. Example: with TANKS["SAVE AS NEW: "]
            // = "X", "SAVE AS NEW: SLOT 2" becomes "XSLOT 2".
            if (string.IsNullOrEmpty(s) || s.Length > 64) return null;
            string v;
            if (TANKS.TryGetValue(s, out v)) return v;
            if (s.StartsWith(SaveAsNewPrefix, StringComparison.Ordinal) && TANKS.TryGetValue(SaveAsNewPrefix, out v))
                return v + s.Substring(SaveAsNewPrefix.Length);
            return null;
        }
        /// <summary>
        /// Caches the hierarchy check per instance ID and is never cleared. A text keeps its first
        /// result even if it is later reparented.
        /// </summary>
        static readonly Dictionary<int, bool> _tanksObj = new Dictionary<int, bool>();
        internal static bool IsTanksText(TMP_Text t)
        {
            int id = t.GetInstanceID();
            bool r;
            if (_tanksObj.TryGetValue(id, out r)) return r;
            r = false;
            // only texts under an object whose name starts with "Tanks"
            for (Transform p = t.transform; p != null; p = p.parent)
                if (p.name.StartsWith("Tanks", StringComparison.Ordinal)) { r = true; break; }
            // Texts outside any "Tanks" object are cached as false, so the parent walk runs once
            // per object.
            _tanksObj[id] = r;
            return r;
        }
        static bool _tanksLogged = false;
        /// <summary>
        /// The lookup runs before the hierarchy check, so the parent walk only happens for strings
        /// that have a translation. Returns true only when the text was replaced.
        /// </summary>
        internal static bool TranslateTanksLabel(TMP_Text t)
        {
            if (!TanksActive || t == null) return false;
            var v = LookupTanks(t.text);
            if (v == null || !IsTanksText(t)) return false;
            t.text = v;
            if (!_tanksLogged) { _tanksLogged = true; L.LogInfo("[ReStoryThai] Tanks arcade text active (first: " + t.gameObject.name + ")"); }
            return true;
        }

        // ---------- font override ----------
        IEnumerator FontLoop()
        {
            // The loop retries every three seconds until EnsureFont succeeds. If the TTF is
            // missing, the sweep below never starts.
            yield return new WaitForSeconds(4f);
            while (!FontAdded) { EnsureFont(); yield return new WaitForSeconds(3f); }

            int total = 0;
            int rounds = 0;
            while (true)
            {
                int c = SweepExistingText();
                total += c;
                rounds++;
                // Reimporting GPOS only matters for existing meshes, so Thai texts are rebuilt
                // only when a reimport actually ran.
                if (ReimportFontFeaturesIfGlyphsGrew()) RefreshThaiText();
                // Logs every changed round among the first five. After that, it logs only rounds
                // that changed more than three texts.
                if (c > 0 && (rounds <= 5 || c > 3))
                    L.LogInfo($"[ReStoryThai] mark/mkmk: +{c} this round, {total} total");
                if (rounds == 3 || rounds == 10 || rounds == 25 || rounds == 50) LogFontDiagnostics();
                yield return new WaitForSeconds(2f);
            }
        }

        // Live probe — what getFontFeatures is in effect, what the ThaiFont actually has,
        // how many TMP_Texts have mark+mkmk, and how many Thai strings are visible.
        internal static void LogFontDiagnostics()
        {
            try
            {
                L.LogInfo($"[ReStoryThai] diag: getFontFeaturesAtRuntime={TMP_Settings.getFontFeaturesAtRuntime} " +
                          $"settingsFeatures=[{string.Join(",", TMP_Settings.fontFeatures)}]");

                if (ThaiFont != null)
                {
                    var t = ThaiFont.fontFeatureTable;
                    L.LogInfo($"[ReStoryThai] diag: ThaiFont getFontFeatures={ThaiFont.getFontFeatures} " +
                              $"markToBase={t?.MarkToBaseAdjustmentRecords?.Count ?? -1} " +
                              $"markToMark={t?.MarkToMarkAdjustmentRecords?.Count ?? -1} " +
                              $"glyphs={ThaiFont.glyphTable?.Count ?? -1}");
                }
                else L.LogWarning("[ReStoryThai] diag: ThaiFont is null");

                int withFeat = 0, total = 0;
                // Reads the private field by reflection. If the field is not found, every text
                // counts as lacking the features.
                var fld = AccessTools.Field(typeof(TMP_Text), "m_ActiveFontFeatures");
                foreach (var tmp in Resources.FindObjectsOfTypeAll<TMP_Text>())
                {
                    total++;
                    var l = (fld != null ? fld.GetValue(tmp) : null) as List<OTL_FeatureTag>;
                    if (l != null && l.Contains(OTL_FeatureTag.mark) && l.Contains(OTL_FeatureTag.mkmk)) withFeat++;
                }
                L.LogInfo($"[ReStoryThai] diag: TMP_Text {withFeat}/{total} have mark+mkmk");

                int uiTotal = 0, uiThai = 0;
                foreach (var t in Resources.FindObjectsOfTypeAll<Text>())
                {
                    uiTotal++;
                    if (!HasThai(t.text)) continue;
                    uiThai++;
                    // Only the first five Thai-bearing texts are logged, each cut to 24 characters
                    // by Trim.
                    if (uiThai <= 5) L.LogInfo($"[ReStoryThai] diag: UI.Text '{Trim(t.text)}' font={t.font?.name} " +
                        $"dynamic={t.font?.dynamic} obj={t.gameObject.name}");
                }
                L.LogInfo($"[ReStoryThai] diag: UI.Text total={uiTotal} withThai={uiThai}");
                int tmpThai = 0;
                foreach (var tmp in Resources.FindObjectsOfTypeAll<TMP_Text>())
                {
                    if (!HasThai(tmp.text)) continue;
                    tmpThai++;
                    if (tmpThai <= 5) L.LogInfo($"[ReStoryThai] diag: TMP '{Trim(tmp.text)}' font={tmp.font?.name} obj={tmp.gameObject.name}");
                }
                L.LogInfo($"[ReStoryThai] diag: TMP withThai={tmpThai}");
            }
            catch (Exception e) { L.LogError("diag: " + e); }
        }

        /// <summary>
        /// Called repeatedly by FontLoop and returns at once after the first success.
        /// </summary>
        internal static void EnsureFont()
        {
            if (FontAdded) return;
            try
            {
                string fp = Path.Combine(PluginDir, "NotoSansThai.ttf");
                if (!File.Exists(fp)) { L.LogWarning("font missing: " + fp); return; }

                // Face index 0, 90pt sampling, 9px padding and a 1024×1024 SDF atlas. Glyphs are
                // added as text asks for them, which is why the glyph count checked later can
                // grow.
                TMP_FontAsset f = TMP_FontAsset.CreateFontAsset(fp, 0, 90, 9, UnityEngine.TextCore.LowLevel.GlyphRenderMode.SDFAA, 1024, 1024);
                if (f == null) { L.LogWarning("CreateFontAsset returned null"); return; }
                f.name = "NotoSansThai SDF (mod)";
                // Lets this asset supply its own GPOS data for mark placement.
                f.getFontFeatures = true;
                ThaiFont = f;

                var list = TMP_Settings.fallbackFontAssets;
                if (list == null) { list = new List<TMP_FontAsset>(); TMP_Settings.fallbackFontAssets = list; }
                // Inserting at index 0 makes Thai the first fallback tried, and the Contains check
                // keeps it from being listed twice.
                if (!list.Contains(f)) list.Insert(0, f);
                // Set only after every step succeeded, so an early return or exception makes
                // FontLoop try again.
                FontAdded = true;
                L.LogInfo("[ReStoryThai] Thai font added to TMP fallback");
            }
            catch (Exception e) { L.LogError("EnsureFont: " + e); }
        }

        // Re-import GPOS when the Thai SDF font has grown new glyphs since last call,
        // so the mark-to-base and mark-to-mark records cover newly rendered glyphs.
        private static int _lastGlyphCount = -1;
        internal static bool ReimportFontFeaturesIfGlyphsGrew()
        {
            if (ThaiFont == null) return false;
            // The starting value of -1 makes the first call reimport even at zero glyphs. The
            // count is stored before invoking, so a failed reimport is not retried until the glyph
            // count changes again.
            var n = ThaiFont.glyphTable?.Count ?? 0;
            if (n == _lastGlyphCount) return false;
            _lastGlyphCount = n;
            try
            {
                // Internal TMP methods are reached by reflection. The lookup dictionaries are
                // rebuilt after the import so the new records can be found.
                var m = AccessTools.Method(typeof(TMP_FontAsset), "ImportFontFeatures");
                if (m == null) { L.LogWarning("ImportFontFeatures not found"); return false; }
                m.Invoke(ThaiFont, null);
                AccessTools.Method(typeof(TMP_FontAsset), "InitializeMarkToBaseAdjustmentRecordsLookupDictionary")?.Invoke(ThaiFont, null);
                AccessTools.Method(typeof(TMP_FontAsset), "InitializeMarkToMarkAdjustmentRecordsLookupDictionary")?.Invoke(ThaiFont, null);
                var ft = ThaiFont.fontFeatureTable;
                L.LogInfo($"[ReStoryThai] reimported GPOS at {n} glyphs: " +
                          $"markToBase={ft?.MarkToBaseAdjustmentRecords?.Count ?? -1} " +
                          $"markToMark={ft?.MarkToMarkAdjustmentRecords?.Count ?? -1}");
                return true;
            }
            catch (Exception e) { L.LogError("ReimportFontFeatures: " + e); return false; }
        }

        /// <summary>
        /// Forces a mesh rebuild of every Thai-bearing text so newly imported adjustment records
        /// take effect. A failure on one text is ignored and the rest continue.
        /// </summary>
        internal static void RefreshThaiText()
        {
            foreach (var tmp in Resources.FindObjectsOfTypeAll<TMP_Text>())
            {
                if (!HasThai(tmp.text)) continue;
                try { tmp.ForceMeshUpdate(true, true); } catch { }
            }
        }

        internal static bool HasThai(string s)
        {
            if (string.IsNullOrEmpty(s)) return false;
            // Thai Unicode block, U+0E00 to U+0E7F.
            foreach (char c in s) if (c >= 0x0E00 && c <= 0x0E7F) return true;
            return false;
        }
        internal static string Trim(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            // Newlines become spaces. For example, a 30-character string keeps its first 24
            // characters plus "...".
            s = s.Replace("\n", " "); return s.Length > 24 ? s.Substring(0, 24) + "..." : s;
        }

        internal static void EnableMarkFeatures(List<OTL_FeatureTag> features)
        {
            if (features == null) return;
            // Adds only the missing tags, so repeated calls never add duplicates.
            foreach (var tag in MarkFeatures)
                if (!features.Contains(tag)) features.Add(tag);
        }

        // Sweep EXISTING (already-awake) TMP texts — the Patch_LoadDefaultSettings postfix
        // only runs at Awake and can't enable the features on objects that are already up
        // (e.g. options-menu rows spawned when you first open Controls). This toggles the
        // live m_ActiveFontFeatures list.
        internal static int SweepExistingText()
        {
            int n = 0;
            var fld = AccessTools.Field(typeof(TMP_Text), "m_ActiveFontFeatures");
            if (fld == null) { L.LogWarning("m_ActiveFontFeatures field not found"); return 0; }
            // Read once per sweep, so a language change takes effect on the next sweep.
            bool tanks = TanksActive;
            foreach (var tmp in Resources.FindObjectsOfTypeAll<TMP_Text>())
            {
                // Runs before the feature check, so texts that already have mark/mkmk are still
                // translated.
                if (tanks) { try { TranslateTanksLabel(tmp); } catch { } }
                var feats = fld.GetValue(tmp) as List<OTL_FeatureTag>;
                if (feats == null) continue;
                // Texts that already have both tags are skipped, so the return value counts only
                // newly enabled texts.
                if (feats.Contains(OTL_FeatureTag.mark) && feats.Contains(OTL_FeatureTag.mkmk)) continue;
                EnableMarkFeatures(feats);
                // If the immediate rebuild throws, the text is marked dirty so it rebuilds later
                // instead.
                try { tmp.ForceMeshUpdate(true, true); }
                catch { tmp.SetAllDirty(); }
                n++;
            }
            return n;
        }

    }

    // ---------- TMP text: keep our GPOS features in place ----------
    // 1) the feature-list getter is read at every mesh build → always inject
    [HarmonyPatch(typeof(TMP_Settings), "fontFeatures", MethodType.Getter)]
    public static class Patch_SettingsFontFeatures
    {
        /// <summary>
        /// Adds the missing tags to whatever list the getter returns. A null result is left as it
        /// is.
        /// </summary>
        static void Postfix(ref List<OTL_FeatureTag> __result) => Plugin.EnableMarkFeatures(__result);
    }
    // 2) let GPOS through (the switch TMP flips off for dynamic fonts)
    [HarmonyPatch(typeof(TMP_Settings), "getFontFeaturesAtRuntime", MethodType.Getter)]
    public static class Patch_GetFontFeaturesAtRuntime
    {
        /// <summary>
        /// Forces true no matter what the stored setting is.
        /// </summary>
        static void Postfix(ref bool __result) => __result = true;
    }
    // 3) belt & braces: TMP_Text.LoadDefaultSettings replaces m_ActiveFontFeatures with a
    //    fresh list built from `fontFeatures` at Awake — re-add marking lookups after it runs.
    [HarmonyPatch(typeof(TMP_Text), "LoadDefaultSettings")]
    public static class Patch_LoadDefaultSettings
    {
        /// <summary>
        /// The field is looked up on every call. A missing field or list is skipped silently.
        /// </summary>
        static void Postfix(TMP_Text __instance)
        {
            try
            {
                var fld = AccessTools.Field(typeof(TMP_Text), "m_ActiveFontFeatures");
                var feats = fld?.GetValue(__instance) as List<OTL_FeatureTag>;
                if (feats != null) Plugin.EnableMarkFeatures(feats);
            }
            catch (Exception e) { Plugin.L.LogError("Patch_LoadDefaultSettings: " + e); }
        }
    }

    [HarmonyPatch(typeof(LocalizationDataBase), "GetTranslation")]
    public static class Patch_TrackLanguage
    {
        /// <summary>
        /// Records the language of each GetTranslation call, so UILanguage reflects the most recent
        /// request.
        /// </summary>
        static void Prefix(string targetLanguage) => Plugin.UILanguage = targetLanguage;
    }

    public static class TanksText
    {
        internal static void Apply(Harmony h)
        {
            try
            {
                // If this first Patch call throws, the Awake patch below is not applied either.
                // Only the error is logged.
                h.Patch(AccessTools.PropertySetter(typeof(TMP_Text), "text"),
                    prefix: new HarmonyMethod(typeof(TanksText), "SetterPrefix"));
                h.Patch(AccessTools.Method(typeof(TextMeshProUGUI), "Awake"),
                    postfix: new HarmonyMethod(typeof(TanksText), "AwakePostfix"));
                Plugin.L.LogInfo("[ReStoryThai] Tanks text patches applied");
            }
            catch (Exception e) { Plugin.L.LogError("Tanks patches: " + e); }
        }
        /// <summary>
        /// Rewrites the incoming value before TMP stores it, which covers text assigned at runtime.
        /// Every exception is swallowed so the setter itself still runs.
        /// </summary>
        static void SetterPrefix(TMP_Text __instance, ref string value)
        {
            try
            {
                if (!Plugin.TanksActive) return;
                var v = Plugin.LookupTanks(value);
                if (v != null && Plugin.IsTanksText(__instance)) value = v;
            }
            catch { }
        }
        /// <summary>
        /// Catches labels whose text was already present when the component woke.
        /// </summary>
        static void AwakePostfix(TextMeshProUGUI __instance)
        {
            try { Plugin.TranslateTanksLabel(__instance); }
            catch { }
        }
    }

    [HarmonyPatch(typeof(LocalizationDataBase), "Initialize")]
    public static class Patch_UI
    {
        // Inject Thai into the Portuguese table for any key whose English value is in our
        // table, BEFORE it caches, so the menu reads Thai; other keys fall back to English.
        static void Prefix(Dictionary<string, Dictionary<string, string>> dictionary)
        {
            try
            {
                // Both tables must exist. Otherwise the dictionary is left untouched.
                if (dictionary == null || !dictionary.ContainsKey("Portuguese") || !dictionary.ContainsKey("English")) return;
                var en = dictionary["English"]; var pt = dictionary["Portuguese"];
                // Iterates over a copy of the keys because assigning into pt while enumerating its
                // own Keys would throw.
                var keys = new List<string>(pt.Keys);
                int ui = 0, miss = 0;
                foreach (var k in keys)
                {
                    // ID is kept, and ISO is overwritten after the loop.
                    if (k == "ID" || k == "ISO") continue;
                    string e;
                    if (!en.TryGetValue(k, out e) || e == null) continue;
                    string th = Plugin.LookupUI(e);
                    // Keys with no Thai get the English text, so the slot shows English rather
                    // than Portuguese. Keys missing from English keep their Portuguese value.
                    if (th != null) { pt[k] = th; ui++; } else { pt[k] = e; miss++; }
                }
                // These three keys are set after the loop whatever it found.
                pt["ISO"] = "ไทย";
                // The "Português" entry in the language list should read ไทย.
                pt["UI_LANGUAGE_SELECTOR"] = "ไทย";
                // Language menu entry with the translator credit.
                pt["UI_MAIN_MENU_LANGUAGE"] = "ภาษา  ·  แปลไทยโดย Alex Morgan";
                Plugin.L.LogInfo($"[ReStoryThai] UI injected {ui} Thai, {miss} English-fallback");
            }
            catch (Exception e) { Plugin.L.LogError("Patch_UI: " + e); }
        }
    }

    // ---------- dialogue text getter: live translation ----------
    // Patching the getter (DialogueEntry.currentDialogueText) returns Thai for the entry's
    // English text whenever the Dialogue System language is "pt", falling back to English.
    [HarmonyPatch(typeof(DialogueEntry), "currentDialogueText", MethodType.Getter)]
    public static class Patch_DialogueTextGetter
    {
        static bool _logged;
        static void Postfix(DialogueEntry __instance, ref string __result)
        {
            try
            {
                // "en" holds the English text used as the lookup key, not the text the getter
                // returned.
                if (__instance == null || __instance.fields == null) return;
                // "pt" is the Dialogue System code for the slot Thai occupies. Other languages
                // keep the getter's own result.
                if (Localization.language != "pt") return;
                string en = Field.LookupValue(__instance.fields, "en");
                if (string.IsNullOrEmpty(en)) return;
                string th = Plugin.LookupDLG(en);
                // When the en field equals this exact literal, the lookup falls back to the
                // entry's "Dialogue Text" field.
                if (th == null && en == "Несовпадение")
                    th = Plugin.LookupDLG(Field.LookupValue(__instance.fields, "Dialogue Text"));
                // With no Thai found, the result becomes the English field, replacing any
                // Portuguese the getter produced.
                if (th != null)
                {
                    if (!_logged) { _logged = true; Plugin.L.LogInfo("[ReStoryThai] dialogue getter hook active (live translation)"); }
                    __result = th;
                }
                else __result = en;
            }
            catch (Exception e) { Plugin.L.LogError("Patch_DialogueTextGetter: " + e); }
        }
    }
}
