/*
 * Reads records stored in 16-byte blocks at the end of a recording and turns each into an extra
 * VideoTrack on a target track. HasFingerPrint compares the long read at -12 with a fixed marker.
 * LoadFingerPrintData walks backward from the last block, decodes each block through
 * ReadFingerPrintBlock, and stops at the first block it rejects.
 */
using System;
using TORBENIX.DetectRecordings.Projects;

namespace TORBENIX.DetectRecordings.TS
{
    public class TsFingerPrint
    {
        public static bool HasFingerPrint(TSreader reader)
        {
            return reader.ReadLong(-12) == 0xb189d;
        }

        public static void LoadFingerPrintData(TSreader reader, VideoTrack targetVideoTrack)
        {
            TransportPacket tp;

            // Steps back 16 bytes at a time from the end, until a block is rejected or the
            // position falls below 0.
            for (long pos = reader.GetFileLength() - 16; pos >= 0; pos -= 16)
            {
                int length;
                byte[] fingerPrintData = ReadFingerPrintBlock(reader.ReadBlock(pos, 16), out length);

                if (fingerPrintData == null) break;

                tp = CreatePacket(length, fingerPrintData);

                // The PID decoded from the block becomes the hash; with block[12] = 10 the length
                // is 40, and both size fields get 10. The other settings are copied from the
                // target track.
                var newVidTrack = new VideoTrack
                {
                    Hash = tp.PID,
                    IntputDataInTSPackages = length / 4,
                    FileLength = length / 4,
                    LastKeyFrameByte = pos,
                    ReferentialTagCounter = targetVideoTrack.ReferentialTagCounter,
                    SampleDuration = targetVideoTrack.SampleDuration,
                    SampleSize = targetVideoTrack.SampleSize,
                    Version = targetVideoTrack.Version
                };

                targetVideoTrack.videoTrackList.Add(newVidTrack);
            }
        }

        static byte[] ReadFingerPrintBlock(byte[] block, out int length)
        {
            length = 0;

            if ((block[8] == 0x67) && ((block[9] & 0x8F) == 0))
                return null;

            // Counts in units of four bytes: a byte of 10 gives 40.
            length = block[12] * 4;
            int sbyte_ = (block[8] >= 0x64 && block[8] <= 0x67) ? 1 : 0;

            byte[] data = block;

            TransportPacket tp = new TransportPacket(data, null, null);
            // Clone drops the first 4 bytes of any array not 188 long, so the 16-byte block
            // becomes 12 bytes.
            data = tp.Clone().TsPacketArray;

            if (block[3] != 0x47)
            {
                byte[] shifted = new byte[data.Length + 1];
                Array.Copy(data, 0, shifted, 1, data.Length);
                data = shifted;
            }

            if ((block[9] & 0x80) == 0 && block[8] == 0) length = data.Length;
            if ((block[9] & 0x80) == 0 && block[8] != 0) length = 153 * 10;

            if ((block[9] & 0x80) == 0) data[0] = (byte)(block[8] - sbyte_);

            // Only the low five bits of block[10] reach the PID field: block[10] = 0x01 and
            // block[11] = 0x2C give PID 300.
            data[1] = (byte)((block[10]) | (data[1] & 0xE0));
            data[2] = block[11];

            return data;
        }

        static TransportPacket CreatePacket(int length, byte[] data)
        {
            return new TransportPacket(data, null, null);
        }
    }
}
