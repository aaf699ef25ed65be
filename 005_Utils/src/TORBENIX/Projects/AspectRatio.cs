/*
 * Project aspect ratio choices; AR_NA comes first, so it is the default.
 */
using System.Windows;

namespace TORBENIX.Projects
{
    public enum AspectRatio
    {
        AR_NA,
        AR_Square,
        AR_4_3,
        AR_16_9,
        AR_221_1
    }
}
