/*
 * Checks Timestamp arithmetic, formatting, comparison, equality and XML round trip, then the PTS
 * and PCR wraparound correction held in the TimestampHelper of a TSreader. The stream tests write
 * small files through TsFile into the folder TsTestBase provides and deletes. They read them
 * through TSreader in three on-disk forms or by three read methods, and check corrected values at
 * given byte positions. Each reader is closed, in a finally block where assertions follow the
 * reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using TORBENIX.DetectRecordings.Basics;
using TORBENIX.DetectRecordings.Projects;
using TORBENIX.DetectRecordings.TS;
using Xunit;

namespace BackEnd.Tests.TS
{
    public class TimestampTests : TsTestBase
    {
        [Fact]
        public void CountsFormatsAndSerialisesTimestamps()
        {
            // Hours, minutes, seconds and milliseconds; ToString drops the milliseconds while
            // ToStringMilli keeps them.
            var t = new Timestamp(1, 2, 3, 400);
            Assert.Equal(new Timestamp(new TimeSpan(0, 1, 2, 3, 400)), t);
            Assert.Equal("01:02:03", t.ToString());
            Assert.Equal("01:02:03.500", (t + Timestamp.MS100).ToStringMilli());
            Assert.Equal("-00:00:00.100", ((Timestamp)0 - Timestamp.MS100).ToStringMilli());
            Assert.Equal(new Timestamp(1, 2, 4, 400), t.AddSeconds(1));
            // One second is 10,000,000 DirectShow units of 100 ns.
            Assert.Equal(10000000.0, new Timestamp(0, 0, 1).GetAsDirectShowTimestamp, 6);
            // The raw value counts at 27 MHz: (2^33·300 + 300) / 300 is 2^33 + 1 in 90 kHz units,
            // which wraps at 2^33 to 1.
            Assert.Equal(1, new Timestamp((1L << 33) * 300 + 300).GetAsPcrPtsTimestampWraped);

            Assert.True(t < t.AddSeconds(1) && t.IsSmallerThen(t.AddSeconds(1)) && !t.IsSmallerThen(t));
            // A long compares as the raw 27 MHz count: ticks of 100 ns times 2.7, so 1 s is
            // 10,000,000 ticks and 27,000,000 units.
            Assert.True(t.CompareTo(new Timestamp(0, 0, 0)) > 0 && t.CompareTo(t.GetAsTimeSpan.Ticks * 27 / 10) == 0);
            Timestamp none = null;
            // The operators accept null on either side.
            Assert.True(none == null && t != null && t != none);
            Assert.True(new HashSet<Timestamp> { t }.Contains(new Timestamp(1, 2, 3, 400)) && !t.Equals(t.AddSeconds(1)));

            var serializer = new XmlSerializer(typeof(Timestamp));
            var text = new StringWriter();
            serializer.Serialize(text, t);
            // The XML carries the value as a GetAsPcrPtsTimestamp element, and reading it back
            // gives an equal Timestamp.
            Assert.Contains("<GetAsPcrPtsTimestamp>" + t.GetAsPcrPtsTimestamp + "</GetAsPcrPtsTimestamp>", text.ToString());
            Assert.Equal(t, (Timestamp)serializer.Deserialize(new StringReader(text.ToString())));
        }

        /// <summary>
        /// The PTS counter range, 33 bits of 90 kHz; the Timestamps below multiply by 300 to reach
        /// the 27 MHz raw value.
        /// </summary>
        const long Wrap = 1L << 33;

        [Theory]
        [InlineData("ts")]
        [InlineData("split")]
        [InlineData("m2ts")]
        public void FindsAPtsWraparound(string form)
        {
            VideoTrack track = TsFile.Write(Dir, form, new[] { TsFile.Pat(), TsFile.Pmt(),
                TsFile.VideoPes(0, Wrap - 6000, -1, -1), TsFile.VideoPes(1, Wrap - 3000, -1, -1),
                TsFile.VideoPes(2, 1000, -1, -1), TsFile.VideoPes(3, 4000, -1, -1) });
            // 6 * 192 is the end of the six packets in the M2TS form and lies past their end in
            // the 188-byte forms.
            track.LastKeyFrameWithPTS = 6 * 192;
            var reader = new TSreader(track);
            reader.Close();

            TimestampHelper helper = reader.TimestampHelper;
            // The drop from Wrap − 3000 to 1000 is Wrap − 4000; added to 1000 and 4000 at position
            // 0 it gives Wrap − 3000 and Wrap, while at 188 the raw 1000 is returned unchanged.
            Assert.Equal(new Timestamp((Wrap - 3000) * 300), helper.GetCorrectedPts(new Timestamp(1000L * 300), 0));
            Assert.Equal(new Timestamp(Wrap * 300), helper.GetCorrectedPts(new Timestamp(4000L * 300), 0));
            Assert.Equal(new Timestamp(1000L * 300), helper.GetCorrectedPts(new Timestamp(1000L * 300), 188));
        }

        [Theory]
        [InlineData("next")]
        [InlineData("buffered")]
        [InlineData("prev")]
        public void ReadingFindsAWraparoundPastTheScannedPart(string read)
        {
            VideoTrack track = TsFile.Write(Dir, "ts", new[] { TsFile.Pat(), TsFile.Pmt(), TsFile.VideoPes(0, Wrap - 3000, -1, -1),
                TsFile.Ac3Pes(0, 2000), TsFile.VideoPes(1, 1000, -1, -1), TsFile.Ac3Pes(1, 5000), TsFile.VideoPes(2, 4000, -1, -1) });
            var reader = new TSreader(track);
            try
            {
                // ReadPrevTP reads the packet before the one that ends at Position
                Func<TransportPacket> next = read == "next" ? reader.ReadNextTP : read == "buffered" ? (Func<TransportPacket>)reader.ReadNextTpBuffered
                    : () => { reader.Position += 188; return reader.ReadPrevTP(); };
                // read twice from the start: only the video wraps, at packet 4
                for (int pass = 0; pass < 2; pass++)
                {
                    // For prev, Position 188 becomes 376 in the lambda, so the first ReadPrevTP
                    // returns the packet at 0, as the other two methods do.
                    reader.Position = read == "prev" ? 188 : 0;
                    while (next() != null) { }
                }
                TimestampHelper helper = reader.TimestampHelper;
                // The wrap is found at byte 752, packet 4.
                Assert.Equal(4 * 188, helper.GetNextWraparoundPos(0));
                Assert.Equal(new Timestamp(Wrap * 300), helper.GetCorrectedPts(new Timestamp(4000L * 300), 4 * 188));
                // From the wrap itself both searches return 0.
                Assert.Equal(0, helper.GetNextWraparoundPos(4 * 188));
                Assert.Equal(0, helper.GetPrevWraparoundPos(4 * 188));
            }
            finally
            {
                reader.Close();
            }
        }

        [Fact]
        public void LaterWraparoundsAddUpAndThePcrKeepsItsOwn()
        {
            // PTS wraps at packets 3 and 5, read past the scanned part; the PCR wraps once, in the chunk at 0
            VideoTrack track = TsFile.Write(Dir, "ts", new[] { TsFile.Pat(), TsFile.Pmt(), TsFile.VideoPes(0, Wrap - 3000, -1, Wrap - 10000),
                TsFile.VideoPes(1, 1000, -1, 500), TsFile.VideoPes(2, Wrap - 2000, -1, -1), TsFile.VideoPes(3, 1000, -1, -1) });
            var reader = new TSreader(track);
            try
            {
                // Reads every packet once, so wraps past the scanned part are found.
                while (reader.ReadNextTP() != null) { }
                TimestampHelper helper = reader.TimestampHelper;
                Assert.Equal(new Timestamp((Wrap - 3000) * 300), helper.GetCorrectedPts(new Timestamp(1000L * 300), 3 * 188));
                // The second wrap adds its own drop, Wrap − 3000 (from Wrap − 2000 to 1000), on
                // top of the first's Wrap − 4000: 1000 + 2·Wrap − 7000 = 2·Wrap − 6000.
                Assert.Equal(new Timestamp((2 * Wrap - 6000) * 300), helper.GetCorrectedPts(new Timestamp(1000L * 300), 5 * 188));
                // The PCR drop, Wrap − 10500, is added to 500 to give Wrap − 10000, and the
                // extension 123 is kept.
                Assert.Equal(new Timestamp((Wrap - 10000) * 300 + 123), helper.GetCorrectedPcr(new Timestamp(500L * 300 + 123), 0));
            }
            finally
            {
                reader.Close();
            }
        }
    }
}
