using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class GameOverTests
{
    static readonly string[] Keys = { "LeftArrow", "DownArrow", "RightArrow", "UpArrow" };

    // The high score that the debug panel's 15-tile board sets, with its score.
    const int Board15Score = 83950;

    // The power each continue reward uses.
    static readonly Dictionary<UFOReward, GC.GC_Power.Type> Power = new Dictionary<UFOReward, GC.GC_Power.Type>
    {
        { UFOReward.Remove, GC.GC_Power.Type.Remove }, { UFOReward.Renew, GC.GC_Power.Type.Remove2 },
        { UFOReward.Rewind, GC.GC_Power.Type.Rewind }, { UFOReward.Upgrade, GC.GC_Power.Type.Upgrade },
    };

    // A player who has had _continuesUsed continues sets up the debug panel's 15-tile board, goes home (it is
    // saved), continues it and plays until no move is left.
    static Session ToGameOver(int _continuesUsed)
    {
        Session s = Session.OnStart();
        PlayerData.Instance.i_cont_used = _continuesUsed;
        s.PastTutorial();
        GameController.Instance.d_15();
        s.Key("Escape");
        GameHost.Tap("btn_sp");
        GameHost.Wait(1);
        GameHost.Tap("btn_sp_cont");
        GameHost.Wait(2);
        for (int i = 0; i < 300 && GameController.Instance.m_state != GameState.Continue; i++) s.Key(Keys[i % 4]);
        Assert.Equal(GameState.Continue, GameController.Instance.m_state);
        Assert.True(GameController.Instance.gc_save.b_hasSave);
        return s;
    }

    // Past the free continues the wheel wants an ad; refusing it (the countdown runs out) brings the game-over
    // prompt, and "ignore" finishes the game.
    static Session ToGameOverView()
    {
        Session s = ToGameOver(3);
        GameHost.Wait(1.5f);
        Assert.Equal("Wheel", s.Top);
        Assert.NotNull(Host.Find("go_btn_AD/btn_AD"));
        Assert.Null(Host.Find("go_btn/btn"));
        GameHost.Wait(6);
        Assert.Equal("Popup", s.Top);
        Assert.Contains("lbl_no: " + Localization.Get("ignore"), s.Screen);
        Assert.True(GameHost.Tap("btn_no"));
        GameHost.Wait(2);
        Assert.Equal("GameOver", s.Top);
        return s;
    }

    // The first game over offers the free continue wheel; it spins, stops on the reward it chose, and that
    // reward's power is used.
    [Fact]
    public void TheContinueWheelStopsOnItsRewardAndUsesIt()
    {
        Session s = ToGameOver(0);
        GameHost.Wait(1.5f);
        Assert.Equal("Wheel", s.Top);
        Assert.Contains("lbl_title: " + Localization.Get("noMoreMove"), s.Screen);

        List<GC.GC_Power.Type> used = new List<GC.GC_Power.Type>();
        Action<GC.GC_Power.Type> onUsed = used.Add;
        GC.GC_Power.OnUsedPower += onUsed;
        try
        {
            Assert.True(GameHost.Tap("go_btn/btn"));
            for (int i = 0; i < 30 && s.Top == "Wheel"; i++) GameHost.Wait(0.5f);
            GameHost.Wait(1);
            // Remove and Upgrade ask for their target (with no way out): the first cell offered, confirmed.
            if (GameController.Instance.gc_power.b_openedSelection)
            {
                string cell = Enumerable.Range(0, 16).Select(i => i % 4 + "_" + i / 4 + "/btn").First(c => Host.Find(c) != null);
                Assert.Null(Host.Find("btn_confirm_cancel"));
                Assert.True(GameHost.Tap(cell));
                Assert.True(GameHost.Tap("btn_confirm"));
                GameHost.Wait(1);
            }
        }
        finally
        {
            GC.GC_Power.OnUsedPower -= onUsed;
        }
        Assert.Equal("Game", s.Top);

        WheelController w = UIController.Instance.comp_wheel.wheel;
        List<float> chances = w.param.l_rewardChances;
        int k = w.param.i_chosenIndex;
        float from = Math.Max(0, 1 - chances.Sum()) + chances.Take(k).Sum();
        Assert.True(w.board.b_finished);
        Assert.InRange(w.board.f_angle / 360, from, from + chances[k]);
        Assert.Equal(new[] { Power[w.param.l_rewards[k]] }, used);
        Assert.Equal(GameState.Playing, GameController.Instance.m_state);
        Assert.Equal(1, PlayerData.Instance.i_cont_used);
        Assert.True(GameController.Instance.gc_continue.b_used);
        s.NoErrors();
    }

    // A refused continue finishes the game: GameOver, then Result with the score and "new record" when it beat
    // the high score; the save is cleared, the high score kept, and a retry starts afresh under it.
    [Fact]
    public void GameOverLeadsToTheResultAndKeepsTheHighScore()
    {
        Session s = ToGameOverView();
        int score = GameController.Instance.gc_score.score;
        int high = Math.Max(score, Board15Score);
        Assert.False(GameController.Instance.gc_save.b_hasSave);
        Assert.Equal(1, PlayerData.Instance.i_completedGames);

        Assert.True(GameHost.Tap("btn_return"));
        GameHost.Wait(2);
        Assert.Equal("Result", s.Top);
        string screen = s.Screen;
        Assert.Contains("lbl_score: " + score, screen);
        Assert.Equal(score > Board15Score, screen.Contains("lbl_newRecord: New record"));

        Assert.True(GameHost.Tap("btn_retry"));
        GameHost.Wait(2);
        Assert.Equal(GameState.Playing, GameController.Instance.m_state);
        Assert.Equal(0, GameController.Instance.gc_score.score);
        Assert.True(Session.Count(s.Board) <= 2);
        Assert.Contains("lbl_hscore: " + high, s.Screen);

        s.Boot();
        Assert.Equal(high, PlayerData.Instance.i_hScore);
        s.NoErrors();
    }

    // GameOver shares a screenshot, Result shares the score, and home returns to Start with no game to continue.
    [Fact]
    public void ResultSharesTheScoreAndGoesHome()
    {
        Session s = ToGameOverView();
        int score = GameController.Instance.gc_score.score;
        Assert.Contains("Share sheet (not here): share a screenshot", Session.Logged(() => GameHost.Tap("btn_shareScreenshot")));
        GameHost.Tap("btn_return");
        GameHost.Wait(2);
        Assert.Contains("Share sheet (not here): share the score " + score, Session.Logged(() => GameHost.Tap("btn_share")));

        Assert.True(GameHost.Tap("Result/go_root/btn_home"));
        GameHost.Wait(2);
        Assert.Equal("Start", s.Top);
        GameHost.Tap("btn_sp");
        GameHost.Wait(2);
        Assert.Null(Host.Find("btn_sp_cont"));
        Assert.Equal(0, GameController.Instance.gc_score.score);
        s.NoErrors();
    }
}
