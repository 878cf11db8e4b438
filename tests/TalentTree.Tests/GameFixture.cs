using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalentTree.Tests;

/// <summary>The plug-in in the stand-in game, started once per test run as the example host starts it.</summary>
[CollectionDefinition("Game")]
public sealed class GameCollection : ICollectionFixture<GameFixture> { }

public sealed class GameFixture
{
    private static bool _started;

    public GameFixture()
    {
        if (_started) return;
        _started = true;
        GameHost.Start();
    }
}

/// <summary>What the tests do as the player or the game would.</summary>
public static class World
{
    /// <summary>A new character: the old local player leaves, a fresh one spawns with no saved data.</summary>
    public static Player NewPlayer(Vector3 position = default)
    {
        if (Player.m_localPlayer != null) Object.Destroy(Player.m_localPlayer.gameObject);
        Game.instance.m_playerData = null;
        GameHost.Frames(1);
        Player player = Game.instance.SpawnPlayer(position);
        GameHost.Frames(2);
        return player;
    }

    /// <summary>Learns talents through the console, as a player with dev commands would.</summary>
    public static void Learn(params string[] ids)
    {
        foreach (string id in ids) GameHost.Type($"talent_setrank {id} 1");
    }

    /// <summary>The console lines printed while the action runs.</summary>
    public static System.Collections.Generic.List<string> Printed(System.Action action)
    {
        int before = Console.instance.m_chatBuffer.Count;
        action();
        return Console.instance.m_chatBuffer.GetRange(before, Console.instance.m_chatBuffer.Count - before);
    }
}
