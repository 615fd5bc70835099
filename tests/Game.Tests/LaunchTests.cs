using Xunit;

public class LaunchTests
{
    // J1: a fresh install boots through the splash and loading to the free theme pick over the Start view.
    [Fact]
    public void FirstLaunchOffersTheFreeThemeOverStart()
    {
        Session s = new Session().Boot(15);
        Assert.Equal("Theme", s.Top);
        Assert.Contains("views: Start > Theme", s.Screen);
        s.NoErrors();
    }
}
