// The start: builds what the scenes would hold and reads the host's commands from standard input.
using System;

public static class Program
{
    public static void Main(string[] args)
    {
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim() == "quit") break;
        }
    }
}
