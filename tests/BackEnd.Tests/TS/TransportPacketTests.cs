/*
 * Parses packets built by TsFile and checks what TransportPacket and PmtParser decode: header,
 * adaptation field, PCR, PES timestamps, a PES extension with an IDR slice behind it, and a PES
 * header cut at the packet end. It also edits a header in place, strips the four-byte M2TS prefix
 * and builds a PCR-only packet. Last, it checks the error flags raised by broken sync, header and
 * adaptation bytes.
 */
using System.Collections.Generic;
using System.Linq;
using TORBENIX.DetectRecordings.Basics;
using TORBENIX.DetectRecordings.TS;
using Xunit;

namespace BackEnd.Tests.TS
{
    public class TransportPacketTests
    {
        [Fact]
        public void ParsesAndEditsAPacket()
        {
            // Continuity 5, PTS 90000, DTS 87000, PCR base 80000; the adaptation field is the 7
            // bytes of PcrField.
            byte[] bytes = TsFile.VideoPes(5, 90000, 87000, 80000);
            var tp = new TransportPacket(bytes, null, null);
            Assert.Equal(TsFile.VideoPid, tp.PID);
            Assert.True(tp.PayloadUnitStartIndicator);
            Assert.Equal(5, tp.ContinuityCounter);
            Assert.Equal(AdaptationField.Adaptation_field_payload, tp.AdaptationFieldControl);
            Assert.Equal(7, tp.AdaptionFieldLenght);
            Assert.True(tp.Random_access_indicator && tp.PCR_Flag);
            // PCR in 27 MHz units: base 80000 × 300 plus the extension 123.
            Assert.Equal(new Timestamp(80000L * 300 + 123), tp.PCR);
            Assert.True(tp.HasPES);
            Assert.Equal(0xE0, tp.Pes.StreamID);
            Assert.Equal(PTS_DTS_flag.PTS_and_DTS, tp.Pes.PTS_DTS_Flags);
            Assert.Equal(new Timestamp(90000L * 300), tp.Pes.PTS);
            Assert.Equal(new Timestamp(87000L * 300), tp.Pes.DTS);

            tp.setPID(0x1ABC);
            tp.setContinuityCounter(9);
            // The edits write into the array the packet was made from: byte 1 is 0x40 (start) |
            // 0x1A, byte 2 is 0xBC, byte 3 is 0x30 (adaptation and payload) | 9.
            Assert.Equal(new byte[] { 0x47, 0x5A, 0xBC, 0x39 }, new[] { bytes[0], bytes[1], bytes[2], bytes[3] });

            var m2ts = new byte[192];
            bytes.CopyTo(m2ts, 4);
            // 192 bytes with a 4-byte prefix before the 188-byte packet; the clone's TsPacketArray
            // is the packet without the prefix.
            Assert.Equal(bytes, new TransportPacket(m2ts, null, null).Clone().TsPacketArray);

            // 5.005 s is 135,135,000 raw units, an exact multiple of 300, so the added 7 lands in
            // the 9-bit extension.
            var pcr = new Timestamp(0, 0, 5, 5) + 7;
            TransportPacket pcrPacket = TransportPacket.CreatePcrTs(TsFile.VideoPid, 3, pcr);
            var parsed = new TransportPacket(pcrPacket.TsPacketArray, null, null);
            Assert.Equal(pcr, parsed.PCR);
            Assert.Equal(TsFile.VideoPid, parsed.PID);
            Assert.Equal(3, parsed.ContinuityCounter);
            Assert.Equal(AdaptationField.Adaptation_field_only, parsed.AdaptationFieldControl);

            var pmt = new PmtParser(TsFile.Pmt(), 5);
            Assert.Equal(33, pmt.Section_length);
            Assert.Equal(1, pmt.Program_number);
            Assert.Equal(TsFile.VideoPid, pmt.PCR_Pid);
            Assert.Equal(5, pmt.Program_info.length);
        }

        [Fact]
        public void FindsTheExtensionAndTheIdrStartBehindTheOptionalFields()
        {
            // PTS, CRC and an extension with field 2, then an IDR slice
            var pes = new List<byte> { 0, 0, 1, 0xE0, 0, 60, 0x80, 0x83, 10 };
            pes.AddRange(TsFile.Pts(2, 90000));
            // Header data length 10 covers PTS (5), CRC (2), extension flags 0x01 with
            // PES_extension_flag_2, field length byte 0x81 and one data byte; then start code 00
            // 00 01 and NAL byte 0x65, type 5, an IDR slice.
            pes.AddRange(new byte[] { 0x12, 0x34, 0x01, 0x81, 0x00, 0, 0, 1, 0x65, 0x88 });
            var tp = new TransportPacket(TsFile.Packet(TsFile.VideoPid, true, 0, null, pes.ToArray()), null, null);
            Assert.True(tp.Pes.PES_extension_flag_2 && tp.IsIDR);

            // a PES header with PTS and DTS that goes on in the next packet
            var cut = TsFile.Packet(TsFile.VideoPid, true, 0, new byte[165], TsFile.VideoPes(0, 90000, 87000, -1).Skip(4).Take(18).ToArray());
            // 4 header bytes, the length byte and 165 adaptation bytes leave 18 for payload: the
            // 9-byte PES header, the 5-byte PTS and 4 of the 5 DTS bytes, so PTS parses and DTS is
            // null.
            tp = new TransportPacket(cut, null, null);
            Assert.Equal(new Timestamp(90000L * 300), tp.Pes.PTS);
            Assert.Null(tp.Pes.DTS);
        }

        [Fact]
        public void FlagsBrokenPackets()
        {
            byte[] packet = TsFile.VideoPes(0, 90000, -1, -1);
            var ts = new byte[188 + 100];
            packet.CopyTo(ts, 0);
            // A clean packet at the start of a 288-byte buffer raises none of the flags.
            var tp = new TransportPacket(ref ts, 0, null, 0, false);
            Assert.False(tp.SyncPointError || tp.TransportError || tp.AdaptationError || tp.CorruptTp);
            // The same buffer read with 1 and 188 in place of the zeros is flagged corrupt.
            Assert.True(new TransportPacket(ref ts, 1, null, 188, false).CorruptTp);
            // Clearing the sync byte, setting the transport error bit and writing the reserved
            // adaptation control 00 raise all three flags at once.
            ts[0] = 0;
            ts[1] |= 0x80;
            ts[3] = 0;
            tp = new TransportPacket(ref ts, 0, null, 0, false);
            Assert.True(tp.SyncPointError && tp.TransportError && tp.AdaptationError);
            ts[3] = 0x30;
            // With payload the adaptation field may be at most 182 bytes, so 183 is an error,
            // while adaptation-only (0x20) allows 183.
            ts[4] = 183;
            Assert.True(new TransportPacket(ref ts, 0, null, 0, false).AdaptationError);
            ts[3] = 0x20;
            Assert.False(new TransportPacket(ref ts, 0, null, 0, false).AdaptationError);
        }
    }
}
