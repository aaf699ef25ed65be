/*
 * Records one ISO mount per user, stored in the persisted mount list.
 */
using System;

namespace PowerShellTool
{
    public class IsoMount
    {
        public int userId;
        public string isoPath;
        public string isoVolume;
        public DateTime mountTime = DateTime.Now;
    }
}
