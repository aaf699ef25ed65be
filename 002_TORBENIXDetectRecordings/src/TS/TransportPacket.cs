using System;
using System.Collections.Generic;
using TORBENIX.DetectRecordings.Basics;

namespace TORBENIX.DetectRecordings.TS
{
    /// <summary>
    /// One transport packet parsed from a 188-byte array. Setters write straight into the array
    /// given to the constructor, which is not copied.
    /// </summary>
    public class TransportPacket
    {
        public const int TSPacketLength = 188;
        public const int M2TSPacketLength = 192;
        public const byte SyncByte = 0x47;
        public const byte ContinuityCounterMaxValue = 15;
        public const long NullPacketPid = 0x1FFF;


        private bool pcr_flag = false;
        private Dictionary<long, byte> pidPesIdDictionary;

        private Timestamp firstVideoTimestamp;
        private Timestamp firstPcr;

        public byte[] TsPacketArray;

        public bool PayloadUnitStartIndicator;
        public bool TransportPriority;
        private byte[] payload_parsing_blockArray;
        public byte TransportScramblingControl;
        public byte AdaptationFieldControl;
        private short continuityCounter;

        public int PayloadOffset;
        bool hasBeenTransformed = false;
        byte PcrBuffer;

        // Adaptation Field
        public bool PCR_Flag;
        bool pcrIsAlreadyTransformed;
        public bool Splicing_point_flag;
        public bool Transport_private_data_flag;
        public bool Adaptation_field_extension_flag;
        public bool Random_access_indicator;
        public bool Discontinuity_indicator;
        public bool HasPES;

        bool clearPatPmtField = false;
        private long pid;

        public long PID;
        public PES Pes;

        private Timestamp FirstVideoPts { get { return firstVideoTimestamp; } }
        private Timestamp FirstPcr { get { return firstPcr; } }

        /// <summary>
        /// Byte 4 is the adaptation field length only when the adaptation field is present; without
        /// one the length is 0.
        /// </summary>
        public byte AdaptionFieldLenght { get { return ((AdaptationFieldControl & 0x2) == 0x2) ? TsPacketArray[4] : (byte)0; } }

        /// <summary>
        /// The array the packet was read from and where its 188 bytes start in it; TsPacketArray is
        /// a copy of them.
        /// </summary>
        public byte[] BufferData;
        public int BufferStart;
        /// <summary>
        /// Position of the packet (of its 4-byte prefix in M2TS form) in the recording.
        /// </summary>
        public long OffsetInBytes;
        public bool SyncPointError { get { return TsPacketArray[0] != SyncByte; } }
        public bool TransportError { get { return (TsPacketArray[1] & 0x80) == 0x80; } }
        /// <summary>
        /// Reserved adaptation_field_control, or an adaptation field longer than the packet leaves
        /// (183 bytes alone, 182 before a payload).
        /// </summary>
        public bool AdaptationError
        {
            get { return AdaptationFieldControl == AdaptationField.Reserved || AdaptionFieldLenght > ((AdaptationFieldControl == AdaptationField.Adaptation_field_only) ? 183 : 182); }
        }
        /// <summary>
        /// The buffer ended before the 188 bytes of the packet.
        /// </summary>
        public bool CorruptTp;
        public int Payload_Data_length { get { return TsPacketArray.Length - PayloadOffset; } }
        public bool HasPts { get { return HasPES && Pes.PTS != null; } }
        public Timestamp Pts { get { return HasPts ? Pes.PTS : null; } }
        public Timestamp PtsValue { get { return HasPts ? Pes.PtsNoCorrection : null; } }


        public bool OPCR_Flag { get { return pcr_flag; } }

        public bool IsIDR
        {
            get
            {
                // Treats a NAL unit type 5 right after the PES header (start code 00 00 01 behind
                // its 9 fixed bytes and the header data) as an IDR frame.
                int es = HasPES ? PayloadOffset + 9 + Pes.PES_header_data_length : 0;
                return (
                    HasPES && (Pes.PES_packet_length > 21)
                    && (Pes.PES_header_data_length >= 5 && (es + 3 < TsPacketArray.Length)
                    && (TsPacketArray[es] == 0)
                    && (TsPacketArray[es + 1] == 0)
                    && (TsPacketArray[es + 2] == 1)
                    && ((TsPacketArray[es + 3] & 0x1F) == 0x05))
                    );
            }
        }


        public short ContinuityCounter { get { return continuityCounter; } }

        Timestamp pcr = null;
        public Timestamp PCR
        {
            get { return pcr; }
            set { pcr = value; }
        }

        public Timestamp PcrNoCorrection { get { return pcr; } }

        public void ResetDiscontinuity_indicator(bool value)
        {
            Discontinuity_indicator = value;
            // Only rewrites the byte when an adaptation field exists and is non-empty; otherwise
            // only the in-memory flag changes.
            if (((AdaptationFieldControl & 0x2) == 0x2) && (TsPacketArray[4] > 0))
            {
                TsPacketArray[5] = (byte)((value ? 0x80 : 0x0) | (TsPacketArray[5] & 0x7F));
            }
        }


        public TransportPacket(byte[] TSarray, Timestamp firstVideoPts, Timestamp firstPcr)
            : this(TSarray, null, firstVideoPts, firstPcr, false)
        {
        }

        /// <summary>
        /// Reads the packet packetIndex of a buffer. With m2ts (the default) the buffer is made of 192-byte slots,
        /// the 188 bytes 4 bytes into each slot (ReadNextTP puts one packet into such a slot in
        /// both modes); otherwise it holds 188-byte packets. The PES header is parsed only for PIDs
        /// in pidFilter, or for all when there is no filter.
        /// </summary>
        public TransportPacket(ref byte[] buffer, int packetIndex, List<long> pidFilter, long offsetInBytes, bool m2ts = true)
            : this(CopyPacket(buffer, packetIndex, m2ts), null, null, null, false)
        {
            BufferData = buffer;
            BufferStart = PacketStart(packetIndex, m2ts);
            OffsetInBytes = offsetInBytes;
            CorruptTp = BufferStart + TSPacketLength > buffer.Length;
            if (pidFilter != null && !pidFilter.Contains(PID))
            {
                Pes = null;
                HasPES = false;
            }
        }

        static int PacketStart(int packetIndex, bool m2ts)
        {
            return m2ts ? packetIndex * M2TSPacketLength + 4 : packetIndex * TSPacketLength;
        }

        static byte[] CopyPacket(byte[] buffer, int packetIndex, bool m2ts)
        {
            int start = PacketStart(packetIndex, m2ts);
            byte[] packet = new byte[TSPacketLength];
            Array.Copy(buffer, start, packet, 0, Math.Max(0, Math.Min(TSPacketLength, buffer.Length - start)));
            return packet;
        }

        public TransportPacket(byte[] TSarray, Dictionary<long, byte> pidPesId, Timestamp firstVideoPts, Timestamp firstPcr, bool relaxePesMode)
        {
            this.firstVideoTimestamp = firstVideoPts;
            this.firstPcr = firstPcr;
            this.pidPesIdDictionary = pidPesId;


            TsPacketArray = TSarray;
            int Adaption_field_control = (TSarray[3] & 0x30) >> 4;

            PayloadUnitStartIndicator = (TSarray[1] & 0x40) == 0x40;
            TransportPriority = (TSarray[1] & 0x20) == 0x20;
            pid = ((TSarray[1] & 0x1F) << 8) + TSarray[2];
            PID = pid;
            TransportScramblingControl = (byte)((TSarray[3] & 0xC0) >> 6);
            AdaptationFieldControl = (byte)Adaption_field_control;
            continuityCounter = (short)(TSarray[3] & 0x0F);

            // only payload and payload + adaption-field 
            if ((Adaption_field_control == 1) || (Adaption_field_control == 3))
            {
                if (Adaption_field_control == 1)
                {
                    // only 'payload'
                    payload_parsing_blockArray = TSarray;
                    PayloadOffset = 4;
                }
                else
                {
                    // 'payload' + 'adaption field'
                    PayloadOffset = (TSarray[4]) + 4 + 1;
                    // a valid payload follows the adaption field
                    if ((PayloadOffset > 4) && (PayloadOffset < TSarray.Length))
                    {
                        payload_parsing_blockArray = TSarray;
                    }

                    // first byte is the length of the adaption-field; 
                    if ((TSarray[4]) > 0)
                    {
                        ParseAdaptationField(TSarray);
                    }
                }


            }
            else if (Adaption_field_control == 2)
            {
                // adaption-field only
                PayloadOffset = TSarray.Length;

                if ((TSarray[4]) > 0)
                {
                    ParseAdaptationField(TSarray);
                }
            }

            ParsePes();
        }


        #region ParseAdaptationField
        private void ParseAdaptationField(byte[] inPacket)
        {
            byte Val = inPacket[5];

            Discontinuity_indicator = (Val & 0x80) == 0x80;
            Random_access_indicator = (Val & 0x40) == 0x40;

            PCR_Flag = (Val & 0x10) == 0x10;
            pcr_flag = (Val & 0x08) == 0x08;
            Splicing_point_flag = (Val & 0x04) == 0x04;
            Transport_private_data_flag = (Val & 0x02) == 0x02;
            Adaptation_field_extension_flag = (Val & 0x01) == 0x01;

            if (PCR_Flag)
                PcrBuffer = Val;

            if (PCR_Flag && (inPacket[4] >= 7) && (12 <= inPacket.Length))
            {
                // The 33-bit PCR base is spread over bytes 6..10. The 9-bit extension follows, so
                // the 27 MHz value is base * 300 + ext.
                long timestamp = ((long)inPacket[6] << 25) | ((long)inPacket[7] << 17) | ((long)inPacket[8] << 9)
                                 | ((long)inPacket[9] << 1) | ((long)inPacket[10] >> 7);

                timestamp *= 300;

                timestamp += ((long)(inPacket[10] & 1) << 8) + (long)inPacket[11];

                // A Timestamp counts the same 27 MHz ticks.
                PCR = (Timestamp)timestamp;
            }
        }
        #endregion

        private void ParsePes()
        {
            // Needs at least 9 bytes of payload so that the PES constructor can read its fixed
            // header bytes.
            if (PayloadUnitStartIndicator && (payload_parsing_blockArray != null) && (PayloadOffset + 9 <= TsPacketArray.Length))
            {
                Pes = new PES(TsPacketArray, PayloadOffset, firstVideoTimestamp);
                HasPES = Pes.IsPES;
            }
        }

        public void setContinuityCounter(byte newValue)
        {
            continuityCounter = newValue;
            // Keeps the upper four bits (scrambling and adaptation control) and replaces the
            // counter in the low nibble.
            TsPacketArray[3] = (byte)((continuityCounter | (TsPacketArray[3] & 0xf0)) & 0xff);
        }

        public void setPID(long pid)
        {
            this.pid = pid;
            PID = pid;
            TsPacketArray[2] = (byte)(pid & 0xFF);
            // Keeps the error, start and priority bits in the top three bits of byte 1.
            TsPacketArray[1] = (byte)((TsPacketArray[1] & 0xe0) | ((pid >> 8) & 0x1F));
        }

        public void setPesStreamID(byte streamID)
        {
            TsPacketArray[PayloadOffset + 3] = (byte)(streamID & 0xFF);
        }

        public void SetTransportPriority(bool prio)
        {
            TransportPriority = prio;
            TsPacketArray[1] = (byte)(((prio ? 0x20 : 0x00) | (TsPacketArray[1] & 0xDF)) & 0xFF);
        }

        public void SetScramblingControl(short value)
        {
            TransportScramblingControl = (byte)(value & 0x03);
            TsPacketArray[3] = (byte) ((TsPacketArray[3] & 0x3F) | ((value & 0x03) << 6));
        }

        public void ResetScramblingControl()
        {
            TransportScramblingControl = 0;
            TsPacketArray[3] = (byte)(TsPacketArray[3] & 0x3F);
        }

        public TransportPacket Clone()
        {
            // longer packets carry a 4-byte prefix that is not copied
            int l = TsPacketArray.Length;
            // A 188-byte packet is copied whole. Any other length drops the first 4 bytes, so a
            // 192-byte packet becomes 188.
            byte[] b = new byte[(l == TSPacketLength) ? l : (l - 4)];
            Array.Copy(TsPacketArray, ((l == TSPacketLength) ? 0 : 4), b, 0, b.Length);

            TransportPacket pkt = new TransportPacket(b, pidPesIdDictionary, firstVideoTimestamp, firstPcr, false)
            {
                hasBeenTransformed = hasBeenTransformed,
                clearPatPmtField = clearPatPmtField
            };

            if (clearPatPmtField)
            {
                pkt.payload_parsing_blockArray = null;
            }

            return pkt;
        }

        public void DeletePCRField()
        {
            if (((AdaptationFieldControl & 0x2) == 0) || !PCR_Flag) return;

            int afEnd = 5 + TsPacketArray[4];
            // Needs at least 7 bytes (flags plus the 6-byte PCR) and a field that fits in the
            // array.
            if ((TsPacketArray[4] < 7) || (afEnd > TsPacketArray.Length)) return;

            // move the rest of the adaption field over the PCR and fill up with stuffing
            MoveBytes(TsPacketArray, 12, afEnd - 12, 6, true);

            // Clears the PCR flag bit (0x10) in the adaptation flags byte.
            TsPacketArray[5] = (byte)(TsPacketArray[5] & 0xEF);
            PCR_Flag = false;
            pcr = null;

            if (clearPatPmtField)
            {
                clearPatPmtField = false;
                payload_parsing_blockArray = null;
                hasBeenTransformed = false;
            }

        }

        #region set fields methods

        public static TransportPacket CreatePcrTs(long pid, short cc, Timestamp _pcrTime)
        {
            if (_pcrTime == null)
            {
                _pcrTime = (Timestamp)0;
            }

            byte[] packet = new byte[TSPacketLength];
            packet[0] = SyncByte;
            // 0x20 means adaptation field only. 183 fills the rest of the 188 bytes after the
            // length byte.
            packet[3] = 0x20;   // adaption field only
            packet[4] = 183;    // length of the adaption field
            packet[5] = 0x10;   // PCR flag
            for (int i = 12; i < packet.Length; i++) packet[i] = 0xFF;

            byte[] currentPcrTime = _pcrTime;
            // Copies at most 6 bytes of the timestamp's byte form into the PCR slot; Timestamp's
            // conversion gives the PCR bit layout.
            Buffer.BlockCopy(currentPcrTime, 0, packet, 6, Math.Min(currentPcrTime.Length, 6));

            TransportPacket tp = new TransportPacket(packet, null, null);

            // Masked to 13 bits and 4 bits so that out-of-range values cannot spill into
            // neighbouring header bits.
            tp.setPID(pid & NullPacketPid);
            tp.setContinuityCounter((byte)(cc & ContinuityCounterMaxValue));

            tp.PCR = _pcrTime;
            return tp;
        }

        static void MoveBytes(byte[] data, int from, int count, int to, bool fillStuffing)
        {
            Buffer.BlockCopy(data, from, data, to, count);

            if (fillStuffing)
            {
                // Stuffs only the bytes between the end of the moved data and the old end. This
                // assumes a move toward the start (to < from).
                for (int i = to + count; i < from + count; i++)
                    data[i] = 0xFF;
            }
        }

        #endregion

        public override string ToString()
        {
            return "PID: " + pid + " CC: " + continuityCounter;
        }
    }
}
