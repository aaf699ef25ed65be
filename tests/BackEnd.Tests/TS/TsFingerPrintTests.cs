/*
 * Checks that a recording with a block table appended after its packets is recognised and loaded
 * into per-track entries, for each container form TsFile can write. It also checks that a plain
 * recording is not recognised. The expected offsets are counted back from the file end.
 */
using System.Linq;
using TORBENIX.DetectRecordings.Projects;
using TORBENIX.DetectRecordings.TS;
using Xunit;

namespace BackEnd.Tests.TS
{
    public class TsFingerPrintTests : TsTestBase
    {
        /// <summary>
        /// Builds one 16-byte block. The pid goes in as high byte then low byte at index 10 and 11,
        /// and the unit count at index 12, each truncated to a byte.
        /// </summary>
        static byte[] Block(int pid, int units)
        {
            return new byte[] { 0, 0, 0, 0x47, 0, 0, 0, 0, 0x10, 0x80, (byte)(pid >> 8), (byte)pid, (byte)units, 0, 0, 0 };
        }

        [Theory]
        [InlineData("ts")]
        [InlineData("split")]
        [InlineData("m2ts")]
        public void LoadsTheFingerPrintBlocks(string form)
        {
            // start of the blocks, two blocks, the last block holding the marker
            byte[] tail = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0, 0x67, 0, 0, 0, 0, 0, 0, 0 }
                .Concat(Block(0x101, 5)).Concat(Block(0x102, 6))
                .Concat(new byte[] { 0, 0, 0, 0x47, 0x9D, 0x18, 0x0B, 0, 0, 0, 0, 0, 0, 0, 0, 0 }).ToArray();
            VideoTrack track = TsFile.Write(Dir, form, TsFile.Recording(), null, tail);
            track.Version = 3;
            var reader = new TSreader(track);
            try
            {
                Assert.True(TsFingerPrint.HasFingerPrint(reader));
                TsFingerPrint.LoadFingerPrintData(reader, track);
                long end = reader.GetFileLength();
                // Entries come out in reverse file order, 16 bytes apart from the end. So the
                // block made with 0x102 comes before the one made with 0x101.
                Assert.Equal(new long[] { end - 16, end - 32, end - 48 }, track.videoTrackList.Select(t => t.LastKeyFrameByte));
                Assert.Equal(new long[] { 0, 0x102, 0x101 }, track.videoTrackList.Select(t => t.Hash));
                Assert.Equal(new long[] { 3, 6, 5 }, track.videoTrackList.Select(t => t.IntputDataInTSPackages));
                Assert.All(track.videoTrackList, t => Assert.Equal(3, t.Version));
            }
            finally
            {
                reader.Close();
            }
        }

        [Fact]
        public void ARecordingWithoutMarkerHasNoFingerPrint()
        {
            var reader = new TSreader(TsFile.Write(Dir, "ts", TsFile.Recording()));
            Assert.False(TsFingerPrint.HasFingerPrint(reader));
            reader.Close();
        }
    }
}
