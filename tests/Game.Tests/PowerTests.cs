using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The powers of the game view, bought with gems or granted by a reward.
public class PowerTests
{
    static readonly string[] Keys = { "UpArrow", "LeftArrow", "DownArrow", "RightArrow" };

    static int Gems { get { return PlayerData.Instance.i_coins; } }

    static void Tap(string _name) { Assert.True(GameHost.Tap(_name)); GameHost.Wait(0.5f); }

    // A cell's selector, shown while a power asks for a target.
    static string Cell(int _x, int _y) { return _x + "_" + _y + "/btn"; }

    // Swipes until the board changes (a move that goes into the history).
    static void Move(Session _s)
    {
        int[,] before = _s.Board;
        for (int i = 0; i < 8 && Session.Same(before, _s.Board); i++) _s.Key(Keys[i % 4]);
        Assert.False(Session.Same(before, _s.Board));
    }

    // Plays past the tutorial, then until the board is as the test needs it.
    static Session Playing(Func<int[,], bool> _ready)
    {
        Session s = Session.OnStart();
        s.PastTutorial();
        for (int i = 0; i < 200 && !_ready(s.Board); i++) s.Key(Keys[i % 4]);
        Assert.True(_ready(s.Board));
        return s;
    }

    static (int x, int y) Find(int[,] _b, Func<int, bool> _level)
    {
        for (int x = 0; x < _b.GetLength(0); x++)
            for (int y = 0; y < _b.GetLength(1); y++) if (_level(_b[x, y])) return (x, y);
        return (-1, -1);
    }

    static int[] Levels(int[,] _b) { return _b.Cast<int>().Where(v => v != 0).OrderBy(v => v).ToArray(); }

    // Rewind puts the board back as it was before the last move, for the rewind price.
    [Fact]
    public void RewindUndoesTheLastMove()
    {
        Session s = Session.OnStart();
        s.PastTutorial();
        int[,] before = s.Board;
        Move(s);
        int gems = Gems;
        Tap("btn_rewind");
        Assert.True(Session.Same(before, s.Board));
        Assert.Equal(gems - 100, Gems);
        GameHost.Wait(1);
        Assert.Contains("lbl_coins: " + (gems - 100), s.Screen);
        s.NoErrors();
    }

    // The history holds five moves, each rewind costs twice the last; then rewind cannot be used, and without the
    // gems (more than one ad would bring) it shows the plain not-enough-gems popup.
    [Fact]
    public void RewindKeepsFiveMovesThenCannotBeUsed()
    {
        Session s = Session.OnStart();
        s.PastTutorial();
        PlayerData.Instance.i_coins = 10000;
        for (int i = 0; i < 7; i++) Move(s);
        int gems = Gems;
        for (int i = 0; i < 5; i++)
        {
            int[,] board = s.Board;
            s.Key("Alpha1");
            Assert.False(Session.Same(board, s.Board));
        }
        Assert.Equal(gems - 100 - 200 - 400 - 800 - 1600, Gems);
        int[,] last = s.Board;
        s.Key("Alpha1");
        Assert.Equal("Popup", s.Top);
        Assert.Contains("lbl_msg: " + Localization.Get("cannot_use"), s.Screen);
        Assert.True(Session.Same(last, s.Board));
        Assert.Equal(gems - 3100, Gems);

        Tap("btn_ok");
        Move(s);
        PlayerData.Instance.i_coins = 0;
        last = s.Board;
        s.Key("Alpha1");
        Assert.Equal("Popup_Gem", s.Top);
        Assert.Contains("lbl_msg: " + Localization.Get("not_enough_gems"), s.Screen);
        Assert.Contains("lbl_gem: 3200", s.Screen);
        Assert.True(Session.Same(last, s.Board));
        Assert.Equal(0, Gems);
        s.NoErrors();
    }

    // Remove opens the selection on the buildings; a picked building asks to confirm; cancel keeps it, confirm
    // removes it and charges the gems.
    [Fact]
    public void RemoveAsksToConfirmAndCancelKeepsTheBuilding()
    {
        Session s = Session.OnStart();
        s.PastTutorial();
        int[,] board = s.Board;
        var c = Find(board, v => v > 0);
        var empty = Find(board, v => v == 0);
        int gems = Gems;

        Tap("btn_remove");
        Assert.Contains("lbl_desc_select: " + Localization.Get("select_target"), s.Screen);
        Assert.Null(Host.Find(Cell(empty.x, empty.y)));
        Assert.Null(Host.Find("btn_confirm"));
        Tap(Cell(c.x, c.y));
        Assert.NotNull(Host.Find("btn_confirm"));
        Tap("btn_confirm_cancel");
        Assert.True(Session.Same(board, s.Board));
        Assert.Equal(gems, Gems);
        Assert.NotNull(Host.Find("btn_remove"));

        Tap("btn_remove");
        Tap(Cell(c.x, c.y));
        Tap("btn_confirm");
        board[c.x, c.y] = 0;
        Assert.True(Session.Same(board, s.Board));
        Assert.Equal(gems - 50, Gems);
        Assert.DoesNotContain("lbl_desc_select", s.Screen);
        s.NoErrors();
    }

    // Renew removes every building of level 2 or below and keeps the others.
    [Fact]
    public void RenewRemovesTheSmallBuildings()
    {
        Session s = Playing(b => b.Cast<int>().Max() >= 3 && b.Cast<int>().Any(v => v > 0 && v <= 2));
        int[,] board = s.Board;
        int gems = Gems;
        s.Key("Alpha3");
        for (int x = 0; x < 4; x++)
            for (int y = 0; y < 4; y++) board[x, y] = board[x, y] <= 2 ? 0 : board[x, y];
        Assert.True(Session.Same(board, s.Board));
        Assert.Equal(gems - 200, Gems);
        s.NoErrors();
    }

    // Upgrade offers the buildings below the highest level; back cancels, enter confirms: the chosen one goes up
    // one level.
    [Fact]
    public void UpgradeLiftsTheChosenBuilding()
    {
        Session s = Playing(b => b.Cast<int>().Any(v => v > 0 && v < b.Cast<int>().Max()));
        int[,] board = s.Board;
        int max = board.Cast<int>().Max();
        var c = Find(board, v => v > 0 && v < max);
        var top = Find(board, v => v == max);
        int gems = Gems;
        Tap("btn_upgrade");
        Assert.Null(Host.Find(Cell(top.x, top.y)));
        Tap(Cell(c.x, c.y));
        s.Key("Escape");
        Assert.Equal("Game", s.Top);
        Assert.Null(Host.Find(Cell(c.x, c.y)));
        Assert.True(Session.Same(board, s.Board));
        Assert.Equal(gems, Gems);

        s.Key("Alpha4");
        Tap(Cell(c.x, c.y));
        s.Key("Return");
        board[c.x, c.y]++;
        Assert.True(Session.Same(board, s.Board));
        Assert.Equal(gems - 300, Gems);
        s.NoErrors();
    }

    // Shuffle and swap come free as rewards: shuffle moves the buildings about; swap exchanges two picked ones
    // once both are picked and confirmed.
    [Fact]
    public void ShuffleAndSwapAsRewards()
    {
        Session s = Playing(b => b.Cast<int>().Where(v => v > 0).Distinct().Count() >= 2);
        int gems = Gems;
        int[,] board = s.Board;
        UIController.Instance.comp_game.UsePowerForFree(UFOReward.Shuffle);
        GameHost.Wait(1);
        Assert.Equal(Levels(board), Levels(s.Board));

        board = s.Board;
        var a = Find(board, v => v > 0);
        var b = Find(board, v => v > 0 && v != board[a.x, a.y]);
        UIController.Instance.comp_game.UsePowerForFree(UFOReward.Swap);
        GameHost.Wait(0.5f);
        Tap(Cell(a.x, a.y));
        Assert.Null(Host.Find("btn_confirm"));
        Tap(Cell(b.x, b.y));
        Tap("btn_confirm");
        int t = board[a.x, a.y];
        board[a.x, a.y] = board[b.x, b.y];
        board[b.x, b.y] = t;
        Assert.True(Session.Same(board, s.Board));
        Assert.Equal(gems, Gems);
        s.NoErrors();
    }

    // Without gems: the popup offers an ad; nothing is used or charged.
    [Fact]
    public void NotEnoughGemsOffersAnAdAndChangesNothing()
    {
        Session s = Session.OnStart();
        s.PastTutorial();
        PlayerData.Instance.i_coins = 0;
        int[,] board = s.Board;
        foreach (string power in new[] { "btn_rewind", "btn_remove", "btn_remove2", "btn_upgrade" })
        {
            Tap(power);
            Assert.Equal("Popup_Gem", s.Top);
            Assert.Contains("lbl_msg: " + Localization.Get("ask_watch_ads_buy_item"), s.Screen);
            Assert.True(Session.Same(board, s.Board));
            Assert.Equal(0, Gems);
            Assert.False(GameController.Instance.gc_power.b_openedSelection);
            Tap("btn_no");
            Assert.Equal("Game", s.Top);
        }
        s.NoErrors();
    }
}
