/*
 * Lists video container formats, with Unkown = 0 as the enum's default value.
 */
using OpenSource.UPnP;

namespace UPnP_MediaServer
{
    public enum UPnP_FileFormat
    {
        Unkown = 0,
        TS = 1,
        MPG = 2,
        WMV = 3,
        MP4 = 4,
        AVI = 5,
        MKV = 6
    };

}
