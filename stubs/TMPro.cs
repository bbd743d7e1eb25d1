// Stand-in for the TextMesh Pro text renderer: texts with their active font features, the settings
// that hand those out, and font assets whose glyph table grows as texts render. Nothing is drawn.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.TextCore.LowLevel;

namespace TMPro
{
    public enum OTL_FeatureTag { kern, mark, mkmk }

    public class TMP_Settings
    {
        static readonly List<OTL_FeatureTag> s_FontFeatures = new List<OTL_FeatureTag> { OTL_FeatureTag.kern };
        public static List<OTL_FeatureTag> fontFeatures { [MethodImpl(MethodImplOptions.NoInlining)] get => s_FontFeatures; }
        // Off: the renderer skips font features of dynamic fonts at runtime.
        public static bool getFontFeaturesAtRuntime { [MethodImpl(MethodImplOptions.NoInlining)] get => false; }
        public static List<TMP_FontAsset> fallbackFontAssets { get; set; } = new List<TMP_FontAsset>();
    }

    public class TMP_Text : Component
    {
        string m_text = "";
        protected List<OTL_FeatureTag> m_ActiveFontFeatures;
        public TMP_FontAsset font;
        public string text { get => m_text; [MethodImpl(MethodImplOptions.NoInlining)] set => m_text = value; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void LoadDefaultSettings() => m_ActiveFontFeatures = new List<OTL_FeatureTag>(TMP_Settings.fontFeatures);

        // Renders the text: the first fallback font gains the glyphs that the text needs and it lacks.
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            var f = TMP_Settings.fallbackFontAssets?.FirstOrDefault();
            if (f != null) f.glyphTable.AddRange(m_text.Select(c => (uint)c).Except(f.glyphTable).ToList());
        }

        // The mesh is built again on the next render; nothing is drawn here.
        public void SetAllDirty() { }
    }

    public class TextMeshProUGUI : TMP_Text
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void Awake() => LoadDefaultSettings();
    }

    public class TMP_FontFeatureTable
    {
        public List<(uint, uint)> MarkToBaseAdjustmentRecords = new List<(uint, uint)>();
        public List<(uint, uint)> MarkToMarkAdjustmentRecords = new List<(uint, uint)>();
    }

    public class TMP_FontAsset : Object
    {
        public bool getFontFeatures;
        public List<uint> glyphTable = new List<uint>();
        public TMP_FontFeatureTable fontFeatureTable = new TMP_FontFeatureTable();

        // An asset for a font file that exists, else null; its glyphs are added as texts render.
        public static TMP_FontAsset CreateFontAsset(string fontFilePath, int faceIndex, int samplingPointSize, int atlasPadding,
            GlyphRenderMode renderMode, int atlasWidth, int atlasHeight)
            => File.Exists(fontFilePath) ? new TMP_FontAsset { name = Path.GetFileNameWithoutExtension(fontFilePath) } : null;

        // Mark positioning for the glyphs in the table: each mark on each base glyph, and on each other mark.
        void ImportFontFeatures()
        {
            var marks = glyphTable.Where(g => CharUnicodeInfo.GetUnicodeCategory((char)g) == UnicodeCategory.NonSpacingMark).ToList();
            fontFeatureTable.MarkToBaseAdjustmentRecords = glyphTable.Except(marks).SelectMany(b => marks.Select(m => (b, m))).ToList();
            fontFeatureTable.MarkToMarkAdjustmentRecords = marks.SelectMany(a => marks.Where(m => m != a).Select(m => (a, m))).ToList();
        }

        // The renderer reads the records through these lookups; nothing is drawn here, so there is none to rebuild.
        void InitializeMarkToBaseAdjustmentRecordsLookupDictionary() { }
        void InitializeMarkToMarkAdjustmentRecordsLookupDictionary() { }
    }
}
