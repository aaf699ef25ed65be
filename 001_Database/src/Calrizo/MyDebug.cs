using System.Diagnostics;

namespace Calrizo
{
    /// <summary>
    /// Trace output of the database code; it goes to the debug listeners.
    /// </summary>
    public static class MyDebug
    {
        public static void WriteLine(string text)
        {
            Debug.WriteLine(text);
        }
    }
}
