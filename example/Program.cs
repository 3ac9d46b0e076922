using System;
using DWHelp;

namespace HelpExample
{
    /// <summary>
    /// Opens the help viewer as a calling program does: one argument "language:application:topic"
    /// goes to Help.ShowHelpRaw, none opens the Swedish start page.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0) Help.ShowHelpRaw(args[0]);
            else Help.ShowHelp();
        }
    }
}
