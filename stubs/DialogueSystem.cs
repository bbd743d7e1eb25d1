// Stand-in for the Pixel Crushers Dialogue System: dialogue entries whose text follows the current language.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PixelCrushers.DialogueSystem
{
    public static class Localization
    {
        public static string language = "";
    }

    public class Field
    {
        public string title, value;
        public Field(string title, string value) { this.title = title; this.value = value; }
        public static string LookupValue(List<Field> fields, string title) => fields.Find(f => f.title == title)?.value;
    }

    public class DialogueEntry
    {
        public List<Field> fields = new List<Field>();

        // The field titled by the current language where the entry has one, else "Dialogue Text".
        public string currentDialogueText
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => Field.LookupValue(fields, Localization.language) ?? Field.LookupValue(fields, "Dialogue Text");
        }
    }
}

namespace PixelCrushers.DialogueSystem.UnityGUI
{
    // Imported by the plugin, nothing used.
    public class UnityGUIDialogueUI { }
}
