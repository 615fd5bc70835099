// Stand-in for ApplicationChrome (Android status and navigation bars): there are no system bars here; the states are only kept.
public static class ApplicationChrome
{
    public enum States { Visible, VisibleOverContent, TranslucentOverContent, Hidden }

    public static States statusBarState = States.Visible;
    public static States navigationBarState = States.Visible;

    public static void Apply() { }
}
