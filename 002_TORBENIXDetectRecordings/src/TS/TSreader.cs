using System;
using System.Collections.Generic;
using System.IO;

using TORBENIX.DetectRecordings.Projects;

namespace TORBENIX.DetectRecordings.TS
{
    /// <summary>
    /// Opening a recording, finding its packets, PAT and PMT, and reading blocks by absolute
    /// position; the packet reading is in TSreader_2.cs.
    /// </summary>
    public partial class TSreader
    {
        /// <summary>
        /// Packets per block read at once; the scans read ten blocks per call.
        /// </summary>
        public const int TsMPacketCount = 1000;

        /// <summary>
        /// Opens the track's files and finds the first sync byte, as plain TS or, failing that, as
        /// M2TS. False when none of the files exists.
        /// </summary>
        private bool openTsFile( VideoTrack videoTrack )
        {
            m_readers = new List<BinaryReader>();
            m_fileSizes = new List<long>();
            addSplittedTsFilesFromDirectory( videoTrack.FileSegments );
            if ( m_readers.Count == 0 )
            {
                m_lastErrorMessage = "no file";
                return false;
            }

            m_fileSizeHD = m_fileSize;
            m_containsTinyFiles = m_fileSizes.Exists( size => size < TransportPacket.M2TSPacketLength );

            Position = 0;
            m_firstSyncBytePosition = locateTpStart();
            if ( m_firstSyncBytePosition < 0 )
            {
                m_m2ts_mode = true;
                Position = 0;
                m_firstSyncBytePosition = locateTpStart();
            }

            if ( m_firstSyncBytePosition < 0 )
            {
                Close();
                throw new TsReaderNoSyncByteException( "no sync byte in " + videoTrack.FileSegments[0] );
            }

            m_tsHelper = new TimestampHelper( this, videoTrack );
            return true;
        }

        /// <summary>
        /// Searches the first TsMPacketCount packets from Position (from byte 4 on in M2TS mode)
        /// for a sync byte that comes again one packet later, and two packets later where the data
        /// reaches. Moves Position to the start of that packet (4 bytes before the sync byte in
        /// M2TS mode) and returns the sync byte's position, or -1.
        /// </summary>
        private long locateTpStart()
        {
            int size = TsPaketSize;
            int prefix = size - TransportPacket.TSPacketLength;
            long start = Math.Max( Position, prefix );
            int length = (int)Math.Min( (long)TsMPacketCount * size, m_fileSize - start );
            if ( length <= 0 )
                return -1;

            byte[] block = ReadBlock( start, length );
            for ( int i = 0; i + size < length; i++ )
            {
                if ( block[i] == TransportPacket.SyncByte && block[i + size] == TransportPacket.SyncByte &&
                    (i + 2 * size >= length || block[i + 2 * size] == TransportPacket.SyncByte) )
                {
                    Position = start + i - prefix;
                    return start + i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Looks through the first ten blocks for the PAT and the PMT; a PMT PID of 0 is taken from
        /// the first program the PAT lists.
        /// </summary>
        private bool searchPMT( long pmtPid )
        {
            m_pmtInfo = null;
            GetMPacketAsTransportPacket( 0, delegate ( TransportPacket tp )
            {
                int section = tp.PayloadOffset + 1;
                if ( !tp.PayloadUnitStartIndicator || section >= TransportPacket.TSPacketLength )
                    return false;

                // the pointer field leads to the table_id
                section += tp.TsPacketArray[section - 1];
                if ( section + 12 > TransportPacket.TSPacketLength )
                    return false;

                if ( tp.PID == 0 )
                {
                    m_hasPAT = true;
                    // program_number and PID pairs follow the 8 bytes of the header, up to the CRC
                    int end = Math.Min( section + 3 + PsiHeader.CalcLength( tp.TsPacketArray, section ) - 4, TransportPacket.TSPacketLength - 4 );
                    for ( int i = section + 8; pmtPid == 0 && i <= end - 4; i += 4 )
                    {
                        if ( (tp.TsPacketArray[i] << 8) + tp.TsPacketArray[i + 1] != 0 )
                            pmtPid = ((tp.TsPacketArray[i + 2] & 0x1F) << 8) + tp.TsPacketArray[i + 3];
                    }
                }
                else if ( pmtPid != 0 && tp.PID == pmtPid )
                {
                    PmtParser pmt = new PmtParser( tp.TsPacketArray, section );
                    m_pmtInfo = new PMT { PID = pmtPid, Program_Number = pmt.Program_number, PCR_PID = pmt.PCR_Pid };
                    m_hasPMT = true;
                }
                return m_hasPAT && m_hasPMT;
            }, TsMPacketCount * 10, false );

            return m_pmtInfo != null;
        }

        /// <summary>
        /// Hands up to count packets from begin to check until it returns true; only PIDs in
        /// PIDfilter get their PES parsed when usePidFilter is set. Returns the position of the
        /// last packet handed on, or -1 when there was none. Position is kept.
        /// </summary>
        public long GetMPacketAsTransportPacket( long begin, Func<TransportPacket, bool> check, int count, bool usePidFilter )
        {
            int size = TsPaketSize;
            begin = Math.Max( begin, m_firstSyncBytePosition - (size - TransportPacket.TSPacketLength) );
            int n = (int)Math.Min( count, (m_fileSize - begin) / size );
            if ( n <= 0 )
                return -1;

            byte[] block = ReadBlock( begin, n * size );
            long pos = -1;
            for ( int i = 0; i < n; i++ )
            {
                byte[] slot = new byte[TransportPacket.M2TSPacketLength];
                Array.Copy( block, i * size, slot, slot.Length - size, size );
                pos = begin + (long)i * size;
                if ( check( new TransportPacket( ref slot, 0, usePidFilter ? PIDfilter : null, pos ) ) )
                    break;
            }
            return pos;
        }

        public int GetPacketLength()
        {
            return TsPaketSize;
        }

        /// <summary>
        /// Total size of all files of the recording.
        /// </summary>
        public long GetFileLength()
        {
            return m_fileSize;
        }

        /// <summary>
        /// Reads count bytes at an absolute position, across a file boundary too; Position is
        /// kept.
        /// </summary>
        public byte[] ReadBlock( long pos, int count )
        {
            int fileOffset = m_fileOffset;
            long filePos = m_readers[fileOffset].BaseStream.Position;

            Position = pos;
            byte[] block = readFromFile( count );

            m_fileOffset = fileOffset;
            m_readers[fileOffset].BaseStream.Position = filePos;
            return block;
        }

        /// <summary>
        /// The little-endian long that starts fromEnd bytes before the end of the recording.
        /// </summary>
        public long ReadLong( long fromEnd )
        {
            return BitConverter.ToInt64( ReadBlock( GetFileLength() + fromEnd, 8 ), 0 );
        }
    }
}
