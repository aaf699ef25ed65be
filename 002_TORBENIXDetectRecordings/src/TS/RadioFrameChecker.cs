/*
 * Implements IFrameChecker without inspecting anything: each CheckTransportPacket overload ignores
 * its input, Frame reports NoFrame and GetFrameCount returns 0.
 */
namespace TORBENIX.DetectRecordings.TS
{
    // *******************************************************************
    public class RadioFrameChecker : IFrameChecker
    {
        bool isMpeg4Frame;

        public void CheckTransportPacket(TransportPacket tp)
        {
        }

        public void CheckTransportPacket(BinaryList blist)
        {
        }
        public void CheckTransportPacket(byte[] blist)
        {
        }
        public FrameType Frame()
        {
            return FrameType.NoFrame;
        }

        public int GetFrameCount()
        {
            return 0;
        }

    }
    // *******************************************************************
}
