/*
 * Frame-rate choices; FPS_24 is declared after FPS_25 but is smaller, so order by value.
 */
namespace TORBENIX.Projects
{
    public enum FramesPerSecond
    {
        FPS_NA = -100,
        FPS_23_97 = 2300,
        FPS_25 = 2500,
        FPS_24 = 2400,
        FPS_29_97 = 2900,
        FPS_30 = 3000,
        FPS_50 = 5000,
        FPS_59_94 = 5900,
        FPS_60 = 6000
    }
}
