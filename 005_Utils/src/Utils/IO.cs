using System.Collections.Generic;

namespace Utils
{
    /// <summary>
    /// Path helpers for stored places, which may come from Windows drives, UNC shares or Unix paths.
    /// </summary>
    public static class IO
    {
        /// <summary>
        /// '\\' when the path holds a backslash, else '/'. A path that starts with two delimiters is a
        /// UNC path.
        /// </summary>
        public static char PathDelimiter(string path, out bool isUnc)
        {
            char delimiter = path.Contains("\\") ? '\\' : '/';
            isUnc = path.StartsWith(new string(delimiter, 2));
            return delimiter;
        }

        /// <summary>
        /// The root of the path with its delimiter: "C:\" of "C:\a\b", "\\server\share\" of a UNC
        /// path, "/" of "/a/b".
        /// </summary>
        public static string GetRootPath(string path, bool isUnc)
        {
            bool unc;
            char delimiter = PathDelimiter(path, out unc);
            int start = isUnc ? 2 : 0;
            int end = path.IndexOf(delimiter, start);
            if (isUnc && end >= 0)
            {
                end = path.IndexOf(delimiter, end + 1);
            }
            return end < 0 ? path + delimiter : path.Substring(0, end + 1);
        }

        /// <summary>
        /// The ready drives of this machine, each with its volume label and root ("C:\", "/").
        /// </summary>
        public static List<DriveInfoObj> GetDriveList()
        {
            var list = new List<DriveInfoObj>();
            foreach (System.IO.DriveInfo drive in System.IO.DriveInfo.GetDrives())
            {
                if (drive.IsReady)
                    list.Add(new DriveInfoObj { volumeName = drive.VolumeLabel, tmpLetter = drive.Name });
            }
            return list;
        }
    }
}
