/*
 * Parses the start of an MPEG-2 PES header found at a given offset in a byte array. The
 * constructor checks the 00 00 01 start code and reads the stream id, packet length and flag
 * bytes. It builds the PTS and DTS timestamps, then moves a header pointer past the optional
 * fields to reach the extension flags. All parsing happens once in the constructor, and the
 * properties only return what it stored. A static constructor fills a shared list of channel names
 * with PID lists, exposed through PesRelax.
 */
using System;
using System.Collections.Generic;
using TORBENIX.DetectRecordings.Basics;

namespace TORBENIX.DetectRecordings.TS
{
    public class PES
    {
        private byte[] framedata;
        private static List<PesRelaxList> pesRelaxList;
        private bool _isPES;

        // pes_header
        private byte[] pes_header;
        /// <summary>
        /// Distance from offset to the next unread header field; starts at 6 (after start code,
        /// stream id and length) and grows as optional fields are skipped.
        /// </summary>
        private int PES_header_pointer;

        private byte stream_id;
        private int pes_packet_length;
        private short pts_dts_flags;
        private bool escr_flag;
        private int pes_header_data_length;
        private bool pes_extension_flag;
        private bool pes_crc_flag;

        private bool pes_extension_flag_2;
        private int pes_extension_pointer;

        Timestamp dts = null;
        Timestamp pts = null;
        Timestamp firstVideoPts = null;

        public static List<PesRelaxList> PesRelax { get { return pesRelaxList; } }

        public bool IsPES { get { return _isPES; } }
        public byte StreamID { get { return stream_id; } }
        public int PES_packet_length { get { return pes_packet_length; } }
        public short PTS_DTS_Flags { get { return pts_dts_flags; } }
        public bool PES_CRC { get { return pes_crc_flag; } }
        public int PES_header_data_length { get { return pes_header_data_length; } }
        public bool PES_extension_flag { get { return pes_extension_flag; } }
        public bool PES_extension_flag_2 { get { return pes_extension_flag_2; } }
        public int RelativPesExtensionPointer { get { return pes_extension_pointer; } }
        private Timestamp ListPts { get { return firstVideoPts; } }


        public PES(byte[] feld, int offset, Timestamp firstVideoPts)
        {
            this.firstVideoPts = firstVideoPts;

            this.framedata = feld;
            // Reads four bytes from offset without a bounds check, so the caller must supply them;
            // 00 00 01 E0 is accepted as a PES, while a stream id below 0xBD such as 00 00 01 B3
            // is refused.
            this._isPES = ((feld[offset] == 0) && (feld[offset + 1] == 0) && (feld[offset + 2] == 1) && (feld[offset + 3] >= 0xBD));

            if (this.IsPES)
            {
                PES_header_pointer = 6;
                this.stream_id = framedata[offset + 3];

                // Big-endian 16-bit length: bytes 0x01 0x2C give 300.
                pes_packet_length = (framedata[offset + 4] << 8) + (framedata[offset + 5]);

                // Padding (0xBE) and private_stream_2 (0xBF) packets have no optional header, so
                // their flags, header length and timestamps keep their defaults.
                if ((stream_id != 0xBE) && (stream_id != 0xBF))
                {
                    // Top two bits of the second flag byte: 2 means PTS only and 3 means PTS and
                    // DTS, so 0x80 gives 2 and 0xC0 gives 3.
                    pts_dts_flags = (short)((framedata[offset + PES_header_pointer + 1] & 0xC0) >> 6);
                    escr_flag = (((framedata[offset + PES_header_pointer + 1] & 0x20) >> 5) == 1);
                    pes_crc_flag = (((framedata[offset + PES_header_pointer + 1] & 0x02) >> 1) == 1);
                    pes_extension_flag = (((framedata[offset + PES_header_pointer + 1] & 0x01)) == 1);


                    pes_header_data_length = framedata[offset + PES_header_pointer + 2];

                    // Moves past the two flag bytes and the header data length byte, to the first
                    // optional field.
                    PES_header_pointer += 3;

                    // The five PTS bytes (pointer to pointer+4) must lie inside the array;
                    // otherwise PTS stays null, though the pointer below still advances by 5.
                    if (((pts_dts_flags & 0x2) == 2) && ((PES_header_pointer + offset + 4) < framedata.Length))
                    {
                        PTS = new Timestamp(framedata, null, PES_header_pointer + offset, true);
                    }


                    // The check covers ten bytes from the pointer, PTS and DTS together; the same
                    // start position is passed, with false as the last argument.
                    if (((pts_dts_flags & 1) == 1) && ((PES_header_pointer + offset + 9) < framedata.Length))
                    {
                        DTS = new Timestamp(framedata, null, PES_header_pointer + offset, false);
                    }

                    // Steps past PTS and DTS; ESCR, ES rate, trick mode, copy info and CRC follow
                    // before the extension.
                    PES_header_pointer += ((pts_dts_flags & 0x2) == 2 ? 5 : 0) + ((pts_dts_flags & 1) == 1 ? 5 : 0);

                    // escr_field
                    if (escr_flag && ((PES_header_pointer + offset + 8) < framedata.Length))
                    {
                        // ESCR takes six bytes; when they don't fit, the pointer is not moved for
                        // them.
                        PES_header_pointer += 6;
                    }
                    // Skips ES rate (3 bytes), DSM trick mode (1), additional copy info (1) and
                    // previous CRC (2) by the flag bits of byte offset+7; with all four set the
                    // pointer grows by 7.
                    PES_header_pointer += ((framedata[offset + 7] & 0x10) == 0x10 ? 3 : 0) + ((framedata[offset + 7] & 0x08) == 0x08 ? 1 : 0)
                                        + ((framedata[offset + 7] & 0x04) == 0x04 ? 1 : 0) + (pes_crc_flag ? 2 : 0);

                    // When the pointer has run past the array, pes_extension_flag_2 stays false.
                    if (pes_extension_flag && ((PES_header_pointer + offset) < framedata.Length))
                    {
                        pes_extension_flag_2 = (((framedata[offset + PES_header_pointer] & 0x01)) == 1);
                        if (pes_extension_flag_2)
                        {
                            // Built from offset and the byte at the pointer, then masked to the
                            // range 0 to 127.
                            pes_extension_pointer = offset + 1 + framedata[offset + PES_header_pointer];
                            pes_extension_pointer &= 0x7F;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Reads the flag bits of the byte at pes_extension_pointer. When the program packet
        /// sequence counter is flagged without P-STD buffer data, it reads the count and the
        /// MPEG1/MPEG2 identifier, shifted 16 bytes if private data is flagged. The results stay in
        /// locals, and any exception, such as an index outside framedata, is caught and dropped.
        /// </summary>
        private void parseSpecialExtensionField()
        {
            try
            {
                int PESprviate_data_flag = (framedata[pes_extension_pointer] & 0x80) >> 7;
                int pack_header_field_flag = (framedata[pes_extension_pointer] & 0x40) >> 6;
                int program_packet_sequence_counter_flag = (framedata[pes_extension_pointer] & 0x20) >> 5;

                int P_STD_buffer_flag = (framedata[pes_extension_pointer] & 0x10) >> 4;
                int PES_extension_flag_2 = (framedata[pes_extension_pointer] & 0x01);

                // is there only one single byte ?
                if ((program_packet_sequence_counter_flag == 1) && (P_STD_buffer_flag == 0))
                {
                    // program_packet_count 
                    int program_packet_count = framedata[pes_extension_pointer + 1 + PESprviate_data_flag * 16] & 0x7F;


                    // MPEG1_MPEG2_identifier
                    int MPEG1_MPEG2_identifier = (framedata[pes_extension_pointer + 2 + PESprviate_data_flag * 16] & 0x40) >> 6;


                }

            }
            catch (Exception e)
            {
            }
        }


        /// <summary>
        /// Set by the constructor when the header carries a PTS that fits, null otherwise; callers
        /// may replace it.
        /// </summary>
        public Timestamp PTS
        {
            get { return pts; }

            set { pts = value; }
        }

        /// <summary>
        /// Reads the same field as PTS, so a value assigned through PTS shows here too.
        /// </summary>
        public Timestamp PtsNoCorrection { get { return pts; } }

        public Timestamp DTS
        {
            get { return dts; }
            set { dts = value; }
        }

        public Timestamp DtsNoCorrection { get { return dts; } }


        /// <summary>
        /// Runs once per process to fill the shared list; the first two entries get the same list
        /// object, so a change to it shows under both names.
        /// </summary>
        static PES()
        {

            List<long> rasiPidList = new List<long>();

            rasiPidList.Add(961);


            // ***************************************************
            List<long> femoniumPidList = new List<long>();

            femoniumPidList.Add(368);
            femoniumPidList.Add(441);
            femoniumPidList.Add(462);

            // ***************************************************
            List<long> fjdPidList = new List<long>();

            fjdPidList.Add(259);
            fjdPidList.Add(268);
            fjdPidList.Add(308);

            // ***************************************************
            List<long> prosiebenPidList = new List<long>();

            prosiebenPidList.Add(641);
            prosiebenPidList.Add(640);
            prosiebenPidList.Add(278);

            // ***************************************************
            pesRelaxList = new List<PesRelaxList> {
            new PesRelaxList("Rasi", rasiPidList),
            new PesRelaxList("Nice", rasiPidList),
            new PesRelaxList("FemoniumTV", femoniumPidList),
            new PesRelaxList("FJD", fjdPidList),
            new PesRelaxList("ProSieben", prosiebenPidList)
            };
        }


    }
}
