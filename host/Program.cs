/*
 * Starts the host, then runs each standard-input line as a command until quit or end of input.
 */
using System;

public static class Program
{
    public static int Main(string[] args)
    {
        HostApp.Start(args);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (!HostApp.Execute(line, Console.Out))
                break;
        }
        return 0;
    }
}
