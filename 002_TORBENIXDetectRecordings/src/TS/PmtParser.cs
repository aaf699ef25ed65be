using System.Collections.Generic;
using System.Linq;

namespace TORBENIX.DetectRecordings.TS
{
    // see ISO/IEC 13818-1 

    /// <summary>
    /// Parses the Program-Map-Table
    /// </summary>
    public class PmtParser
    {
        int program_number;
        int section_length;
        int program_info_length;
        long pcr_pid;

        int ptrPos;
        int startOffset;

        Descriptor program_info;
        Dictionary<long, PMT_Stream> streams;

        public int Section_length { get { return section_length; } }
        public int Program_number { get { return program_number; } }
        public long PCR_Pid { get { return pcr_pid; } }
        public Descriptor Program_info { get { return program_info; } }
        public Dictionary<long, PMT_Stream> Streams { get { return streams; } }

        /// <summary>
        /// get some information from PMT
        /// </summary>
        /// <param name="tp"></param>
        /// <param name="offset"></param>
        public PmtParser(byte[] tp, int offset)
        {
            streams = new Dictionary<long, PMT_Stream>();

            // The offset points at the table_id, so program_number follows the 3-byte PSI header
            // at offset 3 and 4.
            section_length = PsiHeader.CalcLength(tp, offset);
            program_number = (tp[offset + 3] << 8) + tp[4 + offset];

            // PCR PID is 13 bits; program_info_length is 12 bits, of which the top two are
            // reserved.
            pcr_pid = ((tp[offset + 8] & 0x1F) << 8) + (tp[offset + 9]);
            program_info_length = ((tp[offset + 10] & 0x0F) << 8) + tp[offset + 11];


            if (program_info_length > 0)
            {
                // read descriptors
                program_info = new Descriptor(tp, 12 + offset);
                // Stream parsing, when it is added, starts at ptrPos. The loop that would fill
                // streams is not in this constructor, so streams stays empty here.
                ptrPos = offset + 12 + program_info.length;
            }
            else
            {
                program_info = null;
                ptrPos = offset + 12;
            }

            startOffset = offset;
        }

    }

}
