using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TORBENIX.DetectRecordings.Projects;
using TORBENIX.DetectRecordings.TS;

namespace BackEnd.Tests.TS
{
    /// <summary>
    /// Builds small transport streams byte by byte and writes them as one .ts file, split over two
    /// files, or as 192-byte M2TS packets.
    /// </summary>
    static class TsFile
    {
        public const int PmtPid = 0x100, VideoPid = 0x101, AudioPid = 0x102;

        public static byte[] Packet(int pid, bool start, int cc, byte[] adaptation, byte[] payload)
        {
            var p = Enumerable.Repeat((byte)0xFF, 188).ToArray();
            p[0] = 0x47;
            p[1] = (byte)((start ? 0x40 : 0) | (pid >> 8));
            p[2] = (byte)pid;
            p[3] = (byte)(((adaptation != null ? 2 : 0) | (payload != null ? 1 : 0)) << 4 | cc);
            int pos = 4;
            if (adaptation != null)
            {
                // an adaptation field without payload fills the packet
                p[pos++] = (byte)(payload == null ? 183 : adaptation.Length);
                adaptation.CopyTo(p, pos);
                pos += payload == null ? 183 : adaptation.Length;
            }
            if (payload != null) payload.CopyTo(p, pos);
            return p;
        }

        /// <summary>
        /// The 5 bytes of a PTS (prefix 2 or 3) or DTS (prefix 1).
        /// </summary>
        public static byte[] Pts(int prefix, long v)
        {
            return new[] { (byte)(prefix << 4 | (int)(v >> 29 & 0x0E) | 1), (byte)(v >> 22), (byte)(v >> 14 | 1), (byte)(v >> 7), (byte)(v << 1 | 1) };
        }

        /// <summary>
        /// Adaptation flags with random access and PCR, then the 6-byte PCR.
        /// </summary>
        public static byte[] PcrField(long pcrBase, int ext)
        {
            return new[] { (byte)0x50, (byte)(pcrBase >> 25), (byte)(pcrBase >> 17), (byte)(pcrBase >> 9), (byte)(pcrBase >> 1),
                (byte)((pcrBase & 1) << 7 | 0x7E | ext >> 8), (byte)ext };
        }

        public static byte[] Pat()
        {
            // pointer, table_id, length 13, ts id, version, section numbers, program 1 -> PMT PID, CRC
            return Packet(0, true, 0, null, new byte[] { 0, 0x00, 0xB0, 13, 0, 1, 0xC1, 0, 0, 0, 1, 0xE0 | PmtPid >> 8, PmtPid & 0xFF, 0, 0, 0, 0 });
        }

        public static byte[] Pmt()
        {
            // program 1, PCR PID, one program descriptor of 5 bytes, video and AC-3 streams, CRC
            return Packet(PmtPid, true, 0, null, new byte[] { 0, 0x02, 0xB0, 33, 0, 1, 0xC1, 0, 0, 0xE0 | VideoPid >> 8, VideoPid & 0xFF, 0xF0, 5,
                0x0E, 3, 0xC0, 0, 0,
                0x1B, 0xE0 | VideoPid >> 8, VideoPid & 0xFF, 0xF0, 0,
                0x81, 0xE0 | AudioPid >> 8, AudioPid & 0xFF, 0xF0, 6, 0x0A, 4, (byte)'d', (byte)'e', (byte)'u', 0,
                0, 0, 0, 0 });
        }

        /// <summary>
        /// A video PES start with PTS and, when dts >= 0, DTS; with a PCR in the adaptation field
        /// when pcrBase >= 0.
        /// </summary>
        public static byte[] VideoPes(int cc, long pts, long dts, long pcrBase)
        {
            var pes = new List<byte> { 0, 0, 1, 0xE0, 0, 0, 0x80, (byte)(dts >= 0 ? 0xC0 : 0x80), (byte)(dts >= 0 ? 10 : 5) };
            pes.AddRange(Pts(dts >= 0 ? 3 : 2, pts));
            if (dts >= 0) pes.AddRange(Pts(1, dts));
            pes.AddRange(new byte[] { 0, 0, 0, 1, 0x09, 0x10 });
            return Packet(VideoPid, true, cc, pcrBase >= 0 ? PcrField(pcrBase, 123) : null, pes.ToArray());
        }

        public static byte[] Ac3Pes(int cc, long pts)
        {
            var pes = new List<byte> { 0, 0, 1, 0xBD, 0, 30, 0x80, 0x80, 5 };
            pes.AddRange(Pts(2, pts));
            pes.AddRange(new byte[] { 0x0B, 0x77, 0, 0, 0x14, 0x40 });
            return Packet(AudioPid, true, cc, null, pes.ToArray());
        }

        /// <summary>
        /// PAT, PMT, video with PCR, PTS 90000 and DTS 87000, a video continuation, a PCR-only
        /// packet, AC-3 with PTS 91000, video with PTS 93600.
        /// </summary>
        public static List<byte[]> Recording()
        {
            return new List<byte[]> {
                Pat(), Pmt(), VideoPes(0, 90000, 87000, 80000), Packet(VideoPid, false, 1, null, new byte[0]),
                Packet(VideoPid, false, 1, PcrField(83000, 0), null), Ac3Pes(0, 91000), VideoPes(2, 93600, -1, -1) };
        }

        public static int PacketSize(string form)
        {
            return form == "m2ts" ? 192 : 188;
        }

        /// <summary>
        /// Writes the packets in the form ("ts", "split", "m2ts") behind prefix, with tail at the
        /// end, and returns a video track over the files.
        /// </summary>
        public static VideoTrack Write(string dir, string form, IList<byte[]> packets, byte[] prefix = null, byte[] tail = null)
        {
            var bytes = new List<byte>(prefix ?? new byte[0]);
            for (int i = 0; i < packets.Count; i++)
            {
                if (form == "m2ts") bytes.AddRange(new byte[] { 0x00, 0x10, 0x20, (byte)i });
                bytes.AddRange(packets[i]);
            }
            bytes.AddRange(tail ?? new byte[0]);

            Directory.CreateDirectory(dir);
            var track = new VideoTrack { PID = VideoPid };
            int split = form == "split" ? (prefix ?? new byte[0]).Length + 3 * 188 : bytes.Count;
            if (split < bytes.Count)
            {
                // the reader sorts the segments by name
                track.FileSegments.Add(Path.Combine(dir, "rec_2.ts"));
                File.WriteAllBytes(track.FileSegments[0], bytes.Skip(split).ToArray());
            }
            track.FileSegments.Add(Path.Combine(dir, "rec_1.ts"));
            File.WriteAllBytes(Path.Combine(dir, "rec_1.ts"), bytes.Take(split).ToArray());
            return track;
        }
    }

    /// <summary>
    /// A temp folder removed after each test.
    /// </summary>
    public abstract class TsTestBase : IDisposable
    {
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "tstest_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
        }
    }
}
