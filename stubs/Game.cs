// Stand-in for the game's own code that the plugin patches: the localization tables, and the FMOD
// audio namespace the plugin imports.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Restory.Data.Localization
{
    public static class LocalizationDataBase
    {
        static Dictionary<string, Dictionary<string, string>> _tables;

        // Keeps the tables: language -> key -> text.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initialize(Dictionary<string, Dictionary<string, string>> dictionary) => _tables = dictionary;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTranslation(string key, string targetLanguage) => _tables[targetLanguage][key];
    }
}

namespace FMODUnity
{
    // Imported by the plugin, nothing used.
    public class RuntimeManager { }
}
