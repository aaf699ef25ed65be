/*
 * Exercises TSreader over recordings that TsFile writes as plain, split and M2TS files. The tests
 * cover table detection, forward, backward and buffered reading, PID filtering, skipping junk and
 * broken packets, resynchronisation and the header copy. Each test opens the reader on a written
 * track and closes it in finally, so a failed assertion still releases the file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TORBENIX.DetectRecordings.Projects;
using TORBENIX.DetectRecordings.TS;
using Xunit;

namespace BackEnd.Tests.TS
{
    public class TsReaderTests : TsTestBase
    {
        /// <summary>
        /// Calls the given read function until it returns null, which ends the data, and collects
        /// every packet in order.
        /// </summary>
        static List<TransportPacket> ReadAll(System.Func<TransportPacket> read)
        {
            var list = new List<TransportPacket>();
            for (var tp = read(); tp != null; tp = read()) list.Add(tp);
            return list;
        }

        [Theory]
        [InlineData("ts")]
        [InlineData("split")]
        [InlineData("m2ts")]
        public void ReadsARecording(string form)
        {
            VideoTrack track = TsFile.Write(Dir, form, TsFile.Recording());
            int size = TsFile.PacketSize(form);
            var reader = new TSreader(track);
            try
            {
                Assert.Equal(form == "m2ts", reader.M2TS_Mode);
                Assert.True(reader.HasPAT && reader.HasPMT);
                Assert.Equal(TsFile.PmtPid, reader.PmtInfo.PID);
                Assert.Equal(1, reader.PmtInfo.Program_Number);
                Assert.Equal(TsFile.VideoPid, reader.PcrPID);
                Assert.Same(track, reader.GetCurrentTracks()[TsFile.VideoPid]);

                var packets = ReadAll(reader.ReadNextTP);
                Assert.Equal(new long[] { 0, TsFile.PmtPid, TsFile.VideoPid, TsFile.VideoPid, TsFile.VideoPid, TsFile.AudioPid, TsFile.VideoPid },
                    packets.Select(tp => tp.PID));
                // Packets sit back to back at i times the packet size. With 188-byte packets, the
                // seventh starts at 1128 and Position ends at 1316.
                Assert.Equal(Enumerable.Range(0, 7).Select(i => (long)i * size), packets.Select(tp => tp.OffsetInBytes));
                Assert.Equal(7 * size, reader.Position);

                // Stepping back gives the audio packet at index 5, not the last video packet, and
                // leaves Position unchanged.
                TransportPacket prev = reader.ReadPrevTP();
                Assert.Equal(TsFile.AudioPid, prev.PID);
                Assert.Equal(5 * size, prev.OffsetInBytes);
                Assert.Equal(7 * size, reader.Position);

                reader.Position = 0;
                // 48 packets make a buffer of whole 192-byte slots in both modes
                reader.TpBufferSize = 48;
                var buffered = ReadAll(reader.ReadNextTpBuffered);
                Assert.Equal(packets.Select(tp => tp.OffsetInBytes), buffered.Select(tp => tp.OffsetInBytes));
                // Only three of the seven packets carry a PTS, and the buffered reader must decode
                // the same values.
                Assert.Equal(new long[] { 90000, 91000, 93600 }, buffered.Where(tp => tp.HasPts).Select(tp => tp.Pts.GetAsPcrPtsTimestamp));

                // switching the mode there and back realigns on the first packet
                reader.M2TS_Mode = !reader.M2TS_Mode;
                reader.M2TS_Mode = !reader.M2TS_Mode;
                Assert.Equal(0, reader.Position);
                // With the filter set, the only packets with a PTS that are read are audio
                // packets.
                reader.PIDfilter = new List<long> { TsFile.AudioPid };
                Assert.Equal(new long[] { TsFile.AudioPid }, ReadAll(reader.ReadNextTP).Where(tp => tp.HasPts).Select(tp => tp.PID));

                reader.Position = 0;
                // From position 0 the header must equal the whole content of rec_1.ts.
                Assert.Equal(File.ReadAllBytes(Path.Combine(Dir, "rec_1.ts")), reader.GetFileHeader());
            }
            finally
            {
                reader.Close();
            }
        }

        [Theory]
        [InlineData("ts")]
        [InlineData("m2ts")]
        public void SkipsJunkAndBrokenPackets(string form)
        {
            // The packet after the tables gets a bit set in its second byte. The file is prefixed
            // with five junk bytes holding two stray 0x47 values.
            byte[] broken = TsFile.VideoPes(1, 1, -1, -1);
            broken[1] |= 0x80;
            VideoTrack track = TsFile.Write(Dir, form, new[] { TsFile.Pat(), TsFile.Pmt(), broken, TsFile.VideoPes(2, 3600, -1, -1) },
                new byte[] { 0x47, 1, 2, 0x47, 3 });
            var reader = new TSreader(track);
            try
            {
                // The constructor skips the five leading bytes, so reading starts at offset 5.
                Assert.Equal(5, reader.Position);
                Assert.Equal(new long[] { 0, TsFile.PmtPid, TsFile.VideoPid }, ReadAll(reader.ReadNextTP).Select(tp => tp.PID));
                reader.Position = 5;
                var buffered = ReadAll(reader.ReadNextTpBuffered);
                // Buffered reading skips the flagged packet at 5 + 2 × size and returns the next
                // one at 5 + 3 × size.
                Assert.Equal(new long[] { 5, 5 + TsFile.PacketSize(form), 5 + 3 * TsFile.PacketSize(form) }, buffered.Select(tp => tp.OffsetInBytes));
            }
            finally
            {
                reader.Close();
            }

            // A file of 4000 zero bytes has no sync byte anywhere, so building a reader on the
            // same track throws.
            File.WriteAllBytes(Path.Combine(Dir, "rec_1.ts"), new byte[4000]);
            Assert.Throws<TsReaderNoSyncByteException>(() => new TSreader(track));
        }

        [Fact]
        public void ResynchronisesAnM2tsRecordingThatLostBytes()
        {
            List<byte[]> packets = TsFile.Recording();
            // Cutting packet 3 to 186 bytes shifts every later packet. The reader must drop that
            // packet and still find the audio and the last video packet.
            packets[3] = packets[3].Take(186).ToArray();
            var reader = new TSreader(TsFile.Write(Dir, "m2ts", packets));
            try
            {
                Assert.Equal(new long[] { 0, TsFile.PmtPid, TsFile.VideoPid, TsFile.VideoPid, TsFile.AudioPid, TsFile.VideoPid },
                    ReadAll(reader.ReadNextTP).Select(tp => tp.PID));
            }
            finally
            {
                reader.Close();
            }
        }

        [Fact]
        public void FindsTheFirstTimestampWithoutDisturbingBufferedReading()
        {
            var reader = new TSreader(TsFile.Write(Dir, "ts", TsFile.Recording()));
            try
            {
                for (int i = 0; i < 3; i++) reader.ReadNextTpBuffered();
                // findFirstTimestamp is private and is called by reflection. It must give 376, the
                // third packet, while the buffered read afterwards carries on at the fourth
                // packet.
                var find = typeof(TSreader).GetMethod("findFirstTimestamp", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                Assert.Equal(2 * 188L, find.Invoke(reader, null));
                Assert.Equal(3 * 188, reader.ReadNextTpBuffered().OffsetInBytes);
            }
            finally
            {
                reader.Close();
            }
        }
    }
}
