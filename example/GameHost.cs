using UnityEngine;
using UnityEngine.EventSystems;

namespace Example;

/// <summary>
/// The host's part around the plug-in, on the stand-ins in stubs/: loads the plug-in as BepInEx does,
/// brings the game up as it does (managers, the UI root, ObjectDB and ZNetScene ready), spawns the
/// local player, and types lines into the game console.
/// </summary>
public static class GameHost
{
    public static TalentTree.Plugin Plugin { get; private set; }

    public static void Start()
    {
        // BepInEx: the plug-in is a component on the chainloader's object, so Awake runs with Config and Logger.
        var manager = new GameObject("BepInEx_Manager");
        Object.DontDestroyOnLoad(manager);
        Plugin = manager.AddComponent<TalentTree.Plugin>();

        // The game: network, prefabs and item data first, then the GUI canvas with the HUD screens.
        var game = new GameObject("_GameMain");
        foreach (var type in new[] { typeof(ZNet), typeof(ZNetScene), typeof(ObjectDB), typeof(Game) })
            game.AddComponent(type);
        var gui = new GameObject("GUI", typeof(RectTransform));
        gui.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        foreach (var type in new[] { typeof(Console), typeof(Chat), typeof(MessageHud), typeof(Hud), typeof(EnemyHud),
                     typeof(InventoryGui), typeof(KeyHints), typeof(DamageText), typeof(TextInput) })
        {
            var screen = new GameObject(type.Name, typeof(RectTransform));
            screen.transform.SetParent(gui.transform, false);
            screen.AddComponent(type);
        }
        new GameObject("EventSystem").AddComponent<EventSystem>();
        new GameObject("Main Camera", typeof(Camera)).AddComponent<GameCamera>();
        Frames(1);

        Game.instance.SpawnPlayer(Vector3.zero);
        Frames(5);
        // A developer's session: the plug-in's console commands are cheats, so dev commands are on
        // (typing devcommands again turns them off).
        Type("devcommands");
    }

    /// <summary>Types one line into the game console, as a player would, and lets the game run on.</summary>
    public static void Type(string line)
    {
        Console.instance.TryRunCommand(line);
        Frames(5);
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            EngineLoop.Step(0.02f);
    }
}
