// The start: boots the game as its scenes would, then reads the host's commands, one a line, from standard input.
// The end of input closes the app.
using System;

public static class Program
{
    public static void Main(string[] args)
    {
        GameHost.Boot();
        string line;
        while ((line = Console.ReadLine()) != null && GameHost.Command(line)) { }
        GameHost.Quit();
    }
}
