using System.Collections.Generic;

namespace DetectRecordings
{
    /// <summary>
    /// Titles a recording device reported for one recording; Description[i] belongs to Title[i].
    /// </summary>
    public class FoundRecording
    {
        public bool FoundTitle;
        public List<string> Title = new List<string>();
        public List<string> Description = new List<string>();
    }
}
