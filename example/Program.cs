// The host's part: the loader starts the plugin, then the game loads its text, shows dialogue and
// the arcade screen, and lets its clock run so the plugin's font loop does its work.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using PixelCrushers.DialogueSystem;
using Restory.Data.Localization;
using RestoryThai;
using TMPro;
using UnityEngine;

// The game's first scene is up before the loader starts plugins: its text lacks the mark features.
new GameObject("Splash").AddComponent<TextMeshProUGUI>().text = "Loading";

// The loader: a GameObject with the Plugin component, whose Awake runs at once.
new GameObject("BepInEx_Manager").AddComponent<Plugin>();

// The game reads its data.
var game = JsonConvert.DeserializeObject<GameData>(File.ReadAllText(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "game.json")));

Console.WriteLine("== menu (Portuguese slot) ==");
LocalizationDataBase.Initialize(game.localization);
foreach (var key in game.localization["Portuguese"].Keys)
    Console.WriteLine($"{key}: {LocalizationDataBase.GetTranslation(key, "Portuguese")}");

Console.WriteLine("== dialogue (language pt) ==");
Localization.language = "pt";
foreach (var fields in game.dialogue)
    Console.WriteLine(new DialogueEntry { fields = fields.Select(f => new Field(f.Key, f.Value)).ToList() }.currentDialogueText);

Console.WriteLine("== arcade screen, and one label outside it ==");
var screen = new GameObject("TanksBattleScreen").transform;
foreach (var (label, parent) in game.arcade.Select(l => (l, screen)).Append((game.arcade[0], null)))
{
    var text = new GameObject("Label").AddComponent<TextMeshProUGUI>();
    text.transform.parent = parent;
    text.text = label;
    Console.WriteLine($"{parent?.name ?? "(outside)"}: {label} -> {text.text}");
}

Console.WriteLine("== 12 s later ==");
Time.Run(12);
Console.WriteLine("first fallback font: " + (TMP_Settings.fallbackFontAssets.FirstOrDefault()?.name ?? "(none)"));

record GameData(Dictionary<string, Dictionary<string, string>> localization, List<Dictionary<string, string>> dialogue, List<string> arcade);
