using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A game booted through the start, with its own data folder; Boot again to relaunch on the same data.
public sealed class Session
{
    public readonly string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    public Session Boot(float _seconds = 3)
    {
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
        UnityEngine.Random.InitState(7); // the same boards each run
        GameHost.Boot();
        GameHost.Wait(_seconds);
        return this;
    }

    // A fresh install that picked the free US theme and is on the Start view.
    public static Session OnStart()
    {
        Session s = new Session().Boot();
        Assert.True(GameHost.Tap("theme_US/btn_select"));
        GameHost.Wait(6);
        Assert.Equal("Start", s.Top);
        return s;
    }

    public string Top { get { return UIController.Instance.viewController.currentGameView; } }

    public string Screen { get { return GameHost.Screen(); } }

    public int[,] Board
    {
        get
        {
            TileMap map = GameController.Instance.gc_tileMap.self_tileMap;
            int[,] b = new int[map.size_x, map.size_y];
            for (int x = 0; x < map.size_x; x++)
                for (int y = 0; y < map.size_y; y++) b[x, y] = map.ll_tiles[x][y].level;
            return b;
        }
    }

    public void NoErrors() { Assert.Empty(Host.Errors); }

    public void Key(string _key) { GameHost.Key(_key); GameHost.Wait(0.5f); }

    // Starts the first game and plays its tutorial through: up, right, then any move ends it.
    public void PastTutorial()
    {
        GameHost.Tap("btn_sp");
        GameHost.Wait(2);
        Key("UpArrow");
        Key("RightArrow");
        Key("LeftArrow");
        Assert.True(PlayerData.Instance.b_showedTutorial);
    }

    public static bool Same(int[,] _a, int[,] _b)
    {
        for (int x = 0; x < _a.GetLength(0); x++)
            for (int y = 0; y < _a.GetLength(1); y++) if (_a[x, y] != _b[x, y]) return false;
        return true;
    }

    public static int Count(int[,] _b)
    {
        int n = 0;
        foreach (int v in _b) if (v != 0) n++;
        return n;
    }

    // What the game logs while _a runs.
    public static string Logged(Action _a)
    {
        TextWriter before = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try { _a(); }
        finally { Console.SetOut(before); }
        return log.ToString();
    }
}
