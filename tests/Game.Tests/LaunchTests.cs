using Xunit;

public class LaunchTests
{
    // A fresh install boots through the splash and loading to the free theme pick over the Start view.
    [Fact]
    public void FirstLaunchOffersTheFreeThemeOverStart()
    {
        Session s = new Session().Boot(15);
        Assert.Equal("Theme", s.Top);
        Assert.Contains("views: Start > Theme", s.Screen);
        s.NoErrors();
    }
}

public class ResumeTests
{
    // A launch with a game in progress (saved when the app went to the background, then closed) resumes it.
    [Fact]
    public void LaunchWithAGameInProgressResumesIt()
    {
        Session s = Session.OnStart();
        s.PastTutorial();
        s.Key("Escape");
        GameHost.Tap("btn_sp");
        GameHost.Wait(1);
        Assert.True(GameHost.Tap("btn_sp_cont"));
        GameHost.Wait(1);
        // Five idle seconds save the moves: a relaunch without a pause resumes them.
        s.Key("UpArrow");
        GameHost.Wait(8);
        int[,] board = s.Board;
        s.Boot(5);
        Assert.True(Session.Same(board, s.Board));
        s.Key("LeftArrow");
        board = s.Board;
        Assert.True(GameHost.Command("pause"));
        Assert.Contains("notif_7days", Session.Logged(() => Assert.False(GameHost.Command("quit"))));
        s.Boot(5);
        Assert.Equal("Game", s.Top);
        Assert.True(Session.Same(board, s.Board));
    }
}
