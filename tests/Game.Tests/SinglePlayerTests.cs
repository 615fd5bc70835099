using System.Linq;
using Xunit;

public class SinglePlayerTests
{
    static readonly string[] Keys = { "UpArrow", "LeftArrow", "DownArrow", "RightArrow" };

    // Swipes move the tiles; equal buildings merge into the next level and the score shown rises.
    [Fact]
    public void MergeRaisesTheLevelAndTheScore()
    {
        Session s = Session.OnStart();
        s.PastTutorial();
        Assert.Equal("Game", s.Top);
        int before = GameController.Instance.gc_score.score;
        for (int i = 0; i < 40 && GameController.Instance.gc_score.score == before; i++) s.Key(Keys[i % 4]);
        GameHost.Wait(2);
        int score = GameController.Instance.gc_score.score;
        Assert.True(score > before);
        Assert.True(s.Board.Cast<int>().Max() >= 2);
        Assert.Contains("lbl_score: " + score, s.Screen);
        s.NoErrors();
    }

    // A move that changes nothing adds no tile.
    [Fact]
    public void AMoveThatChangesNothingAddsNoTile()
    {
        Session s = Session.OnStart();
        s.PastTutorial();
        int[,] before = s.Board;
        s.Key("UpArrow");
        int[,] after = s.Board;
        for (int i = 0; i < 10 && !Session.Same(before, after); i++)
        {
            before = after;
            s.Key("UpArrow");
            after = s.Board;
        }
        Assert.True(Session.Same(before, after));
        s.Key("UpArrow");
        Assert.True(Session.Same(before, s.Board));
    }

    // The tutorial takes only the direction it asks for, and from Start it ends back on Start.
    [Fact]
    public void TutorialIgnoresAWrongDirection()
    {
        Session s = Session.OnStart();
        GameHost.Tap("btn_tutorial");
        GameHost.Wait(2);
        Assert.True(GameController.Instance.b_tutorial);
        int[,] start = s.Board;
        s.Key("LeftArrow");
        Assert.True(Session.Same(start, s.Board));
        s.Key("UpArrow");
        Assert.False(Session.Same(start, s.Board));
        s.Key("RightArrow");
        s.Key("LeftArrow");
        GameHost.Wait(1);
        Assert.Equal("Start", s.Top);
    }

    // Home saves and returns to Start; after a relaunch, continue restores the same board and score.
    [Fact]
    public void HomeSavesAndARelaunchContinuesTheGame()
    {
        Session s = Session.OnStart();
        s.PastTutorial();
        for (int i = 0; i < 6; i++) s.Key(Keys[i % 4]);
        int[,] board = s.Board;
        int score = GameController.Instance.gc_score.score;
        s.Key("Escape");
        GameHost.Wait(1);
        Assert.Equal("Start", s.Top);

        s.Boot();
        Assert.Equal("Start", s.Top);
        GameHost.Tap("btn_sp");
        GameHost.Wait(1);
        GameHost.Tap("btn_sp_cont");
        GameHost.Wait(2);
        Assert.Equal("Game", s.Top);
        Assert.True(Session.Same(board, s.Board));
        Assert.Equal(score, GameController.Instance.gc_score.score);
    }

    // A new game from the continue panel starts a fresh board.
    [Fact]
    public void NewGameStartsAFreshBoard()
    {
        Session s = Session.OnStart();
        s.PastTutorial();
        for (int i = 0; i < 8; i++) s.Key(Keys[i % 4]);
        s.Key("Escape");
        GameHost.Tap("btn_sp");
        GameHost.Wait(1);
        GameHost.Tap("btn_sp_new");
        GameHost.Wait(2);
        Assert.Contains("views: Game", s.Screen);
        Assert.Equal(0, GameController.Instance.gc_score.score);
        Assert.True(Session.Count(s.Board) <= 2);
    }
}
