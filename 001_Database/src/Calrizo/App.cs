using System;

namespace Calrizo
{
    /// <summary>
    /// The application as the library sees it. The GUI's App hooks in through Quit at start (and
    /// reads NoMsgBox before asking the user); without a hook, quitting ends the process.
    /// </summary>
    public static class App
    {
        public static bool NoMsgBox;

        public static Action Quit;

        public static void AppQuit()
        {
            if (Quit != null)
            {
                Quit();
                return;
            }
            Environment.Exit(0);
        }
    }
}
