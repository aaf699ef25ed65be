/*
 * Builds MPEG streams field by field: Bits packs values most significant bit first, Crc supplies
 * the section CRC-32 and the AC-3 CRC-16, and Section, Pes, VideoFrame and AudioFrame make the
 * parts. FrameTimes gives the 90 kHz timestamps that TransportStream and ProgramStream both walk,
 * writing one video PES and one audio PES per time. TransportStream cuts every payload into
 * 188-byte packets with per-PID continuity counters, while ProgramStream puts a pack header before
 * each PES.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BackEnd.Tests.MediaInfo
{
    /// <summary>
    /// Builds tiny media files that mediainfo recognises: MPEG-2 video 720x576 at 25 fps (headers and
    /// empty slices only) with one AC-3 5.1 track, as a transport stream (German language in the PMT),
    /// as BDAV (192-byte packets) or as a DVD program stream.
    /// </summary>
    internal static class TestMedia
    {
        private class Bits
        {
            private readonly List<bool> bits = new List<bool>();

            public Bits Put(long value, int count)
            {
                // Writes the low count bits of value, highest first: Put(5, 3) adds 1, 0, 1.
                for (int i = count - 1; i >= 0; i--)
                    bits.Add(((value >> i) & 1) != 0);
                return this;
            }

            public byte[] Bytes(params byte[] prefix)
            {
                // Rounds up to whole bytes and leaves the unused low bits of the last byte at
                // zero: 12 bits give 2 bytes.
                var data = new byte[(bits.Count + 7) / 8];
                for (int i = 0; i < bits.Count; i++)
                    if (bits[i]) data[i / 8] |= (byte)(0x80 >> (i % 8));
                // The prefix is prepended unchanged, which the callers use for start codes.
                return prefix.Concat(data).ToArray();
            }
        }

        private static uint Crc(IEnumerable<byte> data, int width, uint poly)
        {
            // A register shifted most significant bit first, with no reflection and no final XOR.
            // At width 32 it starts at all ones; at other widths it starts at zero.
            uint top = 1u << (width - 1), mask = (uint)((1L << width) - 1), crc = width == 32 ? mask : 0;
            foreach (byte b in data)
            {
                // Aligns the byte with the top of the register before its eight shift steps.
                crc ^= (uint)b << (width - 8);
                for (int i = 0; i < 8; i++)
                    crc = ((crc & top) != 0 ? (crc << 1) ^ poly : crc << 1) & mask;
            }
            return crc;
        }

        private static byte[] Section(int tableId, params byte[] body)
        {
            // The length field counts the bytes after it: 5 header bytes, the body and the 4 CRC
            // bytes. The 4-byte PAT body gives 13.
            int length = 5 + body.Length + 4;
            byte[] data = new byte[] { (byte)tableId, (byte)(0xB0 | (length >> 8)), (byte)length, 0, 1, 0xC1, 0, 0 }.Concat(body).ToArray();
            // The CRC over everything written so far is appended as four big-endian bytes.
            return data.Concat(new Bits().Put(Crc(data, 32, 0x04C11DB7), 32).Bytes()).ToArray();
        }

        /// <summary>
        /// The 33-bit timestamp is split into 3, 15 and 15 bits, each followed by a marker bit,
        /// behind a 4-bit prefix, making 5 bytes.
        /// </summary>
        private static byte[] Pts(long pts) =>
            new Bits().Put(2, 4).Put(pts >> 30, 3).Put(1, 1).Put(pts >> 15, 15).Put(1, 1).Put(pts, 15).Put(1, 1).Bytes();

        private static byte[] Pes(int streamId, long pts, byte[] payload, bool unbounded = false)
        {
            // The length counts the 3 flag and header-length bytes, the 5 PTS bytes and the
            // payload. Unbounded leaves it at 0 for video that runs on through the following
            // packets.
            int length = unbounded ? 0 : 8 + payload.Length;
            return new byte[] { 0, 0, 1, (byte)streamId, (byte)(length >> 8), (byte)length, 0x80, 0x80, 5 }.Concat(Pts(pts)).Concat(payload).ToArray();
        }

        private static byte[] VideoFrame(bool first, int number, bool progressive)
        {
            var frame = new List<byte>();
            if (first)
            {
                // Only a frame marked first gets the sequence header, its extension and the GOP
                // header, so a decoder can start there.
                frame.AddRange(new Bits().Put(720, 12).Put(576, 12).Put(2, 4).Put(3, 4).Put(0x3FFFF, 18).Put(1, 1).Put(112, 10).Put(0, 3).Bytes(0, 0, 1, 0xB3));
                frame.AddRange(new Bits().Put(1, 4).Put(0x48, 8).Put(progressive ? 1 : 0, 1).Put(1, 2).Put(0, 16).Put(1, 1).Put(0, 16).Bytes(0, 0, 1, 0xB5));
                frame.AddRange(new Bits().Put(0, 25).Put(1, 1).Put(0, 6).Bytes(0, 0, 1, 0xB8));
            }
            // Picture header; number is the temporal reference.
            frame.AddRange(new Bits().Put(number, 10).Put(1, 3).Put(0xFFFF, 16).Put(0, 3).Bytes(0, 0, 1, 0));
            // Picture coding extension, whose progressive bits follow the progressive argument.
            frame.AddRange(new Bits().Put(8, 4).Put(0xFFFF, 16).Put(0, 2).Put(3, 2).Put(1, 1).Put(progressive ? 1 : 0, 1).Put(0, 5).Put(1, 1).Put(progressive ? 1 : 0, 1).Put(0, 7).Bytes(0, 0, 1, 0xB5));
            // Three slice start codes followed by a few fixed bytes.
            for (byte slice = 1; slice <= 3; slice++)
                frame.AddRange(new byte[] { 0, 0, 1, slice, 0x4A, 0, 0, 0, 0, 0 });
            return frame.ToArray();
        }

        /// <summary>One AC-3 frame, 48 kHz, 384 kbit/s, 3/2 channels with LFE, both CRCs set.</summary>
        private static byte[] AudioFrame()
        {
            // 1536 bytes is the frame length at 384 kbit/s and 48 kHz: 384000 × 1536 samples /
            // 48000 / 8. 960 is five eighths of it, where the block guarded by crc1 ends.
            const int size = 1536, fiveEighths = 960;
            byte[] frame = new byte[size];
            // Only the header is written; the rest of the frame stays zero, including bytes 2 and
            // 3, which receive crc1 below.
            new Bits().Put(0x0B77, 16).Put(0, 16).Put(0, 2).Put(28, 6).Put(8, 5).Put(0, 3).Put(7, 3).Put(0, 4).Put(1, 1).Put(27, 5).Put(0, 4).Put(1, 1).Put(0, 3).Bytes().CopyTo(frame, 0);
            // crc1 leads the part it guards: run the register back over that part from its crc.
            uint crc1 = Crc(frame.Skip(4).Take(fiveEighths - 4), 16, 0x8005);
            // Each step undoes one zero-input shift, and 958 bytes covers the two crc1 bytes plus
            // the 956 guarded ones. The CRC over bytes 2 to 959, crc1 included, then comes out
            // zero.
            for (int i = 0; i < (fiveEighths - 2) * 8; i++)
                crc1 = (crc1 & 1) != 0 ? ((crc1 ^ 0x8005) >> 1) | 0x8000 : crc1 >> 1;
            // crc2 guards bytes 960 to 1533 and is stored in the last two bytes.
            uint crc2 = Crc(frame.Skip(fiveEighths).Take(size - fiveEighths - 2), 16, 0x8005);
            frame[2] = (byte)(crc1 >> 8); frame[3] = (byte)crc1;
            frame[size - 2] = (byte)(crc2 >> 8); frame[size - 1] = (byte)crc2;
            return frame;
        }

        /// <summary>Ten frames from 1 s on, and three more at lastSecond when it is above 0.</summary>
        private static IEnumerable<long> FrameTimes(int lastSecond) =>
            Enumerable.Range(0, 10).Select(i => 90000L + i * 3600).Concat(Enumerable.Range(0, lastSecond > 0 ? 3 : 0).Select(i => 90000L + lastSecond * 90000L + i * 3600));

        public static byte[] TransportStream(bool progressive, int lastSecond, bool bdav = false)
        {
            // Continuity counters per PID: each starts at 0 and wraps after 15.
            var counters = new Dictionary<int, int>();
            var packets = new List<byte[]>();
            void Add(int pid, byte[] payload, long pcr = -1)
            {
                int offset = 0;
                do
                {
                    counters[pid] = counters.TryGetValue(pid, out int c) ? (c + 1) & 15 : 0;
                    // Sync byte, the start flag on the first packet of a payload, and the PID
                    // split across two bytes.
                    var packet = new List<byte> { 0x47, (byte)((offset == 0 ? 0x40 : 0) | (pid >> 8)), (byte)pid };
                    var adaptation = new List<byte>();
                    if (offset == 0 && pcr >= 0)
                        adaptation.AddRange(new Bits().Put(0x10, 8).Put(pcr, 33).Put(0x3F, 6).Put(0, 9).Bytes());
                    // Room for payload is 184 bytes, minus the adaptation field and its length
                    // byte when there is one.
                    int left = payload.Length - offset, room = 184 - (adaptation.Count > 0 ? adaptation.Count + 1 : 0);
                    if (left < room)
                    {
                        // Stuffing goes into the adaptation field: its length byte, flags, then 0xFF.
                        int stuffing = room - left - (adaptation.Count > 0 ? 0 : 1);
                        // A new field starts with a zero flags byte. If stuffing is 0 here, the
                        // field stays empty and only its length byte of 0 is written. Worked case:
                        // a 17-byte PAT payload gives stuffing 166, one flags byte and 165 bytes
                        // of 0xFF.
                        if (adaptation.Count == 0 && stuffing > 0) { adaptation.Add(0); stuffing--; }
                        adaptation.AddRange(Enumerable.Repeat((byte)0xFF, stuffing));
                    }
                    // left < room forces the field even when it is empty, because the single
                    // length byte is the padding.
                    bool hasAdaptation = adaptation.Count > 0 || left < room;
                    packet.Add((byte)((hasAdaptation ? 0x30 : 0x10) | counters[pid]));
                    if (hasAdaptation) { packet.Add((byte)adaptation.Count); packet.AddRange(adaptation); }
                    // Copies payload into whatever is left of the 188 bytes.
                    packet.AddRange(payload.Skip(offset).Take(188 - packet.Count));
                    // Advances by the payload bytes that fit after the 4-byte header and, when
                    // present, the adaptation field with its length byte.
                    offset += 188 - (hasAdaptation ? 5 + adaptation.Count : 4);
                    packets.Add(packet.ToArray());
                } while (offset < payload.Length);
            }
            // The PAT points program 1 at PID 0x1000, which is where the PMT is sent below.
            byte[] pat = Section(0, 0, 1, 0xF0, 0x00);
            // The PMT lists the PIDs 0x100 and 0x101 that carry video and audio below.
            byte[] pmt = Section(2, 0xE1, 0x00, 0xF0, 0, 0x02, 0xE1, 0x00, 0xF0, 0, 0x81, 0xE1, 0x01, 0xF0, 6, 0x0A, 4, (byte)'d', (byte)'e', (byte)'u', 0);
            byte[] audio = AudioFrame();
            long previous = 0;
            foreach (long time in FrameTimes(lastSecond))
            {
                // PAT and PMT are repeated before every frame, each behind a pointer field of 0.
                Add(0, new byte[] { 0 }.Concat(pat).ToArray());
                Add(0x1000, new byte[] { 0 }.Concat(pmt).ToArray());
                // The PCR runs 9000 ticks (0.1 s) ahead of the PTS. A frame counts as first when
                // it does not follow the previous one by 3600, which happens at the start and at
                // the jump to lastSecond.
                Add(0x100, Pes(0xE0, time, VideoFrame(time != previous + 3600, (int)(time / 3600 % 16), progressive), true), time - 9000);
                Add(0x101, Pes(0xBD, time, audio));
                previous = time;
            }
            // BDAV prefixes each 188-byte packet with 4 zero bytes, making 192-byte packets.
            return packets.SelectMany(p => bdav ? new byte[4].Concat(p) : p).ToArray();
        }

        public static byte[] ProgramStream()
        {
            var stream = new List<byte>();
            // AC-3 goes into private stream 1 behind a 4-byte substream header.
            byte[] audio = new byte[] { 0x80, 1, 0, 1 }.Concat(AudioFrame()).ToArray();
            foreach (long time in FrameTimes(0))
            {
                // The system clock reference runs 9000 ticks (0.1 s) ahead of the PTS.
                long scr = time - 9000;
                byte[] pack = new Bits().Put(1, 2).Put(scr >> 30, 3).Put(1, 1).Put(scr >> 15, 15).Put(1, 1).Put(scr, 15).Put(1, 1).Put(0, 9).Put(1, 1).Put(25200, 22).Put(3, 2).Put(0x1F, 5).Put(0, 3).Bytes(0, 0, 1, 0xBA);
                // FrameTimes(0) has no jump, so only the frame at 90000 gets the sequence header.
                byte[] video = VideoFrame(time == 90000, (int)(time / 3600 % 16), false);
                // The same pack header goes before both the video PES and the audio PES of a
                // frame.
                stream.AddRange(pack.Concat(Pes(0xE0, time, video)).Concat(pack).Concat(Pes(0xBD, time, audio)));
            }
            return stream.ToArray();
        }

        public static string Write(string path, byte[] data)
        {
            // Creates the parent folders first, such as VIDEO_TS or BDMV/STREAM.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
            return path;
        }
    }
}
