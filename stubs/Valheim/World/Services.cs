// Stand-in for the game Valheim (assembly_valheim): its localization, console, chat and messages, so the plug-in runs here; not the game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

// Word tables per language; Localize replaces $tokens from the selected language, then English.
public class Localization
{
    private static Localization s_instance;
    public static Localization instance => s_instance ??= new Localization();
    public static event Action OnLanguageChange;

    private static readonly Regex s_token = new Regex(@"\$([A-Za-z0-9_]+)");
    // The game's own English words for the keys the plug-in asks for; other languages fall back to them.
    private readonly Dictionary<string, Dictionary<string, string>> m_translations = new()
    {
        ["English"] = new Dictionary<string, string>
        {
            ["inventory_damage"] = "Damage", ["inventory_blunt"] = "Blunt", ["inventory_pierce"] = "Pierce",
            ["inventory_fire"] = "Fire", ["inventory_frost"] = "Frost", ["inventory_lightning"] = "Lightning",
            ["item_maxadrenaline"] = "Adrenaline", ["item_armor"] = "Armor", ["item_food_eitr"] = "Eitr",
            ["item_movement_modifier"] = "Movement speed", ["item_staminause"] = "Use stamina", ["item_eitruse"] = "Use eitr",
            ["item_staminahold"] = "Draw stamina", ["se_health"] = "Health", ["se_healthregen"] = "Health regen",
            ["se_health_upfront"] = "Health gain", ["se_stagger"] = "Stagger resistance", ["se_stamina"] = "Stamina",
            ["se_staminaregen"] = "Stamina regen", ["se_stamina_upfront"] = "Stamina gain", ["se_dodgestamina"] = "Dodge stamina usage",
            ["se_runstamina"] = "Run stamina usage", ["se_eitrregen"] = "Eitr regen", ["se_eitr_upfront"] = "Eitr gain",
            ["se_max_carryweight"] = "Max carry weight",
            ["button_mouse0"] = "Left click", ["button_lshift"] = "Left Shift", ["button_lctrl"] = "Left Ctrl",
        },
    };
    private string m_language = "English";

    public string GetSelectedLanguage() => m_language;

    public void SetLanguage(string language)
    {
        m_language = language;
        OnLanguageChange?.Invoke();
    }

    private Dictionary<string, string> Table(string language)
    {
        if (!m_translations.TryGetValue(language, out var table)) m_translations[language] = table = new Dictionary<string, string>();
        return table;
    }

    public void AddWord(string key, string value) => Table(m_language)[key] = value;

    public void AddTranslations(string language, IDictionary<string, string> words)
    {
        var table = Table(language);
        foreach (var pair in words) table[pair.Key] = pair.Value;
    }

    public bool TryTranslate(string word, out string translated) =>
        Table(m_language).TryGetValue(word, out translated) || Table("English").TryGetValue(word, out translated);

    public string Localize(string text) =>
        text == null ? null : s_token.Replace(text, m => TryTranslate(m.Groups[1].Value, out string word) ? word : "[" + m.Groups[1].Value + "]");
}

// The game's text console: commands registered by name, run from a typed line; printed lines are kept.
public class Terminal : MonoBehaviour
{
    public delegate void ConsoleEvent(ConsoleEventArgs args);
    public delegate List<string> ConsoleOptionsFetcher();

    public class ConsoleEventArgs
    {
        public string[] Args;
        public string FullLine;
        public Terminal Context;

        public ConsoleEventArgs(string line, Terminal context)
        {
            FullLine = line;
            Args = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Context = context;
        }
    }

    public class ConsoleCommand
    {
        public string Command;
        public string Description;
        public bool IsCheat;
        public ConsoleEvent action;
        public ConsoleOptionsFetcher m_tabOptionsFetcher;

        public ConsoleCommand(string command, string description, ConsoleEvent action, bool isCheat = false, ConsoleOptionsFetcher optionsFetcher = null)
        {
            Command = command.ToLowerInvariant();
            Description = description;
            this.action = action;
            IsCheat = isCheat;
            m_tabOptionsFetcher = optionsFetcher;
            commands[Command] = this;
        }
    }

    public static readonly Dictionary<string, ConsoleCommand> commands = new();
    public static bool m_cheat;
    public List<string> m_chatBuffer = new();

    static Terminal()
    {
        new ConsoleCommand("devcommands", "toggles cheats", args =>
        {
            m_cheat = !m_cheat;
            args.Context?.AddString("Dev commands: " + m_cheat);
        });
    }

    public void TryRunCommand(string text)
    {
        var args = new ConsoleEventArgs(text.Trim(), this);
        if (args.Args.Length == 0) return;
        if (!commands.TryGetValue(args.Args[0].ToLowerInvariant(), out ConsoleCommand command))
            AddString("Unknown command: " + args.Args[0]);
        else if (command.IsCheat && !m_cheat)
            AddString("'" + command.Command + "' is a cheat command; enable it with devcommands");
        else
            command.action?.Invoke(args);
    }

    public List<string> TabOptions(string line)
    {
        string[] words = line.Split(' ');
        if (words.Length < 2 || !commands.TryGetValue(words[0].ToLowerInvariant(), out ConsoleCommand command) || command.m_tabOptionsFetcher == null)
            return new List<string>();
        string prefix = words[words.Length - 1];
        return (command.m_tabOptionsFetcher() ?? new List<string>()).Where(o => o.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).ToList();
    }

    public void AddString(string text)
    {
        m_chatBuffer.Add(text);
        System.Console.WriteLine(text);
    }
}

public class Console : Terminal
{
    public static Console instance;
    public bool m_visible;

    private void Awake() => instance = this;
    public static bool IsVisible() => instance != null && instance.m_visible;
    public void Print(string text) => AddString(text);
}

public class Chat : Terminal
{
    public static Chat instance;
    public bool m_focused;

    private void Awake() => instance = this;
    public bool HasFocus() => m_focused;
}

// The centre and top-left messages; each shown message is kept, in order, and printed.
public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    public static MessageHud instance;
    public readonly List<(MessageType type, string text)> m_shown = new();

    private void Awake() => instance = this;

    /// <summary>
    /// Here icon and insertFront are ignored, and every message is recorded and printed at once.
    /// The game's MessageHud shows the icon beside top-left messages and queues them for display.
    /// </summary>
    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null, bool insertFront = false)
    {
        text = Localization.instance.Localize(text);
        if (amount > 1) text += " x" + amount;
        m_shown.Add((type, text));
        System.Console.WriteLine("[" + type + "] " + text);
    }
}
