/*
 * Gets a media file's duration by opening it with MediaInfo, reading its text report and matching
 * the first "N h M min" or "M min" pattern in it; seconds are ignored, and no match, a parse
 * failure or any exception yields TimeSpan.Zero.
 */
using System;
using MediaInfoLib;
using System.Text.RegularExpressions;

namespace Utils.MI
{
    public class MIAnalyser
    {
        public static TimeSpan GetTrackDuration(string filename)
        {

            TimeSpan result = TimeSpan.Zero;

            try
            {
                MediaInfo info = new MediaInfo();
                info.Open(filename);
                String textFromFile = info.Inform();
                info.Close();
                // The hours group is optional: "1 h 30 min" gives groups "1" and "30" and so
                // 01:30:00, while "45 min" leaves group 1 unmatched, so hours falls back to "0".
                Regex r = new Regex(@"(?:(\d+) h )?(\d+) min");
                Match m = r.Match(textFromFile);

                if (m.Success)
                {
                    string hours = m.Groups[1].Success ? m.Groups[1].Value : "0";
                    string minutes = m.Groups[2].Value;
                    double value;
                    if ((double.TryParse(hours, out value)) && (double.TryParse(minutes, out value)))
                    {
                        result = new TimeSpan(int.Parse(hours), int.Parse(minutes), 0);
                    }
                }
            }
            catch (Exception)
            {

            }

            return result;

        }

        
    }
}
