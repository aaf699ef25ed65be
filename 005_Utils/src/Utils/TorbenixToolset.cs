using System;
using System.IO;

namespace Utils
{
    /// <summary>
    /// The folders the program keeps its data and its user's documents in.
    /// </summary>
    public class TorbenixToolset
    {
        public static TorbenixToolset Instance { get; } = new TorbenixToolset();

        public string GetMainDataFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TORBENIX");
        }

        public string GetMyDocumentsFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "TORBENIX");
        }
    }
}
