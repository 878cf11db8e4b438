/*
 * Checks the plug-in's translations in the running game. One fact opens the talent window, pins a
 * node's tooltip and switches language to see labels redrawn in place. The other gathers every
 * text key the plug-in can ask for and checks each key against all four tables. Dispose undoes
 * what the first fact opened and returns to English, so each fact starts from the same state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Core;
using Example;
using Integration;
using Talents.Shared;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TalentTree.Tests;

/// <summary>The plug-in's four translation tables, loaded into the game's Localization, and a language change.</summary>
[Collection("Game")]
public sealed class LocalizationTests : System.IDisposable
{
    /// <summary>
    /// Order matters here: English comes first and is the reference whose placeholders the other
    /// tables must match.
    /// </summary>
    private static readonly string[] Languages = { "English", "German", "Russian", "Chinese" };

    /// <summary>
    /// Runs after each fact even when an assert fails, so later tests never inherit a held mouse
    /// button, an open window or another language.
    /// </summary>
    public void Dispose()
    {
        Input.SetMouseButton(0, false);
        if (TalentWindow.IsOpen) TalentWindow.Toggle();
        InventoryGui.instance.Hide();
        Localization.instance.SetLanguage("English");
        GameHost.Frames(3);
    }

    /// <summary>
    /// Searches inactive children too, and First throws when no transform has the name, which fails
    /// the test.
    /// </summary>
    private static Transform Find(Transform root, string name) =>
        root.GetComponentsInChildren<Transform>(true).First(t => t.name == name);

    private static string Label(Transform root, string name) => Find(root, name).GetComponentInChildren<Text>().text;

    private static void Click(Transform target)
    {
        // Moves the mouse to the centre of the control's rectangle in world space, presses for one
        // frame and releases, then gives the click two frames to take effect.
        var rt = (RectTransform)target;
        Input.mousePosition = rt.TransformPoint(rt.rect.center);
        GameHost.Frames(1);
        Input.SetMouseButton(0, true);
        GameHost.Frames(1);
        Input.SetMouseButton(0, false);
        GameHost.Frames(2);
    }

    [Fact]
    public void ALanguageChangeRetranslatesTheOpenWindowItsPinnedTooltipAndTheSectorNames()
    {
        // Level 5 gives the new player talent points before the window is opened.
        SkillsReworked.Api.SkillsReworkedApi.SetLevel(World.NewPlayer(), 5);
        InventoryGui.instance.Show(null);
        GameHost.Frames(2);
        Click(Find(InventoryGui.instance.transform, "TalentTree_Talents"));
        Transform root = M2Core.UI.UiRoot.Front;
        // Clicking a node pins its hover tooltip, so it stays open across the language changes.
        Click(Find(root, "Node_warrior.n_4279"));
        Transform tooltip = Find(root, "TalentHoverTooltip");
        Assert.Equal("Increases your base armor.", Label(tooltip, "Description"));

        // Two frames let the open window react to the change, and the same tooltip object is read
        // again rather than a reopened one.
        Localization.instance.SetLanguage("German");
        GameHost.Frames(2);
        Assert.Equal("Talente", Label(root, "Title"));
        Assert.Equal("Werte", Label(root, "StatsButton"));
        Assert.Equal("Auswählen", Label(tooltip, "UnlockButton"));
        Assert.Equal("Erhöht deine Grundrüstung.", Label(tooltip, "Description"));
        Assert.Equal("Kultist", SectorRegistry.Get("cultist").DisplayName);
        Assert.Equal("Armor", Label(tooltip, "Title"));     // the game's own word, English where it has no other

        Localization.instance.SetLanguage("Chinese");
        GameHost.Frames(2);
        Assert.Equal("天赋", Label(root, "Title"));
        Assert.Equal("提升你的基础护甲。", Label(tooltip, "Description"));
    }

    /// <summary>Every text key the built plug-in asks for: its literals (tokens and the key families) and the keys its
    /// talents, stats, sectors, mids, minors and tooltip facts are built with. ZDO keys and prefixes are not text.</summary>
    private static IEnumerable<string> AskedKeys()
    {
        // Matches keys of the plug-in's families with or without a leading $, or any $tt_ token,
        // and every other string in the module is ignored.
        var literal = new Regex(@"^\$?tt_(ui|fmt|stat|sector|minor|mid)_\w+$|^\$tt_\w+$");
        Module module = typeof(TalentLocalization).Module;
        const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;
        // The tables' own type is skipped, since its strings would match every key and hide what
        // the code asks for.
        foreach (System.Type type in module.GetTypes().Where(t => t != typeof(JotunnLocalizationData)))
        {
            foreach (FieldInfo field in type.GetFields(all).Where(f => f.IsLiteral && f.FieldType == typeof(string)))
                if (literal.IsMatch((string)field.GetRawConstantValue())) yield return (string)field.GetRawConstantValue();
            foreach (MethodBase method in type.GetMethods(all).Cast<MethodBase>().Concat(type.GetConstructors(all)))
            {
                // A method without a body gives an empty array. Each match needs five bytes, the
                // opcode plus a four-byte token, and bytes that only look like a string load fail
                // to resolve and are skipped.
                byte[] il = method.GetMethodBody()?.GetILAsByteArray() ?? System.Array.Empty<byte>();
                for (int i = 0; i + 4 < il.Length; i++)
                {
                    if (il[i] != 0x72 || il[i + 4] != 0x70) continue;   // ldstr with a user-string token
                    string text;
                    try { text = module.ResolveString(System.BitConverter.ToInt32(il, i + 1)); } catch { continue; }
                    if (literal.IsMatch(text)) yield return text;
                }
            }
        }
        // These keys are built at run time from the registries and catalogues, so no literal scan
        // can see them.
        foreach (TalentDefinition def in TalentRegistry.All) { yield return def.NameKey; yield return def.DescKey; }
        foreach (StatDef stat in StatCatalog.Stats) yield return stat.NameKey;
        foreach (StatRow row in StatCatalog.AllRows.Values.SelectMany(rows => rows))
            foreach (string key in new[] { row.BaseKey, row.SuffixKey, row.UnitKey, row.LabelKey }) yield return key;
        foreach (string id in SectorRegistry.GetOrderedIds()) yield return "tt_sector_" + id;
        foreach (MidType mid in MidTypes.All) yield return mid.DescKey;
        foreach (MinorType minor in MinorEffects.All.Append(MinorEffects.Placeholder)) yield return minor.DescKey;
        foreach (TalentDefinition def in TalentRegistry.All)
            if (TalentFacts.TryGet(def, out var facts)) foreach (TalentFacts.Fact fact in facts) yield return fact.LabelKey;
    }

    [Fact]
    public void EveryKeyTheCodeAsksForIsInAllFourTablesWithTheEnglishPlaceholders()
    {
        var placeholders = new Regex(@"\{\d");
        // Each table is read by reflection from the static field named after its language.
        var tables = Languages.Select(l => (l, (Dictionary<string, string>)typeof(JotunnLocalizationData).GetField(l).GetValue(null))).ToList();
        // Empty keys are dropped, the $ is stripped and duplicates are removed, so each key is
        // checked once.
        List<string> keys = AskedKeys().Where(k => !string.IsNullOrEmpty(k)).Select(k => k.TrimStart('$')).Distinct().ToList();
        // Two known keys guard against the gathering quietly finding nothing.
        Assert.Contains("tt_cultist_chain_blink_desc", keys);
        Assert.Contains("tt_valkyrie_evasion_on", keys);

        var faults = new List<string>();
        foreach (string key in keys.Where(k => k.StartsWith("tt_")))
            foreach (var (language, table) in tables)
            {
                // Placeholders are compared by their opening brace and first digit, sorted, so a
                // translation may reorder {0} and {1} but must carry the same set as English.
                if (!table.TryGetValue(key, out string text)) faults.Add($"{language}: {key} missing");
                else if (!placeholders.Matches(text).Select(m => m.Value).OrderBy(v => v)
                             .SequenceEqual(placeholders.Matches(tables[0].Item2[key]).Select(m => m.Value).OrderBy(v => v)))
                    faults.Add($"{language}: {key} placeholders differ from English");
            }
        // The game's own keys (stat and minor names) resolve in the game's table.
        foreach (string key in keys.Where(k => !k.StartsWith("tt_")))
            if (Localization.instance.Localize("$" + key).StartsWith("[")) faults.Add($"game: {key} missing");
        // Faults are collected first so that one run lists every gap. A game key counts as missing
        // when Localize returns text beginning with [.
        Assert.Empty(faults);
    }
}
